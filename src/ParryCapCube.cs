/*
 * Reacts to hits on a capture cube once AtBottom is true. A Heavy hit destroys it, a Quick hit
 * makes it strike back at everything in a box around it, and other chromas do nothing. The
 * particle effects play on every peer through RPCs.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class ParryCapCube : CaptureCube
{
    [SerializeField] private GameObject _counterParticles;
    [SerializeField] private GameObject _destroyParticles;
    [SerializeField] private Vector3 _attackSize;

    public override void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source)
    {
        // Hits from the pillar's own damage layer are ignored, so damage dealt with Pillar as its
        // source, like the counter below, never sets the cube off.
        if (AtBottom && source.DamageLayer != Pillar.DamageLayer)
        {
            if (chroma == Chroma.Heavy)
            {
                // The effect RPC goes out before Despawn, while the object is still networked.
                DestroyedRPC();
                NetworkObject.Despawn();
            }
            else if (chroma == Chroma.Quick)
            {
                CounterPulseRPC();
                // Seeding the list with this keeps the cube from hitting itself. The list also
                // makes a receiver with several colliders take damage only once.
                List<IDamageReciever> recieved = new List<IDamageReciever>(){this};
                foreach (Collider col in Physics.OverlapBox(transform.position, _attackSize/2, transform.rotation))
                {
                    IDamageReciever att = col.GetComponentInParent<IDamageReciever>();
                    if (!recieved.Contains(att) && att != null)
                    {
                        recieved.Add(att);
                        att.ProcessDamage(2, Chroma.Parry, 3, Pillar);
                    }
                }
            }
        }
    }

    [Rpc(SendTo.Everyone)]
    private void DestroyedRPC()
    {
        // Skips the effect when no network session is listening.
        if (NetworkManager == null || !NetworkManager.IsListening) {
            return;
        }
        Instantiate(_destroyParticles, transform.position, transform.rotation);
    }
    
    [Rpc(SendTo.Everyone)]
    private void CounterPulseRPC()
    {
        if (NetworkManager == null || !NetworkManager.IsListening) {
            return;
        }
        Instantiate(_counterParticles, transform.position, transform.rotation);
    }
}
