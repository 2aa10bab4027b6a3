/*
 * Turns a capture cube into a hazard that pulses Quick damage at everything in a box around it on
 * a repeating timer. This runs only on the server, and only while AtBottom is true. A Parry hit
 * from outside the pillar's damage layer destroys the cube. Pulse and destruction effects are
 * shown on every peer through RPCs.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class QuickCapCube : CaptureCube
{
    [SerializeField] private GameObject _pulseParticles;
    [SerializeField] private GameObject _destroyParticles;
    [SerializeField] private Vector3 _attackSize;
    [SerializeField] private int _pulseFrames;
    [SerializeField] private int _startFrames;
    private float _pulseTime;

    private void Start()
    {
        // The first pulse waits 0.2 seconds per start frame; for example, 5 start frames give 1
        // second.
        _pulseTime = PlayerControls.FrameTime * _startFrames;
    }

    public override void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source)
    {
        if (AtBottom && source.DamageLayer != Pillar.DamageLayer && chroma == Chroma.Parry)
        {
            DestroyedRPC();
            NetworkObject.Despawn();
        }
    }

    private void FixedUpdate()
    {
        if (IsServer && AtBottom)
        {
            // The countdown pauses whenever AtBottom is false, so time spent elsewhere does not
            // count toward a pulse.
            _pulseTime -= Time.fixedDeltaTime;
            if (_pulseTime <= 0)
            {
                // Reloads the timer with the repeat interval; for example, 3 pulse frames bring
                // the next pulse 0.6 seconds later.
                _pulseTime = PlayerControls.FrameTime * _pulseFrames;
                PulseRPC();
                // Starting the list with this excludes the cube itself, and each receiver is hit
                // at most once per pulse even if several of its colliders overlap.
                List<IDamageReciever> recieved = new List<IDamageReciever>(){this};
                foreach (Collider col in Physics.OverlapBox(transform.position, _attackSize/2, transform.rotation))
                {
                    IDamageReciever att = col.GetComponentInParent<IDamageReciever>();
                    if (!recieved.Contains(att) && att != null)
                    {
                        recieved.Add(att);
                        att.ProcessDamage(1, Chroma.Quick, 1, Pillar);
                    }
                }
            }
        }
    }

    [Rpc(SendTo.Everyone)]
    private void PulseRPC()
    {
        if (NetworkManager == null || !NetworkManager.IsListening) {
            return;
        }
        Instantiate(_pulseParticles, transform.position, transform.rotation);
    }
    
    [Rpc(SendTo.Everyone)]
    private void DestroyedRPC()
    {
        if (NetworkManager == null || !NetworkManager.IsListening) {
            return;
        }
        Instantiate(_destroyParticles, transform.position, transform.rotation);
    }
}
