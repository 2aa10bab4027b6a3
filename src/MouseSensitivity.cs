/*
 * Links a slider to a static sensitivity value that all scenes share, starting at 1. The slider
 * shows the current value on load and writes each change back.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class MouseSensitivity : MonoBehaviour
{
    public static float GlobalSensitivity { get; private set; } = 1;

    private void Start()
    {
        GetComponent<Slider>().value = GlobalSensitivity;
        GetComponent<Slider>().onValueChanged.AddListener(ChangeSensitivity);
    }

    public void ChangeSensitivity(float sens)
    {
        GlobalSensitivity = sens;
    }
}
