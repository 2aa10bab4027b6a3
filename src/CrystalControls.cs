/*
 * Implements the crystal fighter on top of PlayerControls' state machine, where every action is a
 * PlayerState chained to the state that follows it. OnAttack picks a basic move unless the
 * attack's chroma matches _equippedChroma, which selects a weapon attack instead. The nested state
 * classes set _equippedChroma when an equip succeeds and clear it when a weapon attack succeeds or
 * a block ends. ProcessDamage turns Quick hits on Parry-chroma states into counters or resistance,
 * and otherwise applies damage, stagger and death. OnFinishUpdate runs the wall cooldown and the
 * ability meter, and sends foot-crystal scaling to every client.
 */
using System.Linq;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Player controller for the Crystal Mage. Handles abilities such as crystal mode switching
/// </summary>
public class CrystalControls : PlayerControls
{
    [Header("Crystal Vars")]
    [SerializeField] private GameObject[] _footCrystals;
    [SerializeField] private float _footHeight;
    /// <summary>
    /// Prefab spawned by WallingState; it must carry a CrystalWall component.
    /// </summary>
    [SerializeField] private GameObject _wall;
    [SerializeField] private float _wallRecharge;
    [SerializeField] private float _meterSpeed;

    /// <summary>
    /// Seconds left before the wall can be raised again; it keeps falling below zero once the
    /// cooldown is over.
    /// </summary>
    private float _currentWallRecharge;
    /// <summary>
    /// The one live wall; raising a new one breaks and despawns this one first.
    /// </summary>
    private CrystalWall _currentWall;
    /// <summary>
    /// Chroma of the summoned weapon, or Chroma.None when nothing is equipped; only the nested
    /// states change it.
    /// </summary>
    private Chroma _equippedChroma;

    public override int MaxHealth => 14;
    public override string VisualsPath => "Crystal";
    public override float SprintFalloff => 0f;

    protected override void StateSetup()
    {
        // Starts looping Idle and shows the gem on both hands (limb 6 pairs with the left particle
        // and 9 with the right, as in EquippingState).
        State = new LoopedState("Idle", true, 4, 10, "Idle");
        PlayParticlesRPC("ScoopGem", 6);
        PlayParticlesRPC("ScoopGem", 9);
    }

