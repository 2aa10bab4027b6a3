/*
 * Shows the local player's sprint charge as a bar scaled from its starting height, and hides the
 * whole area while the charge is zero or below.
 */
using UnityEngine;
using UnityEngine.UI;
using Unity.Netcode;
public class SprintState : MonoBehaviour
{
    [SerializeField]
    private GameObject _stateArea;
    [SerializeField]
    private RectTransform _sprintCharge;
    private float _defaultHeight;
    private float _maxSprint;

    private void Start()
    {
        _defaultHeight = _sprintCharge.sizeDelta.y;
    }
    public void ChargeSetup(float maximum)
    {
        _maxSprint = maximum;
    }
    private void FixedUpdate()
    {
        if (PlayerControls.Self == null) return;
        if(PlayerControls.Self.SprintCharge.Value > 0f && !_stateArea.activeSelf)
        {
            _stateArea.SetActive(true);
        }
        else if(PlayerControls.Self.SprintCharge.Value <= 0f && _stateArea.activeSelf)
        {
            _stateArea.SetActive(false);
        }
        // The new height is the default height times the charge, divided by the maximum set in
        // ChargeSetup. For example, a height of 100, a charge of 30 and a maximum of 60 give 50.
        _sprintCharge.sizeDelta = new Vector2
        (
            _sprintCharge.sizeDelta.x,
            _defaultHeight * PlayerControls.Self.SprintCharge.Value / _maxSprint
        );
    }
}
