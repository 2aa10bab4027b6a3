/*
 * Loads the configured start scene, then removes this component from its object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Startup : MonoBehaviour
{
    [SerializeField] private string _startScene;

    private void Start()
    {
        SceneManager.LoadScene(_startScene);
        Destroy(this);
    }
}
