/*
 * Lua hook event codes and bit-flag masks; each mask shifts 1 left by its code, so the line code 2
 * gives mask 4.
 */
using System;

namespace NLua.Event
{

    public enum EventCodes
    {
        LUA_HOOKCALL = 0, 
        LUA_HOOKRET = 1, 
        LUA_HOOKLINE = 2, 
        LUA_HOOKCOUNT = 3, 
        LUA_HOOKTAILRET = 4
    }

    [Flags]
    public enum EventMasks
    {
        LUA_MASKCALL = (1 << (int)EventCodes.LUA_HOOKCALL),
        LUA_MASKRET = (1 << (int)EventCodes.LUA_HOOKRET),
        LUA_MASKLINE = (1 << (int)EventCodes.LUA_HOOKLINE),
        LUA_MASKCOUNT = (1 << (int)EventCodes.LUA_HOOKCOUNT),
        /// <summary>
        /// int.MaxValue sets every bit except the sign bit.
        /// </summary>
        LUA_MASKALL = int.MaxValue
    }
}
