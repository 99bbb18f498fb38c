/*
 * Implements an NGUI list that recycles its cells. The cells are drawn by a private orthographic
 * camera into a screen-sized RenderTexture, and a UITexture inside the panel shows only the clip
 * region of that texture. Cells are layout records laid end to end along one axis. A pool of
 * template copies is attached to cells near the current page and handed back when they drift far
 * away. Scrolling moves the clip transform, which carries the camera, either directly in Drag or
 * through eased tweens started by Press, the Scroll/MoveTo family and AutoDock. Update runs lazy
 * Init, position sync, pending count, layout, docking, tween and WrapContent in that fixed order,
 * and Lua functions are called to fill, release and observe cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Telnefen.Core.Framework.Tween;

/// <summary>
/// Needs a UIPanel on the same object plus a registered UIRoot and UICamera: Init returns early
/// without a UIPanel or with an empty UICamera list, leaving the camera and texture unset.
/// </summary>
public class UIScrollViewSystem : MonoBehaviour
{

    #region Public fields and function
    /// <summary>
    /// Selects the single scroll axis. Layout, bounds, paging, docking and snapping each branch on
    /// it.
    /// </summary>
    public enum Movement
    {
        Horizontal,
        Vertical,
    }
    /// <summary>
    /// Serialized so a scene-placed instance keeps its axis. Create overwrites it through the
    /// movement property.
    /// </summary>
    [SerializeField]
    private Movement mMovement = Movement.Vertical;
    [SerializeField]
    private GameObject mTemplateObj;
    /// <summary>
    /// UIWidget of the template. Its size becomes cellDefaultSize when none is given, and it is
    /// refreshed in Init.
    /// </summary>
    private UIWidget templateWidget;
    /// <summary>
    /// Cell count requested through CellCount. Update compares it with the real list size and calls
    /// ResetCellNum when they differ, so a change takes effect on the next frame, not at
    /// assignment.
    /// </summary>
    private int mCellCountToSet;

    public GameObject templateObj
    {
        get
        {
            return mTemplateObj;
        }
        // Ignores null and objects without a UIWidget, keeping the previous template, because
        // every cell copy needs a widget to size.
        set
        {
            if (value == null)
                return;
            UIWidget widget = value.GetComponent<UIWidget>();
            if (widget == null)
                return;
            mTemplateObj = value;
            templateWidget = widget;
        }
    }
    public Movement movement
    {
        get { return mMovement; }
        set { mMovement = value; }
    }
    /// <summary>
    /// Reading gives the number of cells already built, while writing only records a pending
    /// target. Right after a set, the getter can still return the old size until the next Update.
    /// </summary>
    public int CellCount
    {
        get { return mCellList.size; }
        set
        {
            mCellCountToSet = value;
        }
    }

    /// <summary>
    /// Input is a ':'-separated list of "childName|componentType" entries, for example
    /// "icon|UISprite:name|UILabel". Empty segments are skipped, and each non-empty one must
    /// contain a '|'. Entries are appended, not replaced, and they only affect cell copies
    /// instantiated afterwards, because InitGameObject resolves them once per copy.
    /// </summary>
    public void SetDictionary(string dic)
    {
        if (!string.IsNullOrEmpty(dic))
        {
            string[] strs = dic.Split(':');
            for (int i = 0; i < strs.Length; i++)
            {
                if (string.IsNullOrEmpty(strs[i]))
                    continue;
                string[] kv = strs[i].Split('|');
                kvPaire paire = new kvPaire();
                paire.key = kv[0];
                paire.value = kv[1];
                Dic.Add(paire); 
            }
        }
    }
    /// <summary>
    /// One name/type pair from the dictionary string. The key is searched among a copy's
    /// descendants, and the value is passed to GetComponent(string).
    /// </summary>
    private class kvPaire
    {
        public string key;
        public string value;
    }

    /// <summary>
    /// Layout record for one logical item. Position is the local centre, page is the whole number
    /// of clip lengths from the content start, and node is non-null only while a pooled copy is
    /// attached.
    /// </summary>
    private class Cell
    {
        public float height;
        public float width;
        public ChildNode node = null;
        public int index;
        public Vector2 position;
        public int page;
        /// <summary>
        /// Set when the item must be redrawn. UpdateCell and OnCellInvisible clear it, and
        /// WrapContent only calls the Lua update again while it is true.
        /// </summary>
        public bool forceUpdate = true;
    }

    /// <summary>
    /// One pooled template copy. table holds the components resolved from Dic, in Dic order, and is
    /// appended to every Lua callback argument list.
    /// </summary>
    private class ChildNode 
    {
        public List<UIWidget> widgets = new List<UIWidget>();
        public UIWidget widget;
        public Transform trans;
        public GameObject obj;
        public Cell cell;
        public object[] table;
        public UIScrollViewSystem parent;
        public bool active
        {
            get
            {
                return obj.activeInHierarchy;
            } 
            set
            {
                obj.SetActive(value);
            }
        }
    }
    /// <summary>
    /// Pool of idle copies. They stay active and are parked off-axis instead of being deactivated.
    /// </summary>
    private List<ChildNode> mFreeCellItemList = new List<ChildNode>();
    /// <summary>
    /// Null on an empty list. The Scroll/Move methods use this as their first guard.
    /// </summary>
    private Cell lastCell
    {
        get
        {
            if (mCellList.size == 0)
                return null;
            return mCellList[mCellList.size-1];
        }
    }

    private Cell firstCell
    {
        get
        {
            if (mCellList.size == 0)
                return null;
            return mCellList[0];
        }
    }

    /// <summary>
    /// Creates a new copy on demand when the pool is empty, then takes the oldest entry and makes
    /// sure it is active. The pool therefore only grows when more cells are near the view than
    /// copies exist.
    /// </summary>
    private ChildNode GetFreeNode()
    {
        ChildNode node = null;
        if (mFreeCellItemList.Count == 0)
        {
            InitGameObject();
        }
        node = mFreeCellItemList[0];
        mFreeCellItemList.RemoveAt(0);
        if (!node.obj.activeInHierarchy)
            node.obj.SetActive(true);
        return node;
    }

    /// <summary>
    /// Size given to new cells. If it is left at zero, Init copies the template widget's width and
    /// height.
    /// </summary>
    public Vector2 cellDefaultSize = Vector2.zero;
    /// <summary>
    /// Ordered cells. Index i normally carries cell.index i, which UpdateCell relies on when it
    /// looks a cell up by its index.
    /// </summary>
    private BetterList<Cell> mCellList = new BetterList<Cell>();
    private List<kvPaire> Dic = new List<kvPaire>();

    #endregion

    #region Private fields and function
    private UITexture targetTexture = null;
    private RenderTexture mRenderTexture = null;
    private Transform mTrans = null;
    private Camera mCamera = null;
    private Transform mCameraTrans = null;

    private Transform mClipTrans = null;
    private UIWidget mClipWidget = null;

    /// <summary>
    /// Lua callbacks. Each one is optional and is only called when set. OnDestroy disposes them
    /// all.
    /// </summary>
    private LuaInterface.LuaFunction mMoveStopCallBack = null;
    private LuaInterface.LuaFunction onPress = null;
    private LuaInterface.LuaFunction onUPdateItem = null;
    private LuaInterface.LuaFunction mOnCellInvisible = null;
    private LuaInterface.LuaFunction mClipMoveCallBack = null;

    /// <summary>
    /// Local position of the clip transform at scroll offset zero. Page, docking and range math are
    /// all measured from it.
    /// </summary>
    private Vector3 mOriClipStartPos = Vector3.zero;
    private Vector3 mOriClipStartWordPos = Vector3.zero;
    /// <summary>
    /// Corners of the root UI panel mapped into the sub camera's world space. UpdatePos reuses them
    /// to rebuild the texture's uvRect without mapping again.
    /// </summary>
    private Vector3[] mScreenPanelCorners = new Vector3[4];
    private Vector3[] mClipWidgetCorners = new Vector3[4];
    /// <summary>
    /// Requests a WrapContent at the end of Update. Anything that moves the clip or changes cell
    /// data sets it.
    /// </summary>
    private bool dirty = true;

    private Vector3 lastWorldPos = Vector3.zero;
    private Vector3 oriPanelWorldPos = Vector3.zero;
    /// <summary>
    /// Requests ReCalCellList, which lays cells out again after a size or count change.
    /// </summary>
    private bool needRecalCell = false;
    /// <summary>
    /// True while a tween from moveStartPos by moveDistance is running. While it is true the
    /// inertia decay is skipped, and the Scroll/Move starters refuse to begin a new tween.
    /// </summary>
    private bool mShouldMove = false;
    /// <summary>
    /// Leading edge of the content. For horizontal lists this is the clip's left edge at Init, for
    /// vertical lists its top edge. Cells are laid out from here.
    /// </summary>
    private Vector2 minBounds = Vector2.zero;
    private Vector2 maxBounds = Vector2.zero;
    /// <summary>
    /// Fling velocity that Drag builds up. Press(false) turns it into a tween distance, and Update
    /// decays it when no tween runs.
    /// </summary>
    private float mMoveSpeed;
    private Vector3 moveStartPos = Vector3.zero;
    /// <summary>
    /// Multiplier that turns release speed into travel distance. For example, speed -40 gives
    /// moveDistance -60.
    /// </summary>
    private float springTime = 1.5f;
    /// <summary>
    /// Clip position at which the far clip edge meets the content's end. ReCalCellList sets it, and
    /// AutoDock targets it.
    /// </summary>
    private Vector3 maxMovePos = Vector3.zero;
    private bool mBInit = false;
    /// <summary>
    /// Shared by every instance, so each new scroll view is pushed 10 units further along z (-10,
    /// -20, and so on). This keeps their sub cameras' thin clip slabs from seeing each other's
    /// cells.
    /// </summary>
    private static int scrollIndex = 1;
    private float zDepth;
    private UICamera uiCamera;
    private Vector3 mLastPos;
    /// <summary>
    /// Current scroll position in clip lengths, clamped to 0..maxPage. WrapContent updates it.
    /// </summary>
    public float NowPage;
    private float moveDistance;
    private float tweenDuration = 1f;
    private TweenType tweenType = TweenType.Expo_EaseOut;

    void Awake()
    {
        mTrans = this.transform;
    }

    /// <summary>
    /// Builds the offscreen pipeline. A clip widget the size of the panel carries a camera and is
    /// moved far away. The camera renders into a RenderTexture, a UITexture under the panel shows
    /// the matching part of it, and the UICamera's raycast area is set so input still reaches the
    /// cells. The order matters: corners are measured before clipping is turned off, and the clip
    /// is moved before its origin is recorded.
    /// </summary>
    void Init()
    {
        // Set before any early return, so Update does not call Init a second time even when setup
        // stops early.
        mBInit = true;
        UIPanel panel = this.GetComponent<UIPanel>();
        if (panel == null)
            return;
        panel.rebuildBoundingBox = true;
        // The clip region is moved four active UI heights away on the axis across the scroll
        // direction. This keeps the scrolling content far from the main UI.
        int activeHeight = UIRoot.list[0].activeHeight;
        Vector3 originPos = Vector3.zero;
        zDepth = -10 * scrollIndex;
        if (movement == Movement.Horizontal)
        {
            originPos = new Vector3(0, -activeHeight * 4, 0);
        }
        else
        {
            originPos = new Vector3(-activeHeight * 4, 0, 0);
        }
        // Incremented after zDepth is taken, so the next instance gets the next depth step.
        scrollIndex++;
        if (UICamera.list.size == 0)
            return;
        if (templateObj != null)
        {
            templateWidget = templateObj.GetComponent<UIWidget>();
            templateObj.transform.parent = this.transform;
        }
        Camera mainCamera = UICamera.list[0].GetComponent<Camera>();

        //--|创建子相机|-------------------
        mTrans.localPosition = mTrans.localPosition + new Vector3(0, 0, zDepth);

        //--|指向子相机的Texture|-------------------
        targetTexture = new GameObject("renderTexture").AddComponent<UITexture>();
        // The texture's shader and the camera's fully transparent solid clear colour work together
        // so that only the cells show over the panel.
        targetTexture.shader = ResCommon.instance.findShader("Unlit/CameraRender");
        Transform ttTrans = targetTexture.transform;
        ttTrans.parent = mTrans;
        ttTrans.localScale = Vector3.one;
        ttTrans.localPosition = Vector3.zero;

        //--|取得panel的裁剪区域|-------------------
        Vector3[] panelCorners = panel.localCorners;

        //--|ClipWidget用来计算需要显示的cell范围用，坐标与子相机一致，无父节点|-------------------
        mClipWidget = new GameObject("clipWidget").AddComponent<UIWidget>();
        mClipTrans = mClipWidget.transform;
        mClipTrans.parent = this.mTrans;
        mClipTrans.localScale = Vector3.one;
        // Centres the clip widget on the panel's clip rectangle, from its bottom-left and
        // top-right local corners, with z set to zero.
        mClipTrans.localPosition = panelCorners[0] + (panelCorners[2] - panelCorners[0]) * 0.5f;
        mClipTrans.localPosition = new Vector3(mClipTrans.localPosition.x, mClipTrans.localPosition.y, 0);

        // For example, panel corners (-200,-150) and (200,150) give a 400x300 clip widget.
        mClipWidget.width = (int)(panelCorners[2].x - panelCorners[0].x);
        mClipWidget.height = (int)(panelCorners[2].y - panelCorners[0].y);

        GameObject uicameraObj = new GameObject("renderUICamera");
        uiCamera = uicameraObj.AddComponent<UICamera>();
        mCameraTrans = uiCamera.transform;
        // Because reassigning parent keeps world transforms, the camera is first aligned with the
        // UI root and then reparented under the clip. It keeps the root's world scale while it
        // follows every later clip move.
        mCameraTrans.parent = UIRoot.list[0].transform;
        mCameraTrans.localScale = Vector3.one;
        mCameraTrans.localPosition = Vector3.zero;
        mCameraTrans.parent = mClipTrans;
        mCameraTrans.localPosition = new Vector3(mCameraTrans.localPosition.x, mCameraTrans.localPosition.y, 0);

        //--|附着一摄像机|-------------------
        mCamera = uicameraObj.GetComponent<Camera>();
        // An orthographic size of 1 makes the camera's view two world units tall.
        mCamera.orthographicSize = 1f;
        mCamera.depth = -10f;
        mCamera.clearFlags = CameraClearFlags.SolidColor;
        mCamera.backgroundColor = new Color(0, 0, 0, 0);
        // Only a 0.02-unit slab around the camera plane is drawn. This is why cells and the camera
        // are kept at local z 0.
        mCamera.nearClipPlane = -0.01f;
        mCamera.farClipPlane = 0.01f;
        mCamera.orthographic = true;

        //--|创建RenderTexture|-------------------
        mRenderTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 16);
        // Point filtering without mipmaps keeps the sampled pixels as they are, because the
        // texture is shown at the same size it was rendered.
        mRenderTexture.useMipMap = false;
        mRenderTexture.filterMode = FilterMode.Point;
        // The clip is moved to its far-away origin before mOriClipStartPos is recorded, so scroll
        // offset zero means this spot.
        mClipTrans.localPosition = originPos;

        mOriClipStartPos = mClipTrans.localPosition;
        mOriClipStartWordPos = mClipTrans.position;

        //--|开始检测三个Transform目标之间的位置关系是否正确|-------------------
        Vector3 viewport = mClipWidget.transform.position;
        // The clip centre is mapped through the sub camera to a viewport point and back through
        // the main camera. This gives where the texture must sit on screen.
        viewport = mCamera.WorldToViewportPoint(viewport);
        Vector3 worldPos = mainCamera.ViewportToWorldPoint(viewport);

        //--|让target图片绘制在该出现的位置
        targetTexture.transform.position = new Vector3(worldPos.x, worldPos.y, UIRoot.list[0].transform.position.z);

        //--|计算出来 Render Texture 在主UIRoot下会占据的一部分坐标 |-------------------
        panelCorners = UIRoot.list[0].GetComponent<UIPanel>().worldCorners;

        // Each root-panel corner is mapped main world to viewport to sub world. The result
        // describes the whole screen in the sub camera's space, which is the area the screen-sized
        // texture covers.
        for (int i = 0; i < 4; i++)
        {
            //worldpos => viewport => worldpos
            panelCorners[i] = mCamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(panelCorners[i]));
            mScreenPanelCorners[i] = panelCorners[i];
        }
        //--|计算出来 Render Texture 在主UIRoot下会占据的一部分坐标 |-------------------
        Vector3[] clipWidgetCorners = mClipWidget.worldCorners;
        // Kept so UpdatePos can shift these corners by the panel's later world movement.
        Array.Copy(clipWidgetCorners, mClipWidgetCorners, 4);
        Rect textureUVRect = new Rect();
        // The clip's fraction of the screen-wide rectangle. For example, a screen spanning -2..2
        // and a clip spanning -1..1 give xMin 0.25 and width 0.5, so the texture samples the
        // middle half.
        textureUVRect.xMin = (clipWidgetCorners[0].x - panelCorners[0].x) / (panelCorners[2].x - panelCorners[0].x);
        textureUVRect.yMin = (clipWidgetCorners[0].y - panelCorners[0].y) / (panelCorners[2].y - panelCorners[0].y);
        textureUVRect.width = (clipWidgetCorners[2].x - clipWidgetCorners[0].x) / (panelCorners[2].x - panelCorners[0].x);
        textureUVRect.height = (clipWidgetCorners[2].y - clipWidgetCorners[0].y) / (panelCorners[2].y - panelCorners[0].y);
        targetTexture.width = mClipWidget.width;
        targetTexture.height = mClipWidget.height;
        targetTexture.uvRect = textureUVRect;
        // The panel's own clipping is turned off because the uvRect already crops the rendered
        // image to the clip area.
        panel.clipping = UIDrawCall.Clipping.None;
        //--|随着裁剪范围改变templateObj位置|-------------------
        templateObj.transform.position = mClipWidget.transform.position;

        //--|确定能向左/上滚动的最大值|-------------------
        if (movement == Movement.Horizontal)
        {
            // Horizontal lists start content at the clip's left edge and vertical lists at its top
            // edge. Both are measured after the move to the far origin.
            minBounds.x = mClipTrans.localPosition.x - mClipWidget.width / 2;
        }
        else
        {
            minBounds.y = mClipTrans.localPosition.y + mClipWidget.height / 2;
        }

        // Renders once right away so the texture has content before the first frame is shown.
        RenderTexture.active = mRenderTexture;
        mCamera.targetTexture = mRenderTexture;
        mCamera.Render();
        //--|设置Target的主图为子相机内容|-------------------
        targetTexture.mainTexture = mRenderTexture;
        // The template itself stays hidden. Only its instantiated copies are shown.
        templateObj.SetActive(false);
        //--|解决现有NGUI无法响应子相机外部事件的方法，每次更新raycastRect,取得裁剪尺寸即可|-------------------
        //--|--由于按钮坐标是全局，显示的目标是子相机范围，在该范围内模拟点击事件|-------------------
        uiCamera.raycastRect.x = Mathf.Max(0, (clipWidgetCorners[0].x - panelCorners[0].x) / (panelCorners[2].x - panelCorners[0].x) * NGUITools.screenSize.x);
        uiCamera.raycastRect.y = Mathf.Max(0, (clipWidgetCorners[0].y - panelCorners[0].y) / (panelCorners[2].y - panelCorners[0].y) * NGUITools.screenSize.y);
        uiCamera.raycastRect.z = Mathf.Max(0, (clipWidgetCorners[2].x - panelCorners[0].x) / (panelCorners[2].x - panelCorners[0].x) * NGUITools.screenSize.x);
        uiCamera.raycastRect.w = Mathf.Max(0, (clipWidgetCorners[2].y - panelCorners[0].y) / (panelCorners[2].y - panelCorners[0].y) * NGUITools.screenSize.y);


        if (cellDefaultSize == Vector2.zero && templateWidget != null)
        {
            cellDefaultSize.x = templateWidget.width;
            cellDefaultSize.y = templateWidget.height;
        }
        // Reference points for UpdatePos. Later world moves of the panel are measured against
        // these.
        oriPanelWorldPos = mTrans.position;
        lastWorldPos = mTrans.position;
    }

    /// <summary>
    /// Runs when the panel has moved more than about 0.03 units in the world. The camera is shifted
    /// in its local space by the reverse of the move, so the rendered content stays in place. The
    /// uvRect and raycast area are then rebuilt from the stored clip corners plus the total offset
    /// since Init, using the stored screen corners so nothing needs mapping again.
    /// </summary>
    private void UpdatePos()
    {
        if ((mTrans.position - lastWorldPos).sqrMagnitude > 0.001)
        {
            Vector3 worldPos = mTrans.position;
            Vector3 newCameraLocalTarget = mCameraTrans.localPosition + mTrans.InverseTransformPoint(lastWorldPos) - mTrans.InverseTransformPoint(worldPos);
            newCameraLocalTarget.z = 0;
            mCameraTrans.localPosition = newCameraLocalTarget;
            Vector3 offset = (mTrans.position - oriPanelWorldPos);

            //--|计算出来 Render Texture 在主UIRoot下会占据的一部分坐标 |-------------------
            Vector3[] clipWidgetCorners = new Vector3[4];
            clipWidgetCorners[0].x = mClipWidgetCorners[0].x + offset.x;
            clipWidgetCorners[0].y = mClipWidgetCorners[0].y + offset.y;
            clipWidgetCorners[2].x = mClipWidgetCorners[2].x + offset.x;
            clipWidgetCorners[2].y = mClipWidgetCorners[2].y + offset.y;
            Rect textureUVRect = new Rect();
            textureUVRect.xMin = (clipWidgetCorners[0].x - mScreenPanelCorners[0].x) / (mScreenPanelCorners[2].x - mScreenPanelCorners[0].x);
            textureUVRect.yMin = (clipWidgetCorners[0].y - mScreenPanelCorners[0].y) / (mScreenPanelCorners[2].y - mScreenPanelCorners[0].y);
            textureUVRect.width = (clipWidgetCorners[2].x - clipWidgetCorners[0].x) / (mScreenPanelCorners[2].x - mScreenPanelCorners[0].x);
            textureUVRect.height = (clipWidgetCorners[2].y - clipWidgetCorners[0].y) / (mScreenPanelCorners[2].y - mScreenPanelCorners[0].y);

            //--|解决现有NGUI无法响应子相机外部事件的方法，每次更新raycastRect,取得裁剪尺寸即可|-------------------
            //--|--由于按钮坐标是全局，显示的目标是子相机范围，在该范围内模拟点击事件|-------------------
            targetTexture.uvRect = textureUVRect;
            uiCamera.raycastRect.x = Mathf.Max(0, (clipWidgetCorners[0].x - mScreenPanelCorners[0].x) / (mScreenPanelCorners[2].x - mScreenPanelCorners[0].x) * NGUITools.screenSize.x);
            uiCamera.raycastRect.y = Mathf.Max(0, (clipWidgetCorners[0].y - mScreenPanelCorners[0].y) / (mScreenPanelCorners[2].y - mScreenPanelCorners[0].y) * NGUITools.screenSize.y);
            uiCamera.raycastRect.z = Mathf.Max(0, (clipWidgetCorners[2].x - mScreenPanelCorners[0].x) / (mScreenPanelCorners[2].x - mScreenPanelCorners[0].x) * NGUITools.screenSize.x);
            uiCamera.raycastRect.w = Mathf.Max(0, (clipWidgetCorners[2].y - mScreenPanelCorners[0].y) / (mScreenPanelCorners[2].y - mScreenPanelCorners[0].y) * NGUITools.screenSize.y);
            lastWorldPos = mTrans.position;
        }
    }
    /// <summary>
    /// Velocity added per unit of NGUI drag delta in Drag.
    /// </summary>
    [NonSerialized]
    public float Acceleration = 20f;
    /// <summary>
    /// Fraction by which the idle speed moves toward zero each frame. With 0.8, speed 10 becomes 2,
    /// then 0.4, 0.08, 0.016, and is then zeroed once it falls below 0.01.
    /// </summary>
    [NonSerialized]
    [DoNotToLua]
    public float ReduceAcce = .8f;
    private float mReduceSpeed = -10;
    /// <summary>
    /// Advances by one cell. It does nothing when there are no cells, when the content is not
    /// longer than the clip, when the last cell's far edge is already inside the view, or while a
    /// tween runs. The step is the size of the first cell whose leading edge lies inside the clip,
    /// and it is negated for vertical lists, where content runs downward.
    /// </summary>
    public void ScrollNext()
    {
        if (lastCell == null || (movement == Movement.Horizontal && ((maxBounds.x - minBounds.x) <= mClipWidget.width || (lastCell.position.x + lastCell.width / 2) <= (mClipTrans.localPosition.x + mClipWidget.width / 2))) || movement == Movement.Vertical && ((minBounds.y - maxBounds.y) <= mClipWidget.height || (lastCell.position.y - lastCell.height / 2) >= (mClipTrans.localPosition.y - mClipWidget.height / 2)))
            return;
        if (mShouldMove)
            return;

        // The test is true when the cell's leading edge is at or past the clip's leading edge. For
        // example, with clip x 0, width 400 and a cell left edge at -180, we get 0-(-180)=180 ≤
        // 200, so it matches.
        for (int i = 0; i < mCellList.size; i++)
        {
            Cell cell = mCellList[i];
            if (movement == Movement.Horizontal && (mClipTrans.localPosition.x - (cell.position.x - cell.width / 2) <= mClipWidget.width / 2) ||
                movement == Movement.Vertical && (cell.position.y + cell.height / 2 - mClipTrans.localPosition.y) <= (mClipWidget.height / 2))
            {
                if (movement == Movement.Horizontal)
                {
                    moveDistance = cell.width;
                }
                else
                {
                    moveDistance = cell.height * -1;
                }
                break;
            }
        }
        needDock = false;
        moveStart = Time.realtimeSinceStartup;
        mShouldMove = true;
        moveStartPos = mClipTrans.localPosition;
        tweenDuration = 0.2f;
        tweenType = TweenType.Cubic_EaseOut;
        dirty = true;
    }

    /// <summary>
    /// Mirror of ScrollNext. It finds the first cell starting inside the view and moves back by the
    /// size of the cell before it. It returns when that cell is index 0 or when the first cell's
    /// leading edge is already visible.
    /// </summary>
    public void ScrollPrevious()
    {
        if (firstCell == null || (movement == Movement.Horizontal && ((maxBounds.x - minBounds.x) <= mClipWidget.width || (firstCell.position.x - firstCell.width / 2) >= (mClipTrans.localPosition.x - mClipWidget.width / 2))) || movement == Movement.Vertical && ((minBounds.y - maxBounds.y) <= mClipWidget.height || (firstCell.position.y + firstCell.height / 2) <= (mClipTrans.localPosition.y + mClipWidget.height / 2)))
            return;
        if (mShouldMove)
            return;
        for (int i = 0; i < mCellList.size; i++)
        {
            Cell cell = mCellList[i];
            if (movement == Movement.Horizontal && (mClipTrans.localPosition.x - (cell.position.x - cell.width / 2) <= mClipWidget.width / 2) ||
                movement == Movement.Vertical && (cell.position.y + cell.height / 2 - mClipTrans.localPosition.y) <= (mClipWidget.height / 2))
            {
                if (i == 0)
                    return;
                cell = mCellList[i - 1];
                if (movement == Movement.Horizontal)
                {
                    moveDistance = cell.width * -1;
                }
                else
                {
                    moveDistance = cell.height;
                }
                break;
            }
        }
        needDock = false;
        moveStart = Time.realtimeSinceStartup;
        mShouldMove = true;
        moveStartPos = mClipTrans.localPosition;
        tweenDuration = 0.2f;
        tweenType = TweenType.Cubic_EaseOut;
        dirty = true;
    }

    public void MoveToMin()
    {
        MoveToMin(false);
    }
    /// <summary>
    /// moveDistance aligns the first cell's leading edge with the clip's leading edge. With force,
    /// the duration is zero, so the next Update jumps there in one frame.
    /// </summary>
    public void MoveToMin(bool force)
    {
        if (firstCell == null || (movement == Movement.Horizontal && ((maxBounds.x - minBounds.x) <= mClipWidget.width || (firstCell.position.x - firstCell.width / 2) >= (mClipTrans.localPosition.x - mClipWidget.width / 2))) || movement == Movement.Vertical && ((minBounds.y - maxBounds.y) <= mClipWidget.height || (firstCell.position.y + firstCell.height / 2) <= (mClipTrans.localPosition.y + mClipWidget.height / 2)))
            return;
        if (mShouldMove)
            return;

        if (movement == Movement.Horizontal)
        {
            // For example, first cell left edge -200, clip width 400 and clip x 150 give
            // -200+200-150 = -150, which brings the clip back to x 0.
            moveDistance = firstCell.position.x - firstCell.width / 2 + mClipWidget.width / 2 - mClipTrans.localPosition.x;
        }
        else
        {
            moveDistance = firstCell.position.y + firstCell.height / 2 - mClipWidget.height / 2 - mClipTrans.localPosition.y;
        }

        needDock = false;
        moveStart = Time.realtimeSinceStartup;
        mShouldMove = true;
        moveStartPos = mClipTrans.localPosition;
        tweenDuration = force ? 0 : 0.2f;
        tweenType = TweenType.Cubic_EaseOut;
        dirty = true;
    }

    /// <summary>
    /// A new width changes the position of every later cell, so all cells from index onward are
    /// marked for redraw and layout is scheduled for the next Update. An index out of range or an
    /// unchanged width does nothing.
    /// </summary>
    public void SetCellWidth(int index, int width)
    {
        if (index >= mCellList.size || index < 0)
            return;
        Cell cell = mCellList[index];
        if (cell.width == width)
            return;
        cell.width = width;
        needRecalCell = true;
        for (int i = index; i < mCellList.size; i++)
        {
            mCellList[i].forceUpdate = true;
        }
        dirty = true;

    }

    public void SetCellHeight(int index, int height)
    {
        if (index >= mCellList.size || index < 0)
            return;
        Cell cell = mCellList[index];
        if (cell.height == height)
            return;
        cell.height = height;
        needRecalCell = true;
        for (int i = index; i < mCellList.size; i++)
        {
            mCellList[i].forceUpdate = true;
        }
        dirty = true;
    }
    public void MoveToMax()
    {
        MoveToMax(false);
    }
    /// <summary>
    /// Aligns the last cell's trailing edge with the clip's trailing edge. The guard tests
    /// firstCell for null and then uses lastCell, which is null in the same empty case.
    /// </summary>
    public void MoveToMax(bool force)
    {
        if (firstCell == null || (movement == Movement.Horizontal && ((maxBounds.x - minBounds.x) <= mClipWidget.width || lastCell.position.x + lastCell.width / 2 <= (mClipTrans.localPosition.x + mClipWidget.width / 2))) || movement == Movement.Vertical && ((minBounds.y - maxBounds.y) <= mClipWidget.height || lastCell.position.y - lastCell.height / 2 >= (mClipTrans.localPosition.y - mClipWidget.height / 2)))
            return;
        if (mShouldMove)
            return;
        if (movement == Movement.Horizontal)
        {
            moveDistance = lastCell.position.x + lastCell.width / 2 - mClipWidget.width / 2 - mClipTrans.localPosition.x;
        }
        else
        {
            moveDistance = lastCell.position.y - lastCell.height / 2 + mClipWidget.height / 2 - mClipTrans.localPosition.y;
        }

        needDock = false;
        moveStart = Time.realtimeSinceStartup;
        mShouldMove = true;
        moveStartPos = mClipTrans.localPosition;
        tweenDuration = force ? 0f : 0.2f;
        tweenType = TweenType.Cubic_EaseOut;
        dirty = true;
    }

    public void MoveTo(int index)
    {
        MoveTo(index, false);
    }
    /// <summary>
    /// Aims to put the given cell's leading edge at the clip's leading edge. Targets past either
    /// end are clamped by handing over to MoveToMin or MoveToMax. Otherwise this path does not
    /// check mShouldMove, so it replaces any running tween.
    /// </summary>
    public void MoveTo(int index, bool force)
    {
        if (index >= mCellList.size || firstCell == null || index < 0)
            return;
        if ((movement == Movement.Horizontal && (maxBounds.x - minBounds.x) <= mClipWidget.width) || (movement == Movement.Vertical && (minBounds.y - maxBounds.y) <= mClipWidget.height))
            return;
        Cell cell = mCellList[index];
        if (movement == Movement.Horizontal)
        {
            // For example, a cell spanning 300..400 horizontally, clip width 400 and clip x 0 give
            // moveDistance 300+200-0 = 500, which leaves the clip spanning 300..700.
            moveDistance = cell.position.x - cell.width / 2 + mClipWidget.width / 2 - mClipTrans.localPosition.x;
            float pos = moveDistance + mClipTrans.localPosition.x;
            if (pos < firstCell.position.x - firstCell.width / 2 + mClipWidget.width / 2)
            {
                MoveToMin(force);
                return;
            }
            else if (pos > lastCell.position.x + lastCell.width / 2 - mClipWidget.width / 2)
            {
                MoveToMax(force);
                return;
            }
        }
        else
        {
            moveDistance = cell.position.y + cell.height / 2 - mClipWidget.height / 2 - mClipTrans.localPosition.y;
            float pos = moveDistance + mClipTrans.localPosition.y;
            if (pos > firstCell.position.y + firstCell.height / 2 - mClipWidget.height / 2)
            {
                MoveToMin(force);
                return;
            }
            else if (pos < lastCell.position.y - lastCell.height / 2 + mClipWidget.height / 2)
            {
                 MoveToMax(force);
                return;
            }
        }
        needDock = false;
        moveStart = Time.realtimeSinceStartup;
        mShouldMove = true;
        moveStartPos = mClipTrans.localPosition;
        tweenDuration = force ? 0 : 0.2f;
        tweenType = TweenType.Cubic_EaseOut;
        dirty = true;
    }

    /// <summary>
    /// Returns the index of the first cell whose leading edge is inside the view, using the same
    /// test as ScrollNext. It returns 0 when none matches or the list is empty.
    /// </summary>
    public int GetFirstCellIndex()
    {
        for (int i = 0; i < mCellList.size; i++)
        {
            Cell cell = mCellList[i];
            if (movement == Movement.Horizontal && (mClipTrans.localPosition.x - (cell.position.x - cell.width / 2) <= mClipWidget.width / 2) ||
                movement == Movement.Vertical && (cell.position.y + cell.height / 2 - mClipTrans.localPosition.y) <= (mClipWidget.height / 2))
            {
                return cell.index;
            }
        }
        return 0;
    }

    /// <summary>
    /// Sets this object's local position on the scroll axis and zeroes the other axes. UpdatePos
    /// then sees the world move and compensates the camera and texture.
    /// </summary>
    public void SetOffset(float offset)
    {
        if (movement == Movement.Horizontal)
        {
            this.transform.localPosition = new Vector3(offset, 0, 0);
        }
        else
        {
            this.transform.localPosition = new Vector3(0, offset, 0);
        }
    }

   /// <summary>
   /// Releases the temporary RenderTexture, disposes each Lua callback, and breaks the links
   /// between cells and their copies.
   /// </summary>
   void  OnDestroy()
    {
        RenderTexture.ReleaseTemporary(mRenderTexture);
        if (onUPdateItem != null)
        {
            onUPdateItem.Dispose();
            onUPdateItem = null;
        }
        if (mClipMoveCallBack != null)
        {
            mClipMoveCallBack.Dispose();
            mClipMoveCallBack = null;
        }
        if (mMoveStopCallBack != null)
        {
            mMoveStopCallBack.Dispose();
            mMoveStopCallBack = null;
        }
        if (mOnCellInvisible != null)
        {
            mOnCellInvisible.Dispose();
            mOnCellInvisible = null;
        }
        if (onPress != null)
        {
            onPress.Dispose();
            onPress = null;
        }
        //移除的时候将数据全部清除
        mFreeCellItemList.Clear();
        for (int i = 0; i < mCellList.size; i++)
        {
            Cell cell = mCellList.buffer[i];
            if (cell != null)
            {
                ChildNode child = cell.node ;
                if(child!= null)
                {
                    child.table = null ; 
                    child.obj = null ; 
                    child.trans = null ; 
                    child.cell = null;
                    child.parent = null; 
                    child.widget = null ; 
                }
            }
           
            mCellList.buffer[i] = null; 
        }
        
        mCellList.Clear() ; 
        mCellList = null;
        mTrans = null;
        templateObj = null; 
        Dic = null;

        readyToHide.Destroy() ; 
        readyToHide = null ; 

        readyToShow.Destroy() ; 
        readyToShow = null;
    }


    /// <summary>
    /// Unclamped linear blend. A factor of 0 returns from and a factor of 1 returns to.
    /// </summary>
    float Lerp(float from, float to, float factor)
    {
        return from * (1f - factor) + to * factor;
    }

    /// <summary>
    /// Set when a release or count change leaves the clip out of range. The next Update replaces
    /// any pending move with an AutoDock tween.
    /// </summary>
    private bool needDock = false;
    /// <summary>
    /// Layout runs before docking because AutoDock reads maxMovePos and the bounds that
    /// ReCalCellList writes. WrapContent runs last so it sees the clip's final position for the
    /// frame.
    /// </summary>
    void Update()
    {
        if (!mBInit)
        {
            Init();
        }
        UpdatePos(); 
        if (mCellCountToSet != mCellList.size)
        {
            ResetCellNum(mCellCountToSet);
        }
        if (needRecalCell)
        {
            ReCalCellList();
        }
        if (needDock)
        {
            AutoDock();
        }
        if (mShouldMove == true)
        {
            // A duration of zero gives factor 1 at once, which is how force moves and out-of-range
            // releases finish in a single frame.
            float factor = tweenDuration == 0 ? 1 : (Time.realtimeSinceStartup - moveStart) / tweenDuration;
            if (factor >= 1f)
            {
                mShouldMove = false;
                factor = 1f;
            }

            // The easing is applied to the clamped linear progress. The clip is always placed from
            // the fixed start point, so errors do not build up across frames.
            factor = Tween.tweenTo(factor, tweenType);

            Vector3 offsetVec = Vector3.zero;
            if (movement == Movement.Horizontal)
            {
                offsetVec.x = moveDistance;
            }
            else
            {
                offsetVec.y = moveDistance;
            }
            mClipTrans.localPosition = moveStartPos + offsetVec * factor;
            if (!mShouldMove)
            {
                // Cleared so a later AutoDock or Press does not add a stale distance.
                moveDistance = 0;
                if(mMoveStopCallBack!=null)
                {
                    mMoveStopCallBack.Call();
                }
            }
            else
            {
                dirty = true;
            }
        }
        else
        {
            
            // No tween is running, so the drag speed decays toward zero instead.
            if (mMoveSpeed != 0)
            {
                mMoveSpeed = Lerp(mMoveSpeed, 0, ReduceAcce);
                if (Mathf.Abs(mMoveSpeed)<0.01)
                {
                    mMoveSpeed = 0;
                }
            }
        }
        if (dirty == true)
        {
            WrapContent();
        }
    }

    #endregion

    #region  Create(Construct)ScrollView
    /// <summary>
    /// Builds a panel with 4-pixel soft clipping and a v_size clip centred on the parent and adds
    /// this component. Fields are set before calling Init right away, so Init sees the template and
    /// cell size. The cell count is only recorded and is applied on the first Update. The dic
    /// string is parsed in the same way as SetDictionary.
    /// </summary>
    public static UIScrollViewSystem Create(GameObject parent, Vector2 v_size, Vector2 c_size, int c_num, Movement moveMent, GameObject templateObj, LuaInterface.LuaFunction updateFunc, string dic)
    {
        GameObject obj = new GameObject("UIScrollView");
        Transform tran = obj.transform;
        tran.parent = parent.transform;
        tran.localScale = Vector3.one;
        tran.localPosition = Vector3.zero;
        UIPanel panel = obj.AddComponent<UIPanel>();
        panel.rebuildBoundingBox = true;
        panel.clipping = UIDrawCall.Clipping.SoftClip;
        panel.clipSoftness = new Vector2(4, 4);
        panel.baseClipRegion = new Vector4(0, 0, v_size.x, v_size.y);

        UIScrollViewSystem scrollView = obj.AddComponent<UIScrollViewSystem>();
        scrollView.templateObj = templateObj;
        scrollView.cellDefaultSize = c_size;
        scrollView.onUPdateItem = updateFunc;
        scrollView.movement = moveMent;
        scrollView.CellCount = c_num;
        if (!string.IsNullOrEmpty(dic))
        {
            string[] strs = dic.Split(':');
            for (int i = 0; i < strs.Length; i++)
            {
                if (string.IsNullOrEmpty(strs[i]))
                    continue;
                string[] kv = strs[i].Split('|');
                kvPaire paire = new kvPaire();
                paire.key = kv[0];
                paire.value = kv[1];
                scrollView.Dic.Add(paire);
            }
        }
        scrollView.Init();
        return scrollView;
    }

    /// <summary>
    /// Instantiates one template copy and adds it to the pool. Local scale and rotation are
    /// restored after reparenting because the parent assignment keeps world values. A drag
    /// forwarder and a widget collider make it touchable. Each Dic entry whose child is found adds
    /// one component to the copy's table. A missing child is skipped, so table positions then no
    /// longer match Dic positions.
    /// </summary>
    void InitGameObject()
    {
        GameObject child = GameObject.Instantiate(templateObj) as GameObject;
        Vector3 scale = child.transform.localScale;
        Quaternion q = child.transform.localRotation;
        child.transform.parent = this.gameObject.transform;
        child.transform.localScale = scale;
        child.transform.localRotation = q;
        child.AddComponent<UIDragScrollView>();
        child.SetActive(true);
        child.name = "FreeCell";
        NGUITools.AddWidgetCollider(child);

        ChildNode node = new ChildNode();
        node.trans = child.transform;
        node.obj = child;
        node.parent = this;
        node.widget = child.GetComponent<UIWidget>();
        if (Dic.Count > 0)
        {
            List<object> list = new List<object>();
            for (int i = 0, count = Dic.Count; i < count; i++)
            {
                kvPaire pair = Dic[i];
                GameObject c = GetChild(child, pair.key);
                if (c != null)
                {
                    Component com = c.GetComponent(pair.value);
                    list.Add(com);
                }
            }
            node.table = list.ToArray();
        }
        giveBackCell(node);
    }

    /// <summary>
    /// Depth-first search through every descendant, including inactive ones. It returns the first
    /// exact name match, which can be the root itself, or null.
    /// </summary>
    [DoNotToLua]
    private GameObject GetChild(GameObject go, string name)
    {
        if (go == null || string.IsNullOrEmpty(name))
            return null;
        Transform[] transArray = go.GetComponentsInChildren<Transform>(true);

        for (int i = 0, imax = transArray.Length; i < imax; ++i)
        {
            Transform t = transArray[i];

            if (t != null && t.name.Equals(name))
                return t.gameObject;
        }
        return null;
    }

    /// <summary>
    /// When a cell is given, the Lua invisible callback fires before the copy is parked. The copy
    /// is placed four clip sizes across the scroll axis from the clip origin, which keeps it off
    /// the camera while it stays active.
    /// </summary>
    private void giveBackCell(ChildNode node, Cell cell = null)
    {
        if(cell!=null)
        {
            OnCellInvisible(node.obj,cell);
        }
        node.obj.name = "FreeCell";
        node.obj.transform.localPosition = movement==Movement.Horizontal? mOriClipStartPos + new Vector3(0, mClipWidget.height * -4, 0):mOriClipStartPos + new Vector3(mClipWidget.width * -4, 0, 0);
        mFreeCellItemList.Add(node);
    }
    public void SetClipMoveCallBack(LuaInterface.LuaFunction lf)
    {
        mClipMoveCallBack = lf;
    }
    public void SetPressCallBack(LuaInterface.LuaFunction lf)
    {
        onPress = lf;
    }
    public void SetCellInvisibleCallBack(LuaInterface.LuaFunction lf)
    {
        mOnCellInvisible = lf;
    }
    public void SetMoveStopCallBack(LuaInterface.LuaFunction lf)
    {
        mMoveStopCallBack = lf;
    }
    #endregion
    /// <summary>
    /// Argument order is the copy, the cell index, then the table components. This matches the
    /// update callback. The cell is marked as not needing an update.
    /// </summary>
    private void OnCellInvisible(GameObject item, Cell cell)
    {
        if (mOnCellInvisible != null)
        {
            // tmp is shared with UpdateCell. It is rebuilt on each call and copied with ToArray
            // before Lua receives it.
            tmp.Clear();
            tmp.Add(item.gameObject);
            tmp.Add(cell.index);
            if (cell.node.table != null)
                tmp.AddRange(cell.node.table);
            mOnCellInvisible.Call(tmp.ToArray());
            cell.forceUpdate = false;
        }
    }

    #region Cell Set/Get
    /// <summary>
    /// Lays cells out end to end from minBounds. It works out each cell's page and the final
    /// content bounds.
    /// </summary>
    private void ReCalCellList()
    {
        needRecalCell = false;
        if (mCellList.size == 0)
            return;
        maxPage = 0;
        float pos;
        Vector3 origin = templateObj.transform.localPosition;
        if (movement == Movement.Horizontal)
        {
            pos = minBounds.x;
            for (int i = 0; i < mCellList.size; i++)
            {
                Cell cell = mCellList[i];
                cell.position.y = origin.y;
                // For example, with minBounds.x -200 and widths of 100, the centres are -150, -50,
                // 50 and so on.
                cell.position.x = pos + cell.width * 0.5f;
                pos += cell.width;

                //计算页数
                maxPage = (cell.position.x - cell.width * 0.5f - minBounds.x) / mClipWidget.width;
                cell.page = (int)maxPage;

            }
        }
        else
        {
            pos = minBounds.y;
            for (int i = 0; i < mCellList.size; i++)
            {
                Cell cell = mCellList[i];
                cell.position.x = origin.x;
                cell.position.y = pos - cell.height * 0.5f;
                pos -= cell.height;

                //计算页数
                maxPage = (minBounds.y - (cell.position.y + cell.height * 0.5f)) / mClipWidget.height;
                cell.page = (int)maxPage;
            }
        }

        Cell lastCell = mCellList[mCellList.size - 1];
        maxBounds.x = lastCell.position.x + lastCell.width / 2;
        maxBounds.y = lastCell.position.y - lastCell.height / 2;
        // For example, content 1000 wide with a 400 clip and origin x 0 gives maxMovePos.x 600.
        // The vertical value mirrors this downward.
        maxMovePos.x = maxBounds.x - minBounds.x - mClipWidget.width + mOriClipStartPos.x;
        maxMovePos.y = mOriClipStartPos.y - (minBounds.y - maxBounds.y - mClipWidget.height);

    }
    #endregion

    #region  drag/press event and gradually smooth move
    /// <summary>
    /// Always starts a tween to one end of the range, to the start or to maxMovePos. It decides by
    /// comparing the position it would reach, now plus any pending moveDistance, with the midpoint
    /// of the range. Content shorter than the clip always returns to the start. It is instant on
    /// the first wrap so the initial layout does not animate.
    /// </summary>
    private void AutoDock()
    {
        needDock = false;
        moveStart = Time.realtimeSinceStartup;
        mShouldMove = true;
        moveStartPos = mClipTrans.localPosition;
        if (movement == Movement.Horizontal)
        {
            // For example, with a range of 0..600, landing at 700 is past the midpoint 300 and
            // docks to 600, and landing at -50 docks to 0.
            if ((moveStartPos.x + moveDistance) < (maxMovePos.x - mOriClipStartPos.x) / 2 || (maxBounds.x - minBounds.x) < mClipWidget.width)
            {
                moveDistance = mOriClipStartPos.x - moveStartPos.x;
            }
            else
            {
                moveDistance = maxMovePos.x - moveStartPos.x;
            }
        }
        else
        {
            if ((moveStartPos.y + moveDistance) > (mOriClipStartPos.y - (minBounds.y - maxBounds.y - mClipWidget.height)) / 2 || (minBounds.y - maxBounds.y) < mClipWidget.height)
            {
                moveDistance = mOriClipStartPos.y - moveStartPos.y;
            }
            else
            {
                moveDistance = maxMovePos.y - moveStartPos.y;
            }
        }
        tweenDuration = firstWrap ? 0f : 0.5f;
        tweenType = TweenType.Cubic_EaseOut;
    }
    /// <summary>
    /// Moves the clip by the touch motion measured in camera-local space, keeping only the scroll
    /// axis. The clip moves opposite to the finger so content follows the finger. The NGUI delta is
    /// also built up into mMoveSpeed for the fling.
    /// </summary>
    [DoNotToLua]
    public void Drag(Vector2 delta)
    {
        Vector3 movePos = UICamera.currentTouch.pos;
        movePos = mCamera.ScreenToWorldPoint(movePos);
        movePos = mCameraTrans.InverseTransformPoint(movePos);
        Vector3 moveOffset = movePos - mLastPos;
        mLastPos = movePos;
        if (movement == Movement.Horizontal)
        {
            moveOffset.y = 0;
            moveOffset.z = 0;
            mMoveSpeed -= Acceleration * (delta.x);
        }
        else
        {
            mMoveSpeed -= Acceleration * (delta.y);
            moveOffset.x = 0;
            moveOffset.z = 0;
        }

        mClipTrans.localPosition -= moveOffset;
        dirty = true;
    }
    /// <summary>
    /// Pressing stops any inertia or tween and records the touch start. Releasing turns the
    /// built-up speed into a 1-second exponential tween. A release that would leave the 0..range
    /// window is handed to AutoDock through needDock. Otherwise the landing point is snapped so a
    /// cell edge meets the clip's leading edge.
    /// </summary>
    [DoNotToLua]
    public void Press(bool pressed)
    {
        if (onPress != null)
        {
            onPress.Call(pressed);
        }
        if (pressed == true)
        {
            mMoveSpeed = 0;
            mShouldMove = false;
            mLastPos = UICamera.currentTouch.pos;
            mLastPos = mCamera.ScreenToWorldPoint(mLastPos);
            mLastPos = mCameraTrans.InverseTransformPoint(mLastPos);
        }
        else
        {
            mShouldMove = true;

            moveStart = Time.realtimeSinceStartup;
            moveStartPos = mClipTrans.localPosition;
            moveDistance = mMoveSpeed * springTime;
            if (Mathf.Abs(moveDistance) < 0.01)
            {
                mShouldMove = false;
            }
            tweenDuration = 1f;
            tweenType = TweenType.Expo_EaseOut;


            if (movement == Movement.Horizontal)
            {
                float maxMove = (maxBounds.x - minBounds.x) - mClipWidget.width;
                float curMove = moveStartPos.x - mOriClipStartPos.x + moveDistance;
                // Out of range in either direction. The zero-duration linear tween is a
                // placeholder that the AutoDock in the next Update replaces.
                if (curMove > maxMove || curMove < 0)
                {
                    needDock = true;
                    tweenDuration = 0f;
                    tweenType = TweenType.Linear;
                }
            }
            else
            {
                float curMove = mOriClipStartPos.y - moveStartPos.y - moveDistance;
                float maxMove = (minBounds.y - maxBounds.y) - mClipWidget.height;
                if (curMove > maxMove || curMove < 0)
                {
                    needDock = true;
                    tweenDuration = 0f;
                    tweenType = TweenType.Linear;
                }
            }
            if(!needDock)
            {
                float posY = moveStartPos.y + moveDistance;
                float posX = moveStartPos.x + moveDistance;
                float minx = posX - mClipWidget.width / 2;
                float maxy = posY + mClipWidget.height / 2;
                for (int i = 0; i < mCellList.size; i++)
                {
                    Cell cell = mCellList[i];
                    if (movement == Movement.Horizontal)
                    {
                        // Finds the cell that straddles the landing left edge. For example, with a
                        // cell spanning 100..200 (centre 150) and minx 130, the centre is past
                        // minx, so moveDistance shrinks by 50-20=30 and the view lands on the
                        // cell's left edge at 100. A centre before minx would instead advance to
                        // its right edge, unless it is the last cell.
                        if (cell.position.x + cell.width / 2 > minx && cell.position.x - cell.width / 2 < minx)
                        {
                            if(cell.position.x < minx &&i<mCellList.size-1)
                            {
                                moveDistance += cell.width/2 - (minx-cell.position.x);
                            }
                            else
                            {
                                moveDistance -= cell.width/2 - (cell.position.x-minx);
                            }
                           
                            break;
                        }

                    }
                    else
                    {
                        // Vertical version of the same snap. If the straddling cell's centre is
                        // above the landing top edge and a next cell exists, the view moves to
                        // that next cell's top edge. Otherwise it moves to the straddling cell's
                        // own top edge.
                        if (cell.position.y + cell.height / 2 > maxy && cell.position.y - cell.height / 2 < maxy)
                        {
                            if(cell.position.y > maxy && i < mCellList.size-1)
                            {
                                cell = mCellList[i + 1];
                                moveDistance +=  cell.position.y + cell.height / 2 - maxy;
                            }
                            else
                            {
                                moveDistance +=  cell.position.y + cell.height / 2 - maxy;
                            }
                            break;
                        }
                    }
                }

                // Set even when the fling was below 0.01, so a slow release still runs the snap
                // tween.
                mShouldMove = true;
            }

        }
    }
    #endregion


    #region  word wrap
    /// <summary>
    /// Scratch lists for one WrapContent pass. Copies released in the pass are handed straight to
    /// cells that need one before any leftovers go back to the pool.
    /// </summary>
    private BetterList<ChildNode> readyToHide = new BetterList<ChildNode>();
    private BetterList<Cell> readyToShow = new BetterList<Cell>();
    private float maxPage = 0;
    private float moveStart = 0;
    /// <summary>
    /// True until the first WrapContent. That pass tests each cell against the exact clip
    /// rectangle, and AutoDock stays instant while it is true.
    /// </summary>
    private bool firstWrap = true;
    /// <summary>
    /// Negative counts and a missing template are ignored. Shrinking removes cells from the end and
    /// returns their copies with the invisible callback. Growing appends cells of the default size
    /// with continuing indices. Layout and docking follow in the next Update, and the pending count
    /// is synced so Update does not call this again.
    /// </summary>
    public void ResetCellNum(int cell_count)
    {
        if (templateObj == null || cell_count < 0)
            return;
        if (cell_count == mCellList.size)
            return;
        if (mCellList.size > cell_count)
        {
            for (int i = 0, imax = mCellList.size - cell_count; i < imax; i++)
            {
                RemoveCell(mCellList.size - 1);
            }
        }
        else
        {
            for (int i = 0, imax = cell_count - mCellList.size; i < imax; i++)
            {
                Cell cell = new Cell();
                cell.height = this.cellDefaultSize.y;
                cell.width = this.cellDefaultSize.x;
                cell.node = null;
                cell.forceUpdate = true;
                AppendCell(cell);
            }
        }
        needDock = true;
        needRecalCell = true;
        mCellCountToSet = mCellList.size;
    }

    public void Refresh()
    {
        ResetAllFlag();
        dirty = true;
    }

    /// <summary>
    /// Only the upper bound is checked. The attached copy, if any, is returned with the invisible
    /// callback before the record is dropped.
    /// </summary>
    private void RemoveCell(int index)
    {
        if (index >= mCellList.size)
            return;
        Cell cell = mCellList[index];
        if (cell.node != null)
        {
            giveBackCell(cell.node, cell);
            cell.node = null;
        }
        mCellList.RemoveAt(index);
    }

    private void AppendCell(Cell cell)
    {
        // Continues from the last cell's index, or starts at 0 on an empty list.
        cell.index = (mCellList.size > 0) ? mCellList[mCellList.size - 1].index + 1 : 0;
        mCellList.Add(cell);
    }

    /// <summary>
    /// Later cells are renumbered to their new positions so index lookups in UpdateCell stay valid.
    /// All cells are redrawn because each of them may now show different data.
    /// </summary>
    public void DeleteCell(int index)
    {
        RemoveCell(index);
        mCellCountToSet = mCellList.size;
        for (int i = index; i < mCellList.size; i++)
        {
            mCellList[i].index = i;
        }
        needRecalCell = true;
        ResetAllFlag();
        needDock = true;
    }

    private void ResetAllFlag()
    {
        for (int i = 0; i < mCellList.size; i++)
        {
            mCellList[i].forceUpdate = true;
        }
    }

    /// <summary>
    /// The current page is the clip's distance from its origin in clip lengths, clamped to
    /// 0..maxPage. After the first pass, cells within two pages get a copy, and cells more than
    /// four pages away lose theirs. Cells in between keep whatever they have, so copies are not
    /// churned at the boundary. Ends with the clip-move callback.
    /// </summary>
    private void WrapContent()
    {
        dirty = false;
        if (mCellList.size == 0)
            return;

        mOriClipStartWordPos = mClipTrans.position;
        float curPage = 0;
        //--|计算当前页数|-------------------
        if (movement == Movement.Horizontal)
            curPage = (mClipTrans.localPosition.x - mOriClipStartPos.x) / mClipWidget.width;
        else
            curPage = (mOriClipStartPos.y - mClipTrans.localPosition.y) / mClipWidget.height;

        curPage = Mathf.Max(0, curPage);
        curPage = Mathf.Min(maxPage, curPage);
        NowPage = curPage;
        if (firstWrap)
        {
            Vector3 minp = mClipWidget.transform.localPosition;
            Vector3 maxp = minp;
            minp.x = minp.x - mClipWidget.width / 2;
            minp.y = minp.y - mClipWidget.height / 2;
            maxp.x = maxp.x + mClipWidget.width / 2;
            maxp.y = maxp.y + mClipWidget.height / 2;
            for (int i = 0; i < mCellList.size; i++)
            {
                CheckCellVisible(mCellList[i], minp, maxp);
            }
        }
        else
        {
            int i;
            for (i = 0; i < mCellList.size; ++i)
            {
                Cell cell = mCellList[i];
                // For example, at curPage 3.4 the cells on pages 2 to 5 are shown, pages 8 and up
                // are released, and pages 0, 1, 6 and 7 keep their current state.
                if ((cell.page >= curPage && cell.page <= curPage + 2)
                    || (cell.page <= curPage && cell.page >= curPage - 2))
                {
                    if (cell.node == null)
                    {
                        readyToShow.Add(cell);
                    }
                    else
                    {
                        if (cell.forceUpdate)
                        {
                            cell.node.obj.transform.localPosition = cell.position;
                            cell.node.obj.name = cell.index.ToString();
                            cell.node.widget.width = (int)cell.width;
                            cell.node.widget.height = (int)cell.height;
                            UpdateCell(cell.node.obj, cell.index);
                        }
                    }
                }
                else
                {
                    if ((cell.page > curPage + 4 || cell.page < curPage - 4))
                    {
                        if (cell.node != null)
                        {
                            // The invisible callback fires here, so leftovers handed back below
                            // use giveBackCell without a cell and do not fire it a second time.
                            OnCellInvisible(cell.node.obj, cell); 
                            readyToHide.Add(cell.node);
                            cell.node = null;
                        }
                    }
                }
            }
            for (i = 0; i < readyToShow.size; i++)
            {
                Cell cell = readyToShow[i];
                ChildNode node = null;
                if (readyToHide.size == 0)
                {
                    node = GetFreeNode();
                }
                else
                {
                    // Pops from the end, reusing a copy released earlier in this pass before
                    // taking one from the pool.
                    node = readyToHide[readyToHide.size - 1];
                    readyToHide.size = readyToHide.size - 1;
                }
                cell.node = node;
                cell.node.obj.transform.localPosition = cell.position;
                cell.node.obj.name = cell.index.ToString();
                cell.node.widget.width = (int)cell.width;
                cell.node.widget.height = (int)cell.height;
                UpdateCell(cell.node.obj, cell.index);
            }
            while (readyToHide.size > 0)
            {
                giveBackCell(readyToHide[readyToHide.size - 1]);
                readyToHide.size = readyToHide.size - 1;
            }

            readyToShow.Clear();
            readyToHide.Clear();
        }
        firstWrap = false;
        if (mClipMoveCallBack != null)
        {
            mClipMoveCallBack.Call();
        }
    }

    /// <summary>
    /// Axis-aligned overlap test in local space. Cells that only touch the rectangle's edge count
    /// as intersecting.
    /// </summary>
    private bool BoundsIntersects(Cell cell, Vector3 minp, Vector3 maxp)
    {
        if (cell.position.x + cell.width / 2 < minp.x || cell.position.x - cell.width / 2 > maxp.x || cell.position.y + cell.height / 2 < minp.y || cell.position.y - cell.height / 2 > maxp.y)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// 单元格可显示范围使用包围盒测试
    /// </summary>
    /// <param name="cell"></param>
    /// <param name="minp"></param>
    /// <param name="maxp"></param>
    private void CheckCellVisible(Cell cell, Vector3 minp, Vector3 maxp)
    {
        // Used only for the first wrap. A visible cell gets a copy or is refreshed if marked, and
        // a hidden cell gives its copy back.
        if (BoundsIntersects(cell, minp, maxp))//单元格在可视范围内，显示，并刷新
        {
            if (cell.node != null)
            {
                if (cell.forceUpdate)
                {
                    cell.node.obj.transform.localPosition = cell.position;
                    cell.node.obj.name = cell.index.ToString();
                    cell.node.widget.width = (int)cell.width;
                    cell.node.widget.height = (int)cell.height;
                    UpdateCell(cell.node.obj, cell.index);
                }
            }
            else
            {
                cell.node = GetFreeNode();
                cell.node.obj.transform.localPosition = cell.position;
                cell.node.obj.name = cell.index.ToString();
                cell.node.widget.width = (int)cell.width;
                cell.node.widget.height = (int)cell.height;
                UpdateCell(cell.node.obj, cell.index);
            }
        }
        else if (cell.node != null)//单元格不在可视范围内，隐藏
        {
            giveBackCell(cell.node, cell);
            cell.node = null;
        }
    }


    /// <summary>
    /// Marks every cell for redraw. The next Update calls WrapContent, which refreshes the cells
    /// that have a copy.
    /// </summary>
    public void UpdateAll()
    {
        ResetAllFlag();
        dirty = true;

    }

    /// <summary>
    /// Marks one cell for redraw. It only takes effect while that cell has a copy near the view.
    /// </summary>
    public void UpdateCellIndex(int index)
    {
        if (index >= mCellList.size || index < 0)
            return;
        
        Cell cell = mCellList[index];
        if (cell == null)
            return;
        cell.forceUpdate = true;
        dirty = true;
    }

    List<object> tmp = new List<object>();
    /// <summary>
    /// Looks the cell up by list position, so it relies on index matching position. It clears the
    /// redraw mark, then calls Lua with the copy, the index and the table components. The cell must
    /// already have a node, because its table is read here.
    /// </summary>
    private void UpdateCell(GameObject item, int index)
    {
        if (mCellList.size > index)
        {
            Cell cell = mCellList[index];
            cell.forceUpdate = false;
            if (onUPdateItem != null)
            {
                tmp.Clear();
                tmp.Add(item.gameObject);
                tmp.Add(index);
                if (cell.node.table != null)
                    tmp.AddRange(cell.node.table);
                onUPdateItem.Call(tmp.ToArray());
            }
        }
    }
    #endregion
}
