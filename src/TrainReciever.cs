/*
 * Passes hits of one chroma to the cart: a lever receiver flips direction, and any other pulls the
 * handbar using the hit's stagger as force. Damage amount and other chromas are ignored.
 */
using Unity.Netcode;
using UnityEngine;

public class TrainReciever : NetworkBehaviour, IDamageReciever
{
    [SerializeField] private Chroma _recieved;
    private TrainMovement _train;
    [SerializeField] private bool _isLever;

    private void Start()
    {
        _train = GetComponentInParent<TrainMovement>();
    }

    public void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source)
    {
        if (chroma == _recieved)
        {
            if (_isLever)
                _train.LeverSwitched();
            else
                _train.HandbarPulled(stagger);
        }
    }
}
