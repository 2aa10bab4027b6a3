/*
 * Each physics tick, enables only the object for the local player's selected chroma among quick,
 * heavy and parry. The None object is left untouched.
 */
using UnityEngine;

public class ChromaAlternator : MonoBehaviour
{
    [SerializeField] private ChromaSelect<GameObject> _alternates;

    private void FixedUpdate()
    {
        if (PlayerControls.Self != null)
        {
            foreach (Chroma chroma in ChromaLists.Tri)
            {
                _alternates[chroma].SetActive(chroma == PlayerControls.Self.SelectedChroma);
            }
        }
    }
}
