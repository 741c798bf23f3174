// Stand-in for MindFusion.Diagramming, MindFusion's diagram library, which can't be had here.
using System.Xml;

namespace MindFusion.Diagramming
{
	/// <summary>
	/// The XML document a tag is read from or written to.
	/// </summary>
	public class XmlContext
	{
		internal XmlContext(XmlDocument xmlDocument)
		{
			XmlDocument = xmlDocument;
		}

		/// <summary>
		/// The document.
		/// </summary>
		public XmlDocument XmlDocument { get; private set; }
	}
}
