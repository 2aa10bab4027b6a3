/*
 * Moves the object by a fixed offset once at start, then removes this component.
 */
using UnityEngine;

public class SpawnOffset : MonoBehaviour
{
    [SerializeField] private Vector3 _offset;

    private void Start()
    {
        transform.position += _offset;

        Destroy(this);
    }
}
