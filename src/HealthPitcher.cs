/*
 * Pitches a sound by the parent player's health fraction within _pitchMinMax.
 */
using UnityEngine;

public class HealthPitcher : RandomPitcher
{
    private void Start()
    {
        // With 50 of 100 health and a range of 0.8 to 1.2 this gives 1.0; the float cast keeps the
        // ratio fractional.
        GetComponent<AudioSource>().pitch = 
            (float)GetComponentInParent<PlayerControls>().Health.Value/
            GetComponentInParent<PlayerControls>().MaxHealth *
            (_pitchMinMax.y - _pitchMinMax.x) + _pitchMinMax.x;
    }
}
