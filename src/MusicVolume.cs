/*
 * Links a slider to the shared music manager's target volume, showing the current value on load
 * and writing each change straight back.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class MusicVolume : MonoBehaviour
{
    private void Start()
    {
        GetComponent<Slider>().value = MusicManager.GlobalMusic.TargetVolume;
        GetComponent<Slider>().onValueChanged.AddListener(ChangeVolume);
    }

    public void ChangeVolume(float volume)
    {
        MusicManager.GlobalMusic.TargetVolume = volume;
    }
}
