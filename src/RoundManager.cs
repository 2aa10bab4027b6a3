/*
 * Sets up and ends a two-team round. On the server, Start builds team lists from the static id
 * arrays, moves each player to its base and gives it a team damage layer, then sends the arrays to
 * every peer. On clients, SendMembersRPC rebuilds those lists, and on every peer it adds team
 * markers and particles. Server FixedUpdate watches both pillars: the first one lost triggers
 * ShowVictorRPC and starts a countdown, after which round objects are despawned and everyone loads
 * the lobby. RoundActive reads true from the server's Start until this component is disabled.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RoundManager : NetworkBehaviour
{
    /// <summary>
    /// Team membership by client id, static so other code can read it; the server reads these in
    /// Start, and clients receive copies through SendMembersRPC.
    /// </summary>
    public static ulong[] BlackIds, WhiteIds;
    private List<PlayerControls> _blackPlayers, _whitePlayers;

    [SerializeField] private Transform _blackBase, _whiteBase;

    [SerializeField] private CapturePillar _blackPillar, _whitePillar;

    public static bool RoundActive { get; set; }

    private bool _hasVictory;
    [SerializeField] private float _victoryCountdown;

    [SerializeField] private string _lobbyScene;

    private void Start()
    {
        if (IsServer)
        {
            RoundActive = true;

            PlayerControls[] All = FindObjectsOfType<PlayerControls>();
            // Only player objects whose owner id is in the team array are kept, so other
            // PlayerControls instances in the scene are left out.
            _blackPlayers = All.Where(player => player.NetworkObject.IsPlayerObject && BlackIds.Contains(player.OwnerClientId)).ToList();
            _whitePlayers = All.Where(player => player.NetworkObject.IsPlayerObject && WhiteIds.Contains(player.OwnerClientId)).ToList();

            SendMembersRPC(BlackIds, WhiteIds);

            foreach (PlayerControls player in _blackPlayers)
            {
                player.Teleport(_blackBase.position, _blackBase.rotation);
                player.SpawnPoint = _blackBase;
                // Layers 0 and 1 keep the two teams apart; the rail cart bumper reports layer 2.
                player.DamageLayer = 0;
            }
            foreach (PlayerControls player in _whitePlayers)
            {
                player.Teleport(_whiteBase.position, _whiteBase.rotation);
                player.SpawnPoint = _whiteBase;
                player.DamageLayer = 1;
            }
        }
    }

    [Rpc(SendTo.ClientsAndHost)]
    private void SendMembersRPC(ulong[] black, ulong[] white)
    {
        // Returns early once networking has stopped, so an RPC that arrives during shutdown does
        // nothing.
        if (!NetworkManager || !NetworkManager.IsListening) return;
        // The server built its lists in Start, so only clients copy the arrays and rebuild them
        // here.
        if (!IsServer)
        {
            BlackIds = black;
            WhiteIds = white;

            PlayerControls[] All = FindObjectsOfType<PlayerControls>();
            _blackPlayers = All.Where(player => player.NetworkObject.IsPlayerObject && BlackIds.Contains(player.OwnerClientId)).ToList();
            _whitePlayers = All.Where(player => player.NetworkObject.IsPlayerObject && WhiteIds.Contains(player.OwnerClientId)).ToList();
        }

        foreach (PlayerControls player in _blackPlayers)
        {
            // Markers go only on teammates: other players on the local client's own team, never on
            // the local player.
            if (player != PlayerControls.Self && BlackIds.Contains(NetworkManager.LocalClientId))
                player.GetComponentInChildren<TeamMarker>(true).ActivateForTeam(true);

            Instantiate(Resources.Load<GameObject>($"Particles/{player.VisualsPath}/BlackTeam"), player.transform);
        }
        
        foreach (PlayerControls player in _whitePlayers)
        {
            if (player != PlayerControls.Self && WhiteIds.Contains(NetworkManager.LocalClientId))
                player.GetComponentInChildren<TeamMarker>(true).ActivateForTeam(false);

            Instantiate(Resources.Load<GameObject>($"Particles/{player.VisualsPath}/WhiteTeam"), player.transform);
        }
    }

    private void FixedUpdate()
    {
        if (IsServer)
        {
            if (!_hasVictory)
            {
                // A destroyed pillar compares equal to null under Unity's object equality, so
                // losing the black pillar means white won (false).
                if (_blackPillar == null)
                {
                    ShowVictorRPC(false);
                    _hasVictory = true;
                }
                if (_whitePillar == null)
                {
                    ShowVictorRPC(true);
                    _hasVictory = true;
                }
            }
            else
            {
                // Counts down in fixed steps, e.g. a countdown of 5 with fixedDeltaTime 0.02
                // reaches zero after 250 steps; the cleanup and load run on that step alone.
                _victoryCountdown -= Time.fixedDeltaTime;
                if (_victoryCountdown <= 0f && _victoryCountdown + Time.fixedDeltaTime > 0f)
                {
                    // Clean up
                    foreach (IRoundEphemeral spawned in FindObjectsOfType<MonoBehaviour>().OfType<IRoundEphemeral>())
                        spawned.NetworkObject.Despawn();
                    // Loading through the network scene manager takes connected clients to the
                    // lobby along with the server.
                    NetworkManager.SceneManager.LoadScene(_lobbyScene, LoadSceneMode.Single);
                }
            }
        }
    }

    [Rpc(SendTo.ClientsAndHost)]
    private void ShowVictorRPC(bool blackWon)
    {
        if (!NetworkManager || !NetworkManager.IsListening) return;
        // Without team arrays the winner is shown with no local side; otherwise membership in the
        // black list tells the display which side the local player was on.
        if (BlackIds == null || WhiteIds == null)
        {
            VictoryDisplay.VictorySource.ShowVictory(blackWon);
        }
        else
            VictoryDisplay.VictorySource.ShowVictory(blackWon, _blackPlayers.Contains(PlayerControls.Self));


    }

    private void OnDisable()
    {
        // Clearing the static flag here makes it read false once this manager goes away.
        RoundActive = false;
    }
}
