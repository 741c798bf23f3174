using System;
using System.Reflection;

namespace Meridium.Configuration.CommandLine
{
	/// <summary>
	/// Base class of a console program whose public properties are set from the switches on its command line.
	/// </summary>
	public abstract class CommandLineParametersBase
	{
		/// <summary>
		/// Reads the command line of the process into the properties marked with <see cref="CommandLineSwitchAttribute"/>.
		/// A switch starts with '/' or '-'. A bool property becomes true when its switch is given, a string property
		/// takes the text after a colon (/folder:maps) or else the next argument (/folder maps).
		/// An unknown switch sets <see cref="DisplayHelp"/>.
		/// </summary>
		protected CommandLineParametersBase()
		{
			string[] args = Environment.GetCommandLineArgs();

			// The first argument is the program itself
			for (int i = 1; i < args.Length; i++)
			{
				string arg = args[i];
				if (arg.Length < 2 || (arg[0] != '/' && arg[0] != '-'))
				{
					DisplayHelp = true;
					continue;
				}

				string name = arg.Substring(1);
				string value = null;
				int colon = name.IndexOf(':');
				if (colon >= 0)
				{
					value = name.Substring(colon + 1);
					name = name.Substring(0, colon);
				}

				PropertyInfo property = FindProperty(name);
				if (property == null)
				{
					DisplayHelp = true;
				}
				else if (property.PropertyType == typeof(bool))
				{
					property.SetValue(this, true, null);
				}
				else
				{
					if (value == null && i + 1 < args.Length)
					{
						i++;
						value = args[i];
					}

					property.SetValue(this, value, null);
				}
			}
		}

		/// <summary>
		/// If the help text should be shown instead of running the program.
		/// </summary>
		[CommandLineSwitch("help", "Shows the help text")]
		[CommandLineAlias("?")]
		public bool DisplayHelp { get; set; }

		/// <summary>
		/// The help text written by <see cref="ShowHelp"/>.
		/// </summary>
		public string HelpMessage { get; protected set; }

		/// <summary>
		/// Writes the help text to the console.
		/// </summary>
		public void ShowHelp()
		{
			Console.WriteLine(HelpMessage);
		}

		/// <summary>
		/// Runs the program.
		/// </summary>
		public abstract int Execute();

		/// <summary>
		/// Finds the property whose switch name or one of its aliases is <paramref name="name"/>, ignoring case.
		/// </summary>
		private PropertyInfo FindProperty(string name)
		{
			foreach (PropertyInfo property in GetType().GetProperties())
			{
				var switchAttribute = (CommandLineSwitchAttribute)Attribute.GetCustomAttribute(property, typeof(CommandLineSwitchAttribute));
				if (switchAttribute == null)
				{
					continue;
				}

				if (String.Equals(switchAttribute.Name, name, StringComparison.OrdinalIgnoreCase))
				{
					return property;
				}

				foreach (CommandLineAliasAttribute alias in Attribute.GetCustomAttributes(property, typeof(CommandLineAliasAttribute)))
				{
					if (String.Equals(alias.Alias, name, StringComparison.OrdinalIgnoreCase))
					{
						return property;
					}
				}
			}

			return null;
		}
	}
}
