/*
 * An obstacle that can break and also hits back. After the base break check, a hit of the wrong
 * chroma plays an effect on every peer and damages each receiver in a box around the obstacle
 * once.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
public class RetaliatingObstacle : SingleObstacle, IDamageSource
{
    [SerializeField]
    private Chroma _incorrect;
    [SerializeField]
    private GameObject _retaliate;
    [SerializeField]
    private Vector3 _attackSize;
    public short DamageLayer { get; } = 2;
    Transform IDamageSource.transform
    {
        get
        {
            return transform;
        }
    }
    public override void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source)
    {
        base.ProcessDamage(amount, chroma, stagger, source);
        if(chroma == _incorrect)
        {
            RetaliateRPC();
            // Seeding the list with this obstacle stops it from damaging itself, and the list also
            // keeps a receiver with several colliders from being hit twice.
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
                    // The retaliation hits with parry chroma and names this obstacle as the
                    // source.
                    foundReciever.ProcessDamage(2, Chroma.Parry, 3, this);
                }
            }
        }
    }
    [Rpc(SendTo.Everyone)]
    public void RetaliateRPC()
    {
        Instantiate(_retaliate, transform.position, transform.rotation);
    }
}
