/*
 * Poses a set of limb transforms from parsed animation frame data and can attach particle effects
 * to any one of those limbs.
 */
using UnityEngine;

public class AnimLoader : MonoBehaviour
{
    [SerializeField] private Transform[] _limbs = null;

    public void Load(Animation animation)
    {
        // The loop runs over this component's limbs, so the frame needs at least as many limbs, in
        // the same order.
        for (int i = 0; i < _limbs.Length; i++) // For every limb.
        {
            float[] limb = animation.Limbs[i]; // Get limb data.

            // Values 0 to 2 are the local position, and values 3 to 5 are Euler angles in degrees.
            _limbs[i].SetLocalPositionAndRotation(new Vector3(limb[0], limb[1], limb[2]), Quaternion.Euler(limb[3], limb[4], limb[5])); // Set local rotation and position.
            _limbs[i].localScale = new Vector3(limb[6], limb[7], limb[8]); // Set local scale.
        }
    }
    public void Particles(GameObject particles, int limb) => Instantiate(particles, _limbs[limb]);
}
