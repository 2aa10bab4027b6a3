/*
 * Runs the main menu. The player's name is stored as the NetworkManager connection payload, and a
 * typed join code is formatted into hex pairs and turned into the transport address. Buttons start
 * a client, host, dedicated server or tutorial. Static approval and disconnect handlers,
 * registered once per run, check names and the player limit on the server and fill
 * PlayerName.Names, which LobbyManager reads. Disconnects send a peer back to this scene, where
 * Start restores the name, the last join code and any name-error highlight.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;
using static RoundManager;

public class MenuManager : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField _joinCodeInput;

    [SerializeField]
    private bool _joinCodeDirty = false;

    [SerializeField]
    private TMP_Text _errorOutput;

    [SerializeField]
    private TMP_InputField _nameInput;

    [SerializeField]
    private string _hostedScene;

    [SerializeField]
    private string _tutorialScene;

    private const string MainMenuScene = "MainMenu";

    /// <summary>
    /// Static so that reloading the menu scene does not add the handlers again; the handlers are
    /// static methods and do not use this instance.
    /// </summary>
    private static bool _hasSubscribed;

    void Start()
    {
        //subscribe the static network callbacks only once
        if (!_hasSubscribed)
        {
            _hasSubscribed = true;
            NetworkManager.Singleton.ConnectionApprovalCallback += OnConnected;
            NetworkManager.Singleton.OnClientDisconnectCallback += OnDisconnected;
            NetworkManager.Singleton.OnServerStopped += OnShutDown;
        }

        // Rebuilds the name field from the payload, one byte per char. The loop runs while i <=
        // 20, so at most 21 characters come back, the same cap the approval handler uses.
        byte[] data = NetworkManager.Singleton.NetworkConfig.ConnectionData;
        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < data.Length && i <= 20; i++)
        {
            builder.Append((char)data[i]);
        }
        _nameInput.text = builder.ToString();

        if (JoinCode.Joined != null)
            _joinCodeInput.text = JoinCode.Joined;

        // Marks the name field when the last disconnect was a name rejection from OnConnected.
        if (NetworkManager.Singleton.DisconnectReason == "No name was sent." || NetworkManager.Singleton.DisconnectReason == "This name is already taken, try something more creative!")
            _nameInput.GetComponent<UnityEngine.UI.Image>().color = Color.black;
    }

    public void OnEnterName(string newName)
    {
        if (string.IsNullOrEmpty(newName))
        {
            NetworkManager.Singleton.NetworkConfig.ConnectionData = new byte[0];
            return;
        }

        // Each char is cast to one byte, and OnConnected and Start cast them back the same way.
        NetworkManager.Singleton.NetworkConfig.ConnectionData = newName.ToCharArray().Select(delegate (char x) { return (byte)x; }).ToArray();
    }

    public void OnEnterJoinCode()
    {
        _joinCodeDirty = true;
    }

    private void Update()
    {
        if (_joinCodeDirty)
        {
            // Uppercases the text, drops anything that is not a hex digit, and puts a hyphen after
            // every pair that has more text after it. Typing 'ab12cd' gives 'AB-12-CD', and eight
            // digits give the 11-character form OnSubmitJoinCode expects.
            _joinCodeInput.text = Regex.Replace(Regex.Replace(_joinCodeInput.text.ToUpper(), "[^A-F0-9]+", ""), ".{2}(?=.)", "$0-");
            // Keeps the caret at the end after the text is rewritten.
            _joinCodeInput.MoveTextEnd(false);
        }
        _joinCodeDirty = false;

        if (!string.IsNullOrEmpty(NetworkManager.Singleton.DisconnectReason))
            _errorOutput.text = NetworkManager.Singleton.DisconnectReason;
    }

    public void OnSubmitJoinCode()
    {
        //get ready to join
        NetworkManager.Singleton.Shutdown();

        // Only the full 11-character form with four pairs is used, and anything else is ignored
        // after the shutdown. Each pair is read as a hex byte and written in decimal, so 'FF'
        // becomes 255, and the four numbers are joined with dots to form the address.
        if (_joinCodeInput.text.Length == 11)
        {
            string[] hexCodePieces = _joinCodeInput.text.Split('-');

            NetworkManager.Singleton.GetComponent<UnityTransport>().ConnectionData.Address = string.Join('.', hexCodePieces.Select(delegate (string codePiece) { return Convert.ToByte(codePiece, 16).ToString(); }));

            NetworkManager.Singleton.StartClient();
            
            // Kept in a static so Start can put it back after the menu reloads.
            JoinCode.Joined = _joinCodeInput.text;
        }
    }

    public void OnStartHosting()
    {
        // An empty payload means no name was entered, so the field is flagged instead of hosting.
        if (NetworkManager.Singleton.NetworkConfig.ConnectionData.Length == 0)
        {
            _nameInput.GetComponent<UnityEngine.UI.Image>().color = Color.black;
            return;
        }

        // Cleared so names from an earlier session do not count as duplicates in OnConnected.
        PlayerName.Names.Clear();
        NetworkManager.Singleton.Shutdown();
        NetworkManager.Singleton.StartHost();
        NetworkManager.Singleton.SceneManager.LoadScene(_hostedScene, LoadSceneMode.Single);
    }

    public void OnStartTutorial()
    {
        PlayerName.Names.Clear();
        NetworkManager.Singleton.Shutdown();
        NetworkManager.Singleton.StartHost();
        NetworkManager.Singleton.SceneManager.LoadScene(_tutorialScene, LoadSceneMode.Single);
    }

    /// <summary>
    /// Runs without a local client, which is the case where LobbyManager shows the server settings.
    /// </summary>
    public void OnStartServer()
    {
        PlayerName.Names.Clear();
        NetworkManager.Singleton.Shutdown();
        NetworkManager.Singleton.StartServer();
        NetworkManager.Singleton.SceneManager.LoadScene(_hostedScene, LoadSceneMode.Single);
    }

    /// <summary>
    /// Server-side approval for each connection request. A player object is created only while
    /// RoundActive is set. A request is refused if it has no payload (the host's own needs none, as
    /// the tutorial starts before any name is entered), if six or more clients are already
    /// connected, or if its name (first 21 characters) is already held. Otherwise the name is
    /// stored under the new client id.
    /// </summary>
    private static void OnConnected(NetworkManager.ConnectionApprovalRequest request, NetworkManager.ConnectionApprovalResponse response)
    {
        if (request.Payload.Length > 0 || request.ClientNetworkId == NetworkManager.ServerClientId)
        {
            response.Approved = true;

            response.CreatePlayerObject = RoundActive;

            if (NetworkManager.Singleton.ConnectedClientsList.Count >= 6)
            {
                response.Approved = false;
                response.Reason = "Server is full!";
                return;
            }

            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < request.Payload.Length && i <= 20; i++)
            {
                builder.Append((char)request.Payload[i]);
            }

            if (PlayerName.Names.ContainsValue(builder.ToString()))
            {
                response.Approved = false;
                response.Reason = "This name is already taken, try something more creative!";
                return;
            }

            PlayerName.Names[request.ClientNetworkId] = builder.ToString();
        }
        else
        {
            response.Approved = false;
            response.Reason = "No name was sent.";
        }
    }

    private static void OnDisconnected(ulong id)
    {
        // A local disconnect, such as a kick or a refused join, goes back to the menu with a plain
        // scene load. The name is freed in every case so it can be reused.
        if (id == NetworkManager.Singleton.LocalClientId)
            SceneManager.LoadScene(MainMenuScene);

        PlayerName.Names.Remove(id);
    }

    private static void OnShutDown(bool hosting)
    {
        // A server stop returns to the menu only when the flag is false.
        if (!hosting)
            SceneManager.LoadScene(MainMenuScene);
    }
}
