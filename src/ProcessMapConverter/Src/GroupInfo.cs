using System;
using System.Text;
using System.Xml;

namespace ProcessMapConverter
{
	/// <summary>
	/// Reads group data from old Box xml.
	/// </summary>
	public class GroupInfo
    {

		/// <summary>
		/// The title of the group.
		/// </summary>
		public string Title;

		/// <summary>
		/// The text of the group.
		/// </summary>
		public string Text;

		/// <summary>
		/// Label/Title color of old group. (may produce #AARRGGBB without A, see helper method GroupInfo.PopulateTextFormat()).
		/// </summary>
		public string TextColor;

		/// <summary>
		/// Label/Title font of old group.
		/// </summary>
		public string Font;

		/// <summary>
		/// Label/Title alignment of old group.
		/// </summary>
		public string TextFormatAlignment;

		/// <summary>
		/// Label/Title lone alignment of old group.
		/// </summary>
		public string TextFormatLineAlignment;

		/// <summary>
		/// Internal flag: Either TextColor, TextFormat or Font was populated.
		/// </summary>
		public bool IsTextFormatPopulated;

	    /// <summary>
        /// Get the converted text of this group. Should he used to populate the box node used by the group after conversion.
        /// </summary>
        public string ConvertedText
        {
            // Title and text are joined by a newline. Either one alone appears without a
            // separator, and both empty give an empty string.
            get
            {
                var sb = new StringBuilder();
                if (!String.IsNullOrEmpty(Title))
                {
                    sb.Append(Title);
                }

                if (!String.IsNullOrEmpty(Text))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(Environment.NewLine);
                    }

                    sb.Append(Text);
                }

                return sb.ToString();
            }
        }

		/// <summary>
		/// Populates the text format (if document contain it).
		/// </summary>
		/// <param name="boxNode">The "Box" node of the Title text box or Text text box.</param>
		/// <remarks>
		/// We do not read offset values. No change of offset is required in text box when converting,
		/// and title text box may have arbitrary Y offset (so if we populate if, we need a fix it again).
		/// </remarks>
		public void PopulateTextFormat(XmlNode boxNode)
        {
            // All four values are reset first, so a box lacking an element clears what an earlier
            // box supplied. IsTextFormatPopulated is never reset, so once set it stays true.
            TextColor = null;
            TextFormatAlignment = null;
            Font = null;
            TextFormatLineAlignment = null;

            
            //	<TextFormat Alignment="1" LineAlignment="1">
            //		<HorzOffset>-0.50021966116498</HorzOffset>
            //		<VertOffset>-0.657635458711073</VertOffset>
            //	</TextFormat>
            //	<Font FTKeys="1" Unit="0" Size="0.28" Style="0" Gamma="0" Vertical="False" faceName="Arial">
            //		<FTFaceName>arial</FTFaceName>
            //		<FTSize>6</FTSize>
            //	</Font>
            //	<TextColor>#FF000000</TextColor>
            XmlNode node = boxNode.SelectSingleNode("TextColor");
            if (node != null)
            {
                TextColor = node.InnerText;
                IsTextFormatPopulated = true;
            }

            var textFormat = boxNode.SelectSingleNode("TextFormat") as XmlElement;
            if (textFormat != null)
            {
                // A TextFormat element must carry both Alignment and LineAlignment attributes;
                // otherwise this throws.
                TextFormatAlignment = textFormat.Attributes["Alignment"].Value;
                TextFormatLineAlignment = textFormat.Attributes["LineAlignment"].Value;
                IsTextFormatPopulated = true;
            }

            node = boxNode.SelectSingleNode("Font");
            if (node != null)
            {
                // Only the inner XML is kept. Attributes on the Font element itself, such as Unit
                // and Size, are not carried over.
                Font = node.InnerXml;
                IsTextFormatPopulated = true;
            }
        }

		/// <summary>
		/// GroupInfo will do best-case effort to correctly populate values. However upon creation, this may be incorrect.
		/// Sometimes on XML deserialization, TextColor, TextFormat or Font value may contain invalid values.
		/// (e.g TextColor might alter foreground color of the box that colors to the loaded box). When PopulateTextFormat gets called,
		/// values obviously do not get updated. EnsureTextFormatIsPopulated will only call PopulateTextFormat is not already populated.
		/// </summary>
		/// <param name="boxNode">The "Box" node of the Title text box or Text text box.</param>
		/// <param name="forcePopulateFormatting">Force a re-populate of formatting.</param>
		public void EnsureTextFormatIsPopulated(XmlNode boxNode, bool forcePopulateFormatting)
        {
            // The first call always populates. Later calls skip only when something was read and
            // the caller does not force.
            if (IsTextFormatPopulated && !forcePopulateFormatting)
            {
                // Already populated and caller did not re-force
                return;
            }

            PopulateTextFormat(boxNode);
        }
    }
}
