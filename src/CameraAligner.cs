/*
 * Matches the main camera's rotation each frame, billboarding this object.
 */
using UnityEngine;

public class CameraAligner : MonoBehaviour
{
    void Update() => transform.rotation = Camera.main.transform.rotation;
}
