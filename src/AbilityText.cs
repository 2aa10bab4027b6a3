/*
 * Fills the ability info panel's name text, icon and description for each chroma from three
 * matching per-chroma sets.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AbilityText : MonoBehaviour
{
    [SerializeField] private Image _coloredImage;
    [SerializeField] private ChromaSelect<TMP_Text> _abilityNames;
    [SerializeField] private ChromaSelect<Image> _abilityImages;
    [SerializeField] private ChromaSelect<TMP_Text> _abilityInfo;

    public void TextSetup(ChromaSelect<string> names, ChromaSelect<Sprite> icons, ChromaSelect<string> info)
    {
        // All four chromas, None included, are written, so every slot of all six sets must be
        // assigned.
        foreach (Chroma chroma in ChromaLists.All)
        {
            _abilityNames[chroma].text = names[chroma];
            _abilityImages[chroma].sprite = icons[chroma];
            _abilityInfo[chroma].text = info[chroma];
        }
    }
}
