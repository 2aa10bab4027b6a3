/*
 * Marks effects under a player that Dispel can remove, grouped by layer.
 */
using UnityEngine;

public class Dispellable : MonoBehaviour
{
    [SerializeField] private int _layer;
    private ParticleExpiration _expiry;
    private ParticleSystem[] _particles;

    private void Start()
    {
        _expiry = GetComponent<ParticleExpiration>();
        _particles = GetComponentsInChildren<ParticleSystem>();
    }

    static public void Dispel(PlayerControls dispelled, int layer = 0)
    {
        foreach (Dispellable entity in dispelled.GetComponentsInChildren<Dispellable>())
        {
            // Layer 0 dispels every entity whatever its own layer.
            if (layer == 0 || entity._layer == layer)
            {
                // With a ParticleExpiration, enabling it lets the object stay until its particles
                // and audio finish; otherwise it is destroyed. Unity defers that to frame end, so
                // the stop loop below still runs.
                if (entity._expiry != null)
                {
                    entity._expiry.enabled = true;
                } else
                    Destroy(entity.gameObject);
                foreach (ParticleSystem system in entity._particles)
                {
                    system.Stop();
                }
            }
        }
    }
}
