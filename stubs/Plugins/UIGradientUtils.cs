// Stand-in for the UI-gradient add-on's UIGradientUtils: the small 2D math of its gradients. A
// gradient runs along a direction; LocalPositionMatrix maps a point of a rect to gradient
// coordinates where y goes from 0 to 1 along that direction across the rect.
using System;
using UnityEngine;

public static class UIGradientUtils
{
    // The corners of a unit quad in the order a UI quad lists its vertices: top-left, top-right,
    // bottom-right, bottom-left.
    private static readonly Vector2[] verticePositions =
    {
        new Vector2(0, 1),
        new Vector2(1, 1),
        new Vector2(1, 0),
        new Vector2(0, 0)
    };

    public static Vector2[] VerticePositions
    {
        get { return verticePositions; }
    }

    // A 2x3 affine matrix: p' = (m00 x + m01 y + m02, m10 x + m11 y + m12).
    public struct Matrix2x3
    {
        public float m00;
        public float m01;
        public float m02;
        public float m10;
        public float m11;
        public float m12;

        public Matrix2x3(float m00, float m01, float m02, float m10, float m11, float m12)
        {
            this.m00 = m00;
            this.m01 = m01;
            this.m02 = m02;
            this.m10 = m10;
            this.m11 = m11;
            this.m12 = m12;
        }

        public static Vector2 operator *(Matrix2x3 m, Vector2 v)
        {
            return new Vector2(m.m00 * v.x + m.m01 * v.y + m.m02, m.m10 * v.x + m.m11 * v.y + m.m12);
        }
    }

    // A gradient's turn by angleDegrees as a unit vector (cos, sin). LocalPositionMatrix turns the
    // gradient with it: 0 degrees runs bottom (0) to top (1), 90 degrees left (0) to right (1).
    public static Vector2 RotationDir(float angleDegrees)
    {
        double rad = angleDegrees * Math.PI / 180.0;
        return new Vector2((float)Math.Cos(rad), (float)Math.Sin(rad));
    }

    // Maps a point of rect to gradient coordinates: the point is taken relative to the rect's
    // centre in units of the rect's size (u, v in [-0.5, 0.5]), turned by the direction, and moved
    // back so the centre is (0.5, 0.5):
    // x' = cos u - sin v + 0.5, y' = sin u + cos v + 0.5.
    public static Matrix2x3 LocalPositionMatrix(Rect rect, Vector2 dir)
    {
        float cos = dir.x;
        float sin = dir.y;
        float sx = 1f / rect.width;
        float sy = 1f / rect.height;
        float cu = -(rect.x + rect.width / 2) * sx;
        float cv = -(rect.y + rect.height / 2) * sy;
        return new Matrix2x3(
            cos * sx, -sin * sy, cos * cu - sin * cv + 0.5f,
            sin * sx, cos * sy, sin * cu + cos * cv + 0.5f);
    }
}
