// Stand-in for MindFusion.Diagramming, MindFusion's diagram library, which can't be had here.
namespace MindFusion.Diagramming
{
	/// <summary>
	/// A link between two nodes of a <see cref="Diagram"/>.
	/// </summary>
	public class DiagramLink
	{
		internal DiagramLink()
		{
			ControlPoints = new PointCollection();
		}

		/// <summary>
		/// The node the link starts at.
		/// </summary>
		public DiagramNode Origin { get; set; }

		/// <summary>
		/// The node the link ends at.
		/// </summary>
		public DiagramNode Destination { get; set; }

		/// <summary>
		/// The points the link passes through.
		/// </summary>
		public PointCollection ControlPoints { get; private set; }

		/// <summary>
		/// Takes the control points as the route of the link. Nothing is routed here, so they are the route already.
		/// </summary>
		public void UpdateFromPoints()
		{
		}
	}
}
