// Stand-in for MindFusion.Diagramming, MindFusion's diagram library, which can't be had here.
using System.Collections.ObjectModel;

namespace MindFusion.Diagramming
{
	/// <summary>
	/// The nodes of a <see cref="Diagram"/>. Removing a node removes the links attached to it.
	/// </summary>
	public class DiagramNodeCollection : Collection<DiagramNode>
	{
		private readonly Diagram _diagram;

		internal DiagramNodeCollection(Diagram diagram)
		{
			_diagram = diagram;
		}

		/// <summary>
		/// Removes the node at <paramref name="index"/> and the links attached to it.
		/// </summary>
		protected override void RemoveItem(int index)
		{
			foreach (DiagramLink link in this[index].GetAllLinks())
			{
				_diagram.Links.Remove(link);
			}

			base.RemoveItem(index);
		}
	}
}
