using System;
using System.Xml;

namespace ProcessMapConverter
{
	/// <summary>
	/// Set of extension methods to simplify using <see cref="XmlNode"/>.
	/// </summary>
	public static class XmlNodeExtensions
	{
		/// <summary>
		/// Sets the InnerText property of the item with the <paramref name="xpath"/> in <paramref name="node"/>
		/// to the specified <paramref name="value"/>.
		/// </summary>
		public static void SetInnerText(this XmlNode node, string xpath, string value)
		{
			// Null values are rejected. An empty string clears the node text.
			if (value == null) throw new ArgumentNullException("value");
			XmlNode xmlNode = GetNode(node, xpath);
			xmlNode.InnerText = value;
		}

		/// <summary>
		/// Sets the InnerXml property of the item with the <paramref name="xpath"/> in <paramref name="node"/>
		/// to the specified <paramref name="value"/>.
		/// </summary>
		public static void SetInnerXml(this XmlNode node, string xpath, string value)
		{
			if (value == null) throw new ArgumentNullException("value");
			XmlNode xmlNode = GetNode(node, xpath);
			xmlNode.InnerXml = value;
		}

		/// <summary>
		/// Get child node of <paramref name="node"/> using <paramref name="xpath"/>. Throws exception is node is missing.
		/// </summary>
		public static XmlNode GetNode(this XmlNode node, string xpath)
		{
			if (node == null) throw new ArgumentNullException("node");
			if (xpath == null) throw new ArgumentNullException("xpath");
			XmlNode xmlNode = node.SelectSingleNode(xpath);
			// A missing node throws instead of returning null, and the message names the xpath
			// that failed.
			if (xmlNode == null) throw new ApplicationException("Missing XmlNode at " + xpath);
			return xmlNode;
		}

		/// <summary>
		/// Get inner text of child node of <paramref name="node"/> using <paramref name="xpath"/>.
		/// Throws exception if node is missing. If inner text is missing, null will be returned.
		/// </summary>
		public static string GetInnerText(this XmlNode node, string xpath)
		{
			XmlNode xmlNode = GetNode(node, xpath);
			// The node must exist. An existing element with no text returns an empty string, not
			// null.
			return xmlNode.InnerText;
		}
	}
}
