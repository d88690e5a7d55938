/*
 * Describes an item that exists both in the inventory and as a scene item, with composite keys for
 * its resource and its icon, placement data and a Clipper polygon outline.
 */
using UnityEngine;
using System.Collections.Generic;

using ObleNia.ResourceSystem.Internal;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;

namespace ObleNia
{
    public interface IInventoryItem 
    {
        void GenerateResourceKeys();

        void GenerateResourceKeys(InventoryItemChoicePriority priority);

        string Name { get; }

        bool NameEquals(string name);

        string Description { get; }

        ICompositeKey ResourceKey { get; }

        ICompositeKey IconResourceKey { get; }

        bool IsQuestItem { get; }

        ISceneItem SceneItem { get; }

        int Id { get; }

        Vector2 Position { get; set; }

        Vector2 HotSpot { get; }

        bool Active { get; set; }

        GameObject GameObject { get; }

        Layer SortingLayer { get; set; }

        /// <summary>
        /// The outer list holds separate paths, and each path is a list of integer Clipper points,
        /// which is the polygon-set form that ClipperLib uses.
        /// </summary>
        List<List<ClipperLib.IntPoint>> PolygonePaths { get; }
    }
}
