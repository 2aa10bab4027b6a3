/*
 * Shows the info object while a tutorial player is inside the zone and hides it on exit.
 */
using UnityEngine;

public class InfoArea : TutorialZone
{
    [SerializeField] private GameObject _infoObject;

    protected override void ZoneEntered(DemoControls c)
    {
        _infoObject.SetActive(true);
    }

    protected override void ZoneExited(DemoControls c)
    {
        _infoObject.SetActive(false);
    }
}
