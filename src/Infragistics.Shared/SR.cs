#region Using directives

using System;
using System.Globalization;
using System.Resources;
#endregion Using directives

namespace Infragistics.Shared
{
	// The assembly's string resources (strings.resx).
	internal static class SR
	{
		/// <summary>
		/// The base name is the namespace plus the resource file's name without its extension.
		/// Renaming either makes every lookup return null.
		/// </summary>
		private static readonly ResourceManager resources = new ResourceManager("Infragistics.Shared.strings", typeof(SR).Assembly);

		// Returns the text of the resource with the given name, or null where there is none.
		public static string GetString( string name )
		{
			// CurrentUICulture picks the translation, falling back to the neutral resources.
			return resources.GetString(name, CultureInfo.CurrentUICulture);
		}

		// Returns the resource with the given name, or null where there is none.
		public static object GetObject( string name )
		{
			return resources.GetObject(name, CultureInfo.CurrentUICulture);
		}
	}
}
