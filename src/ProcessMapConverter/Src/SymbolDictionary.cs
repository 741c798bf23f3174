/*
 * Holds the mapping from old symbol ids to new ones, read from an XML file whose root is
 * SymbolDictionary and whose mapping elements carry integer oldId and newId attributes.
 * ConverterUtil looks up the number after the pipe in a group box tag here to get the new
 * TemplateId. Any bad entry throws, so the whole file loads or none of it does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ProcessMapConverter
{
    /// <summary>
    /// Symbol mapping between V2 and V3 of ProcessMap
    /// </summary>
    public class SymbolDictionary : Dictionary<int, int>
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SymbolDictionary"/> class.
        /// </summary>
        public SymbolDictionary()
        {
        }

		/// <summary>
		/// Initiates the SymbolDictionary with mappings from the xml file.
		/// </summary>
		/// <param name="filePath">The file path of the dictionary xml.</param>
		public SymbolDictionary(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("Could not find symbols file");
            }

            var doc = new XmlDocument();
            // With no resolver, DTDs and external entities referenced by the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(filePath);

            // The indexer finds a child element of the document by name, so the root must be named
            // exactly SymbolDictionary.
            var mappings = doc["SymbolDictionary"];
            if (mappings == null)
            {
                throw new XmlException("Could not find parent node SymbolDictionary");
            }

            // This matches mapping elements at any depth below the root, not only its direct
            // children.
            var nodes = mappings.GetElementsByTagName("mapping");

            // One-based position of the current mapping, used only in error messages.
            int count = 1;
            foreach (XmlElement node in nodes)
            {
                if (node.Attributes["oldId"] == null)
                {
                    throw new Exception(String.Format("The \"oldId\" attribute is missing in mapping tag no {0}.", count));
                }

                if (node.Attributes["newId"] == null)
                {
                    throw new Exception(String.Format("The \"newId\" attribute is missing in mapping tag no {0}.", count));
                }

                string oldId = node.Attributes["oldId"].Value;
                int oldIdValue;
                if (!Int32.TryParse(oldId, out oldIdValue))
                {
                    throw new ApplicationException(String.Format("The oldId attribute must be an integer '{0}' in mapping tag no {1}.", oldId, count));
                }

                string newId = node.Attributes["newId"].Value;
                int newIdValue;
                if (!Int32.TryParse(newId, out newIdValue))
                {
                    throw new ApplicationException(String.Format("The newId attribute must be an integer '{0}' in mapping tag no {1}.", newId, count));
                }

				// Add throws on a repeated oldId, while several old ids may share one newId.
				Add(oldIdValue, newIdValue);
                count++;
            }
        }
    }
}
