using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using MindFusion.Diagramming;
using ProcessMapEditor.Data.V3;

namespace ProcessMapConverter
{
	/// <summary>
	/// Util methods to convert diagram from xml version 10 to 13.
	/// </summary>
	public class ConverterUtil
	{
		private readonly SymbolDictionary _symbolDictionary;
		/// <summary>
		/// Set on each ConvertXml call. Its count is later subtracted from the Groups Count
		/// attribute.
		/// </summary>
		private List<Group> _groups;

		/// <summary>
		/// Initial the converter with symbol mappings.
		/// </summary>
		public ConverterUtil(SymbolDictionary symbolDictionary)
		{
			_symbolDictionary = symbolDictionary;
		}

		/// <summary>
		/// Convert a file saved as xml version 10.
		/// </summary>
		public ConversionResult ConvertFile(FileInfo file)
		{
			XmlDocument doc;
			try
			{
				double? version = LoadXmlAndGetDiagramVersion(out doc, file);

				if (!version.HasValue)
				{
					throw new ApplicationException("Missing Version information from file.");
				}

				// Only exactly 10.0 passes. Any other parsed version fails the file here.
				if (version != 10.0d) // we should never go beyond 10 even when we upgrade to later Mindfusion versions
				{
					throw new ApplicationException("Diagram is of version " + version + ". Only conversion from version 10 is supported.");
				}
			}
			catch (Exception e)
			{
				// Load and version errors return a failed result instead of throwing, so the
				// caller's loop carries on with the next file.
				return new ConversionResult(false, String.Format("{0} is not a valid ProcessMap v2 file. {1}", file.Name, e.Message));
			}


			// The file is overwritten in place. If ConvertXml throws, Save is never reached and
			// the file on disk stays as it was.
			try
			{
				XmlDocument newDoc = ConvertXml(doc);
				newDoc.Save(file.FullName);
			}
			catch (Exception e)
			{
				return new ConversionResult(false, String.Format("Failed to convert file {0}. {1} {2}{3}", file.Name, e.Message, Environment.NewLine, e.StackTrace));
			}

			return new ConversionResult(true, String.Format("Successfully converted file {0}", file.Name));
		}

		/// <summary>
		/// Convert maps from version 10 to 13. 
		/// </summary>
		public XmlDocument ConvertXml(XmlDocument doc)
		{
			// Groups are flattened before the MindFusion load, because ConvertGroup rewrites arrow
			// ends and removes Group elements from the v10 XML.
			_groups = GetGroupList(doc);
			foreach (Group group in _groups)
			{
				ConvertGroup(doc, group);
			}

            // Set all boxes containing strings of type 'GROUP' to transparent
            var groupBoxes = doc.SelectNodes("Diagram/Boxes/Box[Tag='System.String|GROUP']");
		    if (groupBoxes != null)
		    {
                // Each GROUP box gets its own ZIndex counting up from 9000. For example, three
                // boxes get 9000, 9001 and 9002.
                int zIndex = 9000;
		        foreach (XmlElement boxNode in groupBoxes)
                {
                    boxNode.SetInnerText("Transparent", "True");
                    // Move out of way so they are not shown inside groups if they exist.
                    boxNode.SetAttribute("ZIndex", zIndex.ToString());
                    zIndex++;
                }
		    }

            var groupsNode = (XmlElement)doc.SelectSingleNode("/Diagram/Groups");
			// Count must match the Group elements left behind. For example, Count 5 with 3
			// converted groups becomes 2. Groups not returned by GetGroupList stay counted.
			groupsNode.SetAttribute("Count", (int.Parse(groupsNode.GetAttribute("Count")) - _groups.Count).ToString());

			// The colour patches read the v10 layout and the property fixes read the v13 layout,
			// so each must stay on its side of RunMindFusionConversion.
			FixOldXmlBeforeUpgrade(doc);
			var xmlv13 = RunMindFusionConversion(doc);
			FixNewXmlAfterUpgrade(xmlv13);

			return xmlv13;
		}

