/// <summary>
/// Takes a hit's amount, flavour, stagger and the source that dealt it.
/// </summary>
public interface IDamageReciever
{
    void ProcessDamage(int amount, Chroma chroma, int stagger, IDamageSource source);
}
