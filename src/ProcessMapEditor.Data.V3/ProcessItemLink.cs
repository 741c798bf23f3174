namespace ProcessMapEditor.Data.V3
{
	/// <summary>
	/// A named link of a <see cref="ProcessItem"/>.
	/// </summary>
	public class ProcessItemLink
	{
		/// <summary>
		/// Creates an empty link, for the XmlSerializer.
		/// </summary>
		public ProcessItemLink()
		{
		}

		/// <summary>
		/// Creates a link with the given name and data.
		/// </summary>
		public ProcessItemLink(string name, string data)
		{
			Name = name;
			Data = data;
		}

		/// <summary>
		/// The name the link is shown with.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// What the link points to.
		/// </summary>
		public string Data { get; set; }
	}
}
