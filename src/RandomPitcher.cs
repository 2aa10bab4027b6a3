/*
 * Gives the audio source a random pitch between _pitchMinMax x and y at start.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class RandomPitcher : MonoBehaviour
{
    [SerializeField] protected Vector2 _pitchMinMax;

    private void Start()
    {
        GetComponent<AudioSource>().pitch = Mathf.Lerp(_pitchMinMax.x, _pitchMinMax.y, Random.Range(0f, 1f));
    }
}
