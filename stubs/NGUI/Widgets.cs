// Stand-in for NGUI's widgets, panel, root and draw-call clipping (UIWidget, UITexture, UIPanel,
// UIDrawCall.Clipping, UIRoot): sizes and corners on the in-memory scene, nothing drawn. Only the
// members UIScrollViewSystem calls, written from those calls; not NGUI's code.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public int width = 100;
    public int height = 100;

    // Bottom-left, top-left, top-right, bottom-right of the widget, centred on its transform.
    public Vector3[] worldCorners
    {
        get { return ToWorld(transform, Corners(0, 0, width, height)); }
    }

    internal static Vector3[] Corners(float x, float y, float width, float height)
    {
        float left = x - width / 2;
        float bottom = y - height / 2;
        return new Vector3[] { new Vector3(left, bottom, 0), new Vector3(left, bottom + height, 0), new Vector3(left + width, bottom + height, 0), new Vector3(left + width, bottom, 0) };
    }

    internal static Vector3[] ToWorld(Transform trans, Vector3[] corners)
    {
        for (int i = 0; i < 4; i++)
        {
            corners[i] = trans.TransformPoint(corners[i]);
        }
        return corners;
    }
}

public class UITexture : UIWidget
{
    public Shader shader;
    public Texture mainTexture;
    public Rect uvRect;
}

public class UIDrawCall
{
    public enum Clipping
    {
        None,
        SoftClip,
    }
}

public class UIPanel : MonoBehaviour
{
    public bool rebuildBoundingBox;
    public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
    public Vector2 clipSoftness;
    public Vector4 baseClipRegion;

    // The clip region's corners when clipped, else the corners of what the UI camera sees.
    public Vector3[] localCorners
    {
        get
        {
            if (clipping != UIDrawCall.Clipping.None)
                return UIWidget.Corners(baseClipRegion.x, baseClipRegion.y, baseClipRegion.z, baseClipRegion.w);
            Vector3[] corners = worldCorners;
            for (int i = 0; i < 4; i++)
            {
                corners[i] = transform.InverseTransformPoint(corners[i]);
            }
            return corners;
        }
    }

    public Vector3[] worldCorners
    {
        get
        {
            if (clipping != UIDrawCall.Clipping.None)
                return UIWidget.ToWorld(transform, localCorners);
            Camera cam = UICamera.list[0].GetComponent<Camera>();
            return new Vector3[] { cam.ViewportToWorldPoint(new Vector3(0, 0, 0)), cam.ViewportToWorldPoint(new Vector3(0, 1, 0)), cam.ViewportToWorldPoint(new Vector3(1, 1, 0)), cam.ViewportToWorldPoint(new Vector3(1, 0, 0)) };
        }
    }
}

// Keeps its transform's scale at 2 / activeHeight: one unit under it is one pixel when the UI
// camera's orthographicSize is 1.
public class UIRoot : MonoBehaviour
{
    public static List<UIRoot> list = new List<UIRoot>();
    public int activeHeight = 720;

    void Awake()
    {
        list.Add(this);
        Update();
    }

    void Update()
    {
        transform.localScale = Vector3.one * (2f / activeHeight);
    }

    void OnDestroy()
    {
        list.Remove(this);
    }
}
