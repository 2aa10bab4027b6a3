/*
 * Keeps inspector references to the game interface panels and exposes itself as a static Singleton
 * from Start, so other code can reach them. Singleton is null before Start, and the last instance
 * started wins.
 */
using UnityEngine;

public class GameGUI : MonoBehaviour
{
    public static GameGUI Singleton { get; private set; }
    [field: SerializeField] public HealthBar HealthBar { get; private set; }
    [field: SerializeField] public AbilityStates AbilityStates { get; private set; }
    [field: SerializeField] public AbilityText AbilityText { get; private set; }
    [field: SerializeField] public SprintState SprintState { get; private set; }

    void Start() => Singleton = this;
}
