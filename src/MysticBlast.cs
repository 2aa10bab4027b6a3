/*
 * Makes a bolt reflectable: a hit with the reflecting chroma from an opposing damage layer turns
 * the bolt around and hands it to the hitter.
 */
using UnityEngine;
using Unity.Netcode;

public class MysticBlast : MysticBolt, IDamageReciever
{
    [SerializeField] private Chroma _reflecting;

    public void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source)
    {
        if (chroma == _reflecting && source.DamageLayer != Source.DamageLayer && IsSpawned)
        {
            if (source is PlayerControls)
                transform.rotation = source.transform.rotation;
            else
                transform.rotation = transform.rotation * Quaternion.Euler(0f, 180f, 0f);
            // The new source makes later hits count for the reflector and changes which bolts
            // count as sharing its source.
            Source = source;
            InterruptMotionRPC(transform.position, transform.rotation.eulerAngles.y);
        }
    }

    [Rpc(SendTo.Everyone)]
    private void InterruptMotionRPC(Vector3 location, float rotation)
    {
        transform.position = location;
        transform.rotation = Quaternion.Euler(0f, rotation, 0f);
    }
}
