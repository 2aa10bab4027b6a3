/*
 * A Unity component satisfies transform through its own inherited property.
 */
using UnityEngine;

public interface IDamageSource
{
    short DamageLayer { get; }
    Transform transform { get; }
}
