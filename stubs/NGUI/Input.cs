// Stand-in for NGUI's input side (UICamera, NGUITools, UIDragScrollView): no event system here; the
// host (the example or a test) plays UICamera's part by setting UICamera.currentTouch.pos and sending
// OnPress / OnDrag to a cell's UIDragScrollView. Written from UIScrollViewSystem's calls; not NGUI's code.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
    }

    public static BetterList<UICamera> list = new BetterList<UICamera>();
    public static MouseOrTouch currentTouch = new MouseOrTouch();

    // Where touches are taken, in screen pixels: x, y the minimum; z, w the maximum.
    public Vector4 raycastRect;

    void Awake()
    {
        if (GetComponent<Camera>() == null)
            gameObject.AddComponent<Camera>();
        list.Add(this);
    }

    void OnDestroy()
    {
        for (int i = 0; i < list.size; i++)
        {
            if (list[i] == this)
                list.RemoveAt(i);
        }
    }
}

public static class NGUITools
{
    public static Vector2 screenSize
    {
        get { return new Vector2(Screen.width, Screen.height); }
    }

    // No physics here: there is no collider to add.
    public static void AddWidgetCollider(GameObject go)
    {
    }
}

// On every cell: hands the touch events NGUI sends it on to the scroll view that holds the cell.
public class UIDragScrollView : MonoBehaviour
{
    public void OnPress(bool pressed)
    {
        scrollView.Press(pressed);
    }

    public void OnDrag(Vector2 delta)
    {
        scrollView.Drag(delta);
    }

    private UIScrollViewSystem scrollView
    {
        get
        {
            Transform t = transform.parent;
            while (t.GetComponent<UIScrollViewSystem>() == null)
            {
                t = t.parent;
            }
            return t.GetComponent<UIScrollViewSystem>();
        }
    }
}
