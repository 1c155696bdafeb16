/*
 * Starts one Mirror network role for the current scene and handles the messages that role needs.
 * Start takes the port from the test settings and the command-line arguments, then does one of
 * three things: it shows a connect form, starts a headless server (on game-world scenes it first
 * fires a PlayFab login without waiting for the result), or starts a client straight away. Each
 * client that connects sends a CreateCharacterMessage built from its PlayFab account. The server
 * spawns that client's player and, on game-world scenes, sends back the zipped world map, which
 * only non-host clients load. Chat, talk and voice messages are relayed through handlers
 * registered in OnStartServer and OnClientConnect.
 */
using System;
using System.Collections;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mirror.SimpleWeb;
using FrostweepGames.VoicePro;
using FrostweepGames.VoicePro.NetworkProviders.Mirror;
using PlayFab;
using PlayFab.ClientModels;
using SK.Utilities;
using TMPro;

/// <summary>
/// Start compares only Gameserver and Editor. Any type other than Gameserver turns off WSS on the
/// client transport, and Editor can also set the test-host flag.
/// </summary>
public enum ClientType {
    Gameserver,
    Worldserver,
    Editor
}


public class GameManager : NetworkManager {
    /// <summary>
    /// Assigned in Awake, so it is null before any GameManager has awoken, and the last one to wake
    /// replaces earlier ones.
    /// </summary>
    public static GameManager getInstance;

    [SerializeField] private GameObject prefab;
    [SerializeField] private Transform[] spawnPositions;
    [SerializeField] private SimpleWebTransport wbTransport;
    [SerializeField] private GameObject ui;
    [SerializeField] private Button connectButton;
    [SerializeField] private TMP_InputField urlInput, portInput;
    
    /// <summary>
    /// Start overwrites this default with the test port and then the command-line port, and appends
    /// the final value to localServerUrl.
    /// </summary>
    ushort port = 8080;

    string localServerUrl = "ws://127.0.0.1";
    string serverUrl = "wss://multiplayer.game.example/";

    bool testLocal = false;
    bool testAsHost = false;

    [SerializeField] private string serverUsername = "SERVER_USERNAME", serverPassword = "SERVER_PASSWORD";

    private void Awake() {
        getInstance = this;
    }

    [SerializeField] private bool useUI = true;

    /// <summary>
    /// Unity reports a Null graphics device in batch-mode builds, so this is true when the process
    /// runs without rendering.
    /// </summary>
    public bool isHeadless {
        get => SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null;
    }
    /// <summary>
    /// Only the two world scenes count as game servers. Every other scene uses the fixed
    /// spawnPositions and never builds or sends a map.
    /// </summary>
    public bool isGameServer {
        get => SceneManager.GetActiveScene().name == "EmptyWorld" || SceneManager.GetActiveScene().name == "World";
    }

    public override void Start() {
        if (TestAssistant.getInstance && TestAssistant.getInstance.isTest) {
            var clientType = TestAssistant.getInstance.getClientType;
            if (clientType != ClientType.Gameserver) {
                wbTransport.clientUseWss = false;
            }
            wbTransport.port = TestAssistant.getInstance.port;
            // 왼만하면 두개를 편하게 테스트
            port = isGameServer ? TestAssistant.getInstance.gamePort : TestAssistant.getInstance.port;
            testLocal = true;
            if (clientType == ClientType.Editor && TestAssistant.getInstance.editorIsHost) testAsHost = true;
        }
        // The command-line port replaces only this field and the local URL. wbTransport.port keeps
        // whatever the test settings gave it.
        if (ArgumentReader.getInstance) port = ArgumentReader.getInstance.port;
        localServerUrl += ":" + port + "/";
        // With testAsHost set, the form is skipped and the final else starts a client directly.
        if (!isHeadless && !testAsHost && isGameServer && useUI && ui) {
            // client
            ui.SetActive(true);
            connectButton.onClick.AddListener(() => {
                string url = urlInput.text;
                string portText = portInput.text;
                // Both fields are cleared before validation, so bad input just empties the form,
                // leaves it visible and connects nothing.
                urlInput.text = portInput.text = "";
                // This port is a new local variable that hides the field. The parsed value goes
                // only to the transport.
                if (string.IsNullOrEmpty(url) || !ushort.TryParse(portText, out ushort port)) return;
                Debug.Log("url: " + url + ", port: " + port);
                wbTransport.port = port;
                // The Uri constructor throws on a malformed address, which leaves the form shown.
                StartClient(new Uri(url));
                ui.SetActive(false);
            });
        } else if (isHeadless) {
            // server
            
            if (isGameServer) {
                try {
                    LoginWithPlayFabRequest loginRequest = new LoginWithPlayFabRequest {
                        Username = serverUsername,
                        Password = serverPassword
                    };
                    PlayFabClientAPI.LoginWithPlayFab(loginRequest, result => {
                        Debug.Log("Logged in");
                    }, error => {
                        Debug.Log("Error on login: " + error.GenerateErrorReport());
                    });
                } catch (Exception e) {
                    Debug.Log(e.Message);
                }
            }
            Debug.Log("launching server on port: " + wbTransport.port + " uri: " + wbTransport.ServerUri());
            StartServer();
        } else {
            Debug.Log("making client");
            StartClient(new Uri(testLocal ? localServerUrl : serverUrl));
        }
    }


