using System.Collections.Generic;
using System.Xml;

namespace ProcessMapConverter
{
	/// <summary>
	/// Info about groups used to convert to a new type.
	/// </summary>
	public class Group
	{
		/// <summary>
		/// Constructs a new <see cref="Group"/> based on old xml.
		/// </summary>
		/// <param name="node">The group xml node gathered from MindFusion save-stage.</param>
		public Group(XmlNode node)
		{
			AttachedObjects = new List<int>();

			// A MainObject element with an integer Id is required; otherwise this throws.
			string mainObjectId = node.SelectSingleNode("MainObject").Attributes["Id"].Value;
			MainObjectId = int.Parse(mainObjectId);

			var attachments = node.SelectNodes("Attachments/Attachment/Object");
			if (attachments == null) return;

			foreach (XmlNode attachment in attachments)
			{
				// Each Object element's inner XML must be a plain integer box id.
				AttachedObjects.Add(int.Parse(attachment.InnerXml));
			}
		}

		/// <summary>
		/// The group id defined in the xml.
		/// </summary>
		public int MainObjectId { get; set; }

		/// <summary>
		/// The list of attached items of this group.
		/// </summary>
		public List<int> AttachedObjects { get; set; }
	}
}
