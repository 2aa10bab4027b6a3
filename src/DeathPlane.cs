/*
 * Publishes this object's height at Start as the shared static death height.
 */
using UnityEngine;

public class DeathPlane : MonoBehaviour
{
    public static float DeathHeight { get; private set; }
    private void Start()
    {
        DeathHeight = transform.position.y;
    }
}
