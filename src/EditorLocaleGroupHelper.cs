/*
 * Unity component whose only content is a public, serialized string named group.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorLocaleGroupHelper : MonoBehaviour 
{

	public string group;
	
}
