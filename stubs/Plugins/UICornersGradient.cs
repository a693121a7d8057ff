// Stand-in for the UI-gradient add-on's UICornersGradient: a four-corner colour gradient on a UI
// graphic. It keeps the corner colours; nothing is drawn here, so the mesh is left as it is.
using UnityEngine;
using UnityEngine.UI;

public class UICornersGradient : BaseMeshEffect
{
    public Color m_topLeftColor = Color.white;
    public Color m_topRightColor = Color.white;

    public override void ModifyMesh(VertexHelper vh)
    {
    }
}
