/*
 * Drives the ability panel on each physics tick. It shows the local player's selected-chroma icon,
 * tinted with that chroma's colour, and sets the heights of two recharge bars from the player's
 * charge values. IconsSetup reveals the panel and swaps in a new icon set.
 */
using UnityEngine;
using UnityEngine.UI;

public class AbilityStates : MonoBehaviour
{
    [SerializeField] private GameObject _stateArea;
    [SerializeField] private Image _abilityIcons;
    [SerializeField] private Image _specialIcon;
    [SerializeField] private ChromaSelect<Sprite> _iconSet;
    [SerializeField] private RectTransform _abilityRecharge;
    [SerializeField] private RectTransform _specialRecharge;
    private float _defaultHeight;

    /// <summary>
    /// Only the ability bar's starting height is recorded, and both bars scale from it, so they
    /// should share the same full height.
    /// </summary>
    private void Start() => _defaultHeight = _abilityRecharge.sizeDelta.y;

    public void IconsSetup(ChromaSelect<Sprite> icons)
    {
        _stateArea.SetActive(true);
        // The special ability's icon comes from the None slot of the set.
        _specialIcon.sprite = icons[Chroma.None];
        _iconSet = icons;
    }

    /// <summary>
    /// This runs from the first tick, even before IconsSetup, so the inspector icon set is used
    /// until replaced; ticks with no local player (spectator, dedicated server) are skipped.
    /// </summary>
    private void FixedUpdate()
    {
        if (PlayerControls.Self == null) return;
        // With no chroma selected the icon is hidden, although its sprite and colour are still
        // updated below.
        if (PlayerControls.Self.SelectedChroma == Chroma.None)
        {
            _abilityIcons.enabled = false;
        }
        else if (!_abilityIcons.enabled)
        {
            _abilityIcons.enabled = true;
        }

        _abilityIcons.sprite = _iconSet[PlayerControls.Self.SelectedChroma];
        _abilityIcons.color = TuffColors.ChromaColors[PlayerControls.Self.SelectedChroma];

        // Charge acts as a fraction of full height: with a default height of 100, a charge of 0.25
        // gives 25.
        _abilityRecharge.sizeDelta = new Vector2(_abilityRecharge.sizeDelta.x, _defaultHeight * PlayerControls.Self.AbilityCharge.Value);
        _specialRecharge.sizeDelta = new Vector2(_specialRecharge.sizeDelta.x, _defaultHeight * PlayerControls.Self.SpecialCharge.Value);
    }
}
