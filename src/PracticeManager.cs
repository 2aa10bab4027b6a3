/*
 * Runs practice mode. On the server it marks the round active, shows the return button, and moves
 * every player to the spawn point with a random damage layer. Any client can press a switch button
 * to ask the server to replace its fighter with another prefab. The return button despawns
 * round-only objects before the lobby scene loads. RoundActive goes back to false when this
 * component is disabled.
 */
using System;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PracticeManager : NetworkBehaviour
{
    [SerializeField] private Transform _spawn;
    [SerializeField] private GameObject[] _characters;
    [SerializeField] private Button[] _switchButtons;
    [SerializeField] private GameObject _returnButton;
    [SerializeField] private string _lobbyScene;

    private void Start()
    {
        if (IsServer)
        {
            RoundManager.RoundActive = true;
            _returnButton.SetActive(true);
            foreach (PlayerControls player in FindObjectsOfType(typeof(PlayerControls)))
            {
                player.Teleport(_spawn.position, _spawn.rotation);
                player.SpawnPoint = _spawn;
                // The integer Random.Range excludes its upper bound, so layers fall between 3 and
                // 32766.
                player.DamageLayer = (short)UnityEngine.Random.Range(3, Int16.MaxValue);
            }
        }

        for (int c = 0; c < _switchButtons.Length; c++)
        {
            // Copying the loop index gives each closure its own id; capturing c directly would
            // leave every button with the final value.
            var listening = c;
            _switchButtons[c].onClick.AddListener(() => SwitchCharacterRPC(listening));
        }
    }

    [Rpc(SendTo.Server, RequireOwnership = false)]
    public void SwitchCharacterRPC(int id, RpcParams parameters = default)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }

        if (id < 0 || id >= _characters.Length)
        {
            return;
        }

        // Looks up the sender's current CameraTarget by owner id. First throws if that client owns
        // none, which stops the switch before anything is despawned.
        var targetted = FindObjectsOfType<CameraTarget>().First((target) => target.OwnerClientId == parameters.Receive.SenderClientId);
        targetted.NetworkObject.Despawn();
        PlayerControls player = Instantiate(_characters[id], _spawn.position, _spawn.rotation).GetComponent<PlayerControls>();
        player.SpawnPoint = _spawn;
        player.DamageLayer = (short)UnityEngine.Random.Range(3, Int16.MaxValue);
        // SpawnAsPlayerObject makes the new fighter the requesting client's player object.
        player.NetworkObject.SpawnAsPlayerObject(parameters.Receive.SenderClientId);
    }

    public void ReturnToLobby()
    {
        // Every IRoundEphemeral is despawned before the scene load starts.
        foreach (IRoundEphemeral ephemeral in FindObjectsOfType<MonoBehaviour>().OfType<IRoundEphemeral>())
        {
            ephemeral.NetworkObject.Despawn();
        }
        NetworkManager.Singleton.SceneManager.LoadScene(_lobbyScene, LoadSceneMode.Single);
    }

    private void OnDisable()
    {
        RoundManager.RoundActive = false;
    }
}
