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

		// The city's items are read from the game data, which a scene played on its own loads first.
		MonoBehaviourSingleton<UltraAssetManager>.instance.Init(() =>
		{
			if (!MonoBehaviourSingleton<UserManager>.instance.initialized) MonoBehaviourSingleton<UserManager>.instance.Initialize(false);

			StartCoroutine(LoadCityInSyncMode());

			MonoBehaviourSingleton<UltraLoadManager>.instance.NotifySceneReady();
		});
	}

	public override void PlaceNewItem(string itemName)
	{
		base.PlaceNewItem(itemName);
	}
}
