/*
 * Each physics tick, shows one object when the selected chroma equals the configured one and the
 * other object otherwise. The second object reads the first's freshly set state.
 */
using UnityEngine;

public class ChromaToggler : MonoBehaviour
{
    [SerializeField] private GameObject _whenCorrect;
    [SerializeField] private GameObject _whenIncorrect;
    [SerializeField] private Chroma _correctChroma;

    void FixedUpdate()
    {
        if (PlayerControls.Self == null) return;
        _whenCorrect.SetActive(PlayerControls.Self.SelectedChroma == _correctChroma);
        _whenIncorrect.SetActive(!_whenCorrect.activeSelf);
    }
}
