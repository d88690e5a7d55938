/*
 * Delegate that reads an object from the Lua stack at a given position.
 */
using KeraLua;

namespace NLua.Method
{
    internal delegate object ExtractValue(KeraLua.LuaState luaState, int stackPos);
}
