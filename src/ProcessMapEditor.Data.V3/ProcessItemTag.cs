namespace ProcessMapEditor.Data.V3
{
	/// <summary>
	/// Tags of diagram nodes that are no <see cref="ProcessItem"/>.
	/// </summary>
	public enum ProcessItemTag
	{
		/// <summary>
		/// The box drawn around a group.
		/// </summary>
		GroupTag
	}
}
