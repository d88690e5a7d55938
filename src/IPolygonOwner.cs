using System;
using ClipperLib;
using Game.Helpers.PolygonBuilder.UI;

public interface IPolygonOwner
{
    /// <summary>
    /// Returns a delegate, so the active state is read each time it is called.
    /// </summary>
    Func<bool> GetActivePropertyGetter();
}
