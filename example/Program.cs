// The start: plays the host's part on the stand-ins of stubs/ — Unity's frames and NGUI's touches — and
// tolua's, with the Lua functions run for real by NLua. Arguments: cell count, cell index to move to.
using System;
using System.Threading;
using UnityEngine;

// A missing argument falls back to 40 cells and index 20; a non-numeric one makes int.Parse throw.
int count = args.Length > 0 ? int.Parse(args[0]) : 40;
int index = args.Length > 1 ? int.Parse(args[1]) : 20;

GameObject root = new GameObject("UIRoot");
root.AddComponent<UIRoot>();
root.AddComponent<UIPanel>();
// On the fixed 1280 x 720 screen, orthographicSize 1 gives a view 2 world units high, so 40 pixels
// are about 0.11 units.
Child(root, "Camera").AddComponent<UICamera>().GetComponent<Camera>().orthographicSize = 1;
GameObject template = Child(root, "cell");
template.AddComponent<UIWidget>();
Child(template, "label").AddComponent<UIWidget>();

using NLua.Lua lua = new NLua.Lua();
// Only the string overload of Console.WriteLine is bound, so Lua passes print one already
// concatenated string.
lua.RegisterFunction("print", typeof(Console).GetMethod("WriteLine", new[] { typeof(string) }));
LuaInterface.LuaFunction update = Function("return function(go, index, label) print('  update cell ' .. index .. ': object ' .. go.name .. ', ' .. label.name) end");
UIScrollViewSystem view = UIScrollViewSystem.Create(root, new Vector2(300, 400), new Vector2(300, 60), count, UIScrollViewSystem.Movement.Vertical, template, update, "label|UIWidget");
view.SetMoveStopCallBack(Function("return function() stopped = true end"));

Console.WriteLine("Create: " + count + " cells of 60 in a view of 400");
RunUntilStopped();
Report();
Console.WriteLine("MoveTo(" + index + ")");
view.MoveTo(index);
RunUntilStopped();
Report();
// Index 0 is the first active match, searching the view's object and then its children
// depth-first; if none is found, indexing throws.
UIDragScrollView cell = view.gameObject.GetComponentsInChildren<UIDragScrollView>(false)[0];
Console.WriteLine("Drag 40 pixels up through cell " + cell.name);
UICamera.currentTouch.pos = new Vector2(640, 360);
cell.OnPress(true);
UICamera.currentTouch.pos = new Vector2(640, 400);
cell.OnDrag(new Vector2(0, 40));
MonoBehaviour.RunFrame();
Report();
Console.WriteLine("Release");
cell.OnPress(false);
RunUntilStopped();
Report();
UnityEngine.Object.Destroy(root);

GameObject Child(GameObject parent, string name)
{
    GameObject go = new GameObject(name);
    go.transform.parent = parent.transform;
    go.transform.localScale = Vector3.one;
    go.transform.localPosition = Vector3.zero;
    return go;
}

LuaInterface.LuaFunction Function(string chunk)
{
    // DoString returns the chunk's results as an array; the first is the Lua function, wrapped in
    // the LuaInterface type.
    return new LuaInterface.LuaFunction((NLua.LuaFunction)lua.DoString(chunk)[0]);
}

// Runs frames on the real clock until the move-stop callback, 3 s at most.
void RunUntilStopped()
{
    // Reset first because the callback only ever sets stopped to true; a leftover true would end
    // the wait before any frame.
    lua["stopped"] = false;
    DateTime end = DateTime.Now.AddSeconds(3);
    while (!(bool)lua["stopped"] && DateTime.Now < end)
    {
        MonoBehaviour.RunFrame();
        Thread.Sleep(10);
    }
}

void Report()
{
    Console.WriteLine("  first cell index " + view.GetFirstCellIndex() + ", page " + view.NowPage.ToString("0.00"));
}
