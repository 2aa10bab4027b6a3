/*
 * Eases this object's image colour back to the colour it had at Start.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ColorReverter : MonoBehaviour
{
    private Image _coloredImage;
    private Color _originalColor;
    [SerializeField] private float _revertSpeed;

    void Start()
    {
        _coloredImage = GetComponent<Image>();
        _originalColor = _coloredImage.color;
    }

    void Update()
    {
        // Lerp's t is clamped to 1, so the colour snaps back once speed times frame time reaches
        // 1.
        _coloredImage.color = Color.Lerp(_coloredImage.color, _originalColor, _revertSpeed * Time.deltaTime);
    }
}
