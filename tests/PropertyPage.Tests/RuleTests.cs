/*
 * Checks CustomTypeDescriptorAdapter's filtering, value wrapping, unwrapping and equality through
 * a small subclass, and checks Utils.ConvertValue's fallback to its default.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Linq;
using Infragistics.Shared;
using Infragistics.Shared.Serialization;
using Xunit;
#endregion Using directives

namespace PropertyPage.Tests
{
	public class RuleTests
	{
		// Shows all of an engine's properties but Self, its Gear wrapped in turn.
		private class WithoutSelf : CustomTypeDescriptorAdapter
		{
			public WithoutSelf(object component) : base(component) { }

			protected override bool ShouldIncludeProperty(PropertyDescriptor propertyDescriptor, Attribute[] attributes)
			{
				return propertyDescriptor.Name != "Self";
			}

			protected override object WrapPropertyValue(object value)
			{
				// Only Gear values are wrapped; Power's int passes through unchanged.
				return value is Gear ? new WithoutSelf(value) : value;
			}
		}

		[Fact]
		public void AdapterFiltersWrapsAndReachesTheObject()
		{
			Engine engine = new Engine();
			WithoutSelf adapter = new WithoutSelf(engine);
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(adapter);
			// The names are sorted so the assertion doesn't depend on the order TypeDescriptor
			// returns them in.
			Assert.Equal(new[] { "Gear", "Power" }, properties.Cast<PropertyDescriptor>().Select(p => p.Name).OrderBy(n => n));

			// The page's tree passes the adapter, a PropertyGrid the property's owner.
			PropertyDescriptor power = properties["Power"];
			// The owner is the bare engine, which Unwrap passes through; GetValue then unwraps the
			// adapter to the same engine.
			power.SetValue(adapter.GetPropertyOwner(power), 4);
			Assert.Equal(4, power.GetValue(adapter));
			// True because 4 differs from Power's DefaultValue of 0.
			Assert.True(power.ShouldSerializeValue(adapter));
			power.ResetValue(adapter);
			Assert.Equal(0, engine.Power);

			// Two adapters of the same object are equal; of another, not.
			object gear = properties["Gear"].GetValue(engine);
			Assert.Equal(new WithoutSelf(engine.Gear), gear);
			Assert.Equal(new WithoutSelf(engine.Gear).GetHashCode(), gear.GetHashCode());
			// Equality compares the wrapped objects, so a different Gear gives an adapter that
			// isn't equal.
			Assert.NotEqual(new WithoutSelf(new Gear()), gear);
		}

		[Fact]
		public void ConvertValueFallsBackToTheDefault()
		{
			Assert.Equal(false, Utils.ConvertValue("False", typeof(bool), true));
			// "maybe" makes Convert.ChangeType throw, so the default true is returned.
			Assert.Equal(true, Utils.ConvertValue("maybe", typeof(bool), true));
			Assert.Equal(true, Utils.ConvertValue(null, typeof(bool), true));
		}
	}
}
