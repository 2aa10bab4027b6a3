/*
 * MonoBehaviour whose per-frame Update has an empty body.
 */
using UnityEngine;

public class AutoServer : MonoBehaviour
{
    void Update()
    {
        
    }
}
