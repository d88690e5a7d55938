/*
 * Empty abstract base class with no members, usable only as a type.
 */
using UnityEngine;

public abstract class DrawableDictionary
{

}
