/*
 * Plain stand-in for Netcode for GameObjects: host, server and client roles in one process, with
 * remote machines simulated by calls from the host program (a remote client that asks to join
 * or leaves, a remote host that a client connects to). An RPC is a plain call, run once here,
 * except one that a client sends to a server that is not in this process: that one is printed, not
 * run, and a NotMe one, which skips the peer that calls it (Netcode rewrites RPC methods when it
 * builds; here they are patched when a peer starts).
 * Nothing goes over a network.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Unity.Netcode
{
    public enum SendTo { Owner, NotOwner, Server, NotServer, Me, NotMe, Everyone, ClientsAndHost }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public SendTo SendTo { get; }
        public bool RequireOwnership { get; set; }
        public RpcAttribute(SendTo sendTo) { SendTo = sendTo; }
    }

    public struct RpcReceiveParams { public ulong SenderClientId; }
    public struct RpcParams { public RpcReceiveParams Receive; }

    public interface IReaderWriter
    {
        void SerializeValue<T>(ref T value);
    }

    public class BufferSerializer<T> where T : IReaderWriter
    {
        private T _readerWriter;
        public BufferSerializer(T readerWriter) { _readerWriter = readerWriter; }
        public void SerializeValue<V>(ref V value) => _readerWriter.SerializeValue(ref value);
    }

    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public class NetworkVariable<T>
    {
        public T Value { get; set; }
        public NetworkVariable(T value = default) { Value = value; }
    }

    public class NetworkClient
    {
        public ulong ClientId { get; internal set; }
    }

    [Serializable]
    public class NetworkConfig
    {
        public byte[] ConnectionData = new byte[0];
        public GameObject PlayerPrefab;
    }

    public enum SceneEventProgressStatus { Started, ServerOnlyAction }

    public class NetworkSceneManager
    {
        /// <summary>Only the server loads for everyone; spawned objects that are not the scene's stay.</summary>
        public SceneEventProgressStatus LoadScene(string sceneName, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            if (!NetworkManager.Singleton.IsServer) return SceneEventProgressStatus.ServerOnlyAction;
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, mode);
            return SceneEventProgressStatus.Started;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        public class ConnectionApprovalRequest
        {
            public byte[] Payload;
            public ulong ClientNetworkId;
        }

        public class ConnectionApprovalResponse
        {
            public bool Approved;
            public bool CreatePlayerObject;
            public string Reason;
        }

        public NetworkConfig NetworkConfig = new();
        public Action<ConnectionApprovalRequest, ConnectionApprovalResponse> ConnectionApprovalCallback;
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;
        public event Action<bool> OnServerStopped;

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening => IsServer || IsClient;
        public const ulong ServerClientId = 0;
        public ulong LocalClientId { get; private set; }
        public string DisconnectReason { get; private set; }
        public NetworkSceneManager SceneManager { get; } = new();

        private readonly List<NetworkClient> _clients = new();
        public IReadOnlyList<NetworkClient> ConnectedClientsList => _clients;
        public IReadOnlyList<ulong> ConnectedClientsIds => _clients.Select(c => c.ClientId).ToList();
        internal readonly List<NetworkObject> _spawned = new();
        private ulong _nextClientId = 1;

        /// <summary>Stand-in for a remote host: a client started at this address connects to it, and it loads this scene for the client.</summary>
        public string RemoteHostAddress { get; set; }
        public string RemoteHostScene { get; set; }
        /// <summary>Whether that remote host's approval creates the player object of a client that joins it (the player prefab, owned here).</summary>
        public bool RemoteHostCreatesPlayer { get; set; }

        private void Awake()
        {
            Singleton = this;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += SpawnSceneObjects;
        }

        private void OnDestroy()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= SpawnSceneObjects;
            if (Singleton == this) Singleton = null;
        }

        // In-scene network objects are spawned by the scene load on every listening peer.
        private void SpawnSceneObjects(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            if (!IsListening) return;
            foreach (NetworkObject obj in Engine.Live.ToList().SelectMany(g => g.GetComponents<NetworkObject>()).Where(o => !o.IsSpawned && !_spawned.Contains(o)))
            {
                obj._inScene = true;
                obj.SpawnInternal(0, false, true);
            }
        }

        public bool StartServer()
        {
            if (IsListening) return false;
            PatchRpcs();
            DisconnectReason = null;
            IsServer = true;
            LocalClientId = 0;
            return true;
        }

        public bool StartHost()
        {
            if (!StartServer()) return false;
            IsClient = true;
            if (Approve(ServerClientId, NetworkConfig.ConnectionData, out string reason)) return true;
            DisconnectReason = reason;
            Shutdown();
            return false;
        }

        /// <summary>Connects only to the stand-in remote host declared at the transport's address; else fails with a reason.</summary>
        public bool StartClient()
        {
            if (IsListening) return false;
            PatchRpcs();
            DisconnectReason = null;
            IsClient = true;
            LocalClientId = _nextClientId++;
            string address = GetComponent<Unity.Netcode.Transports.UTP.UnityTransport>()?.ConnectionData.Address;
            if (RemoteHostAddress == null || address != RemoteHostAddress)
            {
                DisconnectReason = $"Failed to connect to server at {address}.";
                Shutdown();
                return true;
            }
            _clients.Add(new NetworkClient { ClientId = LocalClientId });
            OnClientConnectedCallback?.Invoke(LocalClientId);
            if (RemoteHostScene != null) UnityEngine.SceneManagement.SceneManager.LoadScene(RemoteHostScene);
            if (RemoteHostCreatesPlayer && NetworkConfig.PlayerPrefab != null) // once the scene is loaded
                Engine.AtEndOfFrame(() => Instantiate(NetworkConfig.PlayerPrefab).GetComponent<NetworkObject>().SpawnAsPlayerObject(LocalClientId));
            return true;
        }

        private static Harmony _rpcPatches;

        private static void PatchRpcs()
        {
            if (_rpcPatches != null) return;
            _rpcPatches = new Harmony("stand-in.rpc");
            HarmonyMethod toServer = new(typeof(NetworkManager).GetMethod(nameof(SendToServer), BindingFlags.Static | BindingFlags.NonPublic));
            HarmonyMethod notMe = new(typeof(NetworkManager).GetMethod(nameof(SkipCaller), BindingFlags.Static | BindingFlags.NonPublic));
            foreach (Type type in AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "UnityStandIn")).SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(NetworkBehaviour))))
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    switch (method.GetCustomAttribute<RpcAttribute>()?.SendTo)
                    {
                        case SendTo.Server: _rpcPatches.Patch(method, toServer); break;
                        case SendTo.NotMe: _rpcPatches.Patch(method, notMe); break;
                    }
        }

        // The other peers that a NotMe RPC reaches are not in this process.
        private static bool SkipCaller() => false;

        private static bool SendToServer(NetworkBehaviour __instance, object[] __args, MethodBase __originalMethod)
        {
            if (__instance.IsServer) return true;
            string sent = $"to the server: {__instance.GetType().Name}.{__originalMethod.Name}({string.Join(", ", __args)})";
            if (sent != _lastSent) Console.WriteLine(sent); // a call repeated every frame is printed once
            _lastSent = sent;
            return false;
        }

        private static string _lastSent;

        /// <summary>Stand-in for a remote host that disconnects this client with a reason.</summary>
        public void DisconnectedByRemoteHost(string reason)
        {
            if (!IsClient || IsServer) return;
            DisconnectReason = reason;
            Shutdown();
        }

        /// <summary>Stand-in for a remote machine that asks this server to join with a payload; false with the reason if refused.</summary>
        public bool RemoteJoin(byte[] payload, out ulong clientId, out string reason)
        {
            clientId = _nextClientId++;
            reason = "No server is running.";
            return IsServer && Approve(clientId, payload, out reason);
        }

        /// <summary>Stand-in for a remote client that leaves.</summary>
        public void RemoteLeave(ulong clientId)
        {
            if (IsServer && clientId != LocalClientId) Disconnect(clientId);
        }

        private bool Approve(ulong clientId, byte[] payload, out string reason)
        {
            ConnectionApprovalResponse response = new() { Approved = ConnectionApprovalCallback == null };
            ConnectionApprovalCallback?.Invoke(new ConnectionApprovalRequest { Payload = payload, ClientNetworkId = clientId }, response);
            reason = response.Reason;
            if (!response.Approved) return false;
            NetworkClient client = new() { ClientId = clientId };
            _clients.Add(client);
            if (response.CreatePlayerObject && NetworkConfig.PlayerPrefab != null)
                Instantiate(NetworkConfig.PlayerPrefab).GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId);
            OnClientConnectedCallback?.Invoke(clientId);
            return true;
        }

        public void DisconnectClient(ulong clientId, string reason)
        {
            if (!IsServer || clientId == LocalClientId || !_clients.Any(c => c.ClientId == clientId)) return;
            Console.WriteLine($"client {clientId} disconnected: {reason}");
            Disconnect(clientId);
        }

        private void Disconnect(ulong clientId)
        {
            if (_clients.RemoveAll(c => c.ClientId == clientId) == 0) return;
            foreach (NetworkObject obj in _spawned.Where(o => o.IsPlayerObject && o.OwnerClientId == clientId).ToList())
                obj.Despawn();
            OnClientDisconnectCallback?.Invoke(clientId);
        }

        /// <summary>Despawns everything, destroying what was spawned at run time, then tells the local peer.</summary>
        public void Shutdown()
        {
            if (!IsListening) return;
            bool wasServer = IsServer, wasHost = IsHost, wasClient = IsClient;
            foreach (NetworkObject obj in _spawned.ToList())
                obj.Despawn(!obj._inScene);
            _clients.Clear();
            IsServer = IsClient = false;
            if (wasClient) OnClientDisconnectCallback?.Invoke(LocalClientId);
            if (wasServer) OnServerStopped?.Invoke(wasHost);
        }
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool IsPlayerObject { get; private set; }
        [NonSerialized] internal bool _inScene;

        public void Spawn(bool destroyWithScene = false) => SpawnInternal(0, false, destroyWithScene);

        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) => SpawnInternal(clientId, true, destroyWithScene);

        internal void SpawnInternal(ulong owner, bool player, bool destroyWithScene)
        {
            NetworkManager manager = NetworkManager.Singleton;
            if (IsSpawned || manager == null || !manager.IsListening) return;
            OwnerClientId = owner;
            IsPlayerObject = player;
            IsSpawned = true;
            manager._spawned.Add(this);
            if (!destroyWithScene && !_inScene) transform.root.gameObject._keep = true;
            foreach (NetworkBehaviour behaviour in GetComponentsInChildren<NetworkBehaviour>(true).Where(b => b.NetworkObject == this))
                behaviour.OnSpawned(manager, owner);
        }

        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned) return;
            IsSpawned = false;
            NetworkManager.Singleton?._spawned.Remove(this);
            if (destroy) Destroy(gameObject);
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        // The roles are taken when the object spawns, as the peer saw them then.
        [NonSerialized] private bool _isServer, _isClient, _isHost, _isOwner;

        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : 0;
        public bool IsServer => _isServer;
        public bool IsClient => _isClient;
        public bool IsHost => _isHost;
        public bool IsOwner => _isOwner;
        public bool IsLocalPlayer => _isClient && _isOwner && NetworkObject?.IsPlayerObject == true;

        internal void OnSpawned(NetworkManager manager, ulong owner)
        {
            _isServer = manager.IsServer;
            _isClient = manager.IsClient;
            _isHost = manager.IsHost;
            _isOwner = owner == manager.LocalClientId;
        }
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        [Serializable]
        public struct ConnectionAddressData
        {
            public string Address;
        }

        public ConnectionAddressData ConnectionData = new() { Address = "127.0.0.1" };
    }
}
