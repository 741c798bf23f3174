/*
 * Tests ConverterUtil.ConvertFile on copies of the example maps with the example symbols file. One
 * map must convert, and the saved version 13 XML is then checked element by element. Another has
 * an unmapped symbol and must fail, leaving the file unchanged. Every test works on its own copy
 * from ExampleCopy, which xUnit creates anew for each test and disposes afterwards, since the
 * converted map is read back from the same path.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace ProcessMapConverter.Tests
{
	/// <summary>
	/// Converts the example maps with the example symbols file.
	/// </summary>
	public class ConverterUtilTests : ExampleCopy
	{
		[Fact]
		public void ConvertFileUpgradesTheMapToVersion13()
		{
			var file = new FileInfo(Path.Combine(MapFolder, "0f8fad5b-d9cb-469f-a165-70867728950e.xml"));

			ConversionResult result = Convert(file);

			// The result message is passed as the failure text, so a failed conversion shows its
			// reason.
			Assert.True(result.Successful, result.Message);
			var doc = new XmlDocument();
			doc.Load(file.FullName);
			Assert.Equal("13", doc.GetInnerText("/Diagram/@Version"));

			XmlNode properties = doc.GetNode("/Diagram/Properties");
			Assert.Equal("#FFFFFFFF", properties.GetInnerText("BackColor"));
			Assert.Equal("#FFFFFFFF", properties.GetInnerText("BackBrush"));
			Assert.Equal("True", properties.GetInnerText("AllowUnconnectedLinks"));
			Assert.Equal("True", properties.GetInnerText("AllowUnanchoredLinks"));
			Assert.Equal("True", properties.GetInnerText("LinkEndsMovable"));
			Assert.Equal("3", properties.GetInnerText("ImageAlign"));

			// The exact id sequence checks both that five nodes were written and that they are in
			// document order.
			Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Texts(doc.SelectNodes("/Diagram/Nodes/Node/@Id")));

			// The group of symbol 100 with its title and text boxes
			XmlNode node1 = doc.GetNode("/Diagram/Nodes/Node[@Id='1']");
			Assert.Equal("Order intake" + Environment.NewLine + "Receive and register orders", node1.GetInnerText("Text"));
			Assert.Equal("#FF00FF00", node1.GetInnerText("TextColor"));
			Assert.Equal("2", node1.GetInnerText("TextFormat/@Alignment"));
			Assert.Equal("1", node1.GetInnerText("TextFormat/@LineAlignment"));
			Assert.Equal("3", node1.GetInnerText("Font/Unit"));
			// ToString uses the current culture, and the saved text is compared verbatim, so the
			// converter's formatting must match it.
			Assert.Equal((0.28 * 2.7).ToString(), node1.GetInnerText("Font/Size"));
			Assert.Equal("202", node1.GetInnerText("Shape/@Id"));
			Assert.Equal("202", node1.GetInnerText("Tag/ProcessItem/TemplateId"));
			Assert.Equal("Manual", node1.GetInnerText("Tag/ProcessItem/Links/ProcessItemLink/Name"));
			Assert.Equal("http://intranet/manual", node1.GetInnerText("Tag/ProcessItem/Links/ProcessItemLink/Data"));

			// The GROUP box
			XmlNode node4 = doc.GetNode("/Diagram/Nodes/Node[@Id='4']");
			Assert.Equal("True", node4.GetInnerText("Transparent"));
			Assert.Equal("9000", node4.GetInnerText("@ZIndex"));
			Assert.Equal("ProcessMapEditor.Data.V3.ProcessItemTag|GroupTag", node4.GetInnerText("Tag"));

			// Symbol 104 maps to no symbol
			XmlNode node5 = doc.GetNode("/Diagram/Nodes/Node[@Id='5']");
			Assert.Equal("0", node5.GetInnerText("Tag/ProcessItem/TemplateId"));
			Assert.Equal("#00FFFFFF", node5.GetInnerText("Pen/Color"));
			Assert.Equal("Rectangle", node5.GetInnerText("Shape/@Id"));

			// The arrow from the text box starts at its group, the one to the dummy point keeps its points, the one from the untagged box is gone
			XmlNodeList links = doc.SelectNodes("/Diagram/Links/Link");
			// With exactly two links left, the indexed checks below depend on the order in which
			// the links are written.
			Assert.Equal(2, links.Count);
			Assert.Equal("1", links[0].GetInnerText("@Origin"));
			Assert.Equal("5", links[0].GetInnerText("@Destination"));
			Assert.Equal("5", links[1].GetInnerText("@Origin"));
			Assert.Null(links[1].SelectSingleNode("@Destination"));
			Assert.Equal(new[] { "120", "150.5" }, Texts(links[1].SelectNodes("ControlPoints/Point/@X")));
			Assert.Equal(new[] { "30", "50.5" }, Texts(links[1].SelectNodes("ControlPoints/Point/@Y")));
			// Every written link is expected to carry AutoRoute False, not only the two checked
			// above.
			Assert.Equal(new[] { "False", "False" }, Texts(doc.SelectNodes("/Diagram/Links/Link/AutoRoute")));
		}

		[Fact]
		public void ConvertFileLeavesAMapWithAnUnmappedSymbolAsItWas()
		{
			var file = new FileInfo(Path.Combine(MapFolder, "7c9e6679-7425-40de-944b-e07fc1f90ae7.xml"));
			string before = File.ReadAllText(file.FullName);

			ConversionResult result = Convert(file);

			Assert.False(result.Successful);
			// StartsWith allows further text after this sentence in the message.
			Assert.StartsWith("Failed to convert file 7c9e6679-7425-40de-944b-e07fc1f90ae7.xml. Mapping of symbol with id 999 is missing.", result.Message);
			// The whole file text is compared, so a failed conversion must not write to the map at
			// all.
			Assert.Equal(before, File.ReadAllText(file.FullName));
		}

		/// <summary>
		/// A new ConverterUtil is built for each call, reading the symbols file from this test's
		/// copy.
		/// </summary>
		private ConversionResult Convert(FileInfo file)
		{
			var converterUtil = new ConverterUtil(new SymbolDictionary(Path.Combine(Root, "symbols.xml")));
			return converterUtil.ConvertFile(file);
		}

		/// <summary>
		/// Gathers InnerText in document order, so whole node lists can be compared with an
		/// expected array.
		/// </summary>
		private static string[] Texts(XmlNodeList nodes)
		{
			var texts = new string[nodes.Count];
			for (int i = 0; i < nodes.Count; i++)
			{
				texts[i] = nodes[i].InnerText;
			}

			return texts;
		}
	}
}
