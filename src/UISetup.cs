/*
 * Pushes this player's configured health bar look, ability icons and texts, and sprint maximum
 * into the shared game HUD. Update retries each frame until the owning client sees both the HUD
 * singleton and its own player controls. It then runs the setup once and disables itself.
 */
using UnityEngine;
using Unity.Netcode;
public class UISetup : NetworkBehaviour
{
    [field: Header("Healthbar")]
    [field: SerializeField]
    public Sprite BarBackground { get; private set; }
    [field: SerializeField]
    public Color MeterColor { get; private set; }
    [field: Header("Ability/Special Info")]
    [field: SerializeField]
    public ChromaSelect<Sprite> AbilityIcons { get; private set; }
    [field: SerializeField]
    public ChromaSelect<string> AbilityNames { get; private set; }
    [field: SerializeField]
    public ChromaSelect<string> AbilityInfo { get; private set; }
    [field: Header("Sprint Info")]
    [field: SerializeField]
    public float SprintMax { get; private set; }
    private void Update()
    {
        if(IsOwner && GameGUI.Singleton != null &&  PlayerControls.Self != null)
        {
            GameGUI.Singleton.HealthBar.HealthSetup(BarBackground, MeterColor);
            GameGUI.Singleton.AbilityStates.IconsSetup(AbilityIcons);
            GameGUI.Singleton.AbilityText.TextSetup(AbilityNames, AbilityIcons, AbilityInfo);
            GameGUI.Singleton.SprintState.ChargeSetup(SprintMax);
            enabled = false;
        }
    }
}
