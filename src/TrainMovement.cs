/*
 * Runs the rail cart on a bounded, curved track, on the server. Each fixed step Propulsion is
 * added to progress, decays by friction and reverses at either end; the pose follows a sine curve,
 * and the handbar swing and rumble volume follow speed. Bumpers and receivers change Propulsion
 * through the public methods, and the lever direction decides which way pulls and parries push.
 */
using Unity.Netcode;
using UnityEngine;

public class TrainMovement : NetworkBehaviour
{
    [SerializeField] private float _trackLength, _trackMagnitude, _facedPrediction;
    private float _trainProgress;

    public float Propulsion { get; private set; }

    [SerializeField] private float _friction, _brakeFriction, _personFriction, _bounceReduction;
    [SerializeField] private float _propulsionScale;

    private bool _goingForward = true;
    [SerializeField] private Transform _leverTransform;

    NetworkVariable<float> _rumbleVolume = new();
    private AudioSource _trainRumbling;
    [SerializeField] private float _handbarPump;
    [SerializeField] private Transform _handbarTransform;
    [SerializeField] private float _rumbleScale;

    private void Start()
    {
        _trainRumbling = GetComponent<AudioSource>();
    }

    private void FixedUpdate()
    {
        if (IsServer)
        {
            _trainProgress += Propulsion;
            // Dividing each step decays speed geometrically, e.g. _friction 1.05 keeps about 95%
            // per step.
            Propulsion /= _friction;
            if (Mathf.Abs(_trainProgress) > _trackLength)
            {
                // Past either end motion is reversed and reduced, and progress is pinned to the
                // end, e.g. 0.4 with _bounceReduction 2 becomes -0.2.
                Propulsion = -Propulsion / _bounceReduction;
                _trainProgress = Mathf.Clamp(_trainProgress, -_trackLength, _trackLength);
            }

            // One full sine period spans the track: height is 0 at both ends and the middle,
            // -_trackMagnitude halfway forward and +_trackMagnitude halfway back, bending along z.
            float Height = Mathf.Sin((_trainProgress / _trackLength + 1f) * Mathf.PI) * _trackMagnitude;
            transform.position = new(_trainProgress, 0f, Height);

            float PredictedHeight = Mathf.Sin(((_trainProgress + _facedPrediction) / _trackLength + 1f) * Mathf.PI) * _trackMagnitude;

            transform.rotation = Quaternion.Euler(0f, Vector2.SignedAngle(Vector2.right, new(_facedPrediction, Height - PredictedHeight)), 0f);

            _handbarTransform.localRotation *= Quaternion.Euler(0f, 0f, Mathf.Clamp(Propulsion * _handbarPump, -25f, 25f));
            // eulerAngles.z lies in [0, 360), so these checks together catch tilt past ±25 degrees
            // (25 to 335) and reverse the pump to swing back.
            if (Mathf.Abs(_handbarTransform.localRotation.eulerAngles.z) > 25f)
            {
                if (Mathf.Abs(_handbarTransform.localRotation.eulerAngles.z) <= 335f)
                {
                    _handbarPump *= -1;
                }
            }

            // Volume climbs as speed nears _rumbleScale: with scale 2, speed 0 gives 0, speed 1
            // gives 0.5 and speed 1.5 clamps to 1; the Min keeps the divisor at least 0.01.
            _rumbleVolume.Value = Mathf.Clamp01(1f / (_rumbleScale - Mathf.Min(_rumbleScale - 0.01f, Mathf.Abs(Propulsion))) - 1f / _rumbleScale);
        }

        _trainRumbling.volume = _rumbleVolume.Value;
    }

    private void OnTriggerEnter(Collider entered)
    {
        PlayerControls player = entered.GetComponentInParent<PlayerControls>();
        if (IsServer && player != null)
        {
            // Parenting riders to the cart carries them along; exit unparents only riders still
            // under the cart.
            player.transform.parent = transform;
        }
    }

    private void OnTriggerExit(Collider exited)
    {
        PlayerControls player = exited.GetComponentInParent<PlayerControls>();
        if (IsServer && player != null && player.transform.IsChildOf(transform))
        {
            player.transform.parent = null;
        }
    }

    public void LeverSwitched()
    {
        _goingForward = !_goingForward;
        Propulsion /= _brakeFriction;

        if (_goingForward)
            _leverTransform.localRotation = Quaternion.Euler(0f, 0f, -30f);
        else
            _leverTransform.localRotation = Quaternion.Euler(0f, 0f, 30f);
    }

    public void HandbarPulled(float force)
    {
        if (_goingForward)
            Propulsion += _propulsionScale * force;
        else
            Propulsion -= _propulsionScale * force;
    }

    public void PersonCollided()
    {
        Propulsion /= _personFriction;
    }

    public void ObjectCollided()
    {
        Propulsion = -Propulsion / _bounceReduction;
    }

    public void PersonParried(float force)
    {
        if (_goingForward)
            Propulsion -= _propulsionScale * force;
        else
            Propulsion += _propulsionScale * force;
    }
}