	    /// <summary>
		/// Convert group of boxes into 1 item.
		/// </summary>
		private void ConvertGroup(XmlDocument doc, Group group)
		{
			// Get title and text of group
			GroupInfo groupInfo = GetGroupInfoAndFixArrows(group, doc);

			// Get ProcessMapEditor (V2) tag
			XmlNode groupBox = doc.SelectSingleNode("Diagram/Boxes/Box[@Id = '" + group.MainObjectId + "']");
			// The main box text becomes the title and text joined by a newline. A group with
			// neither gets empty text.
			groupBox["Text"].InnerText = groupInfo.ConvertedText;

			if (!String.IsNullOrEmpty(groupInfo.TextColor))
			{
				groupBox.SetInnerText("TextColor", groupInfo.TextColor);
			}

			if (!String.IsNullOrEmpty(groupInfo.TextFormatAlignment))
			{
				// This assumes the main box has a TextFormat element whenever an attached text box
				// supplied alignment.
				groupBox["TextFormat"].SetAttribute("Alignment", groupInfo.TextFormatAlignment);
			}

			if (!String.IsNullOrEmpty(groupInfo.TextFormatLineAlignment))
			{
				groupBox["TextFormat"].SetAttribute("LineAlignment", groupInfo.TextFormatLineAlignment);
			}

			if (!String.IsNullOrEmpty(groupInfo.Font))
			{
				groupBox.SetInnerXml("Font", groupInfo.Font);
			}

			var tag = groupBox["Tag"];
			if (tag == null)
			{
				throw new ApplicationException("Cannot find Tag element of box " + group.MainObjectId);
			}

			// The V2 tag must be "name|id". The id is replaced by its mapped template id.
			ProcessItem pi = GetNewProcessItem(tag.InnerText);
			// Name/Data pairs of the main box links are carried into the V3 item.
			AddLinks(groupBox, pi);

			// Set ProcessMapEditor (V3) tag
			tag.InnerText = GetProcessMapXml(pi);

			// Remove the group
			var groupNode = doc.SelectSingleNode("Diagram/Groups/Group/MainObject[@Id = '" + group.MainObjectId + "']");
			// The MainObject's parent is the Group element, so the whole group entry is removed
			// from Groups.
			groupNode.ParentNode.ParentNode.RemoveChild(groupNode.ParentNode);
		}

		/// <summary>
		/// Each Links/Link element must carry both Name and Data attributes. A box without links
		/// leaves pi unchanged.
		/// </summary>
		internal static void AddLinks(XmlNode mainNode, ProcessItem pi)
		{
			if (pi == null) throw new ArgumentNullException("pi");
			if (mainNode == null) throw new ArgumentNullException("mainNode");

			var linkNodes = mainNode.SelectNodes("Links/Link");
			if (linkNodes == null || linkNodes.Count == 0) return;

			foreach (XmlElement link in linkNodes)
			{
				if (link != null)
				{
					pi.Links.Add(new ProcessItemLink(link.Attributes["Name"].Value, link.Attributes["Data"].Value));
				}
			}
		}

