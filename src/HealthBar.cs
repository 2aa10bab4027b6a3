/*
 * Draws a health bar sized in fixed-width units per health point. HealthSetup sizes the frame and
 * bar from the player's maximum health and applies their sprite and colour. After that, each
 * physics tick resizes the bar to current health and grows a trailing strip by the health just
 * lost, which then shrinks away.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour
{
    private bool _isSetup;
    [SerializeField] private RectTransform _healthBackground;
    [SerializeField] private RectTransform _healthBar;
    [SerializeField] private RectTransform _healthRetraction;
    [SerializeField] private float _healthRectractSpeed;
    private int _prevHealth;
    private float _healthUnitWidth;
    private float _healthOutline;

    public void HealthSetup(Sprite background, Color meter)
    {
        // Widths are captured only on the first call, so the authored bar is one health unit wide.
        // Later calls resize from those saved widths rather than from already-enlarged rects.
        if (!_isSetup)
        {
            _healthUnitWidth = _healthBar.rect.width;
            _healthOutline = _healthBackground.rect.width;

            _healthBackground.gameObject.SetActive(true);
        }

        // With max health 10, a unit width of 8 and an outline of 4, the background becomes 84
        // wide and the bar 80.
        _healthBackground.sizeDelta = new Vector2(_healthOutline + PlayerControls.Self.MaxHealth * _healthUnitWidth, _healthBackground.rect.height);
        _healthBar.sizeDelta = new Vector2(PlayerControls.Self.MaxHealth * _healthUnitWidth, _healthBar.rect.height);

        _healthBackground.GetComponent<Image>().sprite = background;
        _healthBar.GetComponent<Image>().color = meter;

        _prevHealth = PlayerControls.Self.Health.Value;
        _isSetup = true;
    }

    private void FixedUpdate()
    {
        if (_isSetup)
        {
            // A positive difference means health was lost since the previous tick.
            float updateRetraction = _prevHealth - PlayerControls.Self.Health.Value;
            _prevHealth = PlayerControls.Self.Health.Value;

            // The bar width is current health times unit width, and its height is kept.
            _healthBar.sizeDelta = Vector2.right * PlayerControls.Self.Health.Value * _healthUnitWidth + Vector2.up * _healthBar.rect.height;

            // Lost health is added to the trailing strip, and then the strip's width is divided by
            // the retract speed each tick. With speed 2, a width of 8 goes to 4, then 2, then 1.
            _healthRetraction.sizeDelta += Vector2.right * updateRetraction * _healthUnitWidth;
            _healthRetraction.sizeDelta = new Vector2(_healthRetraction.rect.width / _healthRectractSpeed, _healthRetraction.rect.height);
        }
    }
}
