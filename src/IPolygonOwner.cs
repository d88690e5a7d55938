/*
 * Gives out a delegate that reports an owner's active state each time it is called.
 */
using System;
using ClipperLib;

public interface IPolygonOwner
{
    Func<bool> GetActivePropertyGetter();
}
