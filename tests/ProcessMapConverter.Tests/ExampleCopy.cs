using System;
using System.IO;

namespace ProcessMapConverter.Tests
{
	/// <summary>
	/// A copy of the example folder in a temporary folder, made anew for each test, since the program converts in place.
	/// </summary>
	public abstract class ExampleCopy : IDisposable
	{
		/// <summary>
		/// Copies the example folder.
		/// </summary>
		protected ExampleCopy()
		{
			// Each test gets a new instance and so a new GUID folder. This keeps tests that run at
			// the same time from converting each other's files.
			Root = Path.Combine(Path.GetTempPath(), "ProcessMapConverter.Tests", Guid.NewGuid().ToString());
			// The example folder is expected next to the test assembly in the build output.
			CopyDirectory(Path.Combine(AppContext.BaseDirectory, "example"), Root);
		}

		/// <summary>
		/// The copy of the example folder.
		/// </summary>
		protected string Root { get; private set; }

		/// <summary>
		/// The map folder of the copy.
		/// </summary>
		protected string MapFolder
		{
			get { return Path.Combine(Root, "ProcessMap"); }
		}

		/// <summary>
		/// Deletes the copy.
		/// </summary>
		public void Dispose()
		{
			// The delete is recursive, so backup folders made by the program go with the copy.
			Directory.Delete(Root, true);
		}

		private static void CopyDirectory(string source, string target)
		{
			Directory.CreateDirectory(target);
			foreach (string file in Directory.GetFiles(source))
			{
				// File.Copy without overwrite would throw on an existing file; the target here is
				// always a freshly made GUID folder.
				File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
			}

			foreach (string directory in Directory.GetDirectories(source))
			{
				CopyDirectory(directory, Path.Combine(target, Path.GetFileName(directory)));
			}
		}
	}
}
