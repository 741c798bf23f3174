// Stand-in for MindFusion.Diagramming, MindFusion's diagram library, which can't be had here.
namespace MindFusion.Diagramming
{
	/// <summary>
	/// A node drawn as a shape with text, read from a box of the diagram XML.
	/// </summary>
	public class ShapeNode : DiagramNode
	{
		internal string ZIndex;
		internal string Bounds;
		internal string Text;
		internal string TextColor;
		internal string Transparent;
		internal string TextAlignment;
		internal string TextLineAlignment;
		internal string FontName;
		internal string FontSize;
		internal string FontUnit;
		internal string PenColor;
		internal string ShapeId;

		internal ShapeNode(Diagram diagram) : base(diagram)
		{
		}
	}
}
