/*
 * Holds generic per-chroma value sets. ChromaSelect is a read-only set filled in the inspector or
 * through its constructor. ChromaStore can both read and write one value per chroma. Both map each
 * of the four chromas to its own field through a switch on the chroma.
 */
using UnityEngine;

/// <summary>A struct used to store properties for a given type that differs depending on the selected chroma.</summary>
[System.Serializable] public struct ChromaSelect<T>
{
    [SerializeField] private T _none;
    [SerializeField] private T _quick;
    [SerializeField] private T _heavy;
    [SerializeField] private T _parry;

    /// <summary>
    /// Parameter order differs from field order; callers pass quick, heavy, parry, then none.
    /// </summary>
    public ChromaSelect(T quick, T heavy, T parry, T none) { _quick = quick; _heavy = heavy; _parry = parry; _none = none; }

    /// <summary>
    /// The switch expression has no default arm, so a chroma value outside the four listed throws
    /// at lookup.
    /// </summary>
    public T this[Chroma selected] => selected switch
    {
        Chroma.None => _none,
        Chroma.Quick => _quick,
        Chroma.Heavy => _heavy,
        Chroma.Parry => _parry,
    };
}

/// <summary>A struct used to store properties for a given type that differs depending on the own variables chroma.</summary>
public struct ChromaStore<T>
{
    [SerializeField] private T _none;
    [SerializeField] private T _quick;
    [SerializeField] private T _heavy;
    [SerializeField] private T _parry;

    /// <summary>
    /// Reads and writes go to the same field for each chroma.
    /// </summary>
    public T this[Chroma stored]
    {
        get => stored switch
        {
            Chroma.None => _none,
            Chroma.Quick => _quick,
            Chroma.Heavy => _heavy,
            Chroma.Parry => _parry
        };
        // Unlike the getter, an unlisted chroma here matches no case and the value is silently
        // discarded.
        set
        {
            switch (stored)
            {
                case Chroma.None:
                    _none = value;
                    break;
                case Chroma.Quick:
                    _quick = value;
                    break;
                case Chroma.Heavy:
                    _heavy = value;
                    break;
                case Chroma.Parry:
                    _parry = value;
                    break;
            }
        }
    }
}
