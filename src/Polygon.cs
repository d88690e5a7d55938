using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hit shape of a scene object: one or more closed paths of points local to its transform.
/// PolygonsCache places them in the world and sorts them by OrderInLayer.
/// </summary>
public class Polygon : MonoBehaviour
{
	[Serializable]
	public class PolyPath
	{
		public List<Vector2> List = new List<Vector2>();

		public int Count { get { return List.Count; } }

		public Vector2 this[int index] { get { return List[index]; } }
	}

	public List<PolyPath> polyPaths = new List<PolyPath>();

	/// <summary>
	/// The order of the object's SortingOrderProvider, which resorts the cache when it changes; 0
	/// without one.
	/// </summary>
	public int OrderInLayer
	{
		get
		{
			var provider = GetComponent<SortingOrderProvider>();
			return provider != null ? provider.OrderInLayer : 0;
		}
	}

	/// <summary>
	/// The area enclosed by the paths; a path wound the other way, such as a hole, subtracts.
	/// </summary>
	public double Area
	{
		get
		{
			double area = 0;
			foreach (var path in polyPaths)
			{
				for (int i = 0, j = path.Count - 1; i < path.Count; j = i++)
				{
					area += ((double)path[j].x + path[i].x) * ((double)path[j].y - path[i].y);
				}
			}
			return Math.Abs(area / 2);
		}
	}
}
