/*
 * Defines one fighter: 11 health, Idle as its resting state, and the state chains built for each
 * attack, ability, dash and movement input. Incoming damage is filtered by state and layer, then
 * chroma matchups adjust damage and stagger before stagger or death chains replace the current
 * state. After each update, dash and sweep states feed ImposedMotion, and movement input switches
 * between Idle, Walking and Sprinting by sprint charge.
 */
using UnityEngine;

public class SparkControls : PlayerControls
{
  protected class SlamState : MeleeState
  {

    /// <summary>
    /// A melee state that, once its hit succeeds, also pushes the fighter forward by SlamForce.
    /// </summary>
    public SlamState(string name, Chroma chroma, float speed, int duration, Vector3 size, int damage, int stagger, float force, string anim, string particle, int limb, PlayerState next)
            : base(name, chroma, speed, duration, size, damage, stagger, anim, particle, limb, next)
    { SlamForce = force; }
    public float SlamForce { get; }
    public override void OnSucceed(PlayerControls self)
    {
      base.OnSucceed(self);
      self.ImposedMotion += self.transform.forward * SlamForce;
    }
  }

  // This likely isn't the intended use for this, but it seems just about right.
  protected class DashState : PlayerState
  {
    /// <summary>
    /// Holds only data; OnFinishUpdate reads DashMotion and MoveMinimum each frame to push along
    /// the facing, and a negative DashMotion moves backward.
    /// </summary>
    public DashState(string name, Chroma chroma, float speed, int duration, float motion, float minMove, string anim, PlayerState next)
        : base(name, chroma, speed, duration, anim, next) { DashMotion = motion; MoveMinimum = minMove; }
    public float DashMotion { get; }
    public float MoveMinimum { get; }
  }

  protected class SweepState : MeleeState
  {
    /// <summary>
    /// Speed is fixed at 0, so the captured movement vector stands in for normal movement.
    /// OnFinishUpdate feeds it into ImposedMotion, and OnEnd takes back one copy of it, the one
    /// added on the first frame.
    /// </summary>
    public SweepState(string name, Chroma chroma, int duration, Vector3 size, int damage, int stagger, Vector3 perpetuate, string anim, string particle, int limb, PlayerState next)
        : base(name, chroma, 0.0f, duration, size, damage, stagger, anim, particle, limb, next)
    { OriginalMovement = perpetuate; PreserveSprint = true; }
    public Vector3 OriginalMovement { get; }
    public bool SpeedConverted { get; set; } // This is honestly horrible. ImposedMovement needs something that allows another source to replace it, or some custom value.
    public override void OnEnd(PlayerControls self) { self.ImposedMotion -= OriginalMovement; }
  }

  protected class PreserveState : PlayerState
  {
    /// <summary>
    /// Differs from PlayerState only by setting PreserveSprint; the sweep uses it as its recovery.
    /// </summary>
    public PreserveState(string name, bool actionable, float speed, int duration, string anim, PlayerState next)
        : base(name, actionable, speed, duration, anim, next) =>
                        PreserveSprint = true;
  }

  public override int MaxHealth => 11;
  public override string VisualsPath => "Spark";
  public override float SprintFalloff => 1.4f;
  protected override void StateSetup() { State = new LoopedState("Idle", true, 4.0f, 10, "Idle"); }

