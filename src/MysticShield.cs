/*
 * A timed shield, parented under a MysticControls fighter, that catches hits from other damage
 * layers while its lifetime lasts. A heavy hit breaks it: the break effect goes to every peer, the
 * shield despawns and the whole hit passes to the fighter. A quick hit spawns a MysticOrb and
 * stores it in the fighter's Orbs for the special. After the lifetime ends it ignores hits and
 * fades for the fade time before the server despawns it.
 */
using Unity.Netcode;
using UnityEngine;

public class MysticShield : NetworkBehaviour, IDamageReciever
{
    [SerializeField] private int _frames;
    private float _lifetime;
    [SerializeField] private int _fadeFrames;
    private float _fadeTime;
    [SerializeField] private GameObject _orb;
    [SerializeField] private GameObject _broken;
    private MysticControls _player;

    private void Start()
    {
        if (IsServer)
        {
            _player = GetComponentInParent<MysticControls>();
            // Frame counts become seconds at 0.2 each, so 10 frames last 2 seconds.
            _lifetime = _frames * PlayerControls.FrameTime;
            _fadeTime = _fadeFrames * PlayerControls.FrameTime;
        }
    }

    private void FixedUpdate()
    {
        _lifetime -= Time.fixedDeltaTime;
        if (IsServer && _lifetime <= 0)
        {
            _fadeTime -= Time.fixedDeltaTime;
            if (_fadeTime <= 0)
                NetworkObject.Despawn();
        }
    }

    public void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source)
    {
        if (_lifetime > 0 && source.DamageLayer != _player.DamageLayer)
        {
            if (chroma == Chroma.Heavy)
            {
                // The break effect is sent before the shield is despawned.
                BreakRPC();
                NetworkObject.Despawn();
                _player.ProcessDamage(amount, chroma, stagger, source);
            }
            else if (chroma == Chroma.Quick)
            {
                MysticOrb obj = Instantiate(_orb, transform.position, transform.rotation).GetComponent<MysticOrb>();
                obj.NetworkObject.Spawn();
                obj.Source = _player;
                _player.Orbs.Add(obj);
            }
        }
    }

    [Rpc(SendTo.Everyone)]
    private void BreakRPC()
    {
        if (NetworkManager?.IsListening != true) return;
        Instantiate(_broken, transform.position, transform.rotation);
    }
}
