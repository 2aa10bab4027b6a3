/*
 * Wraps the base fighter so that attacks, abilities, the special move and health loss only take
 * effect once their unlock flags allow them, and turns a death into a respawn sequence.
 */
using UnityEngine;
using Unity.Netcode;

public class DemoControls : CrystalControls
{
    public ChromaStore<bool> UnlockedChromas { get; set; }
    public bool AbilitiesUnlocked { get; set; }
    public bool SpecialUnlocked { get; set; }
    public bool HealthUnlocked { get; set; }
    public override void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source)
    {
        // While health is locked, the hit still goes through with its chroma, stagger and source,
        // but its damage is set to zero.
        if (HealthUnlocked)
            base.ProcessDamage(amount, chroma, stagger, source);
        else
            base.ProcessDamage(0, chroma, stagger, source);
        // A Dead state still at time zero is replaced by a death chain that respawns and then
        // idles, and health is forced to zero.
        if (State.StateName == "Dead" && State.StateTime == 0f)
        {
            State = new DeathState("Dead", 0f, 16, "Death1", "Respawn", 0, new PlayerState("Respawning", false, 0f, 9, "Respawn1", new LoopedState("Idle", true, 4f, 10, "Idle")));
            Health.Value = 0;
        }
    }

    protected override void OnAttack(Chroma attackChroma)
    {
        if (UnlockedChromas[attackChroma])
            base.OnAttack(attackChroma);
    }

    protected override void OnAbility(Chroma attackChroma)
    {
        if (AbilitiesUnlocked)
        {
            if (UnlockedChromas[attackChroma])
                base.OnAbility(attackChroma);
        }
    }

    protected override void OnSpecial()
    {
        if (SpecialUnlocked)
            base.OnSpecial();
    }
}
