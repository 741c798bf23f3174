using System.Collections.Generic;

namespace ProcessMapEditor.Data.V3
{
	/// <summary>
	/// An item of a ProcessMap version 3 map, kept in the Tag of its diagram node.
	/// </summary>
	public class ProcessItem
	{
		/// <summary>
		/// Creates an item with no links.
		/// </summary>
		public ProcessItem()
		{
			Links = new List<ProcessItemLink>();
		}

		/// <summary>
		/// The id of the symbol the item is drawn with, 0 for none.
		/// </summary>
		public int TemplateId { get; set; }

		/// <summary>
		/// The links of the item.
		/// </summary>
		public List<ProcessItemLink> Links { get; set; }
	}
}