  /// <summary>
  /// Hits are ignored while Dead or Respawning and from sources on this fighter's DamageLayer.
  /// Death is checked last, so it replaces any stagger set by the same hit.
  /// </summary>
  public override void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source)
  {
    if (State.StateName != "Dead" && State.StateName != "Respawning" && source.DamageLayer != DamageLayer) // We do not damage our own kind. We also don't want dead people getting hurt.
    {
      // A parry meeting a quick hit counters with a box one unit ahead of and above the fighter,
      // taking no damage or stagger.
      if (State.StateChroma == Chroma.Parry && chroma == Chroma.Quick) { Attack(transform.position + transform.forward + Vector3.up, new Vector3(2.5f, 2.0f, 3.5f), 2, Chroma.Parry, 3, null); PlayParticlesRPC("ParryBlast",1);  }
      else
      {
        if (State.StateChroma == Chroma.Parry && chroma == Chroma.Heavy) { amount++; PlayParticlesRPC("ParryBreak",1);}
        if (State.StateChroma == Chroma.Heavy && chroma == Chroma.Quick && stagger > 0) { stagger++; PlayParticlesRPC("HeavyCancel",1);}
                                            Health.Value -= amount;  PlayParticlesRPC("Damage",1);
        if (stagger > 0) 
        { 
          // Stacking stagger adds the frames left on the current one, e.g. 2 remaining plus a new
          // 4 gives 6.
          if (State.StateName == "Stagger") { stagger += Mathf.FloorToInt((State.StateDuration - State.StateTime) / FrameTime); }
          State = new PlayerState("Stagger", false, 1.0f, stagger, "StaggerStart", new LoopedState("Idle", true, 4.0f, 10, "Idle"));
        }
        // Death runs Dead for 45 frames, Respawning for 12, then Idle.
        if (Health.Value <= 0) { PlayParticlesRPC("Death",1); State = new DeathState("Dead", 0.0f, 45, "Death1", "Respawn", 0, new PlayerState("Respawning", false, 0.0f, 12, "Respawn1", new LoopedState("Idle", true, 4.0f, 10, "Idle"))); }
      }
    }
  }

  /// <summary>
  ///   Activate normal attacks. Consider the base state breaks upon melee.
  /// </summary>
  /// <param name="attackChroma">The type of attack requested</param>
  protected override void OnAttack(Chroma attackChroma)
  {
    // Non-actionable states drop the request. Attacks run a windup, a non-actionable AttackEnd
    // recovery, then Idle; parry returns straight to Idle.
    if (State.IsActionable)
    {
      switch (attackChroma)
      {
        case Chroma.Quick: PlayParticlesRPC("Quick",10); State = new MeleeState("QuickAttacking", Chroma.Quick, 1.0f, 1, new Vector3(1.5f, 2.0f, 2.0f), 1, 1, "QuickWindup", "QuickSuccess", 10, new PlayerState("AttackEnd", false, 2.0f, 2, "Quick1", new LoopedState("Idle", true, 4.0f, 10, "Idle"))); break;
        case Chroma.Heavy: PlayParticlesRPC("Heavy",10); State = new MeleeState("HeavyAttacking", Chroma.Heavy, 1.0f, 3, new Vector3(1.5f, 2.0f, 3.0f), 2, 4, "HeavyWindup1", "HeavySuccess", 10, new PlayerState("AttackEnd", false, 2.0f, 3, "Heavy1", new LoopedState("Idle", true, 4.0f, 10, "Idle"))); break;
        case Chroma.Parry: PlayParticlesRPC("Parry",1); State = new PlayerState("Parrying", Chroma.Parry, 1.0f, 4, "Parry1", new LoopedState("Idle", true, 4.0f, 10, "Idle")); break;
      }
    }
  }

  /// <summary>
  ///   Activate special attacks. Consider the base state deos not break upon special.
  /// </summary>
  /// <param name="attackChroma">The type of attack requested</param>
  protected override void OnAbility(Chroma attackChroma)
  {
    // Sprinting is not actionable, so this check is what lets a quick ability cut into a sprint.
    if (State.IsActionable || (attackChroma == Chroma.Quick && State.StateName == "Sprinting")) // This second condition allows chaining everything into eachother. Why? I don't know. I'm just having fun with it.
    {
      switch (attackChroma)
      {
        // The recovery keeps the current speed, then resumes the very state object the sweep
        // interrupted, such as the running sprint.
        case Chroma.Quick: PlayParticlesRPC("Sweep",5); State = new SweepState("SweepAttacking", Chroma.Quick, 2, new Vector3(1.5f, 2.0f, 2.0f), 1, 1, MoveVector, "Sweep1", "SweepSuccess", 1, new PreserveState("AttackEnd", false, State.MoveSpeed, 1, "SweepOut", State)); break;
        case Chroma.Heavy: PlayParticlesRPC("SlamAura",1);  PlayParticlesRPC("SlamFist",10); State = new SlamState("SlamAttacking", Chroma.Heavy, 1.0f, 4, new Vector3(1.5f, 2.0f, 4.0f), 2, 4, 0.55f, "SlamWindup1", "SlamSuccess", 1, new PlayerState("AttackEnd", false, 2.0f, 4, "Slam1", new LoopedState("Idle", true, 4.0f, 10, "Idle"))); break;
        case Chroma.Parry: PlayParticlesRPC("Backflip",0); State = new DashState("Backflipping", Chroma.Parry, 0.0f, 4, -8.0f, 0.6f, "Backflip1", new PlayerState("BackflipRecover", false, 2.0f, 2, "BackflipStop1", new LoopedState("Idle", true, 4.0f, 10, "Idle"))); break;
      }
    }
  }

  /// <summary>
  ///   Activate the special ability of the mobility.
  /// </summary>
  protected override void OnSpecial()
  {
    if (State.IsActionable) { PlayParticlesRPC("Slide",0); State = new DashState("Sliding", Chroma.None, 0.0f, 4, 4.0f, 0.3f, "Slide1", new PlayerState("SlideRecover", false, 2.0f, 3, "SlideStop1", new LoopedState("Idle", true, 4.0f, 10, "Idle"))); }
  }

  /// <summary>
  /// Dash push per frame is DashMotion × (1 − MoveMinimum) × fixedDeltaTime along the facing,
  /// fading linearly as StateTime nears StateDuration. For the slide, 4 × 0.7 = 2.8 per second at
  /// the start and 1.4 halfway; the backflip gives −8 × 0.4 = −3.2, backward.
  /// </summary>
  protected override void OnFinishUpdate()
  {
    // This may not be super readable.
    if (State is DashState dash) { ImposedMotion += (1.0f - (dash.StateTime / dash.StateDuration)) * (1.0f - dash.MoveMinimum) * dash.DashMotion * Time.fixedDeltaTime *transform.forward; }
    switch (State)
    {
      case SweepState sweep:
        // The first frame adds the whole captured vector once; each later frame adds it again,
        // reduced by one Friction-th of itself.
        if (!sweep.SpeedConverted) { ImposedMotion += sweep.OriginalMovement; sweep.SpeedConverted = true; } // This is a pretty dirty way of doing it.
        else { ImposedMotion += sweep.OriginalMovement - (sweep.OriginalMovement / Friction); }
        break; // The sweeping move is weird in that it converts its' velocity into imposed motion, at the start of the state, by default. Thus, the only way to make preserving the speed work, is to globally have the sweep state convert its' speed into imposed motion and have states with this featured preserved deduct this movement when ended. This is as funky as sounds, but this being an extremely very specific edge case, I'll allow it. 
    }
  }

  // This is more player feel or special look, apply custom sprinting
  protected override void OnMovement(Vector2 moveDir)  // This contains a rather messy state addition, for animations.
  { 
    if (State.StateName == "Walking" || State.StateName == "Sprinting")
    {
      if (moveDir == Vector2.zero) { State = new LoopedState("Idle", true, 4.0f, 10, "Idle"); }
      // Footsteps play when the animation clock is about to pass 0.4, for sprinting or either step
      // animation.
      if (State.AnimationTime <= 0.4f && State.AnimationTime + Time.fixedDeltaTime > 0.4f)  /* This is supposed to setup footsteps during walking, alternating between them as the fact they're the only ones works.*/ 
      {
        if (State.StateName == "Sprinting" || State.CurrentAnimation == "StepLeft" || State.CurrentAnimation == "StepRight") { PlayParticlesRPC("Footstep",0); }
      }
    }
    // Order matters: Idle with input becomes Walking, and the next check can promote it to
    // Sprinting in the same call when charge exceeds 2. A sprint whose charge falls to 2 or below
    // drops to Walking.
    if (State.StateName == "Idle" || (State.StateName == "Sprinting" && SprintCharge.Value <= 2.0f)) { if (moveDir != Vector2.zero) { State = new LoopedState("Walking", true, 4.0f, 20, "StepRight"); } } // When moving, we either transition into walking (no charge) or continue sprinting.
    if (State.StateName == "Walking" && SprintCharge.Value > 2.0f) { State = new SprintState("Sprinting", false, 6.0f, 8, "SprintLeft"); } // We transition into sprinting, if and only if, we have sufficent charge.
  }
}
