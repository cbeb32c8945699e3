#region Using directives

using System;
using System.ComponentModel;
#endregion Using directives

namespace Infragistics.Shared
{
	#region CustomTypeDescriptorAdapter Class

	// A type descriptor that stands for the object it wraps. Derived classes choose which
	// of the object's properties it shows (ShouldIncludeProperty) and what their values
	// are shown as (WrapPropertyValue).
	public class CustomTypeDescriptorAdapter : ICustomTypeDescriptor
	{
		#region AdapterPropertyDescriptor Class

		// One of the wrapped object's properties. The page's tree asks for its value with
		// the adapter, a PropertyGrid with GetPropertyOwner's answer: both reach the object.
		private class AdapterPropertyDescriptor : PropertyDescriptor
		{
			private CustomTypeDescriptorAdapter adapter;
			private PropertyDescriptor descriptor;

			/// <summary>
			/// The base copy takes the wrapped descriptor's name and attributes, so the grid shows
			/// the property under its own name and category.
			/// </summary>
			internal AdapterPropertyDescriptor( CustomTypeDescriptorAdapter adapter, PropertyDescriptor descriptor ) : base( descriptor )
			{
				this.adapter = adapter;
				this.descriptor = descriptor;
			}

			public override Type ComponentType
			{
				get { return this.descriptor.ComponentType; }
			}

			public override bool IsReadOnly
			{
				get { return this.descriptor.IsReadOnly; }
			}

			public override Type PropertyType
			{
				get { return this.descriptor.PropertyType; }
			}

			public override TypeConverter Converter
			{
				get { return this.descriptor.Converter; }
			}

			public override bool CanResetValue( object component )
			{
				return this.descriptor.CanResetValue( Unwrap( component ) );
			}

			public override object GetValue( object component )
			{
				return this.adapter.WrapPropertyValue( this.descriptor.GetValue( Unwrap( component ) ) );
			}

			public override void ResetValue( object component )
			{
				this.descriptor.ResetValue( Unwrap( component ) );
			}

			public override void SetValue( object component, object value )
			{
				// Both arguments are unwrapped. A value the grid got from WrapPropertyValue goes
				// back to the real property as the object it wraps, never as an adapter.
				this.descriptor.SetValue( Unwrap( component ), Unwrap( value ) );
			}

			public override bool ShouldSerializeValue( object component )
			{
				return this.descriptor.ShouldSerializeValue( Unwrap( component ) );
			}
		}

		#endregion AdapterPropertyDescriptor Class

		protected object component;

		public CustomTypeDescriptorAdapter( object component )
		{
			this.component = component;
		}

		// The wrapped object.
		public object Component
		{
			get { return this.component; }
		}

		// Returns whether the adapter shows the property; all are shown unless a derived class says otherwise.
		protected virtual bool ShouldIncludeProperty( PropertyDescriptor propertyDescriptor, Attribute[] attributes )
		{
			return true;
		}

		// Returns what a property's value is shown as; the value itself unless a derived class says otherwise.
		protected virtual object WrapPropertyValue( object value )
		{
			return value;
		}

		/// <summary>
		/// Any adapter, of this class or a derived one, yields its wrapped object. Anything else,
		/// null included, comes back unchanged.
		/// </summary>
		private static object Unwrap( object obj )
		{
			CustomTypeDescriptorAdapter adapter = obj as CustomTypeDescriptorAdapter;
			return adapter != null ? adapter.component : obj;
		}

		// Two adapters of the same object are equal, so that the page keeps its selection
		// and finds recursion when it wraps the same object again.
		public override bool Equals( object obj )
		{
			CustomTypeDescriptorAdapter adapter = obj as CustomTypeDescriptorAdapter;
			return adapter != null && object.Equals( this.component, adapter.component );
		}

		public override int GetHashCode()
		{
			// Consistent with Equals: adapters of equal objects hash alike, and a null component
			// hashes to 0.
			return this.component != null ? this.component.GetHashCode() : 0;
		}

		// The grid shows the value of a property by its text.
		public override string ToString()
		{
			// A null component shows as an empty string.
			return Convert.ToString( this.component );
		}

		#region ICustomTypeDescriptor Members

		public PropertyDescriptorCollection GetProperties( Attribute[] attributes )
		{
			// A new collection and new wrapping descriptors are built on every call; nothing is
			// cached.
			PropertyDescriptorCollection properties = new PropertyDescriptorCollection( null );
			foreach ( PropertyDescriptor descriptor in TypeDescriptor.GetProperties( this.component, attributes ) )
			{
				if ( this.ShouldIncludeProperty( descriptor, attributes ) )
					properties.Add( new AdapterPropertyDescriptor( this, descriptor ) );
			}

			return properties;
		}

		public PropertyDescriptorCollection GetProperties()
		{
			return this.GetProperties( null );
		}

		public PropertyDescriptor GetDefaultProperty()
		{
			PropertyDescriptor descriptor = TypeDescriptor.GetDefaultProperty( this.component );
			// Looked up by name among the filtered properties, so the result is null when
			// ShouldIncludeProperty drops the default property.
			return descriptor != null ? this.GetProperties()[ descriptor.Name ] : null;
		}

		public object GetPropertyOwner( PropertyDescriptor pd )
		{
			return this.component;
		}

		public string GetClassName()
		{
			return TypeDescriptor.GetClassName( this.component );
		}

		public string GetComponentName()
		{
			return TypeDescriptor.GetComponentName( this.component );
		}

		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter( this.component );
		}

		public AttributeCollection GetAttributes()
		{
			return TypeDescriptor.GetAttributes( this.component );
		}

		public object GetEditor( Type editorBaseType )
		{
			return TypeDescriptor.GetEditor( this.component, editorBaseType );
		}

		public EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent( this.component );
		}

		public EventDescriptorCollection GetEvents( Attribute[] attributes )
		{
			return TypeDescriptor.GetEvents( this.component, attributes );
		}

		public EventDescriptorCollection GetEvents()
		{
			return TypeDescriptor.GetEvents( this.component );
		}

		#endregion ICustomTypeDescriptor Members
	}

	#endregion CustomTypeDescriptorAdapter Class
}
