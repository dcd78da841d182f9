/*
 * Makes the target's SelectableObjectBehaviour the single FTUE selectable held by FTUEManager. An
 * empty target, or one without that component, stores null and overwrites any previous selectable.
 */
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Sets a given object as the only selectable in FTUE.")]
	[ActionCategory("Jallatro")]
	public class SetFTUESelectableAction : FsmStateAction
	{
		[RequiredField]
		public FsmGameObject target;

		public SetFTUESelectableAction()
		{
		}

		public override void OnEnter()
		{
			SelectableObjectBehaviour selectable = null;
			if(target != null && target.Value != null)
			{
				selectable = GameObjectUtil.GetComponent<SelectableObjectBehaviour>(target.Value, false);
			}

			FTUEManager.instance.ftueSelectable = selectable;
			Finish();
		}
	}
}
