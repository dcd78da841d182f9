/*
 * Tracks one quest's config and its integer progress. isDirty marks local changes that have not
 * yet been sent. Progress can come from the server model, which leaves the entry clean, or from
 * local increments and sets, which mark it dirty. GetTransactionPayload turns a dirty entry into a
 * payload and clears the flag, so each change is sent only once.
 */
namespace Jallatro.Data.Entry { 
    public class QuestEntry {
        public string name { get; private set; }
        public string category { get; private set; }
        public bool showProgress { get; private set; }
        public int recommendedPriority { get; private set; }
        public System.Collections.Generic.Dictionary<string, object> cta { get; private set; }
        public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> prereqs { get; private set; }
        public System.Collections.Generic.Dictionary<string, object> objective { get; private set; }
        public System.Collections.Generic.Dictionary<string, object> rewards { get; private set; }
        public string onClaimIncrementTrigger { get; private set; }
        public int progress { get; private set; }
        /// <summary>
        /// Set by local progress changes and cleared only by GetTransactionPayload.
        /// </summary>
        public bool isDirty { get; private set; }

        public QuestEntry(Jallatro.Data.Config.QuestItemConfig config) {
            this.UpdateConfig(config);
            // Progress always starts at 0, even when the config was null and the other fields
            // stayed unset.
            this.progress = 0;
        }

        private void UpdateConfig(Jallatro.Data.Config.QuestItemConfig config) {
            if (config == null) {
                UnityEngine.Debug.LogWarning("QuestEntry.UpdateConfig: config is null or empty.");
                return;
            }

            this.name = config.name;
            this.category = config.category;
            this.showProgress = config.showProgress;
            this.cta = config.cta;
            this.prereqs = config.prereqs;
            this.objective = config.objective;
            this.rewards = config.rewards;
            this.recommendedPriority = config.recommendedPriority;
            this.onClaimIncrementTrigger = config.onClaimIncrementTrigger;
        }

        /// <summary>
        /// Server-sourced progress replaces the local value without marking the entry dirty.
        /// </summary>
        public void UpdateModel(Jallatro.Data.Models.UserQuestModel model) {
            if (model == null) {
                UnityEngine.Debug.LogWarning("QuestEntry.UpdateModel: model is null or empty.");
                return;
            }

            this.progress = model.progress;
        }

        /// <summary>
        /// Marks the entry dirty even for a delta of 0 and applies no cap to the result.
        /// </summary>
        public void IncrementProgress(int delta) {
            this.progress += delta;
            this.isDirty = true;
        }

        /// <summary>
        /// Unchanged values leave isDirty untouched, so no payload is produced for them.
        /// </summary>
        public void SetProgress(int value) {
            if (this.progress != value) {
                this.progress = value;
                this.isDirty = true;
            }
        }

        /// <summary>
        /// Progress can only rise here: with progress 5, a max of 3 changes nothing, while a max of
        /// 8 sets 8 and marks the entry dirty.
        /// </summary>
        public void SetMaxProgress(int max) {
            if (max > this.progress) {
                this.progress = max;
                this.isDirty = true;
            }
        }

        public int GetRequired() {
            int count = Jallatro.Utils.ObjectiveUtil.GetObjectiveCount(this.objective);
            return count;
        }

        /// <summary>
        /// Any exception from the objective check is logged and treated as not claimable.
        /// </summary>
        public bool IsClaimable() {
            bool result = false;

            try {
                result = Jallatro.Helpers.ObjectiveHelper.instance.MeetsObjective(this.objective, this.progress);
            }
            catch {
                UnityEngine.Debug.LogError("Ignoring invalid quest: " + this.name);
            }

            return result;
        }

        /// <summary>
        /// Removes the quest's name from QuestManager's claimed set so it can be claimed again; it
        /// does not mark the entry dirty, so the zeroed progress is not sent by itself.
        /// </summary>
        public void Reset() {
            this.progress = 0;
            if (MonoBehaviourSingleton<QuestManager>.instance.claimedQuests != null) {
                MonoBehaviourSingleton<QuestManager>.instance.claimedQuests.Remove(this.name);
            }
        }

        /// <summary>
        /// Returns null when nothing has changed; because the read clears isDirty, a second call
        /// without new changes also returns null.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> GetTransactionPayload() {
            System.Collections.Generic.Dictionary<string, object> payload = null;
            if (this.isDirty) {
                payload = new System.Collections.Generic.Dictionary<string, object>();
                payload.Add("progress", this.progress);
                this.isDirty = false;
            }

            return payload;
        }
    }
}
