using System;

namespace Meridium.Configuration.CommandLine
{
	/// <summary>
	/// Marks a property as set by a command line switch.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class CommandLineSwitchAttribute : Attribute
	{
		/// <summary>
		/// Creates a switch with the given name and description.
		/// </summary>
		public CommandLineSwitchAttribute(string name, string description)
		{
			Name = name;
			Description = description;
		}

		/// <summary>
		/// The name of the switch, without the leading '/' or '-'.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// What the switch does.
		/// </summary>
		public string Description { get; private set; }
	}
}
