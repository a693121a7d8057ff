/*
 * Shows a trainer class name with its level, or a fixed label when no class is given.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITrainerClassElement : MonoBehaviour
{
    public UnityEngine.UI.Text UIName;

    public void SetElement(BattleLib.Protocol.UserIdentity.TrainerClassDefinition m)
    {
        if (m == null)
            UIName.text = "Nessuna";
        else
            UIName.text = m.Name + " Lv. " + m.Level;        
    }
}
