/*
 * Admin tool scene that reads the Parse environment from config and starts the backend connection
 * and transaction manager.
 */
using UnityEngine;
using Parse;
using Jallatro;

public class ParseAdminSceneController : ParseInitializeBehaviour 
{
    public string ParseEnvironment = "LOADED FROM CONFIG";
    public ParseAdminDialog adminDialog;

    public override void Awake()
    {
        ParseEnvironment = (string)(ConfigManager.GetInstance() ["Parse"] ["Environment"]);

        // If the environment is empty, base.Awake is skipped and the Parse connection is never
        // initialized.
        if (!string.IsNullOrEmpty (ParseEnvironment))
        {
            applicationID   = ApplicationIdStrategy.instance.GetId();
            dotnetKey       = (string)(ConfigManager.GetInstance()["Parse"][ParseEnvironment]["DotnetKey"]);


            base.Awake ();
            MonoBehaviourSingleton<TransactionManager>.instance.Initialize ();
        }
    }

    public void Start()
    {
        // SPINS UP OUR MAIN THREAD COMPONENT BEFORE DOTNET NEEDS IT...
        // ONLY NEEDED ONCE PER SESSION...
        DontDestroyOnLoad (Loom.Current.GetComponent<Loom>());

		// The dialog is optional. When set, it is marked as running in the admin scene.
		if(adminDialog)
		{
			adminDialog.isAdminScene = true;
		}
    }
}
