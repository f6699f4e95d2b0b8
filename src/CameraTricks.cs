using UnityEngine;

/// <summary>
/// Camera helpers.
/// </summary>
public static class CameraTricks
{
    /// <summary>
    /// The rectangle in the camera's viewport (0..1 across the view) that the eight corners of the
    /// bounds project into.
    /// </summary>
    public static Rect BoundsToViewPortBounds(Bounds bounds, Camera camera)
    {
        Vector3 min = bounds.min;
        Vector3 max = bounds.max;

        Vector2 viewMin = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 viewMax = new Vector2(float.MinValue, float.MinValue);
        for (int i = 0; i < 8; i++)
        {
            Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
            Vector3 viewPoint = camera.WorldToViewportPoint(corner);
            viewMin = Vector2.Min(viewMin, viewPoint);
            viewMax = Vector2.Max(viewMax, viewPoint);
        }

        return new Rect(viewMin.x, viewMin.y, viewMax.x - viewMin.x, viewMax.y - viewMin.y);
    }
}
