/*
 * Switches the global music to the set track at start, then removes itself.
 */
using UnityEngine;
public class MusicTrigger : MonoBehaviour
{
    [SerializeField]
    private string _triggeredTrack;

    private void Start()
    {
        MusicManager.GlobalMusic.ChangeTrack(_triggeredTrack);
        Destroy(this);
    }
}
