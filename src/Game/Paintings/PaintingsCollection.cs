/*
 * A list of paintings whose ToString joins each painting's text with ", ", for example "a=10,
 * b=20".
 */
using System.Collections.Generic;
using System.Text;

namespace Game.Paintings
{
	public class PaintingsCollection : List<IPainting>
	{
		public PaintingsCollection(int capacity) : base(capacity)
		{

		}

		public override string ToString()
		{
			StringBuilder str = new StringBuilder();
			for (int i = 0; i < Count; i++)
			{
				if (i != 0)
					str.Append(", ");
				str.Append(this[i]);
			}
			return str.ToString();
		}
	}
}