    public override void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source)
    {
        // Hits are dropped while dead or respawning and when the source shares this fighter's
        // DamageLayer.
        if (State.StateName != "Dead" && State.StateName != "Respawning" && source.DamageLayer != DamageLayer)
        {
            // A Quick hit on any Parry-chroma state deals no damage; only the named states below
            // add a reaction, and any other Parry state simply ignores the hit.
            if (State.StateChroma == Chroma.Parry && chroma == Chroma.Quick)
            {
                if (State.StateName == "Parrying" || State.StateName == "MiniParrying")
                {
                    // Counters with a box one unit ahead and one unit up, passing 2 and 3 with the
                    // Parry chroma.
                    Attack(transform.position + transform.forward + Vector3.up, new Vector3(2.5f, 3.5f, 3.5f), 2, Chroma.Parry, 3, null);
                    PlayParticlesRPC("ParryBlast", 1);
                }
                else if(State.StateName == "BarrierEquipping")
                {
                    PlayParticlesRPC("ParryResist", 1);
                }
                else if(State.StateName == "Blocking")
                {
                    PlayParticlesRPC("BarrierBlast", 1);
                    IEnumerable<IDamageReciever> hit = Attack(transform.position + transform.forward + Vector3.up, new Vector3(4f, 3.5f, 4f), 3, Chroma.Parry, 5, null);
                    foreach(PlayerControls pc in hit.OfType<PlayerControls>())
                    {
                        // Each player caught in the blast is pushed along this fighter's facing.
                        pc.ImposedMotion += transform.forward;
                    }
                    // A successful block becomes a one-frame Parry-chroma state before returning
                    // to Idle.
                    State = new PlayerState("MiniParrying", Chroma.Parry, 1, 1, "BarrierSuccess", new LoopedState("Idle", true, 4, 10, "Idle"));
                }
            }
            else
            {
                if (State.StateChroma == Chroma.Parry && chroma == Chroma.Heavy)
                {
                    // Heavy breaks parries: a 2-damage Heavy hit on a Parry state deals 3.
                    amount += 1;
                    PlayParticlesRPC("ParryBreak", 1);
                }
                if (State.StateChroma == Chroma.Heavy && chroma == Chroma.Quick && stagger > 0)
                {
                    // A staggering Quick hit during a Heavy state adds one stagger frame.
                    stagger += 1;
                    PlayParticlesRPC("HeavyCancel", 1);
                }
                Health.Value -= amount;
                PlayParticlesRPC("Damage", 1);
                if (stagger > 0)
                {
                    if (State.StateName == "Stagger")
                    {
                        // A new stagger adds the frames left in the current one; e.g. a duration
                        // of 0.5, a time of 0.2 and a FrameTime of 0.1 add 3 frames, so a stagger
                        // of 2 becomes 5.
                        stagger += Mathf.FloorToInt((State.StateDuration - State.StateTime) / FrameTime);
                    }
                    State = new PlayerState("Stagger", false, 1, stagger, "StaggerStart", new LoopedState("Idle", true, 4, 10, "Idle"));
                }
                // Checked after stagger so that a lethal hit replaces the Stagger state with
                // death; health can go below zero.
                if (Health.Value <= 0)
                {
                    PlayParticlesRPC("Death", 1);
                    // After 45 frames of death the chained Respawning state plays for 9 frames and
                    // then returns to Idle.
                    State = new DeathState("Dead", 0, 45, "Death1", "Respawn", 0, new PlayerState("Respawning", false, 0, 9, "Respawn1", new LoopedState("Idle", true, 4, 10, "Idle")));
                }
            }
        }
    }

    protected override void OnAttack(Chroma attackChroma)
    {
        if(State.IsActionable)
        {
            // With nothing equipped, _equippedChroma is None, so every input takes this basic
            // branch.
            if (attackChroma != _equippedChroma)
            {
                switch (attackChroma)
                {
                    case Chroma.Quick:
                        PlayParticlesRPC("Quick", 6);
                        State = new MeleeState("QuickAttacking", Chroma.Quick, 1, 1, new Vector3(1.5f, 3, 3), 1, 1, "QuickWindup", "QuickSuccess", 6, new PlayerState("AttackEnd", false, 2, 2, "Quick1", new LoopedState("Idle", true, 4, 10, "Idle")));
                        break;
                    case Chroma.Heavy:
                        PlayParticlesRPC("Heavy", 6);
                        PlayParticlesRPC("Heavy", 9);
                        // Heavy uses a wider, shallower box than Quick and passes 3 instead of 1
                        // for the duration argument.
                        State = new MeleeState("HeavyAttacking", Chroma.Heavy, 1, 3, new Vector3(2.5f, 2, 3), 2, 4, "HeavyWindup1", "HeavySuccess", 1, new PlayerState("AttackEnd", false, 2, 3, "Heavy1", new LoopedState("Idle", true, 4, 10, "Idle")));
                        break;
                    case Chroma.Parry:
                        PlayParticlesRPC("Parry", 1);
                        State = new PlayerState("Parrying", Chroma.Parry, 1, 4, "Parry1", new LoopedState("Idle", true, 4, 10, "Idle"));
                        break;
                }
            }
            else
            {
                switch (attackChroma)
                {
                    case Chroma.Quick:
                        PlayParticlesRPC("Quick", 9);
                        // The spike is summoned only on the right hand, so its attack uses limb 9.
                        State = new EquippedState("SpikeAttacking",Chroma.Quick, 1,1, new Vector3(1.5f, 3, 4), 1, 3, 2, "SpikeWindup", "SpikeSuccess", 9, new PlayerState("AttackEnd", false, 2, 2, "Spike1", new LoopedState("Idle", true, 4, 10, "Idle")));
                        break;
                    case Chroma.Heavy:
                        PlayParticlesRPC("Heavy", 6);
                        PlayParticlesRPC("Heavy", 9);
                        // Two claw swings are chained, right (limb 9) then left (limb 6); the
                        // first swing's success already unequips, but the left swing still follows
                        // because it is built in advance.
                        State = new EquippedState("DualClawAttacking", Chroma.Heavy, 1, 3, new Vector3(2.5f, 2, 3), 2, 3, 2, "HeavyWindup1", "ClawSuccessRight", 9, new EquippedState("ClawAttacking", Chroma.Heavy, 1, 2, new Vector3(2.5f, 2, 3), 2, 3, 3, "HeavyWindup1", "ClawSuccessLeft", 6, new PlayerState("AttackEnd", false, 2, 2, "Heavy1", new LoopedState("Idle", true, 4, 10, "Idle"))));
                        break;
                    case Chroma.Parry:
                        PlayParticlesRPC("Barrier", 0);
                        // The barrier turns Parry input into a Blocking state, which ProcessDamage
                        // checks for Quick hits; ArmoredState.OnEnd removes the barrier
                        // afterwards.
                        State = new ArmoredState("Blocking", Chroma.Parry, 1, 4, 4, "Barrier1", "BarrierFail", 0, new LoopedState("Idle", true, 4, 10, "Idle"));
                        break;
                }
            }
        }
    }

    protected override void OnAbility(Chroma attackChroma)
    {
        // A new weapon can be summoned only when none is equipped.
        if (State.IsActionable && _equippedChroma == Chroma.None)
        {
            switch (attackChroma)
            {
                case Chroma.Quick:
                    PlayParticlesRPC("SpikeEquip", 0);
                    // Uses the hand overload with true, so the spike appears only in the right
                    // hand.
                    State = new EquippingState("SpikeEquipping", Chroma.Quick, 1, 2, "Spike", true, "EquipSpike1", new PlayerState("EquipEnd", false, 2, 3, "EquippedSpike1", new LoopedState("Idle", true, 4, 10, "Idle")));
                    break;
                case Chroma.Heavy:
                    PlayParticlesRPC("ClawEquip", 0);
                    State = new EquippingState("ClawEquipping", Chroma.Heavy, 1, 4, "Claw", "EquipClaws1", new PlayerState("EquipEnd", false, 2, 3, "EquippedClaws1", new LoopedState("Idle", true, 4, 10, "Idle")));
                    break;
                case Chroma.Parry:
                    PlayParticlesRPC("BarrierEquip", 1);
                    State = new EquippingState("BarrierEquipping", Chroma.Parry, 1, 3, "Barrier", "EquipBarrier1", new PlayerState("EquipEnd", false, 2, 3, "EquippedBarrier1", new LoopedState("Idle", true, 4, 10, "Idle")));
                    break;
            }
        }
    }

    protected override void OnSpecial()
    {
        // The wall needs the cooldown to have run out; WallingState restarts it only when a wall
        // is actually placed.
        if(State.IsActionable && _currentWallRecharge <= 0)
        {
            PlayParticlesRPC("WallCharge", 0);
            State = new WallingState("WallStomping", 1, 4, _wall, 2f, "StompWindup1", new PlayerState("AttackEnd", false, 2, 3, "Stomp1", new LoopedState("Idle", true, 4, 10, "Idle")));
        }
    }

    protected override void OnFinishUpdate()
    {
        // Read before the decrement so the frame that crosses zero still enters the block and
        // fires WallRecharge once.
        bool wallRecharging = _currentWallRecharge > 0;
        _currentWallRecharge -= Time.fixedDeltaTime;
        if (wallRecharging)
        {
            // Fill from 0 to 1 as the cooldown runs, e.g. with _wallRecharge 10 and 4 seconds left
            // the charge is 0.6.
            SpecialCharge.Value = 1 - (_currentWallRecharge / _wallRecharge);
            if(_currentWallRecharge <= 0)
            {
                PlayParticlesRPC("WallRecharge", 0);
                SpecialCharge.Value = 1;
            }
        }
        SetFootHeightRPC(_currentWallRecharge);
        if (_equippedChroma == Chroma.None)
        {
            // Eases the meter toward full while unequipped and toward empty while equipped; e.g.
            // with _meterSpeed times the step at 0.1, 0.5 moves to 0.55.
            AbilityCharge.Value = Mathf.Lerp(AbilityCharge.Value, 1, _meterSpeed * Time.fixedDeltaTime);
        }
        else
        {
            AbilityCharge.Value = Mathf.Lerp(AbilityCharge.Value, 0, _meterSpeed * Time.fixedDeltaTime);
        }
    }

    [Rpc(SendTo.Everyone)]
    private void SetFootHeightRPC(float cooldown)
    {
        foreach (GameObject foot in _footCrystals)
        {
            // Position is reset before each offset so the shift does not build up over calls.
            foot.transform.localPosition = new Vector3(0, 0, 0);
            if (cooldown > 0)
            {
                // Height shrinks as the cooldown grows and tends toward 0.3; e.g. a cooldown of 1
                // gives 0.3 + 0.7 / 4 = 0.475.
                float height = 0.3f + (0.7f / (1 + cooldown * 3));
                foot.transform.localScale = new Vector3(1, height, 1);
                // Lowers the foot by the height it lost, e.g. _footHeight 0.5 at height 0.475
                // moves it down 0.2625 in world space.
                foot.transform.position += Vector3.down * (_footHeight - (height * _footHeight));
            }
            else
            {
                foot.transform.localScale = Vector3.one;
            }
        }
    }

    [Rpc(SendTo.Everyone)]
    private void DispelDecorRPC(int crystalType)
    {
        // Runs on every client, so Dispellable.Dispel sees the same crystal type everywhere.
        Dispellable.Dispel(this, crystalType);
    }

    protected override void OnMovement(Vector2 moveDir)
    {
        if (State.StateName == "Walking")
        {
            if (moveDir == Vector2.zero)
            {
                State = new LoopedState("Idle", true, 4, 10, "Idle");
            }
            // Plays a footstep once, when the next step carries a step animation past 0.4.
            if(State.AnimationTime <= 0.4f && State.AnimationTime + Time.fixedDeltaTime > 0.4f && (State.CurrentAnimation == "StepLeft" || State.CurrentAnimation == "StepRight"))
            {
                PlayParticlesRPC("Footstep", 0);
            }
        }
        else if (State.StateName == "Idle")
        {
            if (moveDir != Vector2.zero)
            {
                // Idle and Walking switch only on whether there is any move input; other states
                // leave movement alone here.
                State = new LoopedState("Walking", true, 4, 20, "StepRight");
            }
        }
    }

    /// <summary>
    /// Melee state for a summoned weapon; a successful hit spends the weapon.
    /// </summary>
    private class EquippedState : MeleeState
    {
        public int DispellingType {  get; }

        public EquippedState(string name, Chroma chroma, float speed, int duration, Vector3 size, int damage, int stagger, int dispel, string anim, string particle, int limb, PlayerState next) : base(name, chroma, speed, duration, size, damage, stagger, anim, particle, limb, next) 
        {
            DispellingType = dispel;
        }

        public override void OnSucceed(PlayerControls self)
        {
            base.OnSucceed(self);
            CrystalControls cControls = (CrystalControls)self;
            cControls.DispelDecorRPC(DispellingType);
            cControls.PlayParticlesRPC("ScoopGem", 6);
            cControls.PlayParticlesRPC("ScoopGem", 9);
            // Clearing the equipment sends later attacks of this chroma back to the basic moves.
            cControls._equippedChroma = Chroma.None;
        }
    }

    /// <summary>
    /// Block state whose end dispels and unequips, so the barrier lasts one block.
    /// </summary>
    private class ArmoredState : PlayerState
    {
        public int DispellingType { get; }
        public ArmoredState(string name, Chroma chroma, float speed, int duration, int dispel, string anim, string particle, int limb, PlayerState next) : base(name, chroma, speed, duration, anim, particle, limb, next)
        {
            DispellingType = dispel;
        }

        public override void OnEnd(PlayerControls self)
        {
            CrystalControls cControls = (CrystalControls)self;
            cControls.DispelDecorRPC(DispellingType);
            cControls.PlayParticlesRPC("ScoopGem", 6);
            cControls.PlayParticlesRPC("ScoopGem", 9);
            cControls._equippedChroma = Chroma.None;
        }
    }

    private class EquippingState : PlayerState
    {
        public string EquipmentParticle { get; }
        public bool DoubleEquipment { get; }
        public bool RightHand { get; }

        /// <summary>
        /// Initializes an Equipping state that causes two sets of the given particle when complete
        /// </summary>
        /// <param name="name">The state's name</param>
        /// <param name="chroma">The state's chroma</param>
        /// <param name="speed">The state's speed</param>
        /// <param name="duration">The frame duration of the state</param>
        /// <param name="equipment">The name of the particle to summon</param>
        /// <param name="anim">The name of the animation to play</param>
        /// <param name="next">The state after completion</param>
        public EquippingState(string name, Chroma chroma, float speed, int duration, string equipment, string anim, PlayerState next) : base(name, chroma, speed, duration, anim, next) 
        { 
            EquipmentParticle = equipment; 
            // RightHand stays false here; DoubleEquipment takes priority in OnSucceed.
            DoubleEquipment = true;
        }
        /// <summary>
        /// Initializes an Equipping state that allows choosing between right or left hand equipment
        /// </summary>
        /// <param name="name">The state's name</param>
        /// <param name="chroma">The state's chroma</param>
        /// <param name="speed">The state's speed</param>
        /// <param name="duration">The frame duration of the state</param>
        /// <param name="equipment">The name of the particle to summon</param>
        /// <param name="anim">The name of the animation to play</param>
        /// <param name="next">The state after completion</param>
        public EquippingState(string name, Chroma chroma, float speed, int duration, string equipment, bool hand, string anim, PlayerState next) : base(name, chroma, speed, duration, anim, next)
        {
            EquipmentParticle = equipment;
            // DoubleEquipment stays false, so OnSucceed uses this hand choice.
            RightHand = hand;
        }

        public override void OnSucceed(PlayerControls self)
        {
            CrystalControls cControls = (CrystalControls)self;
            // Every equip dispels crystal type 1, whichever weapon is summoned.
            cControls.DispelDecorRPC(1);
            if (DoubleEquipment)
            {
                cControls.PlayParticlesRPC(EquipmentParticle + "Left", 6);
                cControls.PlayParticlesRPC(EquipmentParticle + "Right", 9);
            }
            else if(RightHand)
            {
                cControls.PlayParticlesRPC(EquipmentParticle, 9);
            }
            else
            {
                cControls.PlayParticlesRPC(EquipmentParticle, 6);
            }
            // The equipped chroma is the state's own chroma, which ties the weapon to the matching
            // attack button.
            cControls._equippedChroma = StateChroma;
        }
    }

    private class WallingState : PlayerState
    {
        public GameObject WallBuilding {  get; }
        public float ForwardsOffset { get; }

        public WallingState(string name, float speed, int duration, GameObject wall, float forwards, string anim, PlayerState next) : base(name, false, speed, duration, anim, next) 
        {
            WallBuilding = wall;
            ForwardsOffset = forwards;
        }

        public override void OnSucceed(PlayerControls self)
        {
            // Looks for ground 2 units ahead, casting from 0.5 up and 1.5 down, so the ground can
            // be at most 1 unit below the feet; with no hit, no wall is placed and no cooldown
            // starts.
            if (Physics.Raycast(self.transform.position + (self.transform.forward * ForwardsOffset) + Vector3.up * 0.5f, Vector3.down, out RaycastHit hit, 1.5f))
            {
                CrystalControls cControls = (CrystalControls)self;
                CrystalWall wall = Instantiate(WallBuilding, hit.point, self.transform.rotation).GetComponent<CrystalWall>();
                // Spawned on the network before Source is set; Spawn(false) keeps it from being
                // destroyed along with the scene.
                wall.NetworkObject.Spawn(false);
                wall.Source = self;
                if(cControls._currentWall != null)
                {
                    cControls._currentWall.BreakRPC();
                    cControls._currentWall.NetworkObject.Despawn();
                }
                cControls._currentWall = wall;
                // The cooldown starts only after a wall is placed.
                cControls._currentWallRecharge = cControls._wallRecharge;
            }
        }
    }
}
