/*
 * Shows the end result as a headline and a winning-team line, each in team colours with the other
 * team's outline material. The component registers itself as the static VictorySource at Start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class VictoryDisplay : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _winDisplay;
    [SerializeField]
    private TMP_Text _teamDisplay;
    [SerializeField]
    private Material _whiteOutline;
    [SerializeField]
    private Material _blackOutline;
    public static VictoryDisplay VictorySource { get; private set; }

    private void Start()
    {
        VictorySource = this;
    }
    /// <summary>
    /// The team line always names the winner, while the headline reads VICTORY or DEFEAT in the
    /// viewer's own team colour. For example, blackWon false and onBlack true give a black "DEFEAT"
    /// above "White Team Wins".
    /// </summary>
    public void ShowVictory(bool blackWon, bool onBlack)
    {
        _winDisplay.gameObject.SetActive(true);
        if(blackWon)
        {
            _teamDisplay.color = TuffColors.BlackTeam;
            _teamDisplay.fontSharedMaterial = _whiteOutline;
            _teamDisplay.text = "<br><br>Black Team Wins";
            if(onBlack)
            {
                _winDisplay.text = "VICTORY";
            }
            else
            {
                _winDisplay.text = "DEFEAT";
            }
        }
        else
        {
            _teamDisplay.color = TuffColors.WhiteTeam;
            _teamDisplay.fontSharedMaterial = _blackOutline;
            _teamDisplay.text = "<br><br>White Team Wins";
            if(!onBlack)
            {
                _winDisplay.text = "VICTORY";
            }
            else
            {
                _winDisplay.text = "DEFEAT";
            }
        }
        if(onBlack)
        {
            _winDisplay.color = TuffColors.BlackTeam;
            _winDisplay.fontSharedMaterial = _whiteOutline;
        }
        else
        {
            _winDisplay.color = TuffColors.WhiteTeam;
            _winDisplay.fontSharedMaterial = _blackOutline;
        }
    }
    /// <summary>
    /// This round-end variant calls the full version as a non-black viewer to fill the team line.
    /// It then swaps in neutral headline text, restores the headline's earlier outline and gives it
    /// the no-chroma colour.
    /// </summary>
    public void ShowVictory(bool blackWon)
    {
        Material old = _winDisplay.fontSharedMaterial;
        ShowVictory(blackWon, false);
        _winDisplay.text = "ROUND END";
        _winDisplay.fontSharedMaterial = old;
        _winDisplay.color = TuffColors.ChromaColors[Chroma.None];
    }
}
