/*
 * Exposes stat scaling for an item built from a data model. Rank, promotion and level come from
 * the model when it is an experiential item and are 0 otherwise, and they feed the three
 * multiplier properties. Assigning model invokes the OnModelChanged hook for subclasses, and two
 * level fields are filled from JSON.
 */
using UnityEngine;

public class ItemStats : GameBehaviour, Jallatro.Serialization.IInitializableFromJSON {

	Jallatro.Data.Models.ItemModel m_model;
	public Jallatro.Data.Models.ItemModel model {
		get {
			return m_model;
		}
		set {
			m_model = value;
			OnModelChanged ();
		}
	}

	[Jallatro.Serialization.InitializeFromJSON]
	public int FixedLevel = 0;

	[Jallatro.Serialization.InitializeFromJSON]
	public int FuseBonusXP = 0;

	public int rank {
		get {
			int val = 0; // default is 0 so that this is pretty incompatble for ranking and other fun stuff
			if ((model as Jallatro.Data.Models.ExperientialItemModel) != null) {
				val = (model as Jallatro.Data.Models.ExperientialItemModel).rank; 
			}
			return val;
		}
	}

	public int promotion {
		get {
			int val = 0; // default is 0 so that this is pretty incompatble for ranking and other fun stuff
			if ((model as Jallatro.Data.Models.ExperientialItemModel) != null) {
				val = (model as Jallatro.Data.Models.ExperientialItemModel).promotion; 
			}
			return val;
		}
	}

	public int level {
		get {
			int val = 0;
			if ((model as Jallatro.Data.Models.ExperientialItemModel) != null) {
				// bonusLevel is added only when the model is experiential; otherwise level stays
				// 0.
				val = (model as Jallatro.Data.Models.ExperientialItemModel).level + bonusLevel;		
			}
			return val;
		}
	}

	public int bonusLevel {
		get;
		set;
	}

	/// <summary>
	/// Counts levels beyond the first: level 5 gives 4, and level 0 gives 0.
	/// </summary>
	public float PerLevelMultiplier {
		get {
			return level > 0 ? level - 1 : 0f;
		}
	}

	/// <summary>
	/// Rank 1 gives 1.0; with a boost of 0.1, rank 3 gives 1 + 2 × 0.1 = 1.2.
	/// </summary>
	public float RankMultiplier {
		get {
			float boost = Jallatro.Utils.ExperientialItemUtil.GetRankStatBoost ();
			float val = rank > 0 ? (rank - 1) * boost : 0f;
			return 1f + val;
		}
	}

	/// <summary>
	/// Unlike rank, every promotion counts: promotion 2 with a boost of 0.1 gives 1.2.
	/// </summary>
	public float PromotionMultiplier {
		get {
			float boost = Jallatro.Utils.ExperientialItemUtil.GetPromotionStatBoost ();
			float val = promotion > 0 ? promotion * boost : 0f;
			return 1f + val;
		}
	}

	public virtual void InitializeCollectionFromJSON(string key, System.Collections.IEnumerable value) {
	}

	public virtual void PostInitFromJSON () {
	}

	protected virtual void OnModelChanged () {
	}
}
