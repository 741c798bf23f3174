using System;

namespace Meridium.Configuration.CommandLine
{
	/// <summary>
	/// Gives a command line switch another name. A property may have several.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class CommandLineAliasAttribute : Attribute
	{
		/// <summary>
		/// Creates an alias for the switch of the property.
		/// </summary>
		public CommandLineAliasAttribute(string alias)
		{
			Alias = alias;
		}

		/// <summary>
		/// The other name of the switch, without the leading '/' or '-'.
		/// </summary>
		public string Alias { get; private set; }
	}
}
