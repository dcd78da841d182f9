/// <summary>
/// Connects the game to its Parse backend when the component wakes, reading everything from
/// ConfigManager, which must already be initialized or nothing connects. Only a non-empty
/// environment name goes further: it sets the application id, that environment's dotnet key and the
/// server, which is the fixed localhost address when useLocalServer is set or else the config's
/// ServerUrl. The inherited Awake runs only after those fields are filled. After it runs, the ready
/// flag is set and copied to ConfigManager.ParseInitialized.
/// </summary>
public class GameConfigInitializer : Parse.ParseInitializeBehaviour
{
    private const string LOCALHOST_URL = "http://localhost:1337/parse/";

    private bool m_initialized = false;
    public bool initialized { get { return m_initialized; } }

    public string ParseEnvironment = "LOADED FROM CONFIG";

    public override void Awake()
    {
        if(ConfigManager.GetInstance().initialized)
        {
            ParseEnvironment = (string)ConfigManager.GetInstance()["Parse"]["Environment"];

            if(!string.IsNullOrEmpty(ParseEnvironment))
            {
                RemoteConnectionStart();
            }
        }
        else
        {
            UnityEngine.Debug.LogError("Config not initialized to boot.");
        }
    }

    private void RemoteConnectionStart()
    {
        applicationID = ApplicationIdStrategy.instance.GetId();
        dotnetKey = (string)ConfigManager.GetInstance()["Parse"][ParseEnvironment]["DotnetKey"];

        if(ConfigManager.GetInstance().useLocalServer)
        {
            server = LOCALHOST_URL;
        }
        else
        {
            server = (string)ConfigManager.GetInstance()["ServerUrl"];
            if(server == null)
            {
                UnityEngine.Debug.LogError("FATAL SERVER CONFIGURATION: There is no ServerUrl in the config file.");
            }
        }

        UnityEngine.Debug.Log("Server connection: " + server);
        UnityEngine.Debug.Log("Parse App Id: " + applicationID);

        InitializeParse();
    }

    private void InitializeParse()
    {
        base.Awake();
        m_initialized = true;
        ConfigManager.GetInstance().ParseInitialized = m_initialized;
    }
}
