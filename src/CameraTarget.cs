/*
 * Drives the owning player's camera from two look inputs and sends the resulting yaw to the
 * server. Pointer deltas are added to CurrentAxis at once, while a held direction input sets a
 * rate that Update applies each frame. Both paths clamp pitch to _vertMinMax. Update then orbits
 * Camera.main around a point _cameraOffset above the character and pulls it closer when the ray
 * behind it hits something outside the Camera Passable layer.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

public class CameraTarget : NetworkBehaviour, IRoundEphemeral
{
    [SerializeField] private InputActionReference _deltaAction;
    [SerializeField] private InputActionReference _dirAction;
    [SerializeField] private float _sensitivity;
    [SerializeField] private float _dirSensitivity;
    [SerializeField] private float _dirMin;
    [SerializeField] private float _cameraDist;
    [SerializeField] private float _cameraOffset;
    [SerializeField] private Vector2 _vertMinMax;

    /// <summary>
    /// Look rate per second from the direction input; Update scales it by Time.deltaTime, and
    /// releasing the input zeroes it.
    /// </summary>
    private Vector2 _lastDir;

    /// <summary>
    /// Accumulated look angles: x is yaw and y is pitch, and y is negated when it becomes the Euler
    /// x rotation.
    /// </summary>
    public Vector2 CurrentAxis { get; private set; }

    private void Start()
    {
        if (IsOwner)
        {
            _deltaAction.action.Enable();
            _dirAction.action.Enable();

            _deltaAction.action.performed += OnLookDelta;
            _dirAction.action.performed += OnLookDirection;
            _dirAction.action.canceled += OnStopDirection;
        }
    }

    private void OnLookDelta(InputAction.CallbackContext lookState)
    {
        // Input is ignored while the pause menu is open or the local player has no health left;
        // with no local player yet, looking is allowed.
        if(!PauseMenu.IsMenuOpen && (PlayerControls.Self == null || PlayerControls.Self.Health.Value > 0))
        {
            CurrentAxis += lookState.ReadValue<Vector2>() * _sensitivity * MouseSensitivity.GlobalSensitivity;
            // Pitch is clamped after every change, e.g. with _vertMinMax of (-30, 60) a y of 75
            // becomes 60.
            CurrentAxis = new Vector2(CurrentAxis.x, Mathf.Clamp(CurrentAxis.y, _vertMinMax.x, _vertMinMax.y));
        }
    }

    private void OnLookDirection(InputAction.CallbackContext lookState)
    {
        if (!PauseMenu.IsMenuOpen && (PlayerControls.Self == null || PlayerControls.Self.Health.Value > 0))
        {
            _lastDir = lookState.ReadValue<Vector2>() * _sensitivity * _dirSensitivity * MouseSensitivity.GlobalSensitivity;
        }
    }

    private void OnStopDirection(InputAction.CallbackContext c)
    {
        _lastDir = Vector2.zero;
    }

    private void Update()
    {
        if (IsOwner)
        {
            CurrentAxis += _lastDir * Time.deltaTime;
            CurrentAxis = new Vector2(CurrentAxis.x, Mathf.Clamp(CurrentAxis.y, _vertMinMax.x, _vertMinMax.y));
            // Sent every frame so the server turns the character to match the camera yaw.
            ChangeRotationRPC(CurrentAxis.x);

            Quaternion rot = Quaternion.Euler(-CurrentAxis.y, CurrentAxis.x, 0);

            float curDist = _cameraDist;
            if(Physics.Raycast(Vector3.up * _cameraOffset + transform.position, rot * Vector3.back, out RaycastHit hit, _cameraDist, ~(1 << LayerMask.NameToLayer("Camera Passable"))))
            {
                // Backing off 0.1 keeps the camera in front of the surface; e.g. a hit at 3.2 with
                // _cameraDist 5 places it 3.1 from the pivot.
                curDist = hit.distance - 0.1f;
            }

            Camera.main.transform.SetPositionAndRotation(rot * Vector3.back * curDist + Vector3.up * _cameraOffset + transform.position, rot);
        }
    }

    private void OnDisable()
    {
        if (IsOwner)
        {
            // Removes the same handlers Start added, so a disabled object no longer gets input
            // callbacks.
            _deltaAction.action.performed -= OnLookDelta;
            _dirAction.action.performed -= OnLookDirection;
            _dirAction.action.canceled -= OnStopDirection;

            _deltaAction.action.Disable();
            _dirAction.action.Disable();
        }
    }

    [Rpc(SendTo.Server)]
    private void ChangeRotationRPC(float newRot)
    {
        transform.rotation = Quaternion.Euler(0, newRot, 0);
    }
}