        /// <summary>
        /// Collects title and text from the attached boxes. It also re-points every arrow that
        /// starts or ends at an attached box to the main box, so links survive when the group
        /// becomes one box. Attached ids with no box or no Tag are skipped, and their arrows stay
        /// as they are.
        /// </summary>
        internal static GroupInfo GetGroupInfoAndFixArrows(Group group, XmlDocument doc)
        {
            var gi = new GroupInfo();

            foreach (var boxId in group.AttachedObjects)
            {
                // Get a box node
                var boxNode = doc.SelectSingleNode("Diagram/Boxes/Box[@Id = '" + boxId + "']");

                if (boxNode != null && boxNode["Tag"] != null)
                {
                    // Retrieve data from text box
                    PopulateGroupInfoWithTextBoxData(boxNode, gi);

                    // Change 'From' in the 'Arrow' node to that of the main object
                    var referencingArrowNodes = doc.SelectNodes("Diagram/Arrows/Arrow[@From = '" + boxId + "']");
                    if (referencingArrowNodes != null && referencingArrowNodes.Count > 0)
                    {
                        foreach (XmlElement referencingArrowNode in referencingArrowNodes)
                        {
                            referencingArrowNode.SetAttribute("From", group.MainObjectId.ToString());
                        }
                    }

                    // Change 'To' in the 'Arrow' node to that of the main object
                    referencingArrowNodes = doc.SelectNodes("Diagram/Arrows/Arrow[@To = '" + boxId + "']");
                    if (referencingArrowNodes != null && referencingArrowNodes.Count > 0)
                    {
                        foreach (XmlElement referencingArrowNode in referencingArrowNodes)
                        {
                            referencingArrowNode.SetAttribute("To", group.MainObjectId.ToString());
                        }
                    }
                }
            }

            return gi;
        }

	    /// <summary>
		/// Gets title, text and arrow info for a group box and its child boxes (text boxes) etc.
		/// </summary>
		/// <param name="boxNode">The xml box node containing the data.</param>
		/// <param name="gi">The grouo info object to be populated.</param>
		private static void PopulateGroupInfoWithTextBoxData(XmlNode boxNode, GroupInfo gi)
		{
			string tag = boxNode.GetInnerText("Tag");
			if (String.IsNullOrEmpty(tag))
			{
				return;
			}

			var textNode = boxNode.SelectSingleNode("Text");
			if (textNode == null)
			{
				return;
			}

			string text = textNode.InnerText;
			if (String.IsNullOrEmpty(text))
			{
				return;
			}

			bool forcePopulateGroupFormatting = false;
			// Title boxes fill formatting only if none has been read yet. Text boxes always
			// overwrite it, so the text box's formatting wins whichever box comes first. When
			// several boxes match, the last one sets Title or Text.
			if (tag.EndsWith("titleBounds") || tag.EndsWith("titleTextBounds"))
			{
				gi.Title = text;
			}
			else if (tag.EndsWith("textBounds") || tag.EndsWith("textTextBounds"))
			{
				gi.Text = text;
				// Always force re-populating the textbox containing the text.
				// See comment on GroupInfo.EnsureTextFormatIsPopulated()
				forcePopulateGroupFormatting = true;
			}
			else
			{
				// Ignore this node
				return;
			}

			gi.EnsureTextFormatIsPopulated(boxNode, forcePopulateGroupFormatting);
		}

		/// <summary>
		/// Get info about groups
		/// </summary>
		private static List<Group> GetGroupList(XmlDocument doc)
		{
			// Only groups whose main box carries a V2 ProcessItem tag are returned. Other Group
			// elements stay in the document and in its Count.
			XmlNodeList groupsNodes = doc.SelectNodes("/Diagram/Groups/Group");
			var groups = new List<Group>(groupsNodes.Count);

			foreach (XmlNode node in groupsNodes)
			{
				var group = new Group(node);
				XmlNode groupBox = doc.SelectSingleNode("Diagram/Boxes/Box[@Id = '" + group.MainObjectId + "']");

				if (groupBox != null && groupBox["Tag"] != null && groupBox.GetInnerText("Tag").StartsWith("ProcessMapEditor.Data.V2.ProcessItem"))
				{
					groups.Add(group);
				}
			}

			return groups;
		}

		/// <summary>
		/// Get a new <see cref="ProcessItem"/> with propery TemplateId set.
		/// </summary>
		private ProcessItem GetNewProcessItem(string tagValue)
		{
			var item = new ProcessItem();

			// Only the part after the first pipe is parsed: both "X|12" and "X|12|3" yield 12. A
			// missing mapping throws and fails the whole file.
			if (!tagValue.Contains("|"))
			{
				throw new Exception(String.Format("Failed to resolve id of symbol from value: {0}. Expected a string value with symbol id after a pipe character.", tagValue));
			}

			var splittedValue = tagValue.Split('|');
			int oldId;
			if (!Int32.TryParse(splittedValue[1], out oldId))
			{
				throw new ApplicationException(String.Format("The old id is not an integer '{0}'", splittedValue[1]));
			}

		    if (!_symbolDictionary.ContainsKey(oldId))
			{
				throw new Exception(String.Format("Mapping of symbol with id {0} is missing.", oldId));
			}

			item.TemplateId = _symbolDictionary[oldId];
			return item;
		}

