/*
 * Drifts on the server in a random horizontal direction by a step that shrinks every tick, and
 * spins by a random per-tick rotation on every peer. Fire aims a bolt at the nearest player on a
 * different damage layer from the given fighter and tags the bolt with the orb's own Source. It
 * despawns the orb whether or not a target exists.
 */
using Unity.Netcode;
using UnityEngine;

public class MysticOrb : NetworkBehaviour, IRoundEphemeral
{
    [SerializeField] private float _hoverLevel;
    [SerializeField] private float _hoverReduction;
    private Vector3 _hoverDir;
    private Vector3 _orbitDir;
    [SerializeField] private GameObject _projectile;

    public PlayerControls Source { get; set; }

    private void Start()
    {
        _hoverDir = new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f));
        _orbitDir = new Vector3(Random.Range(-3f, 3f), Random.Range(-3f, 3f), Random.Range(-3f, 3f));
    }

    private void FixedUpdate()
    {
        if (IsServer)
        {
            transform.position += _hoverDir * _hoverLevel;
            // Dividing by _hoverReduction raised to the step shrinks the drift by a factor of
            // _hoverReduction each second; for example, 4 leaves a quarter of the step after one
            // second.
            _hoverLevel /= Mathf.Pow(_hoverReduction, Time.fixedDeltaTime);
        }
        transform.rotation *= Quaternion.Euler(_orbitDir);
    }

    public void Fire(PlayerControls source)
    {
        float nearest = float.PositiveInfinity;
        Vector3 pos = Vector3.zero;
        foreach (var player in FindObjectsOfType<PlayerControls>())
        {
            if (player.DamageLayer != source.DamageLayer)
            {
                float dist = (player.transform.position - transform.position).sqrMagnitude;
                if (dist < nearest)
                {
                    nearest = dist;
                    pos = player.transform.position;
                }
            }
        }

        // With no enemy found, no bolt is made, but the orb is still despawned.
        if (!float.IsInfinity(nearest))
        {
            // Only the yaw toward the target is kept, so the bolt travels level.
            MysticBolt obj = Instantiate(_projectile, transform.position, Quaternion.Euler(0, Quaternion.LookRotation(pos - transform.position, Vector3.up).eulerAngles.y, 0)).GetComponent<MysticBolt>();
            obj.NetworkObject.Spawn();
            obj.Source = Source;
        }
        NetworkObject.Despawn();
    }
}
