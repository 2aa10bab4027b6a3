/*
 * Destroys its object once every child particle system has stopped and no child audio is playing,
 * checked each frame. Having no systems or no sources counts as finished.
 */
using System.Linq;
using UnityEngine;

public class ParticleExpiration : MonoBehaviour
{
    protected ParticleSystem[] _particles;
    protected AudioSource[] _audio;

    private void Start()
    {
        _particles = GetComponentsInChildren<ParticleSystem>();
        _audio = GetComponentsInChildren<AudioSource>();
    }

    private void Update()
    {
        if (_particles.Length == 0 || _particles.All(system => system.isStopped))
        {
            if (_audio.Length == 0 || _audio.All(system => !system.isPlaying))
                Destroy(gameObject);
        }
    }
}
