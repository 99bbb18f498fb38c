// Stand-in for tolua's LuaInterface.LuaFunction and its binding generator's [DoNotToLua] marker.
// tolua is not served here; the Lua function runs for real in Lua through the NLua package.
namespace LuaInterface
{
    public class LuaFunction
    {
        private NLua.LuaFunction mFunction;

        public LuaFunction(NLua.LuaFunction function)
        {
            mFunction = function;
        }

        // Calls the Lua function with the arguments spread.
        public void Call(params object[] args)
        {
            mFunction.Call(args);
        }

        public void Dispose()
        {
            mFunction.Dispose();
            mFunction = null;
        }
    }
}

// Tells tolua's binding generator to leave a member out; no behaviour.
public class DoNotToLuaAttribute : System.Attribute
{
}
