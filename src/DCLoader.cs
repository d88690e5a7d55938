/*
 * Holds a GameObject reference set in the inspector and has no behaviour of its own.
 */
using UnityEngine;

public class DCLoader : MonoBehaviour
{
   [SerializeField] protected GameObject dcObject;

   public DCLoader() : base() {}
}
