/*
 * Holds shared colours: two team tints, plus per-chroma colour sets built with ChromaSelect, whose
 * constructor order is quick, heavy, parry, none.
 */
using UnityEngine;

public static class TuffColors
{
    public static Color WhiteTeam { get; } = new Color(0.74609375f, 0.74609375f, 0.74609375f);
    public static Color BlackTeam { get; } = new Color(0.078125f, 0.078125f, 0.078125f);

    public static ChromaSelect<Color> ChromaColors { get; } = new ChromaSelect<Color>(
        new Color(0.74609375f, 0.53515625f, 0.125f),
        new Color(0.74609375f, 0.046875f, 0.08203125f),
        new Color(0.08984375f, 0.41796875f, 0.74609375f),
        new Color(0.265625f, 0.265625f, 0.265625f));

    /// <summary>
    /// The None slot is fully transparent, so a counter colour looked up for None draws nothing.
    /// </summary>
    public static ChromaSelect<Color> CounterColors { get; } = new ChromaSelect<Color>(
        new Color(0.74609375f, 0.359375f, 0.125f),
        new Color(0.74609375f, 0.05078125f, 0.32421875f),
        new Color(0.0625f, 0.74609375f, 0.24609375f),
        Color.clear);
}
