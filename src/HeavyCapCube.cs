/*
 * A capture cube that, while at the bottom of its pillar, pulses damage around itself on the
 * server on a timer. It breaks only to quick-chroma hits from a damage layer other than its
 * pillar's.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
public class HeavyCapCube : CaptureCube
{
    [SerializeField]
    private GameObject _pulseParticles;
    [SerializeField]
    private GameObject _destroyParticles;
    [SerializeField]
    private Vector3 _attackSize;
    [SerializeField]
    private int _pulseFrames;
    [SerializeField]
    private int _startFrames;
    private float _pulseTime;
    private void Start()
    {
        // Frame counts become seconds at 0.2 each, and the countdown only runs while the cube is
        // at the bottom. So 5 start frames give a first pulse 1 second after it reaches the
        // bottom.
        _pulseTime = PlayerControls.FrameTime * _startFrames;
    }
    public override void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source)
    {
        if(AtBottom && source.DamageLayer != Pillar.DamageLayer && chroma == Chroma.Quick)
        {
            DestroyedRPC();
            NetworkObject.Despawn(true);
        }
    }
    private void FixedUpdate()
    {
        if(IsServer && AtBottom)
        {
            _pulseTime -= Time.fixedDeltaTime;
            if(_pulseTime <= 0f)
            {
                // The timer resets to the repeat interval; for example, 3 pulse frames give a
                // pulse every 0.6 seconds.
                _pulseTime = PlayerControls.FrameTime * _pulseFrames;
                PulseRPC();
                List<IDamageReciever> alreadyDamaged = new List<IDamageReciever>()
                {
                    this
                };
                foreach(Collider d in Physics.OverlapBox(transform.position, _attackSize / 2, transform.rotation))
                {
                    IDamageReciever foundReciever = d.GetComponentInParent<IDamageReciever>();
                    if(!alreadyDamaged.Contains(foundReciever) && foundReciever != null)
                    {
                        alreadyDamaged.Add(foundReciever);
                        // Hits go out with heavy chroma and name the pillar as the source, so they
                        // carry the pillar's team layer. The list skips this cube and any receiver
                        // already hit.
                        foundReciever.ProcessDamage(2, Chroma.Heavy, 4, Pillar);
                    }
                }
            }
        }
    }
    [Rpc(SendTo.Everyone)]
    private void PulseRPC()
    {
        Instantiate(_pulseParticles, transform.position, transform.rotation);
    }
    [Rpc(SendTo.Everyone)]
    private void DestroyedRPC()
    {
        Instantiate(_destroyParticles, transform.position, transform.rotation);
    }
}
