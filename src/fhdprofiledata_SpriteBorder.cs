/*
 * Serializable records pairing sprite names with border values, grouped into one list per screen
 * resolution.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SpriteBorderData
{
    public string name;
    public Vector4 border;
}

[System.Serializable]
public class BordersListForResolution
{
    public Vector2 resolution;
    public List<SpriteBorderData> spriteBordersList;
}
