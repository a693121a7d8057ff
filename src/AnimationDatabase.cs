using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle animations by name, as the server names them in a turn result.
/// </summary>
public class AnimationDatabase : MonoBehaviour
{
    public List<AnimDescriptor> Animations = new List<AnimDescriptor>();

    /// <summary>
    /// Null when no animation has that name.
    /// </summary>
    public AnimDescriptor FindByName(string name)
    {
        foreach (AnimDescriptor anim in Animations)
        {
            if (anim.Name == name)
            {
                return anim;
            }
        }
        return null;
    }
}
