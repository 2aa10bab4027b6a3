/*
 * Holds the object at its world pose from Start, reapplied every frame even if its parent moves.
 */
using UnityEngine;

public class PositionLock : MonoBehaviour
{
    private Vector3 _position;
    private Quaternion _rotation;

    void Start()
    {
        _position = transform.position;
        _rotation = transform.rotation;
    }

    void Update()
    {
        transform.SetPositionAndRotation(_position, _rotation);
    }
}
