/*
 * Button hooks that show this object or flip its active state.
 */
using UnityEngine;

public class ButtonActivatable : MonoBehaviour
{
    public void ButtonActivate() => gameObject.SetActive(true);

    public void ButtonToggle() => gameObject.SetActive(!gameObject.activeSelf);
}
