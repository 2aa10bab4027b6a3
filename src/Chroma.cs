/// <summary>
/// Tags an attack's flavour; None, listed first, is the default value.
/// </summary>
public enum Chroma
{
    None,
    Quick,
    Heavy,
    Parry,
    Void
}
