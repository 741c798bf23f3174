// Stand-in for MindFusion.Diagramming, MindFusion's diagram library, which can't be had here.
using System.Collections.Generic;
using System.Drawing;

namespace MindFusion.Diagramming
{
	/// <summary>
	/// A list of points.
	/// </summary>
	public class PointCollection : List<PointF>
	{
		/// <summary>
		/// Gets a new list holding the same points.
		/// </summary>
		public PointCollection Clone()
		{
			var clone = new PointCollection();
			clone.AddRange(this);
			return clone;
		}
	}
}