		/// <summary>
		/// Returns the updated ProcessMapEditor-tag xml.
		/// </summary>
		private static string GetProcessMapXml(ProcessItem item)
		{
			var doc = SerializeProcessItem(item);

			// Only the root element's XML, without the XML declaration, is stored as the tag text.
			return doc.DocumentElement.OuterXml;
		}

		/// <summary>
		/// Runs the MindFusion conversion of the diagram XML.
		/// </summary>
		private XmlDocument RunMindFusionConversion(XmlDocument doc)
		{
			var diagram = new Diagram();
			// Handlers must be attached before LoadFromXml. Tags become ProcessItem objects during
			// the load and are written back as XML during SaveToXml.
			diagram.DeserializeTag += DeserializeTag;
			diagram.SerializeTag += SerializeTag;

			diagram.LoadFromXml(doc);

			// Iterates backwards because nodes are removed from the collection inside the loop.
			for (int i = diagram.Nodes.Count - 1; i > -1; i--)
			{
				DiagramNode node = diagram.Nodes[i];

				// Remove virtual DiagramBoxes (e.g those previously containing group titles).
				if (node.Tag == null)
				{
					diagram.Nodes.Remove(node);
					continue;
				}

				// This matches the string DeserializeTag assigns. Links are moved to diagram.Dummy
				// before the node is removed.
				if (node.Tag.ToString() == "System.String|DummyArrowConnectorPoint" && node is ShapeNode)
				{
					// Change any links attached to it.
					// This will pretty much produce the same result as it did in the previous version of the application.
					DetachAllLinks((ShapeNode)node, diagram);
					diagram.Nodes.Remove(node);
				}
			}

			var newXml = new XmlDocument();
			diagram.SaveToXml(newXml);

			return newXml;
		}

		private static XmlSerializer _processItemSerializer;

		private static XmlSerializer ProcessItemSerializer
		{
			// Built once and reused, since constructing an XmlSerializer is costly.
			get { return _processItemSerializer ?? (_processItemSerializer = new XmlSerializer(typeof(ProcessItem))); }
		}

		private static void SerializeTag(object sender, SerializeTagEventArgs e)
		{
			// Non-ProcessItem tags are left unhandled for MindFusion's default serialization.
			if (!(e.Tag is ProcessItem))
			{
				return;
			}

			XmlDocument doc = SerializeProcessItem(e.Tag as ProcessItem);
			var node = doc.DocumentElement;

			// The node belongs to a separate XmlDocument and must be imported. It is appended as
			// an element, not as text.
			e.Representation.AppendChild(e.Context.XmlDocument.ImportNode(node, true));
			e.Handled = true;
		}

		private static XmlDocument SerializeProcessItem(ProcessItem processItem)
		{
			if (processItem == null)
			{
				throw new ArgumentNullException("processItem");
			}

			var namespaces = new XmlSerializerNamespaces();
			// An empty prefix/namespace pair keeps XmlSerializer from adding xsi and xsd
			// declarations to the root.
			namespaces.Add("", "");
			var stream = new MemoryStream();

			ProcessItemSerializer.Serialize(stream, processItem, namespaces);

			// Rewinds first; otherwise Load would start reading at the end of the stream.
			stream.Seek(0, SeekOrigin.Begin);
			var doc = new XmlDocument();
			doc.Load(stream);
			return doc;
		}

