/*
 * Fills one lobby slot with a player's name and client id, then picks which badges to show by
 * comparing that id with the local client's.
 */
using TMPro;
using Unity.Netcode;
using UnityEngine;

public class TeamSlot : MonoBehaviour
{
    [field: SerializeField]
    public TMP_Text NameText { get; private set; }
    [SerializeField]
    private GameObject _selfDisplay;
    [SerializeField]
    private GameObject _teammateDisplay;
    [SerializeField]
    private GameObject _kickButton;
    public ulong ClientID { get; private set; }
    public void SetupSlot(string name, ulong id, bool teammate, bool kickable)
    {
        gameObject.SetActive(true);
        NameText.text = name;
        ClientID = id;
        bool isSelf = (id == NetworkManager.Singleton.LocalClientId);
        _selfDisplay.SetActive(isSelf);
        // The local player's own slot never shows the teammate badge or a kick button, whatever
        // the flags say.
        _teammateDisplay.SetActive(!isSelf && teammate);
        _kickButton.SetActive(!isSelf && kickable);
    }
}
