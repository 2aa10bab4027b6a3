/*
 * In Awake, sets the lifetime and duration of this particle system, or of it and its children,
 * from a frame count, then starts it.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class LifetimeAligner : MonoBehaviour
{
    [SerializeField] private int _frames;
    [SerializeField] private bool _syncChildren, _toCenter;

    private void Awake()
    {
        ParticleSystem main = GetComponent<ParticleSystem>();

        ParticleSystem[] systems;
        if (!_syncChildren)
        {
            systems = new ParticleSystem[] { main };
        } else
        {
            systems = GetComponentsInChildren<ParticleSystem>();
        }

        foreach (ParticleSystem child in systems)
        {
            ParticleSystem.MainModule module = child.main;

            // Lifetime is frames times 0.2, e.g. 10 frames give 2.
            float lifetime = _frames * PlayerControls.FrameTime;

            module.startLifetime = lifetime;
            module.duration = lifetime;

            if (_toCenter)
                module.startSpeed = -child.shape.radius / lifetime;
        }

        main.Play();
    }
}
