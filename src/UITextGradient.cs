/*
 * Applies a two-color gradient, at a chosen angle, to the vertices of a UI graphic, multiplying
 * the colors already there. The gradient is laid out per quad rather than across the whole rect.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Effects/Text Gradient")]
public class UITextGradient : BaseMeshEffect
{
	[Range(-180f, 180f)]
	public float m_angle;

	public Color m_color1 = Color.white;

	public Color m_color2 = Color.white;

	public override void ModifyMesh(VertexHelper vh)
	{
		if (!base.enabled)
		{
			return;
		}

		var rect = this.graphic.rectTransform.rect;
		Vector2 direction = UIGradientUtils.RotationDir(this.m_angle);
		UIGradientUtils.Matrix2x3 localPositionMatrix = UIGradientUtils.LocalPositionMatrix(new Rect(0f, 0f, 1f, 1f), direction);
		UIVertex vertex = default(UIVertex);
		for (int i = 0; i < vh.currentVertCount; i++)
		{
			vh.PopulateUIVertex(ref vertex, i);
			// Vertices are taken in groups of four, and each gets the gradient position of its
			// corner, found by i % 4, in a unit rect. Each glyph quad therefore spans the whole
			// gradient.
			Vector2 corner = UIGradientUtils.VerticePositions[i % 4];
			Vector2 localPosition = localPositionMatrix * corner;
			// A local y of 1 gives `m_color1` and 0 gives `m_color2`, with values between them
			// blended.
			vertex.color = vertex.color * Color.Lerp(this.m_color2, this.m_color1, localPosition.y);
			vh.SetUIVertex(vertex, i);
		}
	}
}
