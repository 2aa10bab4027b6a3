/*
 * Base for tutorial trigger zones: enter and exit events are passed on only when the collider
 * belongs to a DemoControls, and subclasses override the empty hooks. A player with several
 * colliders raises an event for each one.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public abstract class TutorialZone : MonoBehaviour
{
    private void OnTriggerEnter(Collider entered)
    {
        DemoControls player = entered.GetComponentInParent<DemoControls>();
        if (player != null)
        {
            ZoneEntered(player);
        }
    }

    protected virtual void ZoneEntered(DemoControls entered) { }

    private void OnTriggerExit(Collider exited)
    {
        DemoControls player = exited.GetComponentInParent<DemoControls>();
        if (player != null)
        {
            ZoneExited(player);
        }
    }

    protected virtual void ZoneExited(DemoControls exited) { }
}
