/*
 * Moves a spectator camera rig, either flying freely in the camera's view frame or orbiting a
 * picked fighter. Input callbacks are bound in Start and unbound in OnDisable only when the
 * CameraTarget is owned locally, and they only update fields; LateUpdate applies them every frame.
 * Picking a player starts orbiting, and any fly input returns to free flight.
 */
using UnityEngine;

[RequireComponent(typeof(CameraTarget))]
public class SpectatorMovement : MonoBehaviour
{
  [SerializeField] UnityEngine.InputSystem.InputActionReference _flyAction;  // If there's a better way to link these without breaking my camera refernce, do tell.
  [SerializeField] UnityEngine.InputSystem.InputActionReference _speedAction;
  [SerializeField] UnityEngine.InputSystem.InputActionReference _nextPlayerAction;
  [SerializeField] UnityEngine.InputSystem.InputActionReference _previousPlayerAction;
  [SerializeField] float _normalSpeed;
  [SerializeField] float _speedUpMult;
  [SerializeField] float _viewCamDist;
  [SerializeField] float _viewCamOffset;
  Vector3 _flyDirection;
  /// <summary>
  /// Used as an exponent on _speedUpMult; set from the speed input.
  /// </summary>
  float _speedLevel;
  CameraTarget _spectatorTarget;
  /// <summary>
  /// Null means free flight; otherwise LateUpdate orbits this fighter.
  /// </summary>
  PlayerControls _viewedTarget;
  private Vector2 _viewRot;

  // This fetches the needed components and links the functions to the selected input.
  void Start()
  {
    _spectatorTarget = GetComponent<CameraTarget>();
    if (_spectatorTarget.IsOwner)
    {
      _flyAction.action.Enable();
      _speedAction.action.Enable();
      _nextPlayerAction.action.Enable();
      _previousPlayerAction.action.Enable();
      _flyAction.action.performed += OnFlyAction;  
      _flyAction.action.canceled += OnFlyAction;
      _speedAction.action.performed += OnSpeedAction;
      _speedAction.action.canceled += OnSpeedAction;
      _nextPlayerAction.action.performed += OnNextAction;
      _previousPlayerAction.action.performed += OnPreviousAction;
    }
  }

  void LateUpdate()
  {
    // Speed grows geometrically with _speedLevel, e.g. speed 5, multiplier 2, level 1 gives 10
    // units per second.
    if (_viewedTarget == null) { transform.position += _normalSpeed * Mathf.Pow(_speedUpMult, _speedLevel) * Time.deltaTime * Camera.main.transform.TransformDirection(_flyDirection); }
    else
    {
      // Pitch comes from the negated y axis and yaw from x; the rig sits _viewCamDist behind that
      // view and _viewCamOffset above the fighter.
      var viewOrientation = Quaternion.Euler(-_spectatorTarget.CurrentAxis.y, _spectatorTarget.CurrentAxis.x, 0.0f);
      transform.SetPositionAndRotation((viewOrientation * Vector3.back * _viewCamDist) + (Vector3.up * _viewCamOffset) + _viewedTarget.transform.position, viewOrientation);
    }
  }

  void OnDisable()
  {
    if (_spectatorTarget.IsOwner)
    {
      _flyAction.action.Disable();
      _speedAction.action.Disable();
      _nextPlayerAction.action.Disable();
      _previousPlayerAction.action.Disable();
      _flyAction.action.performed -= OnFlyAction;
      _flyAction.action.canceled -= OnFlyAction;
      _speedAction.action.performed -= OnSpeedAction;
      _speedAction.action.canceled -= OnSpeedAction;
      _nextPlayerAction.action.performed -= OnNextAction;
      _previousPlayerAction.action.performed -= OnPreviousAction;
    }
  }

  // These will probably be replaced by binds when I settle down on those, so.
  void OnFlyAction(UnityEngine.InputSystem.InputAction.CallbackContext callback)
  {
    _flyDirection = callback.ReadValue<Vector3>();
    // Releasing the fly input also runs this, so it too detaches from the viewed fighter.
    if (_viewedTarget != null) { _viewedTarget = null; } // This might be too rash of an action to perform.
  }
  void OnSpeedAction(UnityEngine.InputSystem.InputAction.CallbackContext callback) { _speedLevel = callback.ReadValue<float>(); }
  void OnNextAction(UnityEngine.InputSystem.InputAction.CallbackContext c) => PickPlayer(true);
  void OnPreviousAction(UnityEngine.InputSystem.InputAction.CallbackContext c) => PickPlayer(false);
  void PickPlayer(bool forward)
  {
    var players = FindObjectsOfType<PlayerControls>();  // I've just realized, this won't pull disabled players.
    if (players.Length == 0) { return; }
    // With no current target, the first fighter found is taken whichever direction was asked.
    if (_viewedTarget == null) { _viewedTarget = players[0]; }
    else
    {
      var viewedIndex = System.Array.IndexOf(players, _viewedTarget);
      if (forward) { viewedIndex++; } else { viewedIndex--; }
      // Adding Length before the modulo wraps below zero, e.g. with 3 players, index 2 forward
      // gives 3 → 0, and 0 backward gives −1 → 2. If the viewed fighter is no longer found,
      // IndexOf gives −1, so forward lands on index 0.
      viewedIndex = (viewedIndex + players.Length) % players.Length;
      _viewedTarget = players[viewedIndex];
    }
  }
}
