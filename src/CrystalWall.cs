/*
 * Models a breakable wall that steps upward through a list of heights and absorbs hits until its
 * health runs out, then broadcasts a damage or break effect to every peer and despawns.
 */
using Unity.Netcode;
using UnityEngine;

public class CrystalWall : NetworkBehaviour, IDamageReciever, IRoundEphemeral
{
    public PlayerControls Source { get; set; }
    [SerializeField] public int _health;
    private float _riseTime;
    [SerializeField] private float[] _heights;
    private float _originalHeight;
    [SerializeField] private GameObject _damaged;
    [SerializeField] private GameObject _break;

    private void Start()
    {
        _originalHeight = transform.position.y;
        transform.position = transform.position + (Vector3.up * _heights[0]);
    }

    private void FixedUpdate()
    {
        _riseTime += Time.fixedDeltaTime;
        Vector3 movePos = transform.position;
        // The height index advances every 0.2 seconds of fixed time and stops at the last entry;
        // with three heights, at 0.45 seconds floor(2.25)=2 picks the last one, and the wall stays
        // there.
        movePos.y = _originalHeight + _heights[Mathf.Min(Mathf.FloorToInt(_riseTime / PlayerControls.FrameTime), _heights.Length - 1)];
        transform.position = movePos;
    }

    public void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source)
    {
        _health -= amount;
        if (_health <= 0)
        {
            BreakRPC();
            NetworkObject.Despawn();
        }
        else
        {
            DamageRPC();
        }
    }

    [Rpc(SendTo.Everyone)]
    public void DamageRPC()
    {
        Instantiate(_damaged, transform.position, transform.rotation);
    }

    [Rpc(SendTo.Everyone)]
    public void BreakRPC()
    {
        Instantiate(_break, transform.position, transform.rotation);
    }
}
