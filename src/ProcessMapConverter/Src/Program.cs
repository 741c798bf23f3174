/*
 * Runs the command-line conversion. It loads the symbol mapping, backs up the map folder unless
 * told not to, and deletes Configuration.xml. It then converts each top-level .xml file that
 * ConverterUtil recognizes as a version 10 diagram, printing a message per file and then the
 * totals. The order matters because ConvertFile overwrites each map in place, so the backup must
 * finish before the first conversion. Every exit path returns 0, and failures are reported only on
 * the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Meridium.Configuration.CommandLine;

namespace ProcessMapConverter
{
	internal class Program : CommandLineParametersBase
	{
		#region constants

		/// <summary>
		/// ShowHelp prints this when DisplayHelp is set, which Main forces for an empty argument
		/// list. The switch list here is written by hand and is not generated from the attributes
		/// on the properties below.
		/// </summary>
		const string DefaultHelpMessage = 
@"ProcessMap converter

Converts maps from version 2 of Processmap to version 3.
Syntax:
ProcessMapConverter.exe [switches]

Switches:

/help       Shows this text
/?

/nobackup   Runs the conversion without creating a back up of the files.
/nb         

/folder     The path to the folder that contains all maps
/f
  
/symbols    The path to the xml file with the symbol mappings.
/s          The file should be formatted like this,

            <?xml version=""1.0"" encoding=""utf-8""?>
            <SymbolDictionary>
                <mapping oldId=""100"" newId=""202"" />
                <mapping oldId=""102"" newId=""201"" />
            </SymbolDictionary>

/verbose	Gives more output messages
/v   
";

		#endregion

		/// <summary>
		/// Path to the folder that contains the maps.
		/// </summary>
		[CommandLineAlias("folder")]
		[CommandLineAlias("f")]
		[CommandLineSwitch("folder", "The path to the folder that contains all maps")]
		public string Folder { get; set; }

		/// <summary>
		/// Path to the symbol mappings file.
		/// </summary>
		[CommandLineSwitch("symbols", "The path to the file symbol mappings")]
		[CommandLineAlias("s")]
		[CommandLineAlias("symbols")]
		public string Symbols { get; set; }

		/// <summary>
		/// If no back up of files should be made.
		/// </summary>
		[CommandLineAlias("nobackup")]
		[CommandLineSwitch("nobackup", "Run the conversion without backing up the files first")]
		[CommandLineAlias("nb")]
		public bool NoBackup { get; set; }

		/// <summary>
		/// If more output messages is desired.
		/// </summary>
		[CommandLineSwitch("verbose", "Generates more output messages.")]
		[CommandLineAlias("v")]
		public bool Verbose { get; set; }

		/// <summary>
		/// The value returned by Execute is not used, so the exit code is 0 whether or not any file
		/// failed.
		/// </summary>
		public static int Main(string[] args)
		{
			var program = new Program
			{
				HelpMessage = Environment.NewLine + DefaultHelpMessage
			};

			if (args.Length == 0)
			{
				program.DisplayHelp = true;
			}

			program.Execute();
			return 0;
		}

		/// <summary>
		/// Execute conversions.
		/// </summary>
		public override int Execute()
		{
			// Help returns before the mapping file, the backup or any map is touched.
			if (DisplayHelp)
			{
				ShowHelp();
				return 0;
			}

			SymbolDictionary symbolDic;
			// Create symbol mappings
			try
			{
				// A missing or unset Symbols path fails here with FileNotFoundException, since
				// File.Exists returns false for null.
				symbolDic = new SymbolDictionary(Symbols);
			}
			catch (Exception e)
			{
				Console.WriteLine("Error creating mapping for symbols: {0} {1}", e.Message, e.StackTrace);
				// Stops before any backup or conversion, because group boxes need the mapping to
				// resolve their template id.
				return 0;
			}

			if (Verbose)
			{
				Console.WriteLine("Mapping of old symbols to new ones successful.");
			}

		    var converterUtil = new ConverterUtil(symbolDic);

			// Create a back up of the maps
			if (!NoBackup)
			{
				// A failed backup aborts the run before any map is rewritten.
				try
				{
					Console.WriteLine(Environment.NewLine + "Starting to create a backup of the map folder.");
					PerformBackup();
				    Console.WriteLine("Backup of image folders completed." + Environment.NewLine);
				}
				catch (Exception e)
				{
					Console.WriteLine("Error making backup of folder containing maps: {0} {1}", e.Message, e.StackTrace);
					return 0;
				}
			}

			var mapFolderInfo = new DirectoryInfo(Folder);

			// Delete old configuration file
			var configFileInfo = new FileInfo(Path.Combine(mapFolderInfo.FullName, "Configuration.xml"));
			// The file is deleted only after the backup, which copies every file in the folder, so
			// the backup still holds it.
			if (configFileInfo.Exists)
			{
				configFileInfo.Delete();
			}

			int convertedFilesCount = 0;
			int failedFilesCount = 0;
			int skippedFilesCount = 0;

			// Only the top level is scanned, so the backup_ subfolders made by BackupMaps are
			// never converted.
			var fileInfos = mapFolderInfo.GetFiles("*.xml", SearchOption.TopDirectoryOnly);
			foreach (var file in fileInfos)
			{
				// Files whose name is not a GUID followed by .xml, or whose Diagram Version is not
				// 10, are counted as skipped. A map already converted to version 13 lands here.
				if (!ConverterUtil.IsProcessMapV2Datafile(file))
				{
					if (Verbose)
					{
						Console.WriteLine("Skipping file " + file.Name);
					}

					skippedFilesCount++;
					continue;
				}

				// ConvertFile catches its own exceptions and reports them in the result, so one
				// bad map does not stop the loop.
				var result = converterUtil.ConvertFile(file);

				if (result.Successful)
				{
					convertedFilesCount++;
				}
				else
				{
					failedFilesCount++;
				}

				Console.WriteLine(result.Message);
			}

			// Width is the digit count of the largest total and is used as the alignment in the
			// format items. For example, totals 120, 3 and 7 give width 3, so the 3 prints as two
			// spaces followed by 3.
			var width = Math.Max(convertedFilesCount, Math.Max(failedFilesCount, skippedFilesCount)).ToString().Length;
			Console.WriteLine();
			Console.WriteLine("Conversion completed.");
			Console.WriteLine("{0," + width + "} files successfully converted.", convertedFilesCount);
			Console.WriteLine("{0," + width + "} conversions failed.", failedFilesCount);
			Console.WriteLine("{0," + width + "} files ignored (already converted or non ProcessMap files).", skippedFilesCount);
			return 0;
		}

		/// <summary>
		/// Run backup tasks.
		/// </summary>
		private void PerformBackup()
		{
			// The map folder is copied and left in place. The published and pending folders next
			// to it are moved into their own backup subfolder instead.
			BackupMaps(Folder, true);
			if (Verbose)
			{
				Console.WriteLine("Backup of map folder completed.");
				Console.WriteLine(Environment.NewLine + "Starting to create a backup of the image folders.");
			}

			// The ".." segment makes this a sibling of the map folder rather than a subfolder of
			// it.
			if (Directory.Exists(Path.Combine(Folder, "..", "ProcessMap_published")))
			{
				BackupMaps(Path.Combine(Folder, "..", "ProcessMap_published"), false);
			}
			else if (Verbose)
			{
				Console.WriteLine("ProcessMap_published folder is missing, skipping backup");
			}

			if (Directory.Exists(Path.Combine(Folder, "..", "ProcessMap_pending")))
			{
				BackupMaps(Path.Combine(Folder, "..", "ProcessMap_pending"), false);
			}
			else
			{
				if (Verbose)
				{
					Console.WriteLine("ProcessMap_pending folder is missing, skipping backup");
				}
			}
		}

		/// <summary>
		/// Back up all maps contained within <paramref name="path"/> to folder named backup_&lt;timestamp&gt;.
		/// </summary>
		/// <param name="path">Physical path to folder contain the maps.</param>
		/// <param name="keepCopy">If original files should be be deleted.</param>
		private static void BackupMaps(string path, bool keepCopy)
		{
			if (String.IsNullOrEmpty(path))
			{
				throw new ArgumentException("Path to folder containing maps is missing.");
			}

			var sourceDirInfo = new DirectoryInfo(path);

			// Only the map folder must exist and hold files. For a moved folder, an empty folder
			// still gets an empty backup subfolder.
			if (!sourceDirInfo.Exists || sourceDirInfo.GetFiles().Length <= 0)
			{
				if (keepCopy)
				{
					throw new ArgumentException("Path to folder containing maps is not valid.");
				}
			}

		    // The timestamp has one-second resolution and uses underscores in the time, because
		    // colons are not allowed in Windows file names.
		    var targetDir = sourceDirInfo.CreateSubdirectory("backup_" + DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss"));

			int fileCount = 0;
			var threads = new List<Thread>();
			Exception copyError = null;
			// GetFiles lists only files, so the new backup folder and any earlier ones are not
			// copied into it.
			foreach (var file in sourceDirInfo.GetFiles())
			{
				fileCount++;

				if (keepCopy)
				{
					// Three of every four files are copied on a new thread each, and every fourth
					// on this thread. Files 1, 2 and 3 get threads, file 4 is copied here, and
					// then files 5, 6 and 7 get threads again.
					if (fileCount % 4 != 0)
					{
						// The file is copied into a local so that each thread's lambda holds its
						// own file.
						var info = file;
						var thread = new Thread(() =>
						{
							try
							{
								info.CopyTo(Path.Combine(targetDir.FullName, info.Name));
							}
							catch (Exception e)
							{
								// Only one error is kept; if several copies fail, whichever thread
								// writes last wins.
								copyError = e;
							}
						});
						thread.Start();
						threads.Add(thread);
					}
					else
					{
						file.CopyTo(Path.Combine(targetDir.FullName, file.Name));
					}

					// The count is of files started, not finished, since threaded copies may still
					// be running.
					if (fileCount % 50 == 0)
					{
						Console.WriteLine(fileCount + " files compied");
					}
				}
				else
				{
					// Move file
					file.MoveTo(Path.Combine(targetDir.FullName, file.Name));
					if (fileCount % 50 == 0)
					{
						Console.WriteLine(fileCount + " files moved");
					}
				}
			}

			// Waits for every copy thread before checking for errors, so the caller gets either a
			// complete backup or an exception.
			foreach (var thread in threads)
			{
				thread.Join();
			}

			if (copyError != null)
			{
				// The error is rethrown on the calling thread, where Execute reports it and ends
				// the run.
				throw copyError;
			}
		}
	}
}
