/*
 * Drives a training dummy on the server: after random rests it attacks or uses an ability with a
 * fixed chroma, and it turns toward a random angle inside a band around its starting facing. Hits
 * deal no health damage unless they carry the instant-destroy chroma, which kills it outright.
 */
using UnityEngine;

public class DummyControls : MysticControls
{
    [SerializeField] private int _maxHealthOverride = 12;
    [SerializeField] private string _animationOverride = "Mystic";
    [SerializeField] private Chroma _mode;
    [SerializeField] private bool _useAbility;
    [SerializeField] private bool _deathChangesChroma;
    [SerializeField] private int _maxRestFrames;
    private float _restTime;
    [SerializeField] private float _maxDrift;
    private Vector2 _driftPoints;
    private float _targetAngle;
    [SerializeField] private Chroma _instantDestroy;
    
    protected override void StateSetup()
    {
        base.StateSetup();
        // The band runs from the starting yaw minus the drift to the starting yaw plus the drift;
        // at yaw 90 with drift 30 it spans 60 to 120.
        _driftPoints = new Vector2(transform.rotation.eulerAngles.y - _maxDrift, transform.rotation.eulerAngles.y + _maxDrift);
    }

    public override int MaxHealth => _maxHealthOverride;
    protected override string AnimationOverrider => _animationOverride;

    protected override void OnAbility(Chroma attackChroma)
    {
        base.OnAbility(attackChroma);
        if (State.StateName == "QuickBolting1")
            State.ParticleLimb = 4;
    }

    public override void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source)
    {
        if (chroma == _instantDestroy)
        {
            if (State.StateName != "Dead" && State.StateName != "StillDead")
            {
                PlayParticlesRPC("Death", 1);
                State = new DeathState("Dead", 0f, 60, "Death1", new LoopedState("StillDead", false, 0f, 10, "Death4"));
                return;
            }
        }
        // Any other hit, and an instant-destroy hit on a dummy that is already dead, goes through
        // with zero damage.
        base.ProcessDamage(0, chroma, stagger, source);
    }

    private void Update()
    {
        _steamLevel = -1000;
        if (IsServer)
        {
            if (State.IsActionable)
                _restTime -= Time.deltaTime;
            if (_restTime <= 0f)
            {
                // The integer form of Random.Range leaves out its upper bound, hence the +1: with
                // 3 max rest frames, the rest lasts 0 to 3 frames.
                _restTime = Random.Range(0, _maxRestFrames + 1) * FrameTime;
                _targetAngle = Random.Range(_driftPoints.x, _driftPoints.y);
                if (!_useAbility)
                    OnAttack(_mode);
                else
                    OnAbility(_mode);
            }
            transform.rotation = Quaternion.Euler(0f, Mathf.LerpAngle(transform.rotation.eulerAngles.y, _targetAngle, 0.1f), 0f);
        }
    }
}
