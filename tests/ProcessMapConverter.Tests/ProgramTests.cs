/*
 * Starts the built ProcessMapConverter.dll under the dotnet host with the given switches, then
 * checks its console output and the files left in the example copy. The cases are help with no
 * switches, on request and for an unknown switch; conversion with and without backup; a backup
 * that fails; and a missing or bad symbols file. In the failing cases the conversion must not run.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ProcessMapConverter.Tests
{
	/// <summary>
	/// Runs the built program as a process, since it reads its switches from the command line of the process.
	/// </summary>
	public class ProgramTests : ExampleCopy
	{
		/// <summary>
		/// This is the map that converts in the example folder and is checked before and after each
		/// run.
		/// </summary>
		private const string MapFileName = "0f8fad5b-d9cb-469f-a165-70867728950e.xml";

		[Theory]
		[InlineData("")]
		[InlineData("/help")]
		[InlineData("/?")]
		[InlineData("-unknown")]
		public void HelpIsShownWithoutSwitchesOnRequestAndForUnknownSwitches(string switches)
		{
			// RemoveEmptyEntries turns the empty case into no arguments at all, rather than one
			// empty argument.
			string output = Run(switches.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

			Assert.Contains("ProcessMap converter", output);
			Assert.Contains("Switches:", output);
			Assert.DoesNotContain("Conversion completed.", output);
		}

		[Fact]
		public void NoBackupConvertsTheFolderWithoutBackup()
		{
			// This covers both ways a string switch takes its value: as the next argument (/f) and
			// after a colon (/symbols:).
			string output = Run("/f", MapFolder, "/symbols:" + Path.Combine(Root, "symbols.xml"), "/nb", "/verbose");

			Assert.Contains("Mapping of old symbols to new ones successful.", output);
			Assert.Contains("Skipping file notes.xml", output);
			// The failed conversion matches the map with the unmapped symbol in
			// ConverterUtilTests, which uses the same symbols file.
			Assert.Contains("1 files successfully converted.", output);
			Assert.Contains("1 conversions failed.", output);
			Assert.Contains("2 files ignored", output);
			Assert.Contains("Version=\"13\"", File.ReadAllText(Path.Combine(MapFolder, MapFileName)));
			Assert.False(File.Exists(Path.Combine(MapFolder, "Configuration.xml")));
			// The search covers the whole copy, so no backup folder may appear anywhere.
			Assert.Empty(Directory.GetDirectories(Root, "backup_*", SearchOption.AllDirectories));
		}

		[Fact]
		public void BackupCopiesTheMapsAndMovesThePublishedFiles()
		{
			string output = Run("/f", MapFolder, "/s", Path.Combine(Root, "symbols.xml"));

			// Assert.Single fails unless exactly one backup folder exists, and it returns that
			// folder.
			string mapBackup = Assert.Single(Directory.GetDirectories(MapFolder, "backup_*"));
			Assert.Equal(5, Directory.GetFiles(mapBackup).Length);
			// The backup must hold the map as it was before conversion.
			Assert.Contains("Version=\"10\"", File.ReadAllText(Path.Combine(mapBackup, MapFileName)));

			string published = Path.Combine(Root, "ProcessMap_published");
			// The published folder ends up empty because its single file was moved into its own
			// backup folder.
			Assert.Empty(Directory.GetFiles(published));
			string publishedBackup = Assert.Single(Directory.GetDirectories(published, "backup_*"));
			Assert.Single(Directory.GetFiles(publishedBackup));

			Assert.False(File.Exists(Path.Combine(MapFolder, "Configuration.xml")));
			Assert.Contains("1 files successfully converted.", output);
			Assert.Contains("2 files ignored", output);
		}

		[Theory]
		[InlineData(false, "Path to folder containing maps is not valid.")]
		[InlineData(true, "Could not find file")]
		public void AFailedBackupOfTheMapFolderStopsTheConversion(bool brokenMapLink, string message)
		{
			// The folder holds no maps, and in the false case it is empty.
			string folder = Directory.CreateDirectory(Path.Combine(Root, "Backup")).FullName;
			if (brokenMapLink)
			{
				// The only map is the first file, which is copied on a thread of its own.
				File.CreateSymbolicLink(Path.Combine(folder, MapFileName), Path.Combine(Root, "gone.xml"));
			}

			string output = Run("/f", folder, "/s", Path.Combine(Root, "symbols.xml"));

			// The expected text differs by case: an invalid folder in one, and in the other the
			// broken link, which cannot be read.
			Assert.Contains("Error making backup of folder containing maps: " + message, output);
			Assert.DoesNotContain("Backup of image folders completed.", output);
			Assert.DoesNotContain("Conversion completed.", output);
		}

		[Theory]
		[InlineData("missing.xml", "Could not find symbols file")]
		[InlineData("symbols-bad.xml", "The oldId attribute must be an integer '10x' in mapping tag no 2.")]
		public void ABadSymbolsFileStopsTheConversion(string symbolsFileName, string message)
		{
			// /nb skips the backup, so the symbols file is the first step that can fail.
			string output = Run("/f", MapFolder, "/s", Path.Combine(Root, symbolsFileName), "/nb");

			Assert.Contains("Error creating mapping for symbols: " + message, output);
			Assert.DoesNotContain("Conversion completed.", output);
			// The map must still be version 10, which shows that no file was converted.
			Assert.Contains("Version=\"10\"", File.ReadAllText(Path.Combine(MapFolder, MapFileName)));
		}

		private static string Run(params string[] args)
		{
			var startInfo = new ProcessStartInfo("dotnet");
			// ArgumentList passes each argument separately, so paths that contain spaces need no
			// quoting.
			startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ProcessMapConverter.dll"));
			foreach (string arg in args)
			{
				startInfo.ArgumentList.Add(arg);
			}

			startInfo.RedirectStandardOutput = true;
			using (Process process = Process.Start(startInfo))
			{
				// The output is read to the end before WaitForExit, so a full output pipe cannot
				// block the child. Only standard output is captured.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}
	}
}
