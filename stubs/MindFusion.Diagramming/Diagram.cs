// Stand-in for MindFusion.Diagramming, MindFusion's diagram library, which can't be had here.
// It reads the version 10 diagram XML that ProcessMapConverter converts and writes version 13, with only what the converter uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace MindFusion.Diagramming
{
	/// <summary>
	/// A diagram of nodes joined by links.
	/// </summary>
	public class Diagram
	{
		private string _backColor;
		private string _backBrushColor;

		/// <summary>
		/// Creates an empty diagram.
		/// </summary>
		public Diagram()
		{
			Nodes = new DiagramNodeCollection(this);
			Links = new DiagramLinkCollection();
			Dummy = new DiagramNode(this);
		}

		/// <summary>
		/// Raised for each node tag read by <see cref="LoadFromXml"/>.
		/// </summary>
		public event EventHandler<SerializeTagEventArgs> DeserializeTag;

		/// <summary>
		/// Raised for each node tag written by <see cref="SaveToXml"/>.
		/// </summary>
		public event EventHandler<SerializeTagEventArgs> SerializeTag;

		/// <summary>
		/// The nodes of the diagram.
		/// </summary>
		public DiagramNodeCollection Nodes { get; private set; }

		/// <summary>
		/// The links of the diagram.
		/// </summary>
		internal DiagramLinkCollection Links { get; private set; }

		/// <summary>
		/// The node that holds the ends of links attached to no node.
		/// </summary>
		public DiagramNode Dummy { get; private set; }

		/// <summary>
		/// Reads the boxes, arrows and background of a version 10 diagram.
		/// </summary>
		public void LoadFromXml(XmlDocument doc)
		{
			_backColor = GetValue(doc, "/Diagram/Environment/Appearance/BackColor");
			string backBrushId = GetValue(doc, "/Diagram/Environment/DefaultsGDI/BackBrush/@Id");
			if (backBrushId != null)
			{
				_backBrushColor = GetValue(doc, "/Diagram/Brushes/Brush[@Id='" + backBrushId + "']/Color");
			}

			var nodesById = new Dictionary<string, DiagramNode>();
			foreach (XmlElement box in doc.SelectNodes("/Diagram/Boxes/Box"))
			{
				var node = new ShapeNode(this);
				node.Id = box.GetAttribute("Id");
				node.ZIndex = box.GetAttribute("ZIndex");
				node.Bounds = GetValue(box, "Bounds");
				node.Text = GetValue(box, "Text");
				node.TextColor = GetValue(box, "TextColor");
				node.Transparent = GetValue(box, "Transparent");
				node.TextAlignment = GetValue(box, "TextFormat/@Alignment");
				node.TextLineAlignment = GetValue(box, "TextFormat/@LineAlignment");
				node.FontName = GetValue(box, "Font/@faceName");
				node.FontSize = GetValue(box, "Font/@Size");
				node.FontUnit = GetValue(box, "Font/@Unit");
				node.PenColor = GetValue(box, "Pen/Color") ?? "#FF000000";
				node.ShapeId = GetValue(box, "Shape/@Id") ?? "Rectangle";
				node.Tag = ReadTag(box["Tag"]);
				Nodes.Add(node);
				nodesById[node.Id] = node;
			}

			foreach (XmlElement arrow in doc.SelectNodes("/Diagram/Arrows/Arrow"))
			{
				var link = new DiagramLink();
				link.Origin = FindNode(nodesById, arrow.GetAttribute("From"));
				link.Destination = FindNode(nodesById, arrow.GetAttribute("To"));
				foreach (XmlElement point in arrow.SelectNodes("Points/Point"))
				{
					link.ControlPoints.Add(new PointF(
						Single.Parse(point.GetAttribute("X"), CultureInfo.InvariantCulture),
						Single.Parse(point.GetAttribute("Y"), CultureInfo.InvariantCulture)));
				}

				Links.Add(link);
			}
		}

		/// <summary>
		/// Writes the diagram into <paramref name="doc"/> as version 13.
		/// </summary>
		public void SaveToXml(XmlDocument doc)
		{
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
			XmlElement diagram = doc.CreateElement("Diagram");
			diagram.SetAttribute("Version", "13");
			doc.AppendChild(diagram);

			XmlElement properties = AddElement(diagram, "Properties", null);
			AddElement(properties, "BackColor", _backColor);
			AddElement(properties, "BackBrush", _backBrushColor);
			AddElement(properties, "AllowUnconnectedLinks", "False");
			AddElement(properties, "AllowUnanchoredLinks", "False");
			AddElement(properties, "LinkEndsMovable", "False");
			AddElement(properties, "ImageAlign", "0");

			XmlElement nodes = AddElement(diagram, "Nodes", null);
			nodes.SetAttribute("Count", Nodes.Count.ToString());
			foreach (ShapeNode node in Nodes)
			{
				XmlElement element = AddElement(nodes, "Node", null);
				element.SetAttribute("Id", node.Id);
				element.SetAttribute("ZIndex", node.ZIndex);
				AddElement(element, "Bounds", node.Bounds);
				AddElement(element, "Text", node.Text);
				AddElement(element, "TextColor", node.TextColor);
				AddElement(element, "Transparent", node.Transparent);
				XmlElement textFormat = AddElement(element, "TextFormat", null);
				textFormat.SetAttribute("Alignment", node.TextAlignment);
				textFormat.SetAttribute("LineAlignment", node.TextLineAlignment);
				XmlElement font = AddElement(element, "Font", null);
				AddElement(font, "Name", node.FontName);
				AddElement(font, "Size", node.FontSize);
				AddElement(font, "Unit", node.FontUnit);
				AddElement(AddElement(element, "Pen", null), "Color", node.PenColor);
				AddElement(element, "Shape", null).SetAttribute("Id", node.ShapeId);
				if (node.Tag != null)
				{
					element.AppendChild(WriteTag(doc, node.Tag));
				}
			}

			XmlElement links = AddElement(diagram, "Links", null);
			links.SetAttribute("Count", Links.Count.ToString());
			foreach (DiagramLink link in Links)
			{
				XmlElement element = AddElement(links, "Link", null);
				if (link.Origin != Dummy)
				{
					element.SetAttribute("Origin", link.Origin.Id);
				}

				if (link.Destination != Dummy)
				{
					element.SetAttribute("Destination", link.Destination.Id);
				}

				XmlElement points = AddElement(element, "ControlPoints", null);
				foreach (PointF point in link.ControlPoints)
				{
					XmlElement pointElement = AddElement(points, "Point", null);
					pointElement.SetAttribute("X", point.X.ToString(CultureInfo.InvariantCulture));
					pointElement.SetAttribute("Y", point.Y.ToString(CultureInfo.InvariantCulture));
				}

				AddElement(element, "AutoRoute", "True");
			}
		}

		/// <summary>
		/// Reads the tag of a box, through <see cref="DeserializeTag"/> where a handler takes it.
		/// </summary>
		private object ReadTag(XmlElement tag)
		{
			if (tag == null || tag.InnerText.Length == 0)
			{
				return null;
			}

			var e = new SerializeTagEventArgs(null, tag);
			if (DeserializeTag != null)
			{
				DeserializeTag(this, e);
			}

			if (e.Handled)
			{
				return e.Tag;
			}

			const string stringPrefix = "System.String|";
			return tag.InnerText.StartsWith(stringPrefix) ? tag.InnerText.Substring(stringPrefix.Length) : tag.InnerText;
		}

		/// <summary>
		/// Writes the tag of a node, through <see cref="SerializeTag"/> where a handler takes it.
		/// </summary>
		private XmlElement WriteTag(XmlDocument doc, object tag)
		{
			XmlElement element = doc.CreateElement("Tag");
			var e = new SerializeTagEventArgs(tag, element);
			if (SerializeTag != null)
			{
				SerializeTag(this, e);
			}

			if (!e.Handled)
			{
				element.InnerText = String.Format("{0}|{1}", tag.GetType().FullName, tag);
			}

			return element;
		}

		private DiagramNode FindNode(Dictionary<string, DiagramNode> nodesById, string id)
		{
			DiagramNode node;
			return nodesById.TryGetValue(id, out node) ? node : Dummy;
		}

		private static string GetValue(XmlNode node, string xpath)
		{
			XmlNode found = node.SelectSingleNode(xpath);
			return found == null ? null : found.InnerText;
		}

		private static XmlElement AddElement(XmlElement parent, string name, string text)
		{
			XmlElement element = parent.OwnerDocument.CreateElement(name);
			if (!String.IsNullOrEmpty(text))
			{
				element.InnerText = text;
			}

			parent.AppendChild(element);
			return element;
		}
	}
}
