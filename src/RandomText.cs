/*
 * At start, sets the attached text to the prefix plus one randomly picked entry, then removes this
 * component.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class RandomText : MonoBehaviour
{
    [SerializeField]
    private string _prefix;
    [SerializeField]
    private string[] _texts;

    private void Start()
    {
        GetComponent<TMP_Text>().text = _prefix + _texts[Random.Range(0, _texts.Length)];
        Destroy(this);
    }
}
