/*
 * Drives UIScrollViewSystem through the SceneTest host. Each test builds a view under the shared
 * root, runs frames, then checks which cell indexes the Lua recorders logged and where the cells,
 * camera and texture ended up. Positions are read along the scroll direction with Along, so one
 * body covers both movements in the theories. Callbacks are set before the frames that should
 * trigger them, and logs are cleared between steps so each assertion sees only that step's calls.
 * Gliding moves run on the real clock through RunUntilCalled, which waits for the stop callback.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ScrollViewTests : SceneTest
{
    [Theory]
    [InlineData(Vertical)]
    [InlineData(Horizontal)]
    public void CreateLaysOutTheCellsInViewAndHandsThemToLua(UIScrollViewSystem.Movement movement)
    {
        // With a 400 long view and 60 long cells, 400 / 60 is about 6.7, so cells 0 to 6 reach
        // into the view and seven updates are expected after one frame.
        UIScrollViewSystem view = Create(movement, 20);
        Frames(1);

        Assert.Equal(Enumerable.Range(0, 7), Indexes("update"));
        // The view's start is its centre along the scroll direction minus half its 400 length.
        float viewStart = Along(ViewCentre(view), movement) - 200;
        foreach (object[] args in Calls("update"))
        {
            GameObject cell = (GameObject)args[0];
            int index = System.Convert.ToInt32(args[1]);
            Assert.Same(view.transform, cell.transform.parent);
            Assert.Equal(index.ToString(), cell.name);
            Assert.Same(cell.transform, ((UITexture)args[2]).transform.parent);
            // Each cell's centre sits half a cell, 30, into its slot; for index 2 that is
            // viewStart + 150.
            Assert.Equal(viewStart + 30 + 60 * index, Along(cell.transform.localPosition, movement), 2);
        }
    }

    [Fact]
    public void AViewPlacedInASceneStartsOnItsFirstFrame()
    {
        // The view is added by hand to a soft-clipped panel whose 300 by 400 clip region sets its
        // size, with a template 60 high, so one frame alone must lay out the same seven cells that
        // Create gives.
        GameObject go = Child(root, "list");
        UIPanel panel = go.AddComponent<UIPanel>();
        panel.clipping = UIDrawCall.Clipping.SoftClip;
        panel.baseClipRegion = new Vector4(0, 0, 300, 400);
        template.GetComponent<UIWidget>().height = 60;
        UIScrollViewSystem view = go.AddComponent<UIScrollViewSystem>();
        view.templateObj = template;
        view.movement = Vertical;
        view.CellCount = 20;
        Frames(1);

        Assert.Equal(20, view.CellCount);
        Assert.All(Enumerable.Range(0, 7), i => Assert.NotNull(Cell(view, i)));
        Assert.Null(Cell(view, 7));
    }

    [Fact]
    public void TheTextureAndTouchRectFollowThePanelOnScreen()
    {
        UIScrollViewSystem view = Create(Vertical, 20);
        UITexture texture = view.gameObject.GetComponentsInChildren<UITexture>(true).First(t => t.name == "renderTexture");
        UICamera camera = UICamera.list[1];
        // The expected window is the 300 by 400 view centred in 1280 by 720 pixels: (1280 - 300) /
        // 2 = 490 and (720 - 400) / 2 = 160.
        AssertWindow(texture.uvRect, camera.raycastRect, 490, 160, 790, 560);

        view.SetOffset(50);
        Frames(1);
        // An offset of 50 moves the window 50 pixels up, from 160 to 210 at the bottom.
        AssertWindow(texture.uvRect, camera.raycastRect, 490, 210, 790, 610);

        // A slow move, each frame below the threshold: the steps add up until they pass it.
        for (int offset = 60; offset <= 90; offset += 10)
        {
            view.SetOffset(offset);
            Frames(1);
        }
        // The last offset, 90, gives 160 + 90 = 250 and 560 + 90 = 650.
        AssertWindow(texture.uvRect, camera.raycastRect, 490, 250, 790, 650);
    }

    private static void AssertWindow(Rect uv, Vector4 touch, float xMin, float yMin, float xMax, float yMax)
    {
        // The uv rect is the same window as the touch rect, divided by 1280 across and 720 up.
        Assert.Equal(xMin / 1280, uv.xMin, 4);
        Assert.Equal(yMin / 720, uv.yMin, 4);
        Assert.Equal((xMax - xMin) / 1280, uv.width, 4);
        Assert.Equal((yMax - yMin) / 720, uv.height, 4);
        Assert.Equal(new[] { xMin, yMin, xMax, yMax }, new[] { touch.x, touch.y, touch.z, touch.w }, (a, b) => System.Math.Abs(a - b) < 0.01);
    }

    [Fact]
    public void CellCountGoesUpAndDownAndDeleteCellRenumbers()
    {
        // Ten cells of 40 fill the 400 long view exactly, so every cell is in view and every index
        // gets an update.
        UIScrollViewSystem view = Create(Vertical, 10, 40);
        Frames(1);
        ClearCalls("update");
        view.DeleteCell(2);
        Frames(2);

        Assert.Equal(9, view.CellCount);
        // After cell 2 is deleted, the nine left are updated as 0 to 8, and the name check shows
        // each object was renamed to its new index.
        Assert.Equal(Enumerable.Range(0, 9), Indexes("update"));
        Assert.All(Calls("update"), args => Assert.Equal(args[1].ToString(), ((GameObject)args[0]).name));
        Assert.Null(Cell(view, 9));

        ClearCalls("update");
        view.CellCount = 12;
        Frames(1);
        Assert.Equal(12, view.CellCount);
        // Raising the count from 9 to 12 updates only the new cells 9, 10 and 11.
        Assert.Equal(Enumerable.Range(9, 3), Indexes("update"));

        view.CellCount = 3;
        Frames(1);
        Assert.Equal(3, view.CellCount);
        Assert.NotNull(Cell(view, 2));
        Assert.Null(Cell(view, 3));
    }

    [Fact]
    public void TouchDragMovesTheViewThenItGlidesSnapsAndDocks()
    {
        UIScrollViewSystem view = Create(Vertical, 20);
        view.SetPressCallBack(Fn("press"));
        view.SetMoveStopCallBack(Fn("stop"));
        Frames(1);
        ClearCalls("stop");
        UIDragScrollView cell = Cell(view, 3).GetComponent<UIDragScrollView>();

        Touch(cell, 360, 370);
        // Dragging up by 10 pixels moves the view's centre 10 down, toward the later cells.
        Assert.Equal(-10, ViewCentre(view).y, 2);
        cell.OnPress(false);
        RunUntilCalled("stop");
        // The press callback gets true on press, then false on release.
        Assert.Equal(new object[] { true, false }, Calls("press").Select(args => args[0]));
        int first = view.GetFirstCellIndex();
        Assert.True(first > 0);
        // The view settles with the top of the first cell, its centre plus 30, level with the top
        // of the view, its centre plus 200.
        Assert.Equal(ViewCentre(view).y + 200, Cell(view, first).transform.localPosition.y + 30, 2);

        ClearCalls("stop");
        // A 400 pixel drag downward pulls the view past its start; after release it must dock back
        // with centre 0 and cell 0 first.
        Touch(cell, 360, -40);
        Assert.True(ViewCentre(view).y > 0);
        cell.OnPress(false);
        RunUntilCalled("stop");
        Assert.Equal(0, ViewCentre(view).y, 2);
        Assert.Equal(0, view.GetFirstCellIndex());
    }

    // Presses at the height from and drags to the height to, as NGUI's UICamera would send it.
    private static void Touch(UIDragScrollView cell, float from, float to)
    {
        UICamera.currentTouch.pos = new Vector2(640, from);
        cell.OnPress(true);
        UICamera.currentTouch.pos = new Vector2(640, to);
        cell.OnDrag(new Vector2(0, to - from));
    }

    [Fact]
    public void CommandsMoveTheViewAndReportTheStop()
    {
        UIScrollViewSystem view = Create(Vertical, 20);
        Frames(1);
        view.SetMoveStopCallBack(Fn("stop"));

        // NowPage is the offset over the 400 long view: one cell, 60, gives 0.15 and five cells,
        // 300, give 0.75.
        Move(view.ScrollNext, view, 1, 0.15f);
        Move(view.ScrollPrevious, view, 0, 0);
        Move(() => view.MoveTo(5), view, 5, 0.75f);
        // The furthest offset is 20 * 60 - 400 = 800, page 2; there cell 13 spans 780 to 840 and
        // is cut at the view's top, and the first index expected is 14.
        Move(() => view.MoveToMax(true), view, 14, 2);
        Move(view.MoveToMin, view, 0, 0);
        // A target past the end, 18, settles at the same furthest offset.
        Move(() => view.MoveTo(18, true), view, 14, 2);
        Move(() => view.MoveToMin(true), view, 0, 0);
        Move(view.MoveToMax, view, 14, 2);
    }

    private void Move(System.Action command, UIScrollViewSystem view, int first, float page)
    {
        ClearCalls("stop");
        command();
        RunUntilCalled("stop");
        Assert.Equal(first, view.GetFirstCellIndex());
        Assert.Equal(page, view.NowPage, 2);
    }

    [Fact]
    public void FarCellsGiveBackTheirObjectsAndNearCellsGetThem()
    {
        UIScrollViewSystem view = Create(Vertical, 200);
        view.SetCellInvisibleCallBack(Fn("invisible"));
        view.SetClipMoveCallBack(Fn("clip"));
        Frames(1);
        view.UpdateAll();
        Frames(1);
        ClearCalls("update");
        ClearCalls("clip");

        view.MoveTo(150, true);
        Frames(1);
        Assert.Equal(Enumerable.Range(0, 20), Indexes("invisible"));
        // At 60 each, cells 150 to 156 fill the view after the jump; the expected updates run ten
        // further each way, 140 to 166, 27 cells, and cells 0 to 19 are the ones reported
        // invisible.
        Assert.Equal(Enumerable.Range(140, 27), Indexes("update"));
        Assert.InRange(view.gameObject.GetComponentsInChildren<UIDragScrollView>(true).Length, 27, 34);
        Assert.Single(Calls("clip"));
    }

    [Theory]
    [InlineData(Vertical)]
    [InlineData(Horizontal)]
    public void ResizingACellShiftsTheCellsAfterIt(UIScrollViewSystem.Movement movement)
    {
        UIScrollViewSystem view = Create(movement, 20);
        Frames(1);
        float second = Along(Cell(view, 1).transform.localPosition, movement);
        float fourth = Along(Cell(view, 3).transform.localPosition, movement);

        if (movement == Vertical)
            view.SetCellHeight(2, 100);
        else
            view.SetCellWidth(2, 100);
        Frames(1);
        Assert.Equal(second, Along(Cell(view, 1).transform.localPosition, movement));
        // Growing cell 2 from 60 to 100 pushes each later cell 40 further along and leaves earlier
        // cells where they were.
        Assert.Equal(fourth + 40, Along(Cell(view, 3).transform.localPosition, movement), 2);
        UIWidget resized = Cell(view, 2).GetComponent<UIWidget>();
        Assert.Equal(100, movement == Vertical ? resized.height : resized.width);
    }

    [Fact]
    public void RefreshUpdateAllAndUpdateCellIndexCallTheUpdateFunctionAgain()
    {
        UIScrollViewSystem view = Create(Vertical, 20);
        Frames(1);
        ClearCalls("update");
        view.Refresh();
        Frames(1);
        // Refresh and UpdateAll update all 20 cells, not only the seven in view.
        Assert.Equal(Enumerable.Range(0, 20), Indexes("update"));

        ClearCalls("update");
        view.UpdateAll();
        Frames(1);
        Assert.Equal(Enumerable.Range(0, 20), Indexes("update"));

        ClearCalls("update");
        view.UpdateCellIndex(4);
        Frames(1);
        Assert.Equal(new[] { 4 }, Indexes("update"));
    }

    [Fact]
    public void SetDictionaryHandsTheNamedComponentsOn()
    {
        // With no dictionary at creation, the one set afterwards must be in place by the first
        // frame's updates.
        UIScrollViewSystem view = Create(Vertical, 20, dic: null);
        view.SetDictionary("icon|UITexture");
        Frames(1);

        Assert.Equal(7, Calls("update").Count);
        Assert.All(Calls("update"), args => Assert.Same(((GameObject)args[0]).transform, ((UITexture)args[2]).transform.parent));
    }

    [Fact]
    public void DestroyingTheViewStopsItsUpdatesAndCallbacks()
    {
        UIScrollViewSystem view = Create(Vertical, 20);
        view.SetClipMoveCallBack(Fn("clip"));
        Frames(1);
        ClearCalls("update");
        ClearCalls("clip");

        view.UpdateAll();
        UnityEngine.Object.Destroy(view.gameObject);
        Frames(2);
        Assert.Empty(Calls("update"));
        Assert.Empty(Calls("clip"));
        // Once the view and its own camera are gone, only the root's camera remains in
        // UICamera.list.
        Assert.Equal(1, UICamera.list.size);
    }

    [Fact]
    public void OutOfRangeAndInvalidRequestsAreIgnored()
    {
        UIScrollViewSystem view = Create(Vertical, 20);
        Frames(1);
        view.SetMoveStopCallBack(Fn("stop"));
        ClearCalls("update");

        // Index 20 is one past the last of 20 cells, so neither the move nor the update may
        // happen.
        view.MoveTo(20);
        view.MoveTo(-1);
        view.UpdateCellIndex(20);
        view.UpdateCellIndex(-1);
        Frames(2);
        Assert.Empty(Calls("stop"));
        Assert.Empty(Calls("update"));

        // A template without a UIWidget is refused and the old one kept.
        view.templateObj = Child(root, "no widget");
        Assert.Same(template, view.templateObj);

        view.CellCount = -1;
        Frames(1);
        Assert.Equal(20, view.CellCount);

        // Five cells of 60, 300 in all, fit inside the 400 long view, so ScrollNext has nowhere to
        // go and must neither move nor report a stop.
        view.CellCount = 5;
        Frames(1);
        ClearCalls("stop");
        view.ScrollNext();
        Frames(2);
        Assert.Empty(Calls("stop"));
        Assert.Equal(0, view.GetFirstCellIndex());
    }
}
