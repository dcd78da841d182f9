/*
 * Helpers for PlayMaker state machines: writing a GameObject variable, sending events to one
 * object and its descendants or to every FSM, finding FSM components by name, and turning FSM ints
 * into a layer mask. Both event senders store the event data in the static Fsm.EventData before
 * sending. GetPlayMakerFSM builds on GetPlayMakerFSMs.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Jallatro.Utils
{
	public class PlayMakerUtil
	{
		/// <summary>
		/// Only FSMs on go itself are searched, not its children; an FSM with no GameObject
		/// variable of that name is skipped.
		/// </summary>
		public static void SetVariable (GameObject go, string variableName, GameObject value)
		{
			PlayMakerFSM[] fsms = go.GetComponents<PlayMakerFSM> ();
			foreach (PlayMakerFSM fsm in fsms)
			{
				HutongGames.PlayMaker.FsmGameObject var = fsm.Fsm.Variables.GetFsmGameObject(variableName);
				if (var != null)
				{
					var.Value = value;
				}
			}
        }

        public static void SendEventToGameObject(PlayMakerFSM fromFsm, GameObject target, string fsmEvent, HutongGames.PlayMaker.FsmEventData eventData = null)
        {
            // A null or destroyed target sends nothing.
            if (target)
            {
                HutongGames.PlayMaker.FsmEventTarget fsmTarget = new HutongGames.PlayMaker.FsmEventTarget();
                fsmTarget.excludeSelf = false;
                fsmTarget.target = HutongGames.PlayMaker.FsmEventTarget.EventTarget.GameObject;
                fsmTarget.sendToChildren = false;

                // Fresh empty data replaces the static Fsm.EventData so values from an earlier
                // send are not reused.
                if (eventData == null)
                {
                    eventData = new HutongGames.PlayMaker.FsmEventData();
                }

                HutongGames.PlayMaker.Fsm.EventData = eventData;
                HutongGames.PlayMaker.Fsm.SetEventDataSentByInfo();

                fromFsm.Fsm.Event(fsmTarget, fsmEvent);
                PlayMakerFSM[] childrenFsms = target.GetComponentsInChildren<PlayMakerFSM>();
                HashSet<GameObject> sentObjects = new HashSet<GameObject>();
                foreach (PlayMakerFSM childFsm in childrenFsms)
                {
                    // Add returns false for an object already seen, so an object with several FSMs
                    // is sent the event once.
                    if (!sentObjects.Add(childFsm.gameObject))
                    {
                        continue;
                    }
                    HutongGames.PlayMaker.FsmOwnerDefault od = new HutongGames.PlayMaker.FsmOwnerDefault();
                    od.OwnerOption = HutongGames.PlayMaker.OwnerDefaultOption.SpecifyGameObject;
                    od.GameObject = new HutongGames.PlayMaker.FsmGameObject();
                    od.GameObject.Value = childFsm.gameObject;
                    fsmTarget.gameObject = od;
                    fromFsm.Fsm.Event(fsmTarget, fsmEvent);
                }
            }
        }

        public static void SendGlobalEvent(string fsmEvent, HutongGames.PlayMaker.FsmEventData eventData = null)
        {
            if (eventData == null)
            {
                eventData = new HutongGames.PlayMaker.FsmEventData();
            }

            HutongGames.PlayMaker.Fsm.EventData = eventData;
            HutongGames.PlayMaker.Fsm.SetEventDataSentByInfo();
            PlayMakerFSM.BroadcastEvent(fsmEvent);
        }

        /// <summary>
        /// An empty fsmName turns off the name filter. Returns null only for a null go; otherwise
        /// it returns a list, which may be empty.
        /// </summary>
        public static List<PlayMakerFSM> GetPlayMakerFSMs(GameObject go, string fsmName = "", bool includeChildren = true)
		{
			if (go == null)
			{
				return null;
			}

			PlayMakerFSM[] array;
			if (includeChildren)
			{
				array = go.GetComponentsInChildren<PlayMakerFSM>();
			}
			else
			{
				array = go.GetComponents<PlayMakerFSM>();
			}
			List<PlayMakerFSM> list = new List<PlayMakerFSM>();
			foreach (var fsm in array)
			{
				bool add = true;
				if (fsmName != string.Empty)
				{
					add = false;
					if (fsm.FsmName == fsmName)
					{
						add = true;
					}
				}

				if (add)
				{
					list.Add(fsm);
				}
			}

			return list;
        }

        /// <summary>
        /// Searches go and its descendants and returns the first match in component order, or null
        /// when none matches.
        /// </summary>
        public static PlayMakerFSM GetPlayMakerFSM(GameObject go, string fsmName)
        {
            List<PlayMakerFSM> fsms = GetPlayMakerFSMs(go, fsmName);
            if (fsms.Count > 0)
            {
                return fsms[0];
            }

            return null;
        }

        /// <summary>
        /// Falls back to WeaponType.None when there is no item model or no item config for its
        /// name.
        /// </summary>
        public static WeaponType GetUnitWeaponType(GameObject owner)
        {
            Jallatro.Data.Models.ItemModel itemModel = ItemUtil.GetItemModel(owner, true);
            WeaponType weaponType = WeaponType.None;
            if (itemModel != null)
            {
                Jallatro.Data.Config.ItemConfig itemConfig = ItemUtil.GetItemConfig(itemModel.name);
                if (itemConfig != null)
                {
                    weaponType = itemConfig.WeaponType;
                }
            }

            return weaponType;
        }

        public static LayerMask GetMaskFromInt(HutongGames.PlayMaker.FsmInt[] layers)
        {
            LayerMask lm = 0;
            foreach (HutongGames.PlayMaker.FsmInt l in layers)
            {
                // Masking with 31 keeps the shift in 0..31: value 8 sets bit 256, and 33 wraps to
                // layer 1, setting bit 2.
                lm |= 1 << (l.Value & 31);
            }
            return lm;
        }
    }
}
