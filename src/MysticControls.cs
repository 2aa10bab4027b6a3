/*
 * Drives a spellcaster fighter as a state machine: each handler replaces State with a new state
 * object, usually a chain that ends in a looped Idle. Each ability raises _steamLevel by one, up
 * to three. At three, abilities stop and the special unlocks; when the special's SteamState
 * succeeds, it clears the level and shoves nearby players. MysticShield adds orbs to Orbs when it
 * absorbs quick hits, the special fires them all and StateErase despawns them. ProcessDamage
 * applies the parry, stagger and death rules, and OnFinishUpdate eases the meters toward values
 * derived from the steam level.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class MysticControls : PlayerControls
{
    [Header("Mystic Vars")]
    [SerializeField] private ChromaSelect<GameObject> _projectiles;
    [SerializeField] private float _meterSpeed;
    /// <summary>
    /// Counts ability uses since the last pulse or death. It stays within 0 to 3 because OnAbility
    /// only increments it below 3, and a successful pulse or a death sets it back to 0.
    /// </summary>
    protected int _steamLevel = 0;
    /// <summary>
    /// Emptied from the end in OnSpecial and StateErase, so removing the last index never shifts
    /// the entries still waiting to be handled.
    /// </summary>
    public List<MysticOrb> Orbs { get; private set; } = new List<MysticOrb>();

    public override int MaxHealth => 12;
    public override string VisualsPath => "Mystic";
    public override float SprintFalloff => 1.8f;


    protected override void StateSetup()
    {
        State = new LoopedState("Idle");
    }

    public override void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source)
    {
        // Hits are ignored while dead or respawning, and when the source shares this fighter's
        // damage layer.
        if (State.StateName != "Dead" && State.StateName != "Respawning" && source.DamageLayer != DamageLayer)
        {
            // A quick hit during any Parry-chroma state deals no damage. A plain parry answers
            // with a counter hitbox centred one unit ahead and one unit up; Shielding also carries
            // Parry chroma but only plays a resist effect.
            if (State.StateChroma == Chroma.Parry && chroma == Chroma.Quick)
            {
                if (State.StateName != "Shielding")
                {
                    Attack(transform.position + transform.forward + Vector3.up, new Vector3(2.5f, 2, 3.5f), 2, Chroma.Parry, 3);
                    PlayParticlesRPC("ParryBlast", 1);
                }
                else
                    PlayParticlesRPC("ParryResist", 0);
            }
            else
            {
                if (State.StateChroma == Chroma.Parry && chroma == Chroma.Heavy)
                {
                    // Heavy beats parry: one extra point of damage is added.
                    amount += 1;
                    PlayParticlesRPC("ParryBreak", 1);
                }

                if (State.StateChroma == Chroma.Heavy && chroma == Chroma.Quick && stagger > 0)
                {
                    // A staggering quick hit against a heavy-chroma state adds one to the stagger.
                    stagger += 1;
                    PlayParticlesRPC("HeavyCancel", 1);
                }

                Health.Value -= amount;
                PlayParticlesRPC("Damage", 1);

                if (stagger > 0)
                {
                    // If already staggered, the remaining stagger time, floored to whole FrameTime
                    // steps, is added so staggers stack instead of restarting; for example, 0.5
                    // left with a FrameTime of 0.2 adds 2.
                    if (State.StateName == "Stagger")
                        stagger += Mathf.FloorToInt((State.StateDuration - State.StateTime) / FrameTime);
                    State = new PlayerState("Stagger", false, 1, stagger, "StaggerStart", new LoopedState("Idle"));
                }

                // Checked after the stagger, so a lethal hit replaces the stagger with death.
                // Steam and its effects are cleared, and the death state leads into Respawning and
                // then Idle.
                if (Health.Value <= 0)
                {
                    _steamLevel = 0;
                    DispelParticlesRPC();
                    PlayParticlesRPC("Death");
                    State = new DeathState("Dead", 0, 45, "Death1", "Respawn", 0, new PlayerState("Respawning", false, 0, 8, "Respawn1", new LoopedState("Idle")));
                }
            }
        }
    }

    protected override void OnAttack(Chroma attackChroma)
    {
        // Melee inputs only act in an actionable state, and each attack chains into an AttackEnd
        // recovery before Idle.
        if (State.IsActionable)
        {
            switch (attackChroma)
            {
                case Chroma.Quick:
                    PlayParticlesRPC("Quick", 5);
                    State = new MeleeState("QuickAttacking", Chroma.Quick, 1, 1, new Vector3(1.5f, 2, 2),
                                            1, 1, "QuickWindup", "QuickSuccess", 5,
                                            new PlayerState("AttackEnd", false, 2, 2, "Quick1", new LoopedState("Idle")));
                    break;
                case Chroma.Heavy:
                    PlayParticlesRPC("Heavy", 5);
                    State = new MeleeState("HeavyAttacking", Chroma.Heavy, 1, 3, new Vector3(1.5f, 2, 3),
                                            2, 4, "HeavyWindup1", "HeavySuccess", 5,
                                            new PlayerState("AttackEnd", false, 2, 3, "Heavy1", new LoopedState("Idle")));
                    break;
                case Chroma.Parry:
                    PlayParticlesRPC("Parry");
                    State = new PlayerState("Parrying", Chroma.Parry, 1, 4, "Parry1", new LoopedState("Idle"));
                    break;
            }
        }
    }

    protected override void OnAbility(Chroma attackChroma)
    {
        // Abilities need an actionable state and fewer than three steam levels, so at most three
        // can be used between pulses or deaths.
        if (State.IsActionable && _steamLevel < 3)
        {
            switch (attackChroma)
            {
                case Chroma.Quick:
                    PlayParticlesRPC("Bolt", 7);
                    // Two FiringStates are chained, each holding the quick projectile at a 0.5
                    // forward offset, before the AttackEnd recovery.
                    State = new FiringState("QuickBolting1", Chroma.Quick, 1, 2, _projectiles[attackChroma], 0.5f, "Bolt1Windup1", "Bolt", 5,
                                            new FiringState("QuickBolting2", Chroma.Quick, 1, 2, _projectiles[attackChroma], 0.5f, "Bolt2Windup1",
                                            new PlayerState("AttackEnd", false, 2, 2, "Bolt1", new LoopedState("Idle"))));
                    break;
                case Chroma.Heavy:
                    PlayParticlesRPC("Blast");
                    State = new FiringState("HeavyBlasting", Chroma.Heavy, 1, 6, _projectiles[attackChroma], 1.5f, "BlastWindup1",
                                            new PlayerState("AttackEnd", false, 2, 3, "Blast1", new LoopedState("Idle")));
                    break;
                case Chroma.Parry:
                    // The shield spawns at once rather than on success, 1.5 units ahead and up. It
                    // is then parented to this fighter so it follows; MysticShield finds its owner
                    // through its parents in Start, which Unity runs after this method returns.
                    Transform obj = Instantiate(_projectiles[attackChroma], transform.position + transform.forward * 1.5f + transform.up * 1.5f,
                                                  transform.rotation).transform;
                    obj.GetComponent<NetworkObject>().Spawn();
                    obj.transform.parent = transform;
                    PlayParticlesRPC("ParryRing", 0);
                    State = new PlayerState("Shielding", Chroma.Parry, 1, 4, "Parry1", new LoopedState("Idle"));
                    break;
            }
            // The level rises for any chroma once the gate passes, and the effects below show the
            // new level.
            _steamLevel++;
            switch (_steamLevel)
            {
                case 1:
                    PlayParticlesRPC("LeftSteam", 4);
                    PlayParticlesRPC("RightSteam", 6);
                    PlayParticlesRPC("Canister1");
                    break;
                case 2:
                    PlayParticlesRPC("LeftSteam", 5);
                    PlayParticlesRPC("RightSteam", 7);
                    PlayParticlesRPC("Canister2");
                    break;
                case 3:
                    PlayParticlesRPC("BigSteam");
                    PlayParticlesRPC("Canister3");
                    break;
            }
        }
    }

    protected override void OnSpecial()
    {
        // Needs full steam. The steam is cleared in SteamState.OnSucceed, not here, so it stays at
        // 3 until the pulse lands.
        if (State.IsActionable && _steamLevel >= 3)
        {
            State = new SteamState("SteamPulse", 1, 2, "SteamWindup1",
                new PlayerState("SteamFade", false, 1, 5, "Steam1", new LoopedState("Idle")));
            // Every stored orb fires at once; MysticOrb.Fire despawns the orb itself, so only the
            // list entry is removed here.
            while (Orbs.Count > 0)
            {
                int c = Orbs.Count - 1;
                Orbs[c].Fire(this);
                Orbs.RemoveAt(c);
            }
        }
    }

    protected override void StateErase()
    {
        // Orbs are despawned without firing, which leaves the list empty.
        while (Orbs.Count > 0)
        {
            int c = Orbs.Count - 1;
            Orbs[c].NetworkObject.Despawn();
            Orbs.RemoveAt(c);
        }
    }

    protected override void OnFinishUpdate()
    {
        // Each call moves a meter a share of the gap to its target equal to _meterSpeed times the
        // fixed step. With a speed of 5 and a 0.02 step, SpecialCharge at 0 heading for 2/3
        // becomes about 0.067.
        SpecialCharge.Value = Mathf.Lerp(SpecialCharge.Value, _steamLevel / 3f, _meterSpeed * Time.fixedDeltaTime);
        // AbilityCharge drains toward 0 at full steam, when OnAbility refuses input, and otherwise
        // refills toward 1.
        if (_steamLevel == 3)
            AbilityCharge.Value = Mathf.Lerp(AbilityCharge.Value, 0, _meterSpeed * Time.fixedDeltaTime);
        else
            AbilityCharge.Value = Mathf.Lerp(AbilityCharge.Value, 1, _meterSpeed * Time.fixedDeltaTime);
    }

    [Rpc(SendTo.Everyone)]
    private void DispelParticlesRPC()
    {
        // Does nothing while the network is not running.
        if (NetworkManager?.IsListening != true) return;
        Dispellable.Dispel(this, 0);
    }

    protected override void OnMovement(Vector2 moveDir)
    {
        if (State.StateName == "Walking" || State.StateName == "Sprinting")
        {
            if (moveDir == Vector2.zero)
                State = new LoopedState("Idle");

            // A footstep plays on the tick that would carry the animation past 0.4 seconds, but
            // only for sprints and the two step animations.
            if (State.AnimationTime <= 0.4f && State.AnimationTime + Time.fixedDeltaTime > 0.4f)
            {
                if (State.StateName == "Sprinting" || State.CurrentAnimation == "StepLeft" || State.CurrentAnimation == "StepRight")
                    PlayParticlesRPC("Footstep", 0);
            }
        }

        // Walking starts from Idle, or from a sprint whose SprintCharge has fallen to 2 or below.
        if (State.StateName == "Idle" || (State.StateName == "Sprinting" && SprintCharge.Value <= 2))
        {
            if (moveDir != Vector2.zero)
                State = new LoopedState("Walking", true, 4, 20, "StepRight");
        }

        // This runs after the check above, so with more than 2 charge an Idle fighter can reach
        // Sprinting within a single call.
        if (State.StateName == "Walking" && SprintCharge.Value > 2)
            State = new SprintState("Sprinting", false, 6, 8, "SprintLeft");
    }

    /// <summary>
    /// An attack state that, on success, spawns FiringProjectile ForwardsOffset units ahead and two
    /// units above the fighter, facing the fighter's way. The fighter is set as the bolt's Source
    /// after the network spawn.
    /// </summary>
    private class FiringState : PlayerState
    {
        public GameObject FiringProjectile { get; }
        public float ForwardsOffset { get; }

        public FiringState(string name, Chroma chroma, float speed, int duration, GameObject projectile, float forwards, string anim, PlayerState next) :
            base(name, chroma, speed, duration, anim, next)
        {
            FiringProjectile = projectile;
            ForwardsOffset = forwards;
        }

        public FiringState(string name, Chroma chroma, float speed, int duration, GameObject projectile, float forwards, string anim, string particle, int limb, PlayerState next) :
            base(name, chroma, speed, duration, anim, particle, limb, next)
        {
            FiringProjectile = projectile;
            ForwardsOffset = forwards;
        }

        public override void OnSucceed(PlayerControls self)
        {
            MysticBolt obj = Instantiate(FiringProjectile, self.transform.position +
                                        self.transform.forward * ForwardsOffset + Vector3.up * 2, self.transform.rotation).GetComponent<MysticBolt>();
            obj.NetworkObject.Spawn();
            obj.Source = self;
        }
    }

    /// <summary>
    /// A pulse state. On success it clears the steam and its effects, then pushes every other
    /// player with a collider inside a box of half-extents 3 (6 units a side) 0.75 units directly
    /// away.
    /// </summary>
    private class SteamState : PlayerState
    {
        public SteamState(string name, float speed, int duration, string anim, PlayerState next) : base(name, false, speed, duration, anim, next) { }

        public override void OnSucceed(PlayerControls self)
        {
            MysticControls my = (MysticControls)self;
            my._steamLevel = 0;
            self.PlayParticlesRPC("SteamPulse", 0);
            my.DispelParticlesRPC();

            // The list starts with the caster so the caster is never pushed. Each player is
            // checked before being added, so a player with several colliders is pushed only once.
            List<PlayerControls> toStagger = new List<PlayerControls> { self };
            foreach (Collider coll in Physics.OverlapBox(self.transform.position, Vector3.one * 3, self.transform.rotation))
            {
                PlayerControls pl = coll.GetComponentInParent<PlayerControls>();
                if (!toStagger.Contains(pl) && pl != null)
                {
                    toStagger.Add(pl);
                    // If both positions coincide, the normalized direction is zero and no push is
                    // added.
                    pl.ImposedMotion += (pl.transform.position - self.transform.position).normalized * 0.75f;
                }
            }
        }
    }
}
