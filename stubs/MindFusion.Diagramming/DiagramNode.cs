// Stand-in for MindFusion.Diagramming, MindFusion's diagram library, which can't be had here.
namespace MindFusion.Diagramming
{
	/// <summary>
	/// A node of a <see cref="Diagram"/>.
	/// </summary>
	public class DiagramNode
	{
		private readonly Diagram _diagram;

		/// <summary>
		/// The id the node has in the diagram XML.
		/// </summary>
		internal string Id;

		internal DiagramNode(Diagram diagram)
		{
			_diagram = diagram;
		}

		/// <summary>
		/// The data of the application kept with the node.
		/// </summary>
		public object Tag { get; set; }

		/// <summary>
		/// Gets the links whose origin or destination is this node.
		/// </summary>
		public DiagramLinkCollection GetAllLinks()
		{
			var links = new DiagramLinkCollection();
			foreach (DiagramLink link in _diagram.Links)
			{
				if (link.Origin == this || link.Destination == this)
				{
					links.Add(link);
				}
			}

			return links;
		}
	}
}
