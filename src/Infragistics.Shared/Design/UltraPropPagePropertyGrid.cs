#region Using directives

using System;
using System.ComponentModel;
using System.Windows.Forms;
#endregion Using directives

namespace Infragistics.Shared
{
	#region UltraPropPagePropertyGrid Class

	// The PropertyGrid of a property page.
	[ToolboxItem(false)]
	public class UltraPropPagePropertyGrid : PropertyGrid
	{
		// Mono's PropertyGrid puts GetPropertyOwner's answer in place of a selected type
		// descriptor, and then ignores that object when it is selected again: the grid
		// would keep showing the descriptor's properties. So always hand the object on.
		public new object SelectedObject
		{
			// Reads the grid's own selection, which SelectedObjects set.
			get { return base.SelectedObject; }
			// A null value clears the selection with an empty array, never an array holding null.
			set { this.SelectedObjects = value != null ? new object[] { value } : new object[0]; }
		}

		// Ties the grid to the component's site, if it has one, so that type editors and
		// change notifications reach the component's designer.
		public void Initialize( IComponent component )
		{
			this.Site = component != null ? component.Site : null;
		}

		// Resets the selected property to its default value and, unlike ResetSelectedProperty,
		// raises PropertyValueChanged so that the page knows it is modified. An exception
		// thrown by the reset reaches the caller.
		public void ResetSelectedPropertyWithEvents()
		{
			GridItem item = this.SelectedGridItem;
			// A category row or a row without a descriptor has nothing to reset.
			if ( item == null || item.PropertyDescriptor == null )
				return;

			// The property's owner is its parent item's value, else the selected object, as
			// the page reads it when it decides whether the item can be reset. A category, the
			// parent when the grid is sorted by category, holds no value.
			object owner = item.Parent != null && item.Parent.GridItemType != GridItemType.Category ? item.Parent.Value : this.SelectedObject;
			// Read before the reset, because the event reports it as the old value.
			object oldValue = item.Value;

			item.PropertyDescriptor.ResetValue( owner );

			// Refresh first, so that handlers of the event see the grid already showing the reset
			// value.
			this.Refresh();
			this.OnPropertyValueChanged( new PropertyValueChangedEventArgs( item, oldValue ) );
		}
	}

	#endregion UltraPropPagePropertyGrid Class
}
