/*
 * An obstacle that breaks only when hit with its vulnerable chroma: it spawns the break effect on
 * every peer, then despawns and destroys its object. The method is virtual so subclasses can add
 * to hit handling.
 */
using UnityEngine;
using Unity.Netcode;
public class SingleObstacle : NetworkBehaviour, IDamageReciever
{
    [SerializeField]
    private Chroma _vulnerable;
    [SerializeField]
    private GameObject _break;

    public virtual void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source)
    {
        if(chroma == _vulnerable)
        {
            BreakRPC();
            NetworkObject.Despawn(true);
        }
    }
    [Rpc(SendTo.Everyone)]
    public void BreakRPC()
    {
        Instantiate(_break, transform.position, transform.rotation);
    }
}
