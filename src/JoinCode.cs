/*
 * Shows the join code once, on its first Update, and then disables itself. A server shows its
 * host's IPv4 address as two-digit hex bytes joined by dashes; a client shows the static Joined
 * string.
 */
using System.Net;
using System.Net.Sockets;
using System.Linq;
using UnityEngine;
using TMPro;
using Unity.Netcode;

public class JoinCode : MonoBehaviour
{
    private TMP_Text _joinCodeText;
    public static string Joined;

    void Update()
    {
        _joinCodeText = GetComponent<TMP_Text>();

        if (NetworkManager.Singleton.IsServer)
        {
            foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                // Each byte becomes uppercase hex, so a byte of 10 reads 0A. When there are
                // several IPv4 addresses, the last one in the list wins.
                if (ip.AddressFamily == AddressFamily.InterNetwork) _joinCodeText.text = string.Join('-', ip.GetAddressBytes().Select(ipByte => ipByte.ToString("X2")));
            }
        }
        else _joinCodeText.text = Joined;

        // Disabling the component stops Update, so the text is not refreshed later.
        enabled = false;
    }
}
