/*
 * A NetworkBehaviour implementer satisfies this through its inherited NetworkObject property.
 */
using Unity.Netcode;

public interface IRoundEphemeral {
    public NetworkObject NetworkObject { get; }
}
