// Stand-in for the networking library (Mirror), in-process only, like its host mode: a client
// connects on the next frame to a server started in this process, else the connection is refused.
// Messages go straight to the handler registered for their type; [Command] and [ClientRpc] are plain
// attributes, so a Cmd method runs its Rpc in this process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage { }

    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }

    public class NetworkIdentity : MonoBehaviour { }

    public class NetworkBehaviour : MonoBehaviour { }

    public class NetworkConnection
    {
        public NetworkIdentity identity;
        public string address = "localhost";
        /// <summary>
        /// Every connection hands the message to the single in-process client, whichever connection
        /// it is sent on; Mirror delivers it only to that connection's client.
        /// </summary>
        public void Send<T>(T message) where T : struct, NetworkMessage => NetworkClient.Receive(message);
    }

    public class NetworkConnectionToClient : NetworkConnection { }

    public static class NetworkServer
    {
        static readonly Dictionary<Type, Delegate> handlers = new();
        internal static readonly List<NetworkConnectionToClient> connections = new();
        public static bool active;

        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler) where T : struct, NetworkMessage => handlers[typeof(T)] = handler;
        public static void UnregisterHandler<T>() where T : struct, NetworkMessage => handlers.Remove(typeof(T));

        internal static void Receive<T>(NetworkConnectionToClient conn, T message) where T : struct, NetworkMessage
        {
            if (handlers.TryGetValue(typeof(T), out var h)) ((Action<NetworkConnectionToClient, T>)h)(conn, message);
            else Debug.LogWarning("Server: no handler for " + typeof(T).Name);
        }

        public static void SendToAll<T>(T message) where T : struct, NetworkMessage { foreach (var c in connections.ToArray()) c.Send(message); }
        /// <summary>
        /// Connections that are not ready get the message too, whereas Mirror's SendToReady skips
        /// them.
        /// </summary>
        public static void SendToReady<T>(T message) where T : struct, NetworkMessage => SendToAll(message);

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            // Only records the identity and returns true; Mirror also spawns the player object on
            // the clients and fails when it has no NetworkIdentity.
            conn.identity = player.GetComponent<NetworkIdentity>();
            if (conn == NetworkClient.connection) NetworkClient.localPlayer = conn.identity;
            return true;
        }

        internal static void Reset()
        {
            active = false;
            handlers.Clear();
            connections.Clear();
            NetworkClient.Reset();
        }
    }

    public static class NetworkClient
    {
        static readonly Dictionary<Type, Delegate> handlers = new();
        public static bool active { get; internal set; }
        public static bool isConnected { get; internal set; }
        public static NetworkConnectionToClient connection { get; internal set; }
        public static NetworkIdentity localPlayer { get; internal set; }

        public static void RegisterHandler<T>(Action<T> handler) where T : struct, NetworkMessage => handlers[typeof(T)] = handler;
        public static void UnregisterHandler<T>() where T : struct, NetworkMessage => handlers.Remove(typeof(T));

        public static void Send<T>(T message) where T : struct, NetworkMessage
        {
            // Drops the message silently when not connected, where Mirror logs an error.
            if (isConnected) NetworkServer.Receive(connection, message);
        }

        internal static void Receive<T>(T message) where T : struct, NetworkMessage
        {
            if (handlers.TryGetValue(typeof(T), out var h)) ((Action<T>)h)(message);
        }

        internal static void Reset()
        {
            active = isConnected = false;
            connection = null;
            localPlayer = null;
            handlers.Clear();
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public virtual void Start() { }
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }
        public virtual void OnServerConnect(NetworkConnectionToClient conn) { }
        public virtual void OnClientConnect() { }

        public void StartServer()
        {
            NetworkServer.active = true;
            OnStartServer();
        }

        public void StopServer()
        {
            OnStopServer();
            NetworkServer.active = false;
            NetworkServer.connections.Clear();
        }

        public void StartClient(Uri uri)
        {
            NetworkClient.active = true;
            StartCoroutine(Connect(uri));
        }

        IEnumerator Connect(Uri uri)
        {
            yield return null;
            if (!NetworkServer.active)
            {
                Debug.Log("Connection refused: no server at " + uri);
                StopClient();
                yield break;
            }
            var conn = new NetworkConnectionToClient();
            NetworkServer.connections.Add(conn);
            NetworkClient.connection = conn;
            NetworkClient.isConnected = true;
            OnServerConnect(conn);
            OnClientConnect();
        }

        public void StopClient()
        {
            NetworkClient.Reset();
            OnStopClient();
        }
    }
}

namespace Mirror.SimpleWeb
{
    public class SimpleWebTransport : MonoBehaviour
    {
        public ushort port = 7777;
        public bool clientUseWss;
        public Uri ServerUri() => new UriBuilder("ws", Dns.GetHostName(), port).Uri;
    }
}
