/*
 * Each copy asks the server for its owner's name, which the server reads from the static table and
 * sends to every client's text label.
 */
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;

public class PlayerName : NetworkBehaviour
{
  public static Dictionary<ulong, string> Names = new Dictionary<ulong, string>();

  void Start()
  {
    RequestNameRPC(OwnerClientId);
  }

  [Rpc(SendTo.Server, RequireOwnership = false)]
  void RequestNameRPC(ulong namedPlayer)
  {
    SendNameRPC(Names[namedPlayer]);
  }

  [Rpc(SendTo.Everyone, RequireOwnership = false)]
  void SendNameRPC(string sentName)
  {
    GetComponent<TMP_Text>().text = sentName;
  }
}
