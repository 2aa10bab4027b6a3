/*
 * Drives a networked fighter: the owning client turns input actions into server RPCs, and the
 * server advances a chain of timed PlayerState objects each FixedUpdate, moving the
 * CharacterController and applying gravity, motion decay, sprint charge and fall-out. Each state
 * lasts a frame count scaled by FrameTime and then hands over to its NextState. The State setter
 * ends the old state and sends the new chroma and animation to every client, and only then does
 * the expired state's OnSucceed run, which for melee states is a box hit test through Attack.
 * StateSetup, called by Start on the server, must assign State, because FixedUpdate reads it on
 * every step.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(CharacterController), typeof(AnimLoader))]
public abstract partial class PlayerControls : NetworkBehaviour, IDamageReciever, IDamageSource
{
    /// <summary>
    /// Seconds per animation frame; state durations are given in frames and multiplied by this, so
    /// a 6-frame state lasts 1.2 seconds.
    /// </summary>
    public const float FrameTime = 0.2f;

    private CharacterController _moveController;
    private AnimLoader _animator;

    [Header("Inputs")]
    [SerializeField] private InputActionReference _moveAction;
    [SerializeField] private InputActionReference _sprintAction;
    [SerializeField] private InputActionReference _attackAction;
    [SerializeField] private InputActionReference _abilityAction;
    [SerializeField] private InputActionReference _specialAction;
    [SerializeField] private InputActionReference _quickChromaAction;
    [SerializeField] private InputActionReference _heavyChromaAction;
    [SerializeField] private InputActionReference _parryChromaAction;

    [Header("Diagetic Chroma UI")]
    [SerializeField] private MeshRenderer[] _tintedMeshes;
    [SerializeField] private ChromaSelect<Material> _chromaMats;

    /// <summary>
    /// Written on the server by Start and by DeathState.OnEnd, and read through Health.
    /// </summary>
    private readonly NetworkVariable<int> _health = new();

    private PlayerState _state;
    /// <summary>
    /// Assigning a state first calls OnEnd on the outgoing state while _state still points at it,
    /// then broadcasts the new state's chroma and animation, so the value must not be null; the
    /// null check only covers the first assignment.
    /// </summary>
    public PlayerState State { get => _state;
         protected set { _state?.OnEnd(this); _state = value; ShowChromaRPC(_state.StateChroma); PlayAnimationRPC(_state.CurrentAnimation); }
     }
  
    /// <summary>
    /// Keyed by resource name; a later load with the same name overwrites an earlier one.
    /// </summary>
    private Dictionary<string, Animation> _animations = new Dictionary<string, Animation>();
    private Dictionary<string, GameObject> _particles = new Dictionary<string, GameObject>();

    /// <summary>
    /// Set on the server by ChangeMovementRPC, already clamped to length 1.
    /// </summary>
    private Vector2 _moveDirection;

    public NetworkVariable<int> Health => _health;
    [field: SerializeField] public short DamageLayer { get; set; }
    public Transform SpawnPoint { get; set; }

    public const float Friction = 1.2f;
    private const float Gravity = 0.06f;

    public abstract int MaxHealth { get; }
    public abstract string VisualsPath { get; }
    protected virtual string AnimationOverrider { get; } = null;
    /// <summary>
    /// Displacement per fixed step along the character's own axes; with MoveSpeed 7 and input (0,1)
    /// it moves 0.1 units forward per step.
    /// </summary>
    public Vector3 MoveVector => transform.forward * _moveDirection.y * State.MoveSpeed / 70f + transform.right * _moveDirection.x * State.MoveSpeed / 70f;
    /// <summary>
    /// Extra velocity per step such as gravity and fling, added to MoveVector and divided by
    /// Friction after each move.
    /// </summary>
    public Vector3 ImposedMotion { get; set; }

    protected abstract void StateSetup();

    public abstract void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source);

    /// <summary>
    /// A timed node in the state chain; states built with a chroma are never actionable, and
    /// actionable ones always carry Chroma.None.
    /// </summary>
    public class PlayerState
    {
        public PlayerState(string name, Chroma chroma, float speed, int duration, string anim, PlayerState next)
        {
            StateName = name;
            IsActionable = false;
            StateChroma = chroma;
            MoveSpeed = speed;
            StateDuration = FrameTime * duration;
            CurrentAnimation = anim;
            NextState = next;
        }
        public PlayerState(string name, bool actionable, float speed, int duration, string anim, PlayerState next)
        {
            StateName = name;
            IsActionable = actionable;
            StateChroma = Chroma.None;
            MoveSpeed = speed;
            StateDuration = FrameTime * duration;
            CurrentAnimation = anim;
            NextState = next;
        }
        public PlayerState(string name, Chroma chroma, float speed, int duration, string anim, string particle, int limb, PlayerState next) : this(name, chroma, speed, duration, anim, next) { SuccessParticle = particle; ParticleLimb = limb; }
        public PlayerState(string name, bool actionable, float speed, int duration, string anim, string particle, int limb, PlayerState next) : this(name, actionable, speed, duration, anim, next) { SuccessParticle = particle; ParticleLimb = limb; }

        public string StateName { get; }
        public bool IsActionable { get; }
        public Chroma StateChroma;
        public float MoveSpeed { get; }
        public bool PreserveSprint { get; protected set; } = false;
        public float StateDuration { get; }
        /// <summary>
        /// Both timers are advanced by the server's FixedUpdate; StateTime decides expiry,
        /// AnimationTime drives animation chaining within the state.
        /// </summary>
        public float StateTime;
        public float AnimationTime;
        public PlayerState NextState { get; protected set; }
        public string CurrentAnimation { get; set; }
        public string SuccessParticle;
        public int ParticleLimb;
        public virtual void OnSucceed(PlayerControls self) { }
        public virtual void OnEnd(PlayerControls self) { }
    }

    protected class LoopedState : PlayerState
    {
        /// <summary>
        /// NextState points back to this object, so on expiry the state re-enters itself and
        /// OnSucceed rewinds both timers for another full run.
        /// </summary>
        public LoopedState(string name, bool actionable, float speed, int duration, string anim) : base(name, actionable, speed, duration, anim, null) { NextState = this; }
        public LoopedState(string name) : this(name, true, 4, 10, name) { }

        public override void OnSucceed(PlayerControls c) { AnimationTime = 0; StateTime = 0; }
    }

    protected class SprintState : LoopedState
    {
        /// <summary>
        /// PreserveSprint stops FixedUpdate from adding sprint charge in this state and keeps the
        /// charge steady while the player still moves with sprint held.
        /// </summary>
        public SprintState(string name, bool actionable, float speed, int duration, string anim) : base(name, actionable, speed, duration, anim) { PreserveSprint = true; }
    }
    
    protected class MeleeState : PlayerState
    {
        public Vector3 AttackHitbox { get; }
        public int AttackDamage { get; }
        public int StaggerTime { get; }
        public MeleeState(string name, Chroma chroma, float speed, int duration, Vector3 size, int damage, int stagger, string anim, string particle, int limb, PlayerState next) : base(name, chroma, speed, duration, anim, particle, limb, next) { AttackHitbox = size; AttackDamage = damage; StaggerTime = stagger; }

        /// <summary>
        /// Runs after the state has expired, so the hit lands at the end of the wind-up; a hitbox
        /// of (2,2,3) is centred 1.5 units ahead and 1 unit up, so the box starts at the
        /// character's position and extends forward.
        /// </summary>
        public override void OnSucceed(PlayerControls self)
        {
            Vector3 hitCenter = self.transform.position + self.transform.forward * AttackHitbox.z / 2 + Vector3.up * AttackHitbox.y / 2;
            self.Attack(hitCenter, AttackHitbox, AttackDamage, StateChroma, StaggerTime);
        }
    }

    protected class DeathState : PlayerState
    {
        public DeathState(string name, float speed, int duration, string anim, PlayerState next) : base(name, false, speed, duration, anim, next) { }
        public DeathState(string name, float speed, int duration, string anim, string particle, int limb, PlayerState next) : base(name, false, speed, duration, anim, particle, limb, next) { }

        /// <summary>
        /// Runs when the chain leaves the death state; the controller is disabled around the direct
        /// position write so the teleport takes effect, and the parent is cleared to detach from
        /// anything the character was riding. Health is restored even with no spawn point.
        /// </summary>
        public override void OnEnd(PlayerControls self)
        {
            if (self.SpawnPoint != null)
            {
                self._moveController.enabled = false;
                self.transform.position = self.SpawnPoint.position;
                self.transform.parent = null;
                self._moveController.enabled = true;
            }
            self.Health.Value = self.MaxHealth;
        }
    }

    private class FlingState : PlayerState
    {
        public FlingState(string name, float speed, int duration, float fling, string anim, PlayerState next) : base(name, false, speed, duration, anim, next) { FlingVelocity = fling; }
        public float FlingVelocity { get; }
        /// <summary>
        /// Entered after falling below the death height; with a spawn point it respawns there,
        /// otherwise it adds FlingVelocity of upward motion to launch the character back up.
        /// </summary>
        public override void OnEnd(PlayerControls self)
        {
            if (self.SpawnPoint != null)
            {
                self._moveController.enabled = false;
                self.transform.position = self.SpawnPoint.position;
                self.transform.parent = null;
                self._moveController.enabled = true;
            }
            else
                self.ImposedMotion += Vector3.up * FlingVelocity;
        }
    }

    private void Start()
    {
        _animator = GetComponent<AnimLoader>();
        // Character animations load first, universal particles are then overridden by same-named
        // character particles, and AnimationOverrider animations finally replace same-named
        // character ones.
        foreach (TextAsset txt in Resources.LoadAll<TextAsset>("Animations/" + VisualsPath))
            _animations[txt.name] = new Animation(txt.text);
        foreach (GameObject particle in Resources.LoadAll<GameObject>("Particles/Universal"))
            _particles[particle.name] = particle;
        foreach (GameObject particle in Resources.LoadAll<GameObject>("Particles/" + VisualsPath))
            _particles[particle.name] = particle;
        if (AnimationOverrider != null)
            foreach (TextAsset txt in Resources.LoadAll<TextAsset>("Animations/" + AnimationOverrider))
                _animations[txt.name] = new Animation(txt.text);

        // Only the owning client reads input; it also becomes the static Self.
        if (IsLocalPlayer)
        {
            Self = this;
            _moveAction.action.Enable();
            _sprintAction.action.Enable();
            _attackAction.action.Enable();
            _abilityAction.action.Enable();
            _specialAction.action.Enable();
            _quickChromaAction.action.Enable();
            _heavyChromaAction.action.Enable();
            _parryChromaAction.action.Enable();
            _moveAction.action.performed += OnMoveAction;
            _moveAction.action.canceled += OnStopAction;
            _sprintAction.action.performed += OnSprintAction;
            _sprintAction.action.canceled += OnUnsprintAction;
            // Button actions use started so each press fires once, while movement and sprint use
            // performed and canceled to track holds and releases.
            _attackAction.action.started += OnAttackAction;
            _abilityAction.action.started += OnAbilityAction;
            _specialAction.action.started += OnSpecialAction;
            _quickChromaAction.action.started += OnChromaQuick;
            _heavyChromaAction.action.started += OnChromaHeavy;
            _parryChromaAction.action.started += OnChromaParry;
        }

        // The CharacterController and state chain exist only on the server, which runs all
        // simulation in FixedUpdate.
        if (IsServer)
        {
            _moveController = GetComponent<CharacterController>();
            _health.Value = MaxHealth;
            StateSetup();
        }
    }

    private void OnMoveAction(InputAction.CallbackContext callback) => ChangeMovementRPC(callback.ReadValue<Vector2>());
    private void OnStopAction(InputAction.CallbackContext c) => ChangeMovementRPC(Vector2.zero);
    private void OnSprintAction(InputAction.CallbackContext c) => ChangeSprintRPC(true);
    private void OnUnsprintAction(InputAction.CallbackContext c) => ChangeSprintRPC(false);
    /// <summary>
    /// SelectedChroma is set by the local chroma inputs, so it travels with the request as an
    /// argument.
    /// </summary>
    private void OnAttackAction(InputAction.CallbackContext c) => SendAttackRPC(SelectedChroma);
    protected abstract void OnAttack(Chroma attackChroma);
    private void OnAbilityAction(InputAction.CallbackContext c) => SendAbilityRPC(SelectedChroma);
    protected abstract void OnAbility(Chroma abilityChroma);
    private void OnSpecialAction(InputAction.CallbackContext c) => SendSpecialRPC();
    protected abstract void OnSpecial();

    /// <summary>
    /// Mirrors Start: handlers are removed and actions disabled for the local player, and the
    /// server gets the StateErase hook.
    /// </summary>
    private void OnDisable()
    {
        if (IsLocalPlayer)
        {
            _moveAction.action.performed -= OnMoveAction;
            _moveAction.action.canceled -= OnStopAction;
            _sprintAction.action.performed -= OnSprintAction;
            _sprintAction.action.canceled -= OnUnsprintAction;
            _attackAction.action.started -= OnAttackAction;
            _abilityAction.action.started -= OnAbilityAction;
            _specialAction.action.started -= OnSpecialAction;
            _quickChromaAction.action.started -= OnChromaQuick;
            _heavyChromaAction.action.started -= OnChromaHeavy;
            _parryChromaAction.action.started -= OnChromaParry;
            _moveAction.action.Disable();
            _sprintAction.action.Disable();
            _attackAction.action.Disable();
            _abilityAction.action.Disable();
            _specialAction.action.Disable();
            _quickChromaAction.action.Disable();
            _heavyChromaAction.action.Disable();
            _parryChromaAction.action.Disable();
        }
        if (IsServer)
            StateErase();
    }
    protected virtual void StateErase() { }

    /// <summary>
    /// Server-only step: advance timers, switch state or chain animation, move, decay motion,
    /// update sprint charge, then check for falling out.
    /// </summary>
    private void FixedUpdate()
    {
        if (IsServer)
        {
            _state.StateTime += Time.fixedDeltaTime;
            _state.AnimationTime += Time.fixedDeltaTime;
            // Expiry needs StateTime strictly above StateDuration; the switch happens before
            // OnSucceed so a looped state can rewind itself after the setter has run, and the
            // success particle plays last.
            if (_state.StateTime > _state.StateDuration)
            {
                PlayerState last = _state;
                State = _state.NextState;
                last.OnSucceed(this);
                if (last.SuccessParticle != null)
                    PlayParticlesRPC(last.SuccessParticle, last.ParticleLimb);
            }
            else if (_animations.ContainsKey(_state.CurrentAnimation) && _state.AnimationTime > _animations[_state.CurrentAnimation].Duration && _animations[_state.CurrentAnimation].Next != "None")
            {
                // Within a state, a finished animation chains to its Next unless that is "None",
                // restarting AnimationTime without changing state.
                string newAnim = _animations[_state.CurrentAnimation].Next;
                _state.AnimationTime = 0;
                _state.CurrentAnimation = newAnim;
                PlayAnimationRPC(newAnim);
            }

            // With gravity 0.06 added and the result divided by 1.2 each step, stored vertical
            // motion settles at -0.3, a fall of 0.36 per step.
            ImposedMotion += Vector3.down * Gravity;
            _moveController.Move(MoveVector + ImposedMotion);
            ImposedMotion /= Friction;
            // Parry states damp horizontal motion by a further 1.44, so it shrinks by 1.728 per
            // step in total, while vertical motion decays as usual.
            if (State.StateChroma == Chroma.Parry)
                ImposedMotion = new Vector3(ImposedMotion.x / (Friction * Friction), ImposedMotion.y, ImposedMotion.z / (Friction * Friction));
            // Only downward motion is cancelled on the ground, so upward launches still apply.
            if (ImposedMotion.y < 0 && _moveController.isGrounded)
                ImposedMotion -= Vector3.up * ImposedMotion.y;

            if (SprintFalloff > 0)
            {
                // Charge grows by the step time while moving, sprinting and actionable outside a
                // preserving state; otherwise it falls by step time times SprintFalloff, except in
                // a preserving state while still moving with sprint held.
                if (!State.PreserveSprint && _moveDirection != Vector2.zero && _isSprinting && State.IsActionable) 
                    SprintCharge.Value += Time.fixedDeltaTime;
                else if ((!State.PreserveSprint || _moveDirection == Vector2.zero || !_isSprinting) && SprintCharge.Value > 0)
                    SprintCharge.Value -= Time.fixedDeltaTime * SprintFalloff;
            }

            OnMovement(_moveDirection);
            // The FlingState check stops a new fall state being created every step while still
            // below the plane; its next state is the current one, so the previous state resumes
            // after 0.2 seconds.
            if (transform.position.y < DeathPlane.DeathHeight && State is not FlingState) State = new FlingState("Fallen", 0, 1, 6, "Idle", State);
            OnFinishUpdate();
        }
    }

    protected virtual void OnFinishUpdate() { }

    public NetworkVariable<float> SprintCharge { get; protected set; } = new();
    public abstract float SprintFalloff { get; }
    protected bool _isSprinting = false;

    public Chroma SelectedChroma { get; private set; }

    /// <summary>
    /// Both charges start at 1.
    /// </summary>
    public NetworkVariable<float> AbilityCharge { get; protected set; } = new(1);
    public NetworkVariable<float> SpecialCharge { get; protected set; } = new(1);

    /// <summary>
    /// Local only: it records the chroma and swaps the tinted meshes' material to the one indexed
    /// by that chroma.
    /// </summary>
    private void ChangeChroma(Chroma newChroma)
    {
        SelectedChroma = newChroma;
        foreach (MeshRenderer mr in _tintedMeshes)
            mr.material = _chromaMats[newChroma];
    }

    private void OnChromaQuick(InputAction.CallbackContext c) => ChangeChroma(Chroma.Quick);
    private void OnChromaHeavy(InputAction.CallbackContext c) => ChangeChroma(Chroma.Heavy);
    private void OnChromaParry(InputAction.CallbackContext c) => ChangeChroma(Chroma.Parry);

    protected abstract void OnMovement(Vector2 moveDir);

    /// <summary>
    /// The box is rotated with this character and uses half of extents as half-size, so extents is
    /// the full box size. Colliders resolve to their parent receiver, and alreadyHit keeps a
    /// receiver with several colliders, or one hit by several calls sharing the list, from being
    /// damaged twice; self and colliders without a receiver are skipped.
    /// </summary>
    public List<IDamageReciever> Attack(Vector3 center, Vector3 extents, int damage, Chroma chroma, int stagger, List<IDamageReciever> alreadyHit = null)
    {
        if (alreadyHit == null)
            alreadyHit = new List<IDamageReciever>();
        Collider[] hits = Physics.OverlapBox(center, extents / 2, transform.rotation);
        foreach (Collider hit in hits)
        {
            IDamageReciever recieve = hit.GetComponentInParent<IDamageReciever>();
            if (!alreadyHit.Contains(recieve) && recieve != (IDamageReciever)this && recieve != null)
            {
                alreadyHit.Add(recieve);
                recieve.ProcessDamage(damage, chroma, stagger, this);
            }
        }
        return alreadyHit;
    }

    /// <summary>
    /// Start assigns _moveController in its server branch, so this expects to run on the server;
    /// the controller is disabled so the direct transform write takes effect.
    /// </summary>
    public void Teleport(Vector3 telePos, Quaternion teleRot)
    {
        _moveController.enabled = false;
        transform.SetPositionAndRotation(telePos, teleRot);
        _moveController.enabled = true;
    }
    public void Teleport(Vector3 telePos) => Teleport(telePos, transform.rotation);

    [Rpc(SendTo.Everyone)]
    private void PlayAnimationRPC(string animName)
    {
        // Runs on every peer; names missing from this peer's loaded animations are ignored.
        if (_animations.ContainsKey(animName))
            _animator.Load(_animations[animName]);
    }
    [Rpc(SendTo.Everyone)]
    public void PlayParticlesRPC(string partiName, int limb = 1)
    {
        // The name is looked up directly, so it must exist in _particles on every peer.
        _animator.Particles(_particles[partiName], limb);
    }

    [Rpc(SendTo.Server)]
    private void ChangeMovementRPC(Vector2 newDir)
    {
        // Clamping keeps diagonals from moving faster: (1,1) becomes about (0.707,0.707).
        _moveDirection = Vector2.ClampMagnitude(newDir, 1f);
    }
    [Rpc(SendTo.Server)]
    public void ChangeRotationRPC(float newRot)
    {
        // Sets yaw only, which also turns the axes MoveVector is built from.
        transform.rotation = Quaternion.Euler(0, newRot, 0);
    }

    [Rpc(SendTo.Server)]
    public void ChangeSprintRPC(bool sprinting)
    {
        _isSprinting = sprinting;
    }

    [Rpc(SendTo.Server)]
    private void SendSpecialRPC()
    {
       // Runs the derived special on the server without a chroma argument.
       OnSpecial();
    }

    [Rpc(SendTo.Server)]
    private void SendAttackRPC(Chroma chroma) => OnAttack(chroma);

    [Rpc(SendTo.Server)]
    private void SendAbilityRPC(Chroma chroma) => OnAbility(chroma);

    [Rpc(SendTo.Everyone)]
    private void ShowChromaRPC(Chroma chroma)
    {
        foreach (MeshRenderer mr in _tintedMeshes)
            mr.material = _chromaMats[chroma];
    }

    /// <summary>
    /// Assigned in Start by the local player, so it refers to the last local player to start.
    /// </summary>
    public static PlayerControls Self { get; private set; }
}
