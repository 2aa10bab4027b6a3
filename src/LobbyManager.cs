/*
 * Keeps the two team rosters for the lobby on the server and copies them to every client. The
 * server fills the rosters in Start from clients already connected. It then changes them through
 * the connect and disconnect callbacks and the character-choice RPC. After every change it sends
 * both full arrays through ResyncTeamsRPC, which replaces each peer's lists and redraws its slots
 * and pedestal previews. Starting a round or practice turns each roster entry into a spawned
 * player object and loads the map through the network scene manager, so clients follow.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using static RoundManager;

public class LobbyManager : NetworkBehaviour
{
    /// <summary>
    /// Index 0 is the auto-select entry. Its button is never wired, and LoadCharacters swaps index
    /// 0 for a random character from 1 upward. Its LobbyPrefab is still what the pedestal shows
    /// while a player is on auto.
    /// </summary>
    [SerializeField]
    private LobbyCharacter[] _characters;

    /// <summary>
    /// Pedestal 0 holds the local player's preview and the rest hold teammates in roster order, so
    /// there must be at least as many pedestals as a team has players.
    /// </summary>
    [SerializeField]
    private Transform[] _pedestals;

    /// <summary>
    /// Used here only as the starting capacity of the two roster lists.
    /// </summary>
    public const int TeamSize = 3;

    /// <summary>
    /// The server owns this roster, and clients overwrite their copy whenever ResyncTeamsRPC
    /// arrives.
    /// </summary>
    private List<TeamedPlayer> _blackTeam = new List<TeamedPlayer>(TeamSize);

    /// <summary>
    /// RerenderLobby fills slot i for roster entry i.
    /// </summary>
    [SerializeField]
    private TeamSlot[] _blackSlots;

    private List<TeamedPlayer> _whiteTeam = new List<TeamedPlayer>(TeamSize);

    [SerializeField]
    private TeamSlot[] _whiteSlots;

    [SerializeField]
    private GameObject _startButton;

    [SerializeField]
    private GameObject _hostWaitText;

    [SerializeField]
    private GameObject _clientWaitText;

    [SerializeField]
    private GameObject _serverSettings;

    [SerializeField]
    private string _gameMap;

    [SerializeField]
    private string _practiceMap;

    [System.Serializable]
    private class LobbyCharacter
    {
        [field: SerializeField]
        public GameObject CharacterPrefab { get; private set; }

        [field: SerializeField]
        public GameObject LobbyPrefab { get; private set; }

        [field: SerializeField]
        public UnityEngine.UI.Button SelectButton { get; private set; }
    }

    private void Start()
    {
        if (IsServer)
        {
            _hostWaitText.SetActive(true);
            if (!IsClient) _serverSettings.SetActive(true);

            // Clients already connected when Start runs, including the host's own client, never
            // fire the connect callback subscribed below, so they are placed here.
            ulong[] others = NetworkManager.Singleton.ConnectedClientsIds.ToArray();
            for (int i = 0; i < others.Length; i++)
            {
                // The player joins whichever team has fewer players, with a coin flip on a tie. If
                // white is larger the player goes to black; if white is smaller the flag stays
                // false and they go to white.
                bool joinBlack = _whiteTeam.Count > _blackTeam.Count;
                if (_whiteTeam.Count == _blackTeam.Count)
                    joinBlack = Random.Range(0, 2) == 0;

                if (joinBlack)
                    _blackTeam.Add(new TeamedPlayer { PlayerID = others[i], PlayerName = PlayerName.Names[others[i]], CharacterIndex = 0 });
                else
                    _whiteTeam.Add(new TeamedPlayer { PlayerID = others[i], PlayerName = PlayerName.Names[others[i]], CharacterIndex = 0 });
            }

            NetworkManager.Singleton.OnClientConnectedCallback += ConnectNewPlayer;
            NetworkManager.Singleton.OnClientDisconnectCallback += RemovePlayer;

            // forceRefresh makes every receiver redraw both teams, even if its copy already
            // matches.
            ResyncTeamsRPC(_blackTeam.ToArray(), _whiteTeam.ToArray(), true);
        }
        else
        {
            _clientWaitText.SetActive(true);
        }

        // The loop starts at 1 so the auto-select entry at index 0 gets no listener. The copy in
        // listening stops every lambda from capturing the final loop value.
        for (int i = 1; i < _characters.Length; i++)
        {
            int listening = i;
            _characters[i].SelectButton.onClick.AddListener(() => ChangeCharacterRPC(listening));
        }
    }

    /// <summary>
    /// One roster entry, sent inside the arrays passed to ResyncTeamsRPC.
    /// </summary>
    private struct TeamedPlayer : INetworkSerializable
    {
        public ulong PlayerID;
        public string PlayerName;
        public int CharacterIndex;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref PlayerID);
            // A null name is replaced with an empty one before it is written.
            if (PlayerName == null)
                PlayerName = "";
            serializer.SerializeValue(ref PlayerName);
            serializer.SerializeValue(ref CharacterIndex);
        }

        /// <summary>
        /// Equality compares all three fields, so SequenceEqual in ResyncTeamsRPC notices a changed
        /// name or character, not only a changed player.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other is TeamedPlayer)
            {
                TeamedPlayer otherPlayer = (TeamedPlayer)other;
                return PlayerID == otherPlayer.PlayerID && PlayerName == otherPlayer.PlayerName && CharacterIndex == otherPlayer.CharacterIndex;
            }
            else return false;
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(PlayerName, PlayerID, CharacterIndex);
        }

        public static bool operator ==(TeamedPlayer left, TeamedPlayer right) => left.Equals(right);
        public static bool operator !=(TeamedPlayer left, TeamedPlayer right) => !left.Equals(right);
    }

    /// <summary>
    /// Sent to every peer, the caller included; the server calls it after each roster change.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    private void ResyncTeamsRPC(TeamedPlayer[] black, TeamedPlayer[] white, bool forceRefresh = false)
    {
        if (black == null)
            black = new TeamedPlayer[0];
        if (white == null)
            white = new TeamedPlayer[0];

        List<TeamedPlayer> blackTeam = black.ToList();
        List<TeamedPlayer> whiteTeam = white.ToList();

        // The old list is compared before it is replaced to decide whether to redraw, and the
        // server always redraws. new(blackTeam) hands RerenderLobby a copy, because that method
        // removes the local player from the list it receives.
        if (!_blackTeam.SequenceEqual(blackTeam) || forceRefresh || IsServer)
            RerenderLobby(new(blackTeam), true);
        _blackTeam = blackTeam;

        if (!_whiteTeam.SequenceEqual(whiteTeam) || forceRefresh || IsServer)
            RerenderLobby(new(whiteTeam), false);
        _whiteTeam = whiteTeam;

        // The start button appears only on the server, and only once both teams have someone.
        _startButton.SetActive(IsServer && blackTeam.Count > 0 && whiteTeam.Count > 0);
    }

    /// <summary>
    /// Redraws one team by hiding all of its slots and then setting one up per member. Pedestal
    /// previews are rebuilt only for the team that contains the local player, so each peer sees its
    /// own side.
    /// </summary>
    private void RerenderLobby(List<TeamedPlayer> newTeam, bool isBlack)
    {
        // This is -1 when the local client is not on this team.
        int localPlayerIndex = newTeam.FindIndex(delegate (TeamedPlayer member) { return member.PlayerID == NetworkManager.LocalClientId; });

        if (isBlack)
        {
            foreach (TeamSlot slot in _blackSlots)
                slot.gameObject.SetActive(false);
        }
        else
        {
            foreach (TeamSlot slot in _whiteSlots)
                slot.gameObject.SetActive(false);
        }

        for (int i = 0; i < newTeam.Count; i++)
        {
            if (isBlack)
                _blackSlots[i].SetupSlot(newTeam[i].PlayerName, newTeam[i].PlayerID, localPlayerIndex != -1, IsOwner);
            else
                _whiteSlots[i].SetupSlot(newTeam[i].PlayerName, newTeam[i].PlayerID, localPlayerIndex != -1, IsOwner);
        }

        if (localPlayerIndex != -1)
        {
            // Every existing preview is destroyed first so characters from the previous state do
            // not stay.
            foreach (Transform pedestal in _pedestals)
                foreach (Transform childtrans in pedestal)
                    Destroy(childtrans.gameObject);

            GameObject preview = Instantiate(_characters[newTeam[localPlayerIndex].CharacterIndex].LobbyPrefab, _pedestals[0]);
            TMP_Text previewText = preview.GetComponentInChildren<TMP_Text>();
            previewText.text = newTeam[localPlayerIndex].PlayerName;
            // Removing the local player shifts teammates to indices 0 and up, which map to
            // pedestals 1 and up. For example, a roster of A, local, C puts the local player on
            // pedestal 0, A on 1 and C on 2.
            newTeam.RemoveAt(localPlayerIndex);

            for (int i = 0; i < newTeam.Count; i++)
            {
                if (newTeam.Count > 0)
                {
                    GameObject others = Instantiate(_characters[newTeam[i].CharacterIndex].LobbyPrefab, _pedestals[i + 1]);
                    TMP_Text textComp = others.GetComponentInChildren<TMP_Text>();
                    textComp.text = newTeam[i].PlayerName;
                }
            }
        }
    }

    /// <summary>
    /// Server callback for a new connection, using the same balancing as Start. The name comes from
    /// PlayerName.Names, which the approval handler in MenuManager fills before the connection
    /// completes.
    /// </summary>
    private void ConnectNewPlayer(ulong joinedId)
    {
        bool joinBlack = _whiteTeam.Count > _blackTeam.Count;
        if (_whiteTeam.Count == _blackTeam.Count)
            joinBlack = Random.Range(0, 2) == 0;

        if (joinBlack)
            _blackTeam.Add(new TeamedPlayer { PlayerID = joinedId, PlayerName = PlayerName.Names[joinedId], CharacterIndex = 0 });
        else
            _whiteTeam.Add(new TeamedPlayer { PlayerID = joinedId, PlayerName = PlayerName.Names[joinedId], CharacterIndex = 0 });


        ResyncTeamsRPC(_blackTeam.ToArray(), _whiteTeam.ToArray(), true);
    }

    /// <summary>
    /// The id is removed from both lists, since only one of them holds it. forceRefresh is false,
    /// so peers redraw only the teams that changed.
    /// </summary>
    private void RemovePlayer(ulong leftId)
    {
        _blackTeam.RemoveAll(delegate (TeamedPlayer member) { return member.PlayerID == leftId; });
        _whiteTeam.RemoveAll(delegate (TeamedPlayer member) { return member.PlayerID == leftId; });

        ResyncTeamsRPC(_blackTeam.ToArray(), _whiteTeam.ToArray(), false);
    }

    public void KickPlayer(TeamSlot slot)
    {
        // The reason string reaches the kicked client as its DisconnectReason, which MenuManager
        // shows as the menu error.
        NetworkManager.DisconnectClient(slot.ClientID, "Kicked from lobby by its host.");
    }

    //character id starts at 1, 0 is host assign please
    [Rpc(SendTo.Server, RequireOwnership = false)]
    private void ChangeCharacterRPC(int id, RpcParams parameters = default)
    {
        // Indices outside the character table are rejected, while 0 is still allowed and means
        // auto-select.
        if (id < 0 || id >= _characters.Length)
            return;
        // The sender is found by the client id Netcode attaches to the call, so a client can only
        // change its own entry.
        int index = _blackTeam.FindIndex(delegate (TeamedPlayer member) { return member.PlayerID == parameters.Receive.SenderClientId; });
        if (index != -1)
        {
            // Any also matches the sender's own entry, so picking the character already held
            // switches back to auto. A player on 2 who presses 2 again gets 0, and so does a
            // player who picks a character a teammate holds. The name is read again from
            // PlayerName.Names on each rebuild.
            if (!_blackTeam.Any(delegate (TeamedPlayer member) { return member.CharacterIndex == id; }))
                _blackTeam[index] = new TeamedPlayer { PlayerID = _blackTeam[index].PlayerID, PlayerName = PlayerName.Names[_blackTeam[index].PlayerID], CharacterIndex = id };
            else
                _blackTeam[index] = new TeamedPlayer { PlayerID = _blackTeam[index].PlayerID, PlayerName = PlayerName.Names[_blackTeam[index].PlayerID], CharacterIndex = 0 };
        }
        else
        {
            // The same rule applies on white. A sender on neither team leaves both lists unchanged
            // but still triggers a resync.
            index = _whiteTeam.FindIndex(delegate (TeamedPlayer member) { return member.PlayerID == parameters.Receive.SenderClientId; });
            if (index != -1)
            {
                if (!_whiteTeam.Any(delegate (TeamedPlayer member) { return member.CharacterIndex == id; }))
                    _whiteTeam[index] = new TeamedPlayer { PlayerID = _whiteTeam[index].PlayerID, PlayerName = PlayerName.Names[_whiteTeam[index].PlayerID], CharacterIndex = id };
                else
                    _whiteTeam[index] = new TeamedPlayer { PlayerID = _whiteTeam[index].PlayerID, PlayerName = PlayerName.Names[_whiteTeam[index].PlayerID], CharacterIndex = 0 };
            }
        }

        ResyncTeamsRPC(_blackTeam.ToArray(), _whiteTeam.ToArray(), false);
    }

    public void EnterRound()
    {
        // This runs only when both teams are non-empty. The id arrays go into RoundManager's
        // static BlackIds and WhiteIds, which outlive the scene load.
        if (_blackTeam.Count > 0 && _whiteTeam.Count > 0)
        {
            BlackIds = _blackTeam.Select(delegate (TeamedPlayer member) { return member.PlayerID; }).ToArray();
            WhiteIds = _whiteTeam.Select(delegate (TeamedPlayer member) { return member.PlayerID; }).ToArray();

            LoadCharacters(_blackTeam);
            LoadCharacters(_whiteTeam);

            NetworkManager.SceneManager.LoadScene(_gameMap, LoadSceneMode.Single);
        }
    }

    public void EnterPractice()
    {
        // Unlike EnterRound, this loads even when a team is empty.
        LoadCharacters(_blackTeam);
        LoadCharacters(_whiteTeam);

        NetworkManager.SceneManager.LoadScene(_practiceMap, LoadSceneMode.Single);
    }

    /// <summary>
    /// Spawns one networked player object per roster entry, owned by that entry's client, five
    /// units above the origin. An auto entry (index 0) gets a random character not yet used in this
    /// team only. Writing the pick back into team[i] lets a later auto teammate see it. For
    /// example, with five characters, a team holding 2 plus two auto players leaves {1,3,4} for the
    /// first, then two of those for the second.
    /// </summary>
    private void LoadCharacters(List<TeamedPlayer> team)
    {
        for (int i = 0; i < team.Count; i++)
        {
            TeamedPlayer currentTeammate = team[i];
            if (currentTeammate.CharacterIndex == 0) //if this player is on auto select, randomly assign an unused character
            {
                List<int> possibleIndices = Enumerable.Range(1, _characters.Length - 1).ToList();
                for (int j = 1; j < _characters.Length; j++)
                {
                    if (team.Any(delegate (TeamedPlayer otherMember) { return otherMember.CharacterIndex == j; }))
                        possibleIndices.Remove(j);
                }
                currentTeammate = new TeamedPlayer { PlayerID = currentTeammate.PlayerID, PlayerName = PlayerName.Names[currentTeammate.PlayerID], CharacterIndex = possibleIndices[Random.Range(0, possibleIndices.Count)] };
                team[i] = currentTeammate;
            }
            GameObject newPlayer = Instantiate(_characters[currentTeammate.CharacterIndex].CharacterPrefab, Vector3.up * 5f, Quaternion.identity);
            newPlayer.GetComponent<NetworkObject>().SpawnAsPlayerObject(currentTeammate.PlayerID);
        }
    }

    private void OnDisable()
    {
        // Only the server subscribed in Start, so only the server unsubscribes. The null check
        // covers a NetworkManager that has already been destroyed.
        if (IsServer && NetworkManager.Singleton != null)
        {
            NetworkManager.Singleton.OnClientConnectedCallback -= ConnectNewPlayer;
            NetworkManager.Singleton.OnClientDisconnectCallback -= RemovePlayer;
        }
    }

    public void LeaveLobby()
    {
        // Stops whichever mode this peer runs in: host, server or client.
        NetworkManager.Singleton.Shutdown();
    }
}
