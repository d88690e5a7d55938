// Stand-in for the Unity engine: VertexHelper, the vertex list a Graphic fills when its mesh is built.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        readonly List<UIVertex> m_Vertices = new List<UIVertex>();

        public void Clear()
        {
            m_Vertices.Clear();
        }

        public void AddUIVertexQuad(UIVertex[] verts)
        {
            m_Vertices.AddRange(verts);
        }
    }
}
