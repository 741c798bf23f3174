// Stand-in for MindFusion.Diagramming, MindFusion's diagram library, which can't be had here.
using System.Collections.Generic;

namespace MindFusion.Diagramming
{
	/// <summary>
	/// A list of links.
	/// </summary>
	public class DiagramLinkCollection : List<DiagramLink>
	{
	}
}
