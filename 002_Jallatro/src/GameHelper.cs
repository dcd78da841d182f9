using UnityEngine;
using Jallatro.Data.Models;

public class GameHelper
{
	#region Singleton
	private static readonly GameHelper _instance;
	
	//Private constructor
	private GameHelper()
	{ }
	
	//Static constructor
	static GameHelper()
	{
		_instance = new GameHelper();
	}
	
	//Singleton instance
	public static GameHelper Instance { get { return _instance; } }
	#endregion

    public void Init()
    {
    }
	
	public static GameObject GetGameManager()
	{
		return GameObject.FindGameObjectWithTag("game_manager");
	}

	/*
	Returns the SceneController currently in use
	*/
	public static BaseSceneController GetSceneController()
	{
		BaseSceneController controller = null;
		
		//Get the game manager off the scene and get the BaseSceneController off of it (should be the only one)
		GameObject gameManager = GetGameManager();
		
		if(gameManager != null)
		{
			controller = (BaseSceneController)gameManager.GetComponent<BaseSceneController>();
		}
		
		return controller;
	}

	/*
	Returns a component on the game manager
	*/
	public static T GetGameManagerComponent<T>() where T : UnityEngine.Component
	{
		T component = null;
		
		//Get the game manager off the scene and get the component off of it (should be the only one)
		GameObject gameManager = GetGameManager();
		
		if(gameManager != null)
		{
			component = gameManager.GetComponent<T>();
		}
		
		return component;
	}
	
	/*
	Gets the city's actual GameObject, containing all of its items
	*/
	public static GameObject GetCityGameObject()
	{
		return GameObject.FindGameObjectWithTag("user_city");
	}
	
	/*
	Gets the keep's GameObject, falling back to a lookup by name when it is untagged
	*/
	public static GameObject GetKeep()
	{
		GameObject keep = GameObject.FindGameObjectWithTag("keep");
		
		if (keep == null)
		    keep = GameObject.Find("keep");
		    
		return keep;
	}

	/*
	Tells us if we're in the city
	*/
	public static bool IsCity()
	{
		return (GetGameManagerComponent<UserCitySceneController>() != null);
	}
	
	/*
	Returns the current Hero object
	*/
	public static GameObject FindHero()
	{
		if (SwapHero.instance)
		{
			return SwapHero.instance.currentHero ;
		}
		else
			return null;
	}
	
	/*
	Tells us if we're in design mode
	*/
	public static bool IsDesignMode()
	{
		bool mode = false;
		UserCitySceneController controller = GetSceneController() as UserCitySceneController;
		
		if (controller != null)
		{
		    mode = controller.isDesignMode;
		}
		
		return mode;
	}

	/*
	Generates a random string (not guaranteed to never be unique but as close as possible) that will be used as a local ID across all objects in the game
	*/
	public static string GenerateUID()
	{
		System.Random rand = new System.Random(System.Guid.NewGuid().GetHashCode());
	  
		System.TimeSpan diff = System.DateTime.UtcNow - System.DateTime.MinValue;
		double seconds = diff.TotalSeconds;

		//Make an ID based on language, device, seconds, and a random number (not guaranteed to be unique but pretty unique nonetheless)
		string id = string.Format("{0:X}", Application.systemLanguage.ToString().GetHashCode()) + "-" + string.Format("{0:X}", SystemInfo.deviceType.ToString().GetHashCode()) + "-" + string.Format("{0:X}", System.Convert.ToInt64(seconds)) + "-" + string.Format("{0:X}", rand.Next(1000000000));
		return id;
	}
}