		/// <summary>
		/// Attaches tag to v3 serialization to known objects.
		/// Internal groups uses string based tag from v1, which is deprecated as of v2 (which stored metadata in "Groups").
		/// </summary>
		private void DeserializeTag(object sender, SerializeTagEventArgs e)
		{
			// Fixed marker strings are checked before any XML deserialization is attempted.
			if (e.Representation.InnerText == "System.String|GROUP")
			{
				e.Tag = ProcessItemTag.GroupTag;
				e.Handled = true;
				return;
			}

			if (e.Representation.InnerText == "ProcessMapEditor.Data.V2.ProcessItem") // Actually not that relevant as the XML v. 11 was not a very happy one (update).
			{
				e.Tag = new ProcessItem();
				e.Handled = true;
				return;
			}

			if (e.Representation.InnerText == "System.String|DummyArrowConnectorPoint")
			{
				e.Tag = "System.String|DummyArrowConnectorPoint";
				e.Handled = true;
				return;
			}

			// The tag text is read as UTF-8 ProcessItem XML, as written by GetProcessMapXml.
			var ms = new MemoryStream(new UTF8Encoding().GetBytes(e.Representation.InnerText));

			// If this tag is an unkown string type, ignore and let MindFusion handle it.
			ProcessItem pi;
			try
			{
				pi = (ProcessItem)ProcessItemSerializer.Deserialize(ms);
			}
			catch (Exception)
			{
				// Returning with Handled false leaves the tag to MindFusion's default handling.
				return;
			}

			e.Tag = pi;
			e.Handled = true;
		}

		private static void FixOldXmlBeforeUpgrade(XmlDocument doc)
		{
			// Patch XML
			string backColor = doc.GetInnerText("/Diagram/Environment/Appearance/BackColor");
			if (backColor == "#FFAAAAC8") // previous backcolor, change it to white to keep similar rgb color.
			{
				doc.SetInnerText("Diagram/Environment/Appearance/BackColor", "#FFFFFFFF");
			}

			// The default back brush colour gets the same replacement. A brush id that points at
			// no brush fails the file.
			XmlNode xmlBackBrushId = doc.SelectSingleNode(@"/Diagram/Environment/DefaultsGDI/BackBrush/@Id");
			if (xmlBackBrushId != null)
			{
				string backBrushId = xmlBackBrushId.Value;
				if (!String.IsNullOrEmpty(backBrushId))
				{
					XmlNode backBrushColor = doc.SelectSingleNode(@"/Diagram/Brushes/Brush[@Id='" + backBrushId + "']/Color");

					if (backBrushColor == null)
					{
						throw new ApplicationException(@"/Diagram/Environment/DefaultsGDI/BackBrush/@Id refers to brush " + backBrushId + " but this brush is missing");
					}

					if (backBrushColor.InnerText == "#FFAAAAC8") // previous backcolor, change it to white to keep similar rgb color.
					{
						backBrushColor.InnerText = "#FFFFFFFF";
					}
				}
			}
		}

