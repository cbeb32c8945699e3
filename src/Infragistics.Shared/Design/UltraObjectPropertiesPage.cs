#region Using directives

using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Globalization;
#endregion Using directives

namespace Infragistics.Shared
{
    #region UltraObjectPropertiesPage Class

    /// <summary>
    /// Property page with a tree of an object's object-valued properties and collection items, a
    /// grid for the selected node, and a modified-only view. Layout settings are kept under a
    /// current-user registry key.
    /// </summary>
    [ToolboxItem(false)]
    [ComVisible(false)]
    public class UltraObjectPropertiesPage : UltraPropertyPageBase
    {
		[ToolboxItem(false)]
		private class CloseButton : Button
		{
			/// <summary>
			/// Not selectable, so clicking it does not take focus from the tree or the grid.
			/// </summary>
			public CloseButton()
			{
				this.SetStyle(ControlStyles.Selectable, false);
			}

			protected override bool ShowFocusCues
			{
				get
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Shows only properties whose value would be serialized, and wraps nested values so their
		/// properties are filtered the same way.
		/// </summary>
		private class DirtyObjectTypeDescriptorAdapter : CustomTypeDescriptorAdapter
		{
			internal DirtyObjectTypeDescriptorAdapter(object component) : base(component) {}
			protected override bool ShouldIncludeProperty( PropertyDescriptor propertyDescriptor, Attribute[] attributes )
			{
				// Check to see if the property uses a surrogate property serializer attribute
				// and if so, use that to determine if we should include this property. Note
				// that we'll still let the normal logic below be evaluated if we didn't 
				// determine that it should be included based on the surrogate serializer attribute.
				SurrogatePropertySerializerAttribute attr = propertyDescriptor.Attributes[typeof(SurrogatePropertySerializerAttribute)] as SurrogatePropertySerializerAttribute;
				if (null != attr)
				{
					// Looked up on the wrapped object by name; a missing surrogate falls back to
					// the property's own check.
					PropertyDescriptor surrogatePropertyDescriptor = TypeDescriptor.GetProperties(this.component)[attr.PropertyName];
					if (null != surrogatePropertyDescriptor && surrogatePropertyDescriptor.ShouldSerializeValue(this.component))
						return true;
				}

				return propertyDescriptor.ShouldSerializeValue( this.component );
			}

			protected override object WrapPropertyValue( object value )
			{
				if ( null != value )
				{
					Type type = value.GetType();
					// Strings and non-enum structs are not primitive, so they are wrapped too; the
					// adapter descriptor's SetValue unwraps them before writing.
					if ( false == type.IsPrimitive && false == type.IsEnum )
						value = new DirtyObjectTypeDescriptorAdapter( value );
				}

				return value;
			}
		}

		private System.Windows.Forms.ContextMenuStrip PropertyGridContextMenu;
		private System.Windows.Forms.ToolStripMenuItem menuItemReset;
		private System.Windows.Forms.ToolStripSeparator menuItemSeparator;
		private System.Windows.Forms.ToolStripMenuItem menuItemShowToolBar;
		private System.Windows.Forms.ToolStripMenuItem menuItemShowDescription;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStrip toolBarMain;
		private System.Windows.Forms.TreeView treeViewObjects;
		private System.Windows.Forms.Label labelObjects;
		private UltraPropPagePropertyGrid propertyGridObject;
		private object baseObject;
		private UltraObjectPropertiesPage.CloseButton buttonCloseObjects;
		private System.Windows.Forms.Panel panelObjects;
		private System.Windows.Forms.Panel panelObjectsTitle;
		private System.Windows.Forms.Splitter splitterVert;
		private System.Windows.Forms.ImageList imageListToolbar;
		private System.Windows.Forms.ToolStripButton toolBarButtonObject;
		private System.Windows.Forms.ToolStripButton toolBarButtonRefresh;
		private System.Windows.Forms.ToolStripButton toolBarButtonDirty;

		// The registry key that holds the value for splitPosition
		private const string REG_KEY = @"Software\Infragistics\Shared\CustomPropertyPage";

		// Value that indicates whether the baseObject is include in the tree
		bool includeBaseObject = true;

		// Default Constructor
		public UltraObjectPropertiesPage()
		{
			InitializeComponent();
			
			// Use localized string to create text for controls
			this.menuItemReset.Text = SR.GetString("CustomPropertiesPageMenuReset");
			this.menuItemShowDescription.Text = SR.GetString("CustomPropertiesPageMenuShowDescription");
			this.menuItemShowToolBar.Text = SR.GetString("CustomPropertiesPageMenuShowToolBar");
			this.toolBarButtonObject.Text = SR.GetString("CustomPropertiesPageToolBarObject");
			this.toolBarButtonRefresh.Text = SR.GetString("CustomPropertiesPageToolBarRefresh");
			this.labelObjects.Text = SR.GetString("CustomPropertiesPageLabelObjects");
			this.toolBarButtonDirty.Text = SR.GetString("CustomPropertiesPageToolBarModifiedOnly");
			// The click handler flips Checked itself. With CheckOnClick also on, each click would
			// flip it twice and change nothing.
			this.toolBarButtonDirty.CheckOnClick = false;
			this.toolBarButtonObject.CheckOnClick = false;
			
			// BR18744
			// Still too hard to see on high resolution monitors, so we need to make the
			// toolbar buttons bigger
			object o = SR.GetObject("CustomPropertiesPageToolbarButtonSize");
			// The resource size is applied only when it is a Size; otherwise the designer's
			// scaling stays.
			if (o != null && o is Size)
				this.toolBarMain.ImageScalingSize = (Size)o;

			// Apply the setting saved in the registry.
			this.ApplySettingsFromRegistry();
		}

		public UltraObjectPropertiesPage( object obj ) : this( )
		{
			this.InitializeControl( obj );
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) 
			{
				// Needed to remove some event references.
				if (this.propertyGridObject != null)
				{
					this.propertyGridObject.SelectedObject = null;
					this.propertyGridObject.SelectedObjects = null;
					this.propertyGridObject.ContextMenuStrip = null;
					// Needed to dispose of the PropValueChange event handler.
					this.propertyGridObject.PropertyValueChanged -= new PropertyValueChangedEventHandler( this.propertyGridObject_PropertyValueChanged );
				}
				// Needed to dispose of menu item event handlers.
				if (this.menuItemReset != null)
				{
					this.menuItemReset.Click -= new EventHandler(this.menuItemReset_Click);
					this.menuItemReset.Dispose();
					this.menuItemReset = null;
				}
				if ( this.menuItemSeparator != null )
				{
					this.menuItemSeparator.Dispose();
					this.menuItemSeparator = null;
				}
				// Needed to dispose of menu item event handlers.
				if ( this.menuItemShowToolBar != null )
				{
					this.menuItemShowToolBar.Click -= new EventHandler(this.menuItemShowToolBar_Click);
					this.menuItemShowToolBar.Dispose();
					this.menuItemShowToolBar = null;
				}
				// Needed to dispose of menu item event handlers.
				if ( this.menuItemShowDescription != null )
				{
					this.menuItemShowDescription.Click -= new EventHandler(this.menuItemShowDescription_Click);
					this.menuItemShowDescription.Dispose();
					this.menuItemShowDescription = null;
				}
				// Needed to remove some event references.
				if ( this.PropertyGridContextMenu != null )
				{
					this.PropertyGridContextMenu.Dispose();
					this.PropertyGridContextMenu.Opened -= new EventHandler( this.PropertyGridContextMenu_Popup );
					this.PropertyGridContextMenu = null;
				}
				if(components != null)
					components.Dispose();
			}

			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UltraObjectPropertiesPage));
			this.PropertyGridContextMenu = new System.Windows.Forms.ContextMenuStrip();
			this.menuItemReset = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.menuItemShowToolBar = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemShowDescription = new System.Windows.Forms.ToolStripMenuItem();
			this.toolBarMain = new System.Windows.Forms.ToolStrip();
			this.toolBarButtonObject = new System.Windows.Forms.ToolStripButton();
			this.toolBarButtonRefresh = new System.Windows.Forms.ToolStripButton();
			this.toolBarButtonDirty = new System.Windows.Forms.ToolStripButton();
			this.imageListToolbar = new System.Windows.Forms.ImageList(this.components);
			this.panelObjects = new System.Windows.Forms.Panel();
			this.treeViewObjects = new System.Windows.Forms.TreeView();
			this.panelObjectsTitle = new System.Windows.Forms.Panel();
			this.buttonCloseObjects = new Infragistics.Shared.UltraObjectPropertiesPage.CloseButton();
			this.labelObjects = new System.Windows.Forms.Label();
			this.splitterVert = new System.Windows.Forms.Splitter();
			this.propertyGridObject = new Infragistics.Shared.UltraPropPagePropertyGrid();
			this.panelObjects.SuspendLayout();
			this.panelObjectsTitle.SuspendLayout();
			this.SuspendLayout();
			// 
			// PropertyGridContextMenu
			// 
			this.PropertyGridContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemReset,
            this.menuItemSeparator,
            this.menuItemShowToolBar,
            this.menuItemShowDescription});
			this.PropertyGridContextMenu.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.PropertyGridContextMenu.Opened += new System.EventHandler(this.PropertyGridContextMenu_Popup);
			// 
			// menuItemReset
			// 
			this.menuItemReset.Enabled = false;
			this.menuItemReset.Text = "Reset";
			this.menuItemReset.Click += new System.EventHandler(this.menuItemReset_Click);
			// 
			// menuItemSeparator
			// 
			this.menuItemSeparator.Text = "-";
			// 
			// menuItemShowToolBar
			// 
			this.menuItemShowToolBar.Checked = true;
			this.menuItemShowToolBar.Text = "Show ToolBar";
			this.menuItemShowToolBar.Click += new System.EventHandler(this.menuItemShowToolBar_Click);
			// 
			// menuItemShowDescription
			// 
			this.menuItemShowDescription.Text = "Show Description";
			this.menuItemShowDescription.Click += new System.EventHandler(this.menuItemShowDescription_Click);
			// 
			// toolBarMain
			// 
			this.toolBarMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolBarButtonObject,
            this.toolBarButtonRefresh,
            this.toolBarButtonDirty});
			this.toolBarMain.ImageList = this.imageListToolbar;
			this.toolBarMain.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.toolBarMain.Name = "toolBarMain";
			this.toolBarMain.ShowItemToolTips = true;
			this.toolBarMain.Size = new System.Drawing.Size(380, 25);
			this.toolBarMain.TabIndex = 9;
			this.toolBarMain.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolBarMain_ButtonClick);
			// 
			// toolBarButtonObject
			// 
			this.toolBarButtonObject.ImageIndex = 0;
			this.toolBarButtonObject.Checked = true;
			this.toolBarButtonObject.CheckOnClick = true;
			this.toolBarButtonObject.Text = "Objects";
			// 
			// toolBarButtonRefresh
			// 
			this.toolBarButtonRefresh.ImageIndex = 1;
			this.toolBarButtonRefresh.Text = "Refresh";
			// 
			// toolBarButtonDirty
			// 
			this.toolBarButtonDirty.CheckOnClick = true;
			this.toolBarButtonDirty.Text = "Modified Only";
			// 
			// imageListToolbar
			// 
			this.imageListToolbar.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
			this.imageListToolbar.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListToolbar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListToolbar.ImageStream")));
			this.imageListToolbar.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// panelObjects
			// 
			this.panelObjects.Controls.Add(this.treeViewObjects);
			this.panelObjects.Controls.Add(this.panelObjectsTitle);
			this.panelObjects.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelObjects.Location = new System.Drawing.Point(0, 25);
			this.panelObjects.Name = "panelObjects";
			this.panelObjects.Size = new System.Drawing.Size(184, 383);
			this.panelObjects.TabIndex = 10;
			// 
			// treeViewObjects
			// 
			this.treeViewObjects.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeViewObjects.FullRowSelect = true;
			this.treeViewObjects.HideSelection = false;
			this.treeViewObjects.ImageIndex = -1;
			this.treeViewObjects.Indent = 19;
			this.treeViewObjects.Location = new System.Drawing.Point(0, 22);
			this.treeViewObjects.Name = "treeViewObjects";
			this.treeViewObjects.PathSeparator = ".";
			this.treeViewObjects.SelectedImageIndex = -1;
			this.treeViewObjects.Size = new System.Drawing.Size(184, 361);
			this.treeViewObjects.TabIndex = 7;
			this.treeViewObjects.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewObjects_AfterSelect);
			// 
			// panelObjectsTitle
			// 
			this.panelObjectsTitle.Controls.Add(this.buttonCloseObjects);
			this.panelObjectsTitle.Controls.Add(this.labelObjects);
			this.panelObjectsTitle.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelObjectsTitle.Name = "panelObjectsTitle";
			this.panelObjectsTitle.Size = new System.Drawing.Size(184, 22);
			this.panelObjectsTitle.TabIndex = 0;
			// 
			// buttonCloseObjects
			// 
			this.buttonCloseObjects.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCloseObjects.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.buttonCloseObjects.Font = new System.Drawing.Font("Marlett", 7.0F);
			this.buttonCloseObjects.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonCloseObjects.Location = new System.Drawing.Point(166, 4);
			this.buttonCloseObjects.Name = "buttonCloseObjects";
			this.buttonCloseObjects.Size = new System.Drawing.Size(16, 16);
			this.buttonCloseObjects.TabIndex = 14;
			this.buttonCloseObjects.Text = "r";
			this.buttonCloseObjects.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.buttonCloseObjects.Click += new System.EventHandler(this.buttonCloseObjects_Click);
			// 
			// labelObjects
			// 
			this.labelObjects.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.labelObjects.BackColor = System.Drawing.Color.Transparent;
			this.labelObjects.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelObjects.Location = new System.Drawing.Point(4, 4);
			this.labelObjects.Name = "labelObjects";
			this.labelObjects.Size = new System.Drawing.Size(160, 16);
			this.labelObjects.TabIndex = 1;
			this.labelObjects.Text = "Objects";
			// 
			// splitterVert
			// 
			this.splitterVert.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.splitterVert.Location = new System.Drawing.Point(184, 25);
			this.splitterVert.Name = "splitterVert";
			this.splitterVert.Size = new System.Drawing.Size(4, 383);
			this.splitterVert.TabIndex = 11;
			this.splitterVert.TabStop = false;
			// 
			// propertyGridObject
			// 
			this.propertyGridObject.CommandsVisibleIfAvailable = false;
			this.propertyGridObject.ContextMenuStrip = this.PropertyGridContextMenu;
			this.propertyGridObject.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGridObject.HelpVisible = false;
			this.propertyGridObject.LargeButtons = false;
			this.propertyGridObject.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.propertyGridObject.Location = new System.Drawing.Point(188, 25);
			this.propertyGridObject.Name = "propertyGridObject";
			this.propertyGridObject.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
			this.propertyGridObject.Size = new System.Drawing.Size(192, 383);
			this.propertyGridObject.TabIndex = 12;
			this.propertyGridObject.Text = "propertyGrid1";
			this.propertyGridObject.ViewBackColor = System.Drawing.SystemColors.Window;
			this.propertyGridObject.ViewForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// UltraObjectPropertiesPage
			// 
			this.Controls.Add(this.propertyGridObject);
			this.Controls.Add(this.splitterVert);
			this.Controls.Add(this.panelObjects);
			this.Controls.Add(this.toolBarMain);
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Name = "UltraObjectPropertiesPage";
			this.Size = new System.Drawing.Size(380, 408);
			this.panelObjects.ResumeLayout(false);
			this.panelObjectsTitle.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Context Menu Event Handlers

		private void menuItemShowToolBar_Click( object sender, EventArgs e )
		{
			this.menuItemShowToolBar.Checked = !(this.menuItemShowToolBar.Checked);
			this.propertyGridObject.ToolbarVisible = this.menuItemShowToolBar.Checked;
		}

		private void menuItemShowDescription_Click( object sender, EventArgs e )
		{
			this.menuItemShowDescription.Checked = !(this.menuItemShowDescription.Checked);
			this.propertyGridObject.HelpVisible = this.menuItemShowDescription.Checked;
		}

		private void PropertyGridContextMenu_Popup( object sender, EventArgs e )
		{
			// Re-evaluated on each opening, since the selected grid item changes between openings.
			menuItemReset.Enabled = CanResetSelectedItems( this.propertyGridObject );
		}

		private void menuItemReset_Click( object sender, EventArgs e )
		{
			try
			{
				this.propertyGridObject.ResetSelectedPropertyWithEvents();
			}
			catch ( Exception ex )
			{
				string message = ex.Message;
				// Iterate through all the inner exceptions until finding the originating exception
				Exception exception = ex;
				// Shows the innermost exception's message, or the outer one's when there is no
				// inner exception.
				while ( exception.InnerException != null )
				{
					message = exception.InnerException.Message;
					exception = exception.InnerException;
				}

				MessageBox.Show(this.FindForm(),
								message,
								SR.GetString("PropertySetErrorCaption"),
								MessageBoxButtons.OK,
								MessageBoxIcon.Error);
			}
		}

		// Determine is the current item selected on a given PropertyGrid can be reset.
		private static bool CanResetSelectedItems( PropertyGrid propGrid )
		{
			if ( propGrid == null )
				return false;

			if (
				propGrid.SelectedObjects == null ||
				propGrid.SelectedObjects.Length == 0 ||
				// BR08006
				propGrid.SelectedGridItem == null)
				return false;

			foreach ( object obj in propGrid.SelectedObjects )
			{
				// An invalid cast disables Reset. Any other exception is ignored, and that object
				// does not block it.
				try
				{
					GridItem gridItem = propGrid.SelectedGridItem;
					
					// The grid item may have no parent, in which case the selected object
					// is checked instead.
					if ( gridItem.Parent != null )
					{
						// With a parent, the check runs against the parent's value, the object
						// that owns the property, rather than the selected object.
						if (gridItem.PropertyDescriptor.CanResetValue(gridItem.Parent.Value) == false)
							return false;
					}
					else
					{
						if (gridItem.PropertyDescriptor.CanResetValue(obj) == false)
							return false;
					}
				}
				catch( InvalidCastException )
				{
					return false;
				}
				catch( Exception )
				{
				}
			}

			return true;
		}
		#endregion Context Menu Event Handlers

		// The IncludeBaseObject determines whether the baseObject will appear in the tree.
		public bool IncludeBaseObject
		{
			// The setter does not rebuild; the new value takes effect the next time the tree is
			// built.
			get
			{
				return this.includeBaseObject;
			}
			set
			{
				this.includeBaseObject = value;
			}
		}

		// Walks through the baseObject and adds nodes which represent one of its properties (including
		// any subproperties).
		private void InitializeProperties( object obj )
		{
			this.treeViewObjects.Nodes.Clear();
			baseObject = obj;
			// Clearing and storing come before the null check, so a null object leaves an empty
			// tree and a null baseObject.
			if ( obj == null )
				return;

			// Named after the wrapped object's type, not the adapter's.
			Type underlyingObjectType = GetUnderlyingType(obj);
			TreeNode nodeBase = null;
			if ( this.includeBaseObject )
			{
				string text = underlyingObjectType.Name;

				// A typedescriptor can override the component type for the object identified
				// by the type's full name, so get the type of object that it will actually 
				// return and use that for the base item
				string className = TypeDescriptor.GetClassName(this.baseObject);
				// BR12607
				// Use the underlying object type because that's what the designer loads form the
				// serialized info.
				if (className != underlyingObjectType.FullName)
				{
					// Type.GetType resolves a name without an assembly only from the calling
					// assembly and mscorlib. When that fails, the node keeps the underlying type's
					// name.
					Type objType = Type.GetType(className);
					if (objType != null)
						text = objType.Name;
				}

				nodeBase = this.treeViewObjects.Nodes.Add(text);
				nodeBase.Tag = obj;
			}
			this.AddPropertiesToTree(nodeBase == null ? this.treeViewObjects.Nodes : nodeBase.Nodes, obj, null);

			// Selecting the first node loads it into the grid through the AfterSelect handler.
			if (this.treeViewObjects.Nodes.Count > 0)
			{
				this.treeViewObjects.SelectedNode = this.treeViewObjects.Nodes[0];
				this.treeViewObjects.Nodes[0].Expand();
			}
		}

		// Worker function for initializing the properties.  This function is used recursively.
		private void AddPropertiesToTree( TreeNodeCollection nodes, object obj, TypeConverter converter )
		{
			if (obj == null || nodes == null)
				return;

			// The caller passes the property descriptor's converter; at the root the object's own
			// converter is used.
			if (converter == null)
				converter = TypeDescriptor.GetConverter(obj);

			if ( converter != null )
			{
				// if the type doesn't say it supports properties then there is nothing to add
				if (converter.GetPropertiesSupported() == false)
					return;

				PropertyDescriptorCollection propDescCollection = converter.GetProperties(obj);
				
				// BR26111 - Exception - Mismatched separators - External UI Editor.
				if (propDescCollection == null || !(propDescCollection.Count >= 1))
					return;

				// Copied to an array so sorting by name does not touch the converter's collection.
				PropertyDescriptor[] propertyDescriptors = new PropertyDescriptor[propDescCollection.Count];
				propDescCollection.CopyTo( propertyDescriptors, 0 );
				// only sort if the collection's count is greater than 1
				if (propDescCollection.Count > 1)
					TypeDescriptor.SortDescriptorArray( propertyDescriptors );
				// for each of the properties we need to determine if this property is a collection
				// because if it is then we need to enumerate that collection and add a node for
				// each item within the collection.
				foreach ( PropertyDescriptor descriptor in propertyDescriptors )
				{
					// Declared outside the try so the catch can remove a partly built node
					// together with its subtree.
					TreeNode node = null;
					try
					{
						// The declared type is checked first, so properties of excluded types are
						// never read.
						if (!IsUsableType(descriptor.PropertyType))
							continue;

						object value = descriptor.GetValue(obj);
						object underlyingValue = GetUnderlyingObject(value);

						if (null == underlyingValue
							|| (underlyingValue is System.Collections.ICollection &&
							0 == ((System.Collections.ICollection)underlyingValue).Count))
							continue;

						// BR12607
						// Also check to see if the value object being wrapped by a type descriptor because
						// if it is, then use the underlying value's type instead of the value's type to
						// decide whether the type is usable or not.
						// 
						string subClassName = TypeDescriptor.GetClassName(underlyingValue);
						// When a type descriptor reports another class name, that type decides. If
						// it cannot be resolved the property is kept, and the value-type check
						// below is skipped.
						if (!string.IsNullOrEmpty(subClassName) && subClassName != underlyingValue.GetType().FullName)
						{
							Type objType = Type.GetType(subClassName);
							if (null != objType && !IsUsableType(objType))
								continue;
						}
						else
						{
							// BR06013 - value types are not added to the tree.
							if (underlyingValue.GetType().IsValueType)
								continue;
						}

						// Create a node for the property of the object.
						node = new TreeNode( descriptor.DisplayName );
						nodes.Add( node );
						node.Tag = value;

						// If there is a type converter for the value of this property, recursively fill in
						// the next level.
						TypeConverter valuePropConverter = descriptor.Converter;
						if (valuePropConverter == null)
							valuePropConverter = TypeDescriptor.GetConverter(value);

						// A converter without property support marks the value as a collection:
						// its items, not its properties, become child nodes.
						if (valuePropConverter == null ||
							valuePropConverter.GetPropertiesSupported())
						{
							// Stops at an object already shown by an ancestor node. Adapters
							// compare by their wrapped object, so wrapping does not hide the
							// cycle.
							if (!IsRecursive(node, value))
								this.AddPropertiesToTree(node.Nodes, value, valuePropConverter);
						}
						else
						{
							// The adapter does not implement IEnumerable, so the wrapped object is
							// used for enumeration and for the "All" lookup.
							value = GetUnderlyingObject(value);

							System.Collections.IEnumerable items = value as System.Collections.IEnumerable;
							if (null == items)
							{
								// Fallback for objects that are not enumerable themselves but
								// expose their items through a property named "All".
								PropertyDescriptor allProperty = TypeDescriptor.GetProperties(value)["All"];
								if (null != allProperty)
								{
									object allPropertyValue = allProperty.GetValue(value);
									items = allPropertyValue as System.Collections.IEnumerable;
									// Only an ICollection can be seen to be empty here; any other
									// empty enumerable loses its node after the loop below.
									if (items is System.Collections.ICollection && ((System.Collections.ICollection)items).Count == 0)
									{
										// The property returned an empty collection so
										// this node is pointless.
										//
										nodes.Remove(node);
										continue;
									}
								}
							}

							if (null != items)
							{
								// Counts only the items given a node, so skipped null or unusable
								// items leave no gap. The number is a position among the shown
								// items, not the collection index.
								int idx = 0;
								foreach (object item in items)
								{
									if (null != item && IsUsableType(item.GetType()))
									{
										string itemName = idx.ToString();

										// Display the items in a [IDX] - [ToString()] format.
										//
										StringBuilder sb = new StringBuilder(3);
										sb.Append(itemName);

										string toStrRepresentation = item.ToString();

										TypeConverter itemConv = TypeDescriptor.GetConverter(item);

										if (null != itemConv && itemConv.CanConvertTo(typeof(string)))
										{
											try
											{
												toStrRepresentation = itemConv.ConvertToString(item);
											}
											catch { }
										}

										// The text is appended only when it adds something. For
										// example, item 0 showing "Button1" becomes "0 - Button1",
										// while an empty text leaves just "0".
										if ( toStrRepresentation.Length > 0 && toStrRepresentation != itemName )
										{
											sb.Append(" - ");
											sb.Append(toStrRepresentation);
										}

										TreeNode newSubNode = new TreeNode(sb.ToString());
										object itemTag = item;
										// In modified-only mode each item is wrapped, so its
										// subtree and its grid view also show only modified
										// properties.
										if (toolBarButtonDirty.Checked)
											itemTag = new DirtyObjectTypeDescriptorAdapter(itemTag);

										newSubNode.Tag = itemTag;

										node.Nodes.Add(newSubNode);

										if (!IsRecursive(newSubNode, itemTag))
											this.AddPropertiesToTree(newSubNode.Nodes, itemTag, null);
										
										idx++;
									}
								}

								// a collection may be empty so remove the node if it contains no child
								if (node.Nodes.Count == 0)
									node.Remove();
							}
						}
					}
					catch ( Exception )
					{
						// Remove an empty parent node
						if (node != null)
							node.Remove();
					}
				}
			}
		}

		// Determines whether properties of the given type are browsed in the tree.
		private static bool IsUsableType(Type propType)
		{
			// Restrict the scenario to class types - to eliminate value types (i.e. primitive, enum).
			if ((!propType.IsClass) || propType.IsValueType)
				return false;

			// Components (which includes controls) should be excluded from this property browsing
			// because some of them can choke.
			// 
			if (propType.IsSubclassOf(typeof(Component)))
			{
				// However exclude WebControl style which we want to display when 
				// expanding a web appearance.
				if ( ! IsTypeOf( "System.Web.UI.WebControls.Style", propType ) )
					return false;
			}

			// exclude any properties that are recognized as being displayed by some other means.
			if (propType == typeof(string) ||
				propType == typeof(System.Windows.Forms.ControlBindingsCollection) ||
				propType == typeof(System.Drawing.Image) ||
				propType == typeof(System.Drawing.Bitmap) ||
				propType == typeof(System.Drawing.Icon) ||
				propType == typeof(System.Windows.Forms.Cursor) ||
				propType == typeof(object) || // BR12527 - Exclude object type also because we know we can't do anything with it.
				// BR17072 - Exclude type properties.
				propType == typeof(Type) ||
				// Font property already recognized by the designer.
				propType == typeof(System.Drawing.Font))
				return false;

			// Special handling
			string fullName = propType.FullName;
			// Excluded by full name, so these types need not be referenced or loadable here.
			if (fullName == "Infragistics.Win.ImageBackgroundStretchMargins" ||
				fullName == "Infragistics.Win.FontData" ||
				fullName == "Microsoft.VisualStudio.Configuration.ComponentSettings" ||
				fullName == "Microsoft.VisualStudio.Windows.Forms.ConfigBindings" )
				return false;

			// Matched on the generic definition, so every type argument is excluded alike.
			if (propType.IsGenericType)
			{
				Type genericDef = propType.GetGenericTypeDefinition();
				fullName = genericDef.FullName;

				// Special handling.
				if (fullName == "Microsoft.DotNet.DesignTools.Client.Proxies.EnumProxy`1")
					return false;
			}

			return true;
		}

		/// <summary>
		/// Walks the base types comparing full names, so the check needs no reference to the named
		/// type.
		/// </summary>
		private static bool IsTypeOf(string fullTypeName, Type type)
		{
			if ( fullTypeName == type.FullName ) 
				return true;
			if ( type.BaseType == null )
				return false;
			return IsTypeOf(fullTypeName,type.BaseType);
		}


		// Determines whether the node has a suspected infinite loop of nodes.
		private static bool IsRecursive( TreeNode node, object objValue )
		{
			if ( node == null )
				return false;

			// return true if value is null
			if ( objValue == null )
				return true;
			
			TreeNode parentNode = node.Parent;
			
			while ( parentNode != null )
			{
				// Ancestor tags are never null: nodes are only made for non-null values, and the
				// root node only for a non-null object.
				if ( parentNode.Tag.Equals(objValue) )
					return true;
				parentNode = parentNode.Parent;
			}

			return false;
		}

		private void treeViewObjects_AfterSelect( object sender, TreeViewEventArgs e )
		{
			object obj = e.Node.Tag;
			
			object underlyingObject = GetUnderlyingObject(obj);

			if ( underlyingObject != null )
			{
				if ( underlyingObject is IEnumerable )
				{
					//assume its a collection because we cannot enumerate it
					if ( TypeDescriptor.GetConverter( underlyingObject ) == null ||
						TypeDescriptor.GetConverter( underlyingObject ).GetPropertiesSupported() == false )
						underlyingObject = null;
				}
			}

			// TFS30719
			// Always call the propertygrid's SelectedObject setter because if the tree is passed
			// the actual object and the property grid's SelectedObject is also the same exact object,
			// then the property grid will ignore the setting and won't refresh the view.
			// 
			{
				// try to set the SelectedObject in the PropertyGrid
				// if any exceptions get thrown then set the SelectedObject to null
				try
				{
					this.propertyGridObject.SelectedObject = obj;
				}
				catch ( Exception )
				{
					// An object the grid cannot show leaves it empty.
					this.propertyGridObject.SelectedObject = null;
				}
			}
		}

		void  buttonCloseObjects_Click( object sender, EventArgs e )
		{
			this.panelObjects.Visible = false;
			this.splitterVert.Visible = false;
			// Unchecks the Objects button so its next click shows the panel again.
			this.toolBarButtonObject.Checked = false;
		}		

		void  toolBarMain_ButtonClick( object sender, ToolStripItemClickedEventArgs e )
		{
			if  (e.ClickedItem == this.toolBarButtonObject)
			{
				// Checked is flipped here because CheckOnClick is off; the tree panel and splitter
				// follow it.
				bool buttonIsPressed = this.toolBarButtonObject.Checked = ! this.toolBarButtonObject.Checked;
				//  Make sure the splitter and treeView are showing.
				this.panelObjects.Visible = buttonIsPressed;
				this.splitterVert.Visible = buttonIsPressed;

				// Need to keep the toolbar at the top since the splitter can mess with the
				// dock order on the form.
				this.toolBarMain.SendToBack();

				// A shown tree puts the selected node's object in the grid; a hidden one puts the
				// base object there.
				if ( buttonIsPressed )
				{
					// refresh the selected object pane
					if ( this.treeViewObjects.SelectedNode != null )
						this.propertyGridObject.SelectedObject = this.treeViewObjects.SelectedNode.Tag;
					else
						this.propertyGridObject.SelectedObject = null;
				}
				else
				{
					// hide the tree - since it is not needed
					this.propertyGridObject.SelectedObject = this.baseObject;
				}
			}
			else if ( e.ClickedItem == this.toolBarButtonRefresh )
				this.InitializeProperties( this.baseObject );
			// BR17073
			// 
			else if ( this.toolBarButtonDirty == e.ClickedItem )
			{
				toolBarButtonDirty.Checked = ! toolBarButtonDirty.Checked;
				
				// Taken before the rebuild clears the nodes; the rebuilt tree is then searched by
				// the same node texts.
				string[] currentNodePath = this.GetCurrentNodePath( );

				bool showingModifiedPropsOnly = this.toolBarButtonDirty.Checked;

				object objectSelectedCurrently = this.propertyGridObject.SelectedObject;
				object underlyingSelectedObj = GetUnderlyingObject( objectSelectedCurrently );

				object obj = GetUnderlyingObject( this.baseObject );

				// Both objects were unwrapped above, so toggling never nests one adapter in
				// another, and turning the mode off hands back the plain objects.
				object newSelectedObject = showingModifiedPropsOnly 
					? new DirtyObjectTypeDescriptorAdapter( underlyingSelectedObj ) : underlyingSelectedObj;
				object newBaseObject = showingModifiedPropsOnly
					? new DirtyObjectTypeDescriptorAdapter( obj ) : obj;
				
				this.treeViewObjects.BeginUpdate();
                try
                {
					this.propertyGridObject.SelectedObject = newSelectedObject;
					this.InitializeProperties( newBaseObject );

					this.SelectClosestNodeFromPath( currentNodePath );
				}
				finally
				{
					this.treeViewObjects.EndUpdate();
				}
			}
		}

		// BR12527
		// When changing the showing modified states, attempt to reselect the same node
		// that was previously selected.
		// 
		private string[] GetCurrentNodePath() 
		{
			// Returns the texts from the root down to the selected node, or an empty array when
			// nothing is selected.
			TreeNode node = this.treeViewObjects.SelectedNode;
			TreeNode temp = node;
			int depth = 0;
			while ( null != temp ) 
			{
				depth++;
				temp = temp.Parent;
			}

			string[] nodeTexts = new string[ depth ];
			for ( int i = depth - 1; i >= 0; i-- ) 
			{
				nodeTexts[ i ] = node.Text;
				node = node.Parent;
			}

			return nodeTexts;
		}

		/// <summary>
		/// At each level the first node with the same text is taken; the walk stops at the first
		/// miss and the deepest match is selected. Example: for Grid &gt; Items &gt; "3 - X" where
		/// "3 - X" is gone, Items is selected.
		/// </summary>
		private void SelectClosestNodeFromPath( string[] nodeTexts )
		{
			if ( null == nodeTexts || 0 == nodeTexts.Length )
				return;

			TreeNodeCollection nodes = this.treeViewObjects.Nodes;
			TreeNode lastFoundNode = null;

			for ( int i = 0; i < nodeTexts.Length; i++ ) 
			{
				string nodeTxt = nodeTexts[i];
				TreeNode nodeFoundToMatchNodeTxt = null;

				foreach ( TreeNode node in nodes )
				{
					if ( node.Text == nodeTxt ) 
					{
						nodeFoundToMatchNodeTxt = node;
						break;
					}
				}

				if ( null == nodeFoundToMatchNodeTxt )
					break;

				lastFoundNode = nodeFoundToMatchNodeTxt;
				nodes = nodeFoundToMatchNodeTxt.Nodes;
			}

			if ( null != lastFoundNode )
			{
				lastFoundNode.EnsureVisible( );
				lastFoundNode.TreeView.SelectedNode = lastFoundNode;
			}
		}

		/// <summary>
		/// Only this page's adapter is unwrapped; null and other objects come back unchanged.
		/// </summary>
		private static object GetUnderlyingObject(object obj)
		{
			if (obj is DirtyObjectTypeDescriptorAdapter)
				return ((DirtyObjectTypeDescriptorAdapter)obj).Component;

			return obj;
		}
		
		/// <summary>
		/// obj must not be null.
		/// </summary>
		private static Type GetUnderlyingType(object obj)
		{
			if (obj is DirtyObjectTypeDescriptorAdapter)
				return ((DirtyObjectTypeDescriptorAdapter)obj).Component.GetType();

			return obj.GetType();
		}

		#region UltraPropertyPageBase Overrides

		public override void ApplyChanges()
		{
			// Edits reach the object through the grid as they are made, so nothing else is written
			// here.
			this.Clean();
		}

		public override void InitializeControl( object baseObject )
		{
			// The grid gets null when the object is not an IComponent.
			this.propertyGridObject.Initialize( baseObject as IComponent );
			this.propertyGridObject.SelectedObject = baseObject;
			// Removed before adding, so repeated initialization leaves a single handler.
			this.propertyGridObject.PropertyValueChanged -= new PropertyValueChangedEventHandler( this.propertyGridObject_PropertyValueChanged );
			this.propertyGridObject.PropertyValueChanged += new PropertyValueChangedEventHandler( this.propertyGridObject_PropertyValueChanged );
			// BR17073
			// When the same object is initialized again, keep the selected node.
			// 
			string[] currentNodePath = null;
			
			// In modified-only mode this.baseObject is an adapter, and an adapter equals only
			// another adapter of the same object. The new object is therefore wrapped the same way
			// before the comparison.
			object newObject = toolBarButtonDirty.Checked ? new DirtyObjectTypeDescriptorAdapter(baseObject) : baseObject;
			bool keepsSelection = object.Equals(this.baseObject, newObject);
			if (keepsSelection)
				currentNodePath = GetCurrentNodePath();

			this.treeViewObjects.BeginUpdate();
			try
			{
				this.InitializeProperties(baseObject);
			}
			finally
			{
				// Runs in finally so the earlier node is reselected even when building the tree
				// fails.
				if (keepsSelection)
					this.SelectClosestNodeFromPath(currentNodePath);

				this.treeViewObjects.EndUpdate();
			}
		}

		#region SaveSettingsToRegistry
		private void SaveSettingsToRegistry()
		{
			RegistryKey settingsKey = null;
			try
			{

				// CreateSubKey creates the key when missing. The key is closed in finally, and
				// exceptions go to the caller.
				settingsKey = Registry.CurrentUser.CreateSubKey(REG_KEY);

				if (settingsKey != null)
				{
					settingsKey.SetValue("SplitPosition", this.splitterVert.SplitPosition);
					// Stored as invariant "True"/"False" text, which GetBoolRegValue converts
					// back.
					settingsKey.SetValue("ObjectTree", this.toolBarButtonObject.Checked.ToString(CultureInfo.InvariantCulture));
					settingsKey.SetValue("ShowToolbar", this.menuItemShowToolBar.Checked);
					settingsKey.SetValue("ShowDescription", this.menuItemShowDescription.Checked);
				}

			}
			finally
			{
				if (settingsKey != null)
					settingsKey.Close();
			}
		}
		#endregion SaveSettingsToRegistry

		/// <summary>
		/// A missing value is read as the default's invariant text, so it goes through the same
		/// conversion as a stored one.
		/// </summary>
		private static bool GetBoolRegValue(RegistryKey key, string name, bool defaultValue)
		{
			// BR10466
			// Use the ConvertValue method to avoid any additional overhead
			//
			return (bool)Infragistics.Shared.Serialization.Utils.ConvertValue(key.GetValue(name, defaultValue.ToString(CultureInfo.InvariantCulture)), typeof(bool), defaultValue);
		}

		#region ApplySettingsFromRegistry
		private void ApplySettingsFromRegistry()
		{
			RegistryKey settingsKey = null;
			try
			{

				// A missing key gives null, leaving the designer defaults: tree shown, toolbar
				// shown, description hidden.
				settingsKey = Registry.CurrentUser.OpenSubKey(REG_KEY);

				if (settingsKey != null)
				{
					// A missing value keeps the current split position.
					int position = Convert.ToInt32(settingsKey.GetValue("SplitPosition", this.splitterVert.SplitPosition));
					this.splitterVert.SplitPosition = position;

					// Defaults to false, so a key without this value hides the tree.
					bool tree = GetBoolRegValue(settingsKey,  "ObjectTree" , false);
					// If the tree should not be visible, then handle it here.
					// This will stop the Tree from flashing when the page loads for the first time.
					if (!tree)
					{
						this.panelObjects.Visible = false;
						this.splitterVert.Visible = false;
						this.toolBarButtonObject.Checked = false;

						// Need to keep the toolbar at the top since the splitter can mess with the
						// dock order on the form.
						this.toolBarMain.SendToBack();
					}

					bool toolBar = GetBoolRegValue(settingsKey,  "ShowToolbar" , true);
					bool description = GetBoolRegValue(settingsKey,  "ShowDescription" , false);
					// Chained assignment keeps the menu checks in step with the grid.
					this.propertyGridObject.HelpVisible = this.menuItemShowDescription.Checked = description;
					this.propertyGridObject.ToolbarVisible = this.menuItemShowToolBar.Checked = toolBar;
				}

			}
			finally
			{
				if (settingsKey != null)
					settingsKey.Close();
			}
		}
		#endregion ApplySettingsFromRegistry

		protected internal override void SaveState()
		{
			this.SaveSettingsToRegistry();
		}
		#endregion UltraPropertyPageBase Overrides

		#region Event Handlers

		private void propertyGridObject_PropertyValueChanged( object sender,
				System.Windows.Forms.PropertyValueChangedEventArgs e)
		{
			this.Dirty();
		}

		#endregion Event Handlers

		// Refreshes all of the properties in the tree.
		public void RefreshProperties( )
		{
			// Cleared first so the grid reloads even when baseObject is the instance it already
			// shows.
			this.propertyGridObject.SelectedObject = null;
			if (this.baseObject != null)
			{
				this.InitializeProperties( this.baseObject );
				// Set after the rebuild so the grid ends on the base object, whatever node the
				// tree selected.
				this.propertyGridObject.SelectedObject = this.baseObject;
			}
			else
				this.treeViewObjects.Nodes.Clear();
		}

		// Gets or sets the visibility of the toolbar and the description pane of the
		// property grid, keeping the context menu items in sync.
		public bool PropertyGridToolbarVisible
		{
			get { return this.propertyGridObject.ToolbarVisible; }
			set { this.propertyGridObject.ToolbarVisible = this.menuItemShowToolBar.Checked = value; }
		}
		public bool PropertyGridHelpVisible
		{
			get { return this.propertyGridObject.HelpVisible; }
			set{ this.propertyGridObject.HelpVisible = this.menuItemShowDescription.Checked = value; }
		}
    }

    #endregion UltraObjectPropertiesPage Class
}
