/*
 * Cross-fades background music between two audio sources: the current one eases toward a target
 * volume while the other eases to silence and stops.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    public static MusicManager GlobalMusic { get; private set; }
    [SerializeField] private AudioSource _currentSource;
    [SerializeField] private AudioSource _transitionSource;
    [SerializeField] private float _transitionSpeed;
    public float TargetVolume {get;set;} = 0.7f;

    private void Awake()
    {
        GlobalMusic = this;   
    }

    private void Update()
    {
        // Each frame closes a fixed fraction of the gap, so fades depend on frame rate; with speed
        // 0.1, a track at 0.1 reaches 0.16 on the next frame when the target is 0.7.
        _currentSource.volume = Mathf.Lerp(_currentSource.volume, TargetVolume, _transitionSpeed);
        _transitionSource.volume = Mathf.Lerp(_transitionSource.volume, 0f, _transitionSpeed);
        if (_transitionSource.volume < 0.01f)
            _transitionSource.Stop();
    }

    public void ChangeTrack(string trackName)
    {
        AudioSource currentSource = _currentSource;
        // Swapping the roles lets the old track fade out while the new clip, loaded from the Music
        // folder in Resources, starts at 0.1 and rises.
        _currentSource = _transitionSource;
        _transitionSource = currentSource;
        _currentSource.volume = 0.1f;
        _currentSource.clip = Resources.Load<AudioClip>("Music/" + trackName);
        _currentSource.Play();
    }
}
