// Stand-in for MindFusion.Diagramming, MindFusion's diagram library, which can't be had here.
using System;
using System.Xml;

namespace MindFusion.Diagramming
{
	/// <summary>
	/// The tag of a node being read from or written to XML.
	/// </summary>
	public class SerializeTagEventArgs : EventArgs
	{
		internal SerializeTagEventArgs(object tag, XmlElement representation)
		{
			Tag = tag;
			Representation = representation;
			Context = new XmlContext(representation.OwnerDocument);
		}

		/// <summary>
		/// The tag: the one to write, or the one read, set by the handler.
		/// </summary>
		public object Tag { get; set; }

		/// <summary>
		/// Set by the handler when it has read or written the tag.
		/// </summary>
		public bool Handled { get; set; }

		/// <summary>
		/// The Tag element of the node.
		/// </summary>
		public XmlElement Representation { get; private set; }

		/// <summary>
		/// The document that <see cref="Representation"/> belongs to.
		/// </summary>
		public XmlContext Context { get; private set; }
	}
}
