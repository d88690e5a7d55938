/*
 * Holds a list of sprite border sets, one per screen resolution.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class ExtData : ScriptableObject
{
    public List<BordersListForResolution> profilesList;
}
