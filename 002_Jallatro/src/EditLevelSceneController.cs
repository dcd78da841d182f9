using UnityEngine;
using Jallatro.Utils;

public class EditLevelSceneController : UserCitySceneController
{
	public EditLevelSceneController() { }

	public override void Start()
	{
		base.Start();
	}

	protected override void Display()
	{
		CameraUtil.GetMainCamera().enabled = false;

		if (!MonoBehaviourSingleton<UserManager>.instance.initialized) MonoBehaviourSingleton<UserManager>.instance.Initialize(false);

		StartCoroutine(LoadCityInSyncMode());

		MonoBehaviourSingleton<UltraLoadManager>.instance.NotifySceneReady();
	}

	public override void PlaceNewItem(string itemName)
	{
		base.PlaceNewItem(itemName);
	}
}
