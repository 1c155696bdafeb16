using UnityEngine;

/// <summary>
/// Local test settings read by GameManager; an editor that is its own host starts the server here.
/// </summary>
public class TestAssistant : MonoBehaviour
{
    public static TestAssistant getInstance;
    public bool isTest;
    [SerializeField] private ClientType clientType;
    public ClientType getClientType => clientType;
    public ushort port = 7777, gamePort = 7778;
    public bool editorIsHost;

    void Awake()
    {
        getInstance = this;
    }

    void Start()
    {
        if (isTest && clientType == ClientType.Editor && editorIsHost && SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.Null)
            GameManager.getInstance.StartServer();
    }
}
