/*
 * Keeps a pillar at this spot on the server, spawning the prefab again _delay seconds after the
 * previous instance is gone.
 */
using Unity.Netcode;
using UnityEngine;

public class PillarRespawner : NetworkBehaviour
{
    private GameObject _instance;
    [SerializeField]
    private GameObject _prefab;
    private float _respawnTime;
    [SerializeField]
    private float _delay;
    private void FixedUpdate()
    {
        // _respawnTime starts at zero, so the first pillar appears on the first server tick. The
        // timer resets at each spawn and counts down only while no instance exists.
        if (IsServer && _instance == null)
        {
            _respawnTime -= Time.fixedDeltaTime;
            if (_respawnTime <= 0)
            {
                _respawnTime = _delay;
                _instance = Instantiate(_prefab, transform.position, transform.rotation);
                if (_instance.TryGetComponent<NetworkObject>(out var net))
                {
                    net.Spawn();
                }
            }
        }
    }
}
