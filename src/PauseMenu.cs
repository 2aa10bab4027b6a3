/*
 * Swaps the combat HUD for a menu panel when the bound input action fires, freeing the cursor
 * while the menu is open and locking and hiding it otherwise. Other code reads the static
 * IsMenuOpen flag. OnEnable subscribes to the input and locks the cursor, and OnDisable removes
 * the subscription and frees the cursor.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
public class PauseMenu : MonoBehaviour
{
    [SerializeField]
    private InputActionReference _menuAction;
    [SerializeField]
    public GameObject _combatDisplay;
    [SerializeField]
    public GameObject _menuDisplay;
    public static bool IsMenuOpen { get; private set; }

    private void OnEnable()
    {
        IsMenuOpen = false;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        _menuAction.action.Enable();
        _menuAction.action.performed += ToggleMenu;
    }
    private void ToggleMenu(InputAction.CallbackContext c)
    {
        // This reads the flag before it flips, so the combat display comes back exactly when the
        // menu is closing.
        _combatDisplay.SetActive(IsMenuOpen);
        IsMenuOpen = !IsMenuOpen;
        _menuDisplay.SetActive(IsMenuOpen);
        if (IsMenuOpen)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }
    public void LeaveLobby()
    {
        NetworkManager.Singleton.Shutdown();
    }
    private void OnDisable()
    {
        _menuAction.action.performed -= ToggleMenu;
        _menuAction.action.Disable();
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
