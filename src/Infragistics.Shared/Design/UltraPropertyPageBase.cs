#region Using directives

using System;
using System.ComponentModel;
using System.Windows.Forms;
#endregion Using directives

namespace Infragistics.Shared
{
	#region UltraPropertyPageBase Class

	// The base of a page that the designer's property page dialog shows for an object.
	// The dialog calls InitializeControl with the object, reads IsDirty to know when
	// to call ApplyChanges, and calls SaveState when it closes.
	[ToolboxItem(false)]
	public abstract class UltraPropertyPageBase : UserControl
	{
		/// <summary>
		/// Starts false, so a new page holds no changes until Dirty is called.
		/// </summary>
		private bool isDirty;

		// Returns whether the page holds changes that have not been applied.
		public bool IsDirty
		{
			get { return this.isDirty; }
		}

		// Applies the changes made in the page.
		public abstract void ApplyChanges();

		// Initializes the page with the object that it edits.
		public abstract void InitializeControl( object obj );

		// Saves the page's settings when the dialog closes.
		protected internal virtual void SaveState()
		{
		}

		// Marks the page modified.
		protected void Dirty()
		{
			// Only Clean clears it, so calling this again keeps it true.
			this.isDirty = true;
		}

		// Marks the page as holding no unapplied changes.
		protected void Clean()
		{
			this.isDirty = false;
		}
	}

	#endregion UltraPropertyPageBase Class
}
