using System;

namespace KeraLua
{
    /// <summary>
    /// A native function
    /// </summary>
    /// <param name="luaState">The current lua state.</param>
    /// <returns>Number of results.</returns>
    /// <remarks>
    /// http://www.lua.org/manual/5.1/manual.html#lua_CFunction
    /// </remarks>
    public delegate int LuaNativeFunction(LuaState luaState);

    /// <summary>
    /// Lua hook signature.
    /// </summary>
    /// <param name="l">The l.</param>
    /// <param name="ar">The ar.</param>
    /// <remarks>
    /// http://www.lua.org/manual/5.1/manual.html#lua_Hook
    /// </remarks>
    public delegate void LuaHook(LuaState l, IntPtr ar);
}
