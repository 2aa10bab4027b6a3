/*
 * Damage edge of the rail cart. Each fixed step on the server, a bumper facing the direction of
 * travel hits every damage receiver in its box, with damage and stagger scaled by speed, and
 * reports the hits back to the cart, objects bouncing it once a step. A networked flag drives the
 * spark particles on every peer. A hit of the counter chroma parries the cart back.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class TrainBumper : NetworkBehaviour, IDamageSource, IDamageReciever
{
    private TrainMovement _train;
    private ParticleSystem _particles;
    private NetworkVariable<bool> _attacking = new();
    [SerializeField] private Chroma _counter;
    Transform IDamageSource.transform => transform;
    [SerializeField] private Vector3 _attackSize;
    [SerializeField] private bool _onBack;
    [SerializeField] private float _perDamage, _perStagger;
    [SerializeField] private int _objectDamageMult;

    public short DamageLayer => 2;

    private void Start()
    {
        if (IsServer)
            _train = GetComponentInParent<TrainMovement>();
        _particles = GetComponent<ParticleSystem>();
    }

    private void FixedUpdate()
    {
        if (IsServer)
        {
            float Speed = Mathf.Abs(_train.Propulsion);
            // Front bumpers attack only while propulsion is positive, back bumpers only while it
            // is negative.
            if (_train.Propulsion > 0f && !_onBack || _train.Propulsion < 0f && _onBack)
            {
                // Seeded with itself so the bumper never hits itself, and so each receiver is hit
                // once per step even when several of its colliders overlap the box.
                List<IDamageReciever> Damaged = new() { this };
                bool bounced = false;
                foreach (Collider collider in Physics.OverlapBox(transform.position, _attackSize / 2f, transform.rotation))
                {
                    if (!collider.transform.IsChildOf(_train.transform))
                    {
                        IDamageReciever reciever = collider.GetComponentInParent<IDamageReciever>();
                        if (!Damaged.Contains(reciever) && reciever != null)
                        {
                            Damaged.Add(reciever);
                            // Speed 0.5 with _perDamage 0.2 gives floor(2.5) = 2 damage; below one
                            // _perDamage it is 0, so no damage is sent, though the cart still
                            // reacts.
                            int Damage = Mathf.FloorToInt(Speed / _perDamage);

                            if (reciever is not PlayerControls)
                            {
                                // Non-players take multiplied damage and bounce the cart back,
                                // once a step however many there are; players only slow it.
                                Damage *= _objectDamageMult;
                                if (!bounced)
                                    _train.ObjectCollided();
                                bounced = true;
                            }
                            else
                                _train.PersonCollided();

                            if (Damage > 0)
                                reciever.ProcessDamage(Damage, Chroma.Quick, Mathf.FloorToInt(Speed / _perStagger), this);
                        }
                    }
                }
                _attacking.Value = Speed / _perDamage >= 1f;
            } else
            {
                _attacking.Value = false;
            }
        }

        if (_attacking.Value && !_particles.isPlaying)
        {
            _particles.Play();
        }
        if (!_attacking.Value && !_particles.isStopped)
        {
            _particles.Stop();
        }
    }

    public void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source)
    {
        if (chroma == _counter)
        {
            // Parry strength is the hit's damage amount, pushing against the lever's direction.
            _train.PersonParried(amount);
        }
    }
}
