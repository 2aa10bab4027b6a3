/*
 * Tutorial zone that unlocks features on the entering DemoControls: one chroma unless it is set to
 * Void, plus any of health, abilities and special. Flags are only ever set to true, so entering
 * again changes nothing.
 */
using UnityEngine;


[RequireComponent(typeof(Collider))]
public class DemoUnlocker : TutorialZone
{
    [SerializeField] private Chroma _unlocking;
    [SerializeField] private bool _unlockHealth, _unlockAbilities, _unlockSpecial;

    protected override void ZoneEntered(DemoControls entered)
    {
        if (_unlocking != Chroma.Void)
        {
            ChromaStore<bool> owned = entered.UnlockedChromas;
            owned[_unlocking] = true;
            entered.UnlockedChromas = owned;
        }

        if (_unlockHealth)
        {
            entered.HealthUnlocked = true;
        }
        if (_unlockAbilities)
        {
            entered.AbilitiesUnlocked = true;
        }
        if (_unlockSpecial)
        {
            entered.SpecialUnlocked = true;
        }
    }
}