		private static void FixNewXmlAfterUpgrade(XmlDocument doc)
		{
			// Include unconnected arrows
			doc.SetInnerText(@"Diagram/Properties/AllowUnconnectedLinks", "True");

			// Include unanchored arrows
			doc.SetInnerText(@"Diagram/Properties/AllowUnanchoredLinks", "True");
			doc.SetInnerText(@"Diagram/Properties/LinkEndsMovable", "True");
			doc.SetInnerText(@"Diagram/Properties/ImageAlign", "3");

			XmlNodeList nodes = doc.SelectNodes("Diagram/Nodes/Node");
			foreach (XmlNode node in nodes)
			{
				XmlElement templateIdNode = node.SelectSingleNode("Tag/ProcessItem/TemplateId") as XmlElement;
				if (templateIdNode != null)
				{
					var templateId = templateIdNode.InnerText;
					// TemplateId 0 keeps a rectangle with a fully transparent pen. Any other id
					// becomes the shape id.
					if (templateId == "0")
					{
						// Disable default rectangle
						node["Pen"]["Color"].InnerText = "#00FFFFFF";
						node["Shape"].SetAttribute("Id", "Rectangle");
					}
					else
					{
						// Apply symbol
						node["Shape"].SetAttribute("Id", templateIdNode.InnerText);
					}
				}

				// Workaround for TextFormat bug affecting font size.
				// This rewrites font size from values < 1 (inch by default) to default typography milimeters.
				// GDI+ API always seem to produce values less than 1 that seem to 10 times the font difference. However, even using value 1, we get a huge difference.
				if (node["Font"] != null && node["Font"]["Unit"].InnerText == "0")
				{
					double size;
					// Parsed with invariant culture. An unparsable or non-positive size leaves the
					// font unchanged. For example, Unit 0 with Size 0.28 becomes Unit 3 with Size
					// about 0.756.
					double.TryParse(node["Font"]["Size"].InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out size);
					if (size > 0)
					{
						node["Font"]["Unit"].InnerText = "3";
						// ToString uses the current culture, so commas are replaced to keep a
						// decimal point.
						node["Font"]["Size"].InnerText = (size * 2.7).ToString().Replace(",", ".");
					}
				}
			}

			// All arrows need to be re-routed after this conversion.
			XmlNodeList arrowNodes = doc.SelectNodes("Diagram/Links/Link");
			foreach (XmlNode node in arrowNodes)
			{
				node.SetInnerText("AutoRoute", "False");
			}
		}

		/// <summary>
		/// Only files named as a GUID with an .xml extension (case ignored) and a Diagram Version
		/// of exactly 10 qualify.
		/// </summary>
		public static bool IsProcessMapV2Datafile(FileInfo file)
		{
			if (file == null || !file.Exists) return false;
			if (!Regex.IsMatch(file.Name, @"^[a-f0-9]{8}-[a-f0-9]{4}-[a-f0-9]{4}-[a-f0-9]{4}-[a-f0-9]{12}\.xml$", RegexOptions.IgnoreCase)) return false;

			double? version = GetDiagramVersion(file); // Check namespace version
			if (version == 10)
			{
				return true;
			}

			return false;
		}

		private static double? GetDiagramVersion(FileInfo file)
		{
			XmlDocument doc;
			return LoadXmlAndGetDiagramVersion(out doc, file);
		}

		private static double? LoadXmlAndGetDiagramVersion(out XmlDocument doc, FileInfo file)
		{
			double? globalVersion = null;
			doc = new XmlDocument();
			// With no resolver, Load does not fetch external DTDs or entities.
			doc.XmlResolver = null;
			doc.Load(file.FullName);
			
			// Check namespace version
			XmlNode xmlVersionNode = doc.SelectSingleNode(@"/Diagram/@Version");
			double version;
			// A missing or non-numeric Version attribute yields null.
			if (xmlVersionNode != null && xmlVersionNode.Value != null && Double.TryParse(xmlVersionNode.Value, out version))
			{
				globalVersion = version;
			}

			return globalVersion;
		}

		/// <summary>
		/// Each end attached to the node is moved to diagram.Dummy. A link with both ends on the
		/// node gets both moved.
		/// </summary>
		private void DetachAllLinks(ShapeNode node, Diagram diagram)
		{
			DiagramLinkCollection links = node.GetAllLinks();

			foreach (DiagramLink link in links)
			{
				if (link.Origin == node)
				{
					// The points are copied first and restored after the end changes, so the link
					// keeps its drawn path.
					PointCollection linkPoints = link.ControlPoints.Clone();
					link.Origin = diagram.Dummy;
					link.ControlPoints.Clear();
					link.ControlPoints.AddRange(linkPoints);
					link.UpdateFromPoints();
				}
				if (link.Destination == node)
				{
					PointCollection linkPoints = link.ControlPoints.Clone();
					link.Destination = diagram.Dummy;
					link.ControlPoints.Clear();
					link.ControlPoints.AddRange(linkPoints);
					link.UpdateFromPoints();
				}
			}
		}
	}
}
