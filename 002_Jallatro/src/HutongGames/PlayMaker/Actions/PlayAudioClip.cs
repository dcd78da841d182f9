/*
 * Plays the named clip through UltraSoundManager, passing false as its second argument, and
 * finishes at once.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Plays an audio clip.")]
	public class PlayAudioClip : FsmStateAction
	{
		[RequiredField]
		public FsmString audioClipName;

		public PlayAudioClip() { }

		public override void OnEnter()
		{
			UltraSoundManager.instance.PlayClip(audioClipName.Value, false);
			Finish();
		}
	}
}
