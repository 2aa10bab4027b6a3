/*
 * Moves a networked projectile forward each physics step, while the server checks for hits at
 * spawn and ahead of each move. A hit on another source's bolt cancels both, and a hit on anything
 * else damages it if it takes damage. Either way, the removal is broadcast so every peer hides the
 * bolt and plays a fade effect, and the server despawns it once the fade time runs out.
 */
using Unity.Netcode;
using UnityEngine;

public class MysticBolt : NetworkBehaviour, IRoundEphemeral
{
    [SerializeField] private float _radius;
    [SerializeField] private float _speed;
    [SerializeField] private int _damage;
    [SerializeField] private Chroma _chroma;
    [SerializeField] private int _stagger;
    [SerializeField] private float _lifetime;
    public IDamageSource Source { get; set; }
    [SerializeField] private GameObject _fadeEffect;
    private bool _isFading;
    [SerializeField] private float _fadeTime;

    private void Start()
    {
        if (IsServer)
        {
            foreach (Collider nearby in Physics.OverlapSphere(transform.position, _radius))
            {
                if (nearby.TryGetComponent(out MysticBolt other))
                {
                    // Skips the bolt's own collider and any sibling bolts fired by the same
                    // source.
                    if (other.Source == Source)
                        continue;
                    other.RemoveProjectileRPC(transform.position);
                }
                else
                {
                    if (nearby.GetComponentInParent<MysticControls>() == Source)
                        continue;
                    nearby.GetComponentInParent<IDamageReciever>()?.ProcessDamage(_damage, _chroma, _stagger, Source);
                }
                // Only the first collider that isn't skipped is handled; one without a damage
                // receiver still stops the bolt.
                RemoveProjectileRPC(nearby.ClosestPointOnBounds(transform.position));
                return;
            }
        }
    }

    private void FixedUpdate()
    {
        if (_isFading)
        {
            _fadeTime -= Time.fixedDeltaTime;
            if (_fadeTime <= 0f)
                if (IsServer)
                {
                    NetworkObject.Despawn();
                }
            return;
        }
        if (!IsSpawned)
            return;
        // Speed is a distance per fixed step, and the cast reaches speed plus radius, so a target
        // within the next step is found before the bolt passes it.
        transform.position += transform.forward * _speed;
        if (IsServer)
        {
            _lifetime -= Time.fixedDeltaTime;
            if (Physics.SphereCast(transform.position, _radius, transform.forward, out RaycastHit result, _speed + _radius))
            {
                if (result.transform.TryGetComponent(out MysticBolt bolt))
                {
                    // A same-source bolt ahead is ignored, and this bolt keeps flying.
                    if (bolt.Source == Source)
                        return;
                    else
                        bolt.RemoveProjectileRPC(transform.position);
                }
                else
                    result.transform.GetComponentInParent<IDamageReciever>()?.ProcessDamage(_damage, _chroma, _stagger, Source);
                RemoveProjectileRPC(result.point);
            }
            else if (_lifetime <= 0f)
            {
                RemoveProjectileRPC(transform.position);
            }
        }
    }
    [Rpc(SendTo.Everyone)]
    protected void RemoveProjectileRPC(Vector3 fadePos)
    {
        GetComponent<MeshRenderer>().enabled = false;
        if (TryGetComponent(out Collider c))
            c.enabled = false;
        GetComponent<AudioSource>().Stop();
        _isFading = true;
        GetComponent<ParticleSystem>().Stop();
        Instantiate(_fadeEffect, fadePos, Quaternion.identity);
    }
}
