/*
 * Read-only view of a polygon area: an id and a name, Clipper integer paths, a bounding rect and
 * an area, plus an Active flag that callers can set.
 */
using System.Collections.Generic;
using ClipperLib;
using UnityEngine;

public interface IPolygonData
{
	int Id { get; }
	string Name { get; }
	Polygon Polygon { get; }
	List<List<IntPoint>> Paths { get; }
	Rect Rect { get; }
	double Area { get; }
	bool Active { get; set; }
}
