/*
 * On the server, spawns the prefab at this pose as the local client's player object, then removes
 * this component; other instances shut networking down.
 */
using Unity.Netcode;
using UnityEngine;

// When spawned, this spawns the player proper in its place.
public class PlayerEgg : NetworkBehaviour
{
  [SerializeField]
  GameObject _playerSpawned;

  void Start()
  {
    if (IsServer)
    {
      GameObject playerProper = Instantiate(_playerSpawned, transform.position, transform.rotation);
      playerProper.GetComponent<NetworkObject>().SpawnAsPlayerObject(NetworkManager.Singleton.LocalClientId);
      Destroy(this);
      return;
    }
    NetworkManager.Shutdown();
  }
}
