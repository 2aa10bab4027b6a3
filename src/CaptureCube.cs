/*
 * The base for a pillar's cubes: the pillar sets Pillar and marks the lowest cube AtBottom, and
 * subclasses decide how damage breaks them.
 */
using Unity.Netcode;
using UnityEngine;
public abstract class CaptureCube : NetworkBehaviour, IDamageReciever, IRoundEphemeral
{
    public abstract void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source);
    public bool AtBottom { get; set; }
    public CapturePillar Pillar { get; set; }
    NetworkObject IRoundEphemeral.NetworkObject
    {
        get
        {
            return NetworkObject;
        }
    }
}
