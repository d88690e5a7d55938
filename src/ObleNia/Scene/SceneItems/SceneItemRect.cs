/*
 * Defines an invisible rectangle item whose size comes straight from the serialized rectSize,
 * independent of scale, and draws it as a yellow wire box in the editor.
 */
using UnityEngine;

namespace ObleNia.Scene.SceneItems
{
    public class SceneItemRect : SceneItemAbstract
    {
        [SerializeField]
        protected Vector2 rectSize;

        public SceneItemRect()
        {
        }

        public override SceneItemType Type
        {
            get
            {
                return SceneItemType.Rect;
            }
        }

        public override Vector2 Size
        {
            get
            {
                return rectSize;
            }
        }

        protected void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            var mat = Gizmos.matrix;
            // The gizmo matrix includes the transform's scale, so the drawn box is rectSize
            // scaled, with its lower-left corner at the pivot; the old matrix is restored
            // afterwards.
            Matrix4x4 TR = Matrix4x4.TRS(this.transform.position, this.transform.rotation, this.transform.localScale);
            Gizmos.matrix *= TR;
            Gizmos.DrawWireCube(Vector3.zero + new Vector3(Size.x / 2f, Size.y / 2f, 0f), new Vector3(Size.x ,Size.y ,0f));
            Gizmos.matrix = mat;
        }
    }
}
