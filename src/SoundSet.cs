/*
 * Plays one clip picked at random from the set on Awake; integer Random.Range excludes its upper
 * bound, so the index stays below Length.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundSet : MonoBehaviour
{
    [SerializeField] private AudioClip[] _set;

    private void Awake()
    {
        AudioSource source = GetComponent<AudioSource>();
        source.clip = _set[Random.Range(0, _set.Length)];
        source.Play();
    }
}
