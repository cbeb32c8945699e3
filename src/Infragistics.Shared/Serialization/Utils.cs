#region Using directives

using System;
using System.Globalization;
#endregion Using directives

namespace Infragistics.Shared.Serialization
{
	public static class Utils
	{
		// Converts the value to the given type, e.g. the "True" and "False" strings that the
		// registry holds to bool. Returns defaultValue where the value is null or can't be converted.
		public static object ConvertValue( object value, Type type, object defaultValue )
		{
			if ( value == null )
				return defaultValue;

			// A value already of the type is returned as it is, with no conversion.
			if ( type.IsInstanceOfType( value ) )
				return value;

			try
			{
				// The invariant culture makes a string read the same whatever the user's culture
				// is.
				return Convert.ChangeType( value, type, CultureInfo.InvariantCulture );
			}
			catch ( Exception )
			{
				return defaultValue;
			}
		}
	}
}
