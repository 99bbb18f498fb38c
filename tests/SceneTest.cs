using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLua;
using UnityEngine;
using Xunit;

// The engine stand-in's scene is static, as Unity's is: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the host's part for a test: the UI root as NGUI's is, a template cell, Lua functions that log
// their calls, and frames. Everything is destroyed afterwards.
public abstract class SceneTest : IDisposable
{
    protected const UIScrollViewSystem.Movement Vertical = UIScrollViewSystem.Movement.Vertical;
    protected const UIScrollViewSystem.Movement Horizontal = UIScrollViewSystem.Movement.Horizontal;
    protected readonly GameObject root = new GameObject("UIRoot");
    protected readonly GameObject template;
    private readonly Lua lua = new Lua();

    protected SceneTest()
    {
        root.AddComponent<UIRoot>();
        root.AddComponent<UIPanel>();
        // With orthographicSize 1 and UIRoot's scale, one local unit under the root is one screen
        // pixel. The tests' pixel figures rely on that.
        Child(root, "Camera").AddComponent<UICamera>().GetComponent<Camera>().orthographicSize = 1;
        template = Child(root, "cell");
        template.AddComponent<UIWidget>();
        Child(template, "icon").AddComponent<UITexture>();
        // table.pack records n, so nil arguments keep their places; Calls reads n back.
        lua.DoString("function recorder(name) _G[name] = {} return function(...) table.insert(_G[name], table.pack(...)) end end");
    }

    public void Dispose()
    {
        // Destroying the root takes the view and its camera with it. UICamera.OnDestroy then
        // empties the static list for the next test.
        UnityEngine.Object.Destroy(root);
        lua.Dispose();
    }

    protected static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        return go;
    }

    // A view 400 long and 300 across, cells 300 across.
    protected UIScrollViewSystem Create(UIScrollViewSystem.Movement movement, int count, int length = 60, string dic = "icon|UITexture")
    {
        bool vertical = movement == Vertical;
        return UIScrollViewSystem.Create(root, vertical ? new Vector2(300, 400) : new Vector2(400, 300), vertical ? new Vector2(300, length) : new Vector2(length, 300), count, movement, template, Fn("update"), dic);
    }

    // A Lua function that logs the arguments of each of its calls in the Lua global of that name.
    protected LuaInterface.LuaFunction Fn(string name)
    {
        // The name is pasted into Lua source, so it must be a plain Lua identifier.
        return new LuaInterface.LuaFunction((LuaFunction)lua.DoString("return recorder('" + name + "')")[0]);
    }

    protected List<object[]> Calls(string name)
    {
        List<object[]> calls = new List<object[]>();
        LuaTable log = (LuaTable)lua[name];
        // The log is filled by table.insert and so has no gaps; the first missing entry ends it.
        for (long i = 1; log[i] != null; i++)
        {
            LuaTable args = (LuaTable)log[i];
            calls.Add(Enumerable.Range(1, Convert.ToInt32(args["n"])).Select(k => args[(long)k]).ToArray());
        }
        return calls;
    }

    protected List<int> Indexes(string name)
    {
        // The indexes are sorted, so the order of the update calls doesn't matter. Duplicates
        // stay, so a cell updated twice shows twice.
        return Calls(name).Select(args => Convert.ToInt32(args[1])).OrderBy(i => i).ToList();
    }

    protected void ClearCalls(string name)
    {
        // The recorder looks up _G[name] on every call, so calls after this go into the new table.
        lua.DoString(name + " = {}");
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            MonoBehaviour.RunFrame();
        }
    }

    // Runs frames on the real clock until the Lua function of that name is called, 3 s at most.
    protected void RunUntilCalled(string name)
    {
        // The wall clock is used so that time-based motion can finish. The assert after the loop
        // turns a timeout into a failure instead of a hang.
        DateTime end = DateTime.Now.AddSeconds(3);
        while (Calls(name).Count == 0 && DateTime.Now < end)
        {
            MonoBehaviour.RunFrame();
            Thread.Sleep(5);
        }
        Assert.NotEmpty(Calls(name));
    }

    protected static GameObject Cell(UIScrollViewSystem view, int index)
    {
        // Inactive cells are included. Only direct children of the view count, and a cell's name
        // is its index.
        Transform cell = view.gameObject.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.parent == view.transform && t.name == index.ToString());
        return cell == null ? null : cell.gameObject;
    }

    // The centre of what the view's sub-camera sees, in the cells' space.
    protected static Vector3 ViewCentre(UIScrollViewSystem view)
    {
        // List entry 0 is the root's camera made in the constructor, so entry 1 is the camera of
        // the only view.
        return view.transform.InverseTransformPoint(UICamera.list[1].transform.position);
    }

    // A coordinate along the scroll direction, growing from the first cell to the last.
    protected static float Along(Vector3 point, UIScrollViewSystem.Movement movement)
    {
        // Vertical cells run downward, toward smaller y, so y is negated.
        return movement == Vertical ? -point.y : point.x;
    }
}
