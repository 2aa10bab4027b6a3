/// <summary>
/// Fixed chroma orders for looping: Tri skips None, All ends with it.
/// </summary>
public static class ChromaLists
{
    public static Chroma[] Tri { get; } = new Chroma[] { Chroma.Quick, Chroma.Heavy, Chroma.Parry };
    public static Chroma[] All { get; } = new Chroma[] { Chroma.Quick, Chroma.Heavy, Chroma.Parry, Chroma.None };
}
