/*
 * Plays every listed particle system when a tutorial player first enters, then removes itself so
 * it fires once.
 */
using UnityEngine;

public class ParticleActivator : TutorialZone
{
    [SerializeField] private ParticleSystem[] _particleSystems;

    protected override void ZoneEntered(DemoControls entered)
    {
        foreach (ParticleSystem system in _particleSystems)
        {
            system.Play();
        }
        Destroy(this);
    }
}
