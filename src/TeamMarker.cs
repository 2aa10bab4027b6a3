/*
 * A marker tinted for a team that floats over its parent; it hides itself at Start until
 * ActivateForTeam turns it on. Each late frame it projects the parent to the screen, scales itself
 * inversely with depth, and sits at a fixed distance in front of the camera.
 */
using UnityEngine;
using Unity.Netcode;
using UnityEngine.UI;
public class TeamMarker : NetworkBehaviour
{
    [SerializeField]
    private Image _markerRenderer;
    [SerializeField]
    private float _screenDist;
    [SerializeField]
    private float _baseSize;

    private void Start()
    {
        gameObject.SetActive(false);
    }
    public void ActivateForTeam(bool blackTeam)
    {
        gameObject.SetActive(true);
        if(blackTeam)
        {
            _markerRenderer.color = TuffColors.BlackTeam;
        }
        else
        {
            _markerRenderer.color = TuffColors.WhiteTeam;
        }
    }

    private void LateUpdate()
    {
        Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.parent.position);
        transform.localScale = Vector3.one * _baseSize / screenPos.z;
        if(screenPos.z < _screenDist)
        {
            // When the parent is nearer than that distance, or behind the camera, the marker is
            // pushed behind the camera.
            screenPos.z = -100f;
        }
        else
        {
            screenPos.z = _screenDist;
        }
        transform.position = Camera.main.ScreenToWorldPoint(screenPos);
    }
}
