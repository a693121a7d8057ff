/*
 * Fills one quest goal row with a description and a state, both drawn in the given color.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIQuestGoalRow : MonoBehaviour {
    public Text UIDescription,UIState;

    private string ImageToSet;

    public void Set(string Description,string State,string Color)
    {
        UIDescription.text = Description;
        if(string.IsNullOrEmpty(Color))
        {
            UIDescription.color = new Color(1, 1, 1, 1);
        }
        else
        {
            // A missing # is added, so FF0000 and #FF0000 both give red; empty or unparsable
            // colors fall back to opaque white.
            if (ColorUtility.TryParseHtmlString(Color.StartsWith("#")?Color:"#"+Color, out var Target))
                UIDescription.color = Target;
            else
                UIDescription.color = new Color(1, 1, 1, 1);
        }

        UIState.text = State;
        UIState.color = UIDescription.color;
    }
}
