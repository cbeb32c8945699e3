#region Using directives

using System;
#endregion Using directives

namespace Infragistics.Shared
{
	// Marks a property whose value is serialized through another property of the same
	// object, so whether the marked property is modified is read from that property.
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class SurrogatePropertySerializerAttribute : Attribute
	{
		private string propertyName;

		public SurrogatePropertySerializerAttribute( string propertyName )
		{
			// Stored as given, null included. Nothing here checks that the named property exists.
			this.propertyName = propertyName;
		}

		// The name of the property that serializes the value.
		public string PropertyName
		{
			get { return this.propertyName; }
		}
	}
}