    public override void OnStartServer()
    {
        base.OnStartServer();
        NetworkServer.RegisterHandler<CreateCharacterMessage>(OnCreateCharacter);
        NetworkServer.RegisterHandler<ChatMessage>(OnChatMessage);
        NetworkServer.RegisterHandler<TalkMessage>(OnTalkMessage);
        NetworkServer.RegisterHandler<FrostweepGames.VoicePro.NetworkProviders.Mirror.TransportVoiceMessage>(OnTransportVoiceMessage);
        if (isGameServer) {
            // Runs as a coroutine because WorldBuilder may not exist yet when the server starts.
            StartCoroutine(buildServer());
        }
    }
    IEnumerator buildServer() {
        // Polls once per frame and generates the forest exactly once, as soon as the builder
        // exists.
        while (!WorldBuilder.getInstance) {
            Debug.Log("World builder is null");
            yield return null;
        }
        WorldBuilder.getInstance.generateForest();
    }
    public override void OnStopServer()
    {
        base.OnStopServer();
        NetworkServer.UnregisterHandler<CreateCharacterMessage>();
        NetworkServer.UnregisterHandler<ChatMessage>();
        NetworkServer.UnregisterHandler<TalkMessage>();
        NetworkServer.UnregisterHandler<TransportVoiceMessage>();
    }
    

    public override void OnStopClient()
    {
        base.OnStopClient();
        NetworkClient.UnregisterHandler<ChatMessage>();
        NetworkClient.UnregisterHandler<MapMessage>();
        NetworkClient.UnregisterHandler<TalkMessage>();
    }

    #region Chat
    public void OnChatMessage(NetworkConnectionToClient conn, ChatMessage msg)
    {
        // A message from a connection with no spawned player is dropped. The sender name is always
        // replaced with the player's displayName.
        if (!conn.identity) return;
        msg.userName = conn.identity.GetComponent<Player>().displayName;
        NetworkServer.SendToAll(msg);
    }

    public void OnTalkMessage(NetworkConnectionToClient conn, TalkMessage msg)
    {
        if (conn.identity)
        {
            msg.player = conn.identity.GetComponent<Player>();
            NetworkServer.SendToAll(msg);
        }
    }
    #endregion

    #region Voice
    private void OnTransportVoiceMessage(NetworkConnection connection, FrostweepGames.VoicePro.NetworkProviders.Mirror.TransportVoiceMessage message)
    {
        // Voice packets are relayed unchanged, and only to connections marked ready.
        NetworkServer.SendToReady(message);
    }
    #endregion

    public override void OnServerConnect(NetworkConnectionToClient conn)
    {
        base.OnServerConnect(conn);
        Debug.Log("new client connected: " + conn.address);
    }
    private void OnServerActive()
    {
        Debug.Log("Server Started From Agent Activation");
    }


    // Client
    public override void OnClientConnect()
    {
        base.OnClientConnect();
        Debug.Log("Connected to server: " + NetworkClient.isConnected);
        // ChatManager and VoiceManager instances must already exist at this point, because their
        // methods are bound here as the handlers.
        NetworkClient.RegisterHandler<ChatMessage>(ChatManager.Instance.SetChatMessage);
        NetworkClient.RegisterHandler<TalkMessage>(VoiceManager.Instance.SetTalkMessage);
        NetworkClient.RegisterHandler<MapMessage>(OnMapMessage);
        
        // If the account lookup fails, the error is logged and no character is requested, so the
        // client stays connected without a player.
        PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest(), (GetAccountInfoResult result) => {
            CreateCharacterMessage characterMessage = new CreateCharacterMessage {
                playfabId = result.AccountInfo.PlayFabId,
                username = result.AccountInfo.Username,
                inventory = new int[5]
            };
            NetworkClient.Send(characterMessage);
        }, (PlayFabError error) => {
            UnityEngine.Debug.LogError(error.GenerateErrorReport());
        });
    }
    private void OnCreateCharacter(NetworkConnectionToClient conn, CreateCharacterMessage msg) {
        // A connection that already owns a player is ignored, so repeated requests never spawn a
        // second character.
        if (conn.identity) return;
        // Random.Range with ints excludes the maximum, so the index is always between 0 and
        // spawnPositions.Length - 1.
        GameObject player = Instantiate(prefab, isGameServer ? WorldBuilder.getInstance.currentBiome.getRandomPosition() : spawnPositions[UnityEngine.Random.Range(0, spawnPositions.Length)].position, Quaternion.identity);
        NetworkServer.AddPlayerForConnection(conn, player);
        Player component = player.GetComponent<Player>();
        component.Init(msg.playfabId, msg.username);
        // Init sets the data on the server copy, and RpcInit repeats it on the clients.
        component.RpcInit(msg.playfabId, msg.username);
        
        if (isGameServer) {
            string mapJSON = WorldBuilder.getInstance.currentBiome.GetMapJSON();
            
            // The map JSON is compressed before sending and is sent only to the joining
            // connection.
            byte[] mapArr = Utils.Zip(mapJSON);
            conn.Send(new MapMessage { mapArr = mapArr });
        }
    }

    private void OnMapMessage(MapMessage msg) {
        string mapJson = Utils.Unzip(msg.mapArr);
        if (isGameServer) {
            // A host already holds the generated world, so only a pure client loads the received
            // map.
            if (NetworkClient.active && !NetworkServer.active) {
                WorldBuilder.getInstance.LoadBiomeData(mapJson);
            }
        }
    }
    /// <summary>
    /// When this instance is also the host, the server is stopped after the client.
    /// </summary>
    public void DestroyClient() {
        StopClient();
        if (NetworkServer.active) StopServer();
    }
}
