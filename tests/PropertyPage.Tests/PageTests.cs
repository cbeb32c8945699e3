/*
 * Drives UltraObjectPropertiesPage inside a real form and checks its object tree, property grid,
 * toolbar, context menu and saved settings against a Machine whose properties each exercise one
 * rule. The page's private controls are reached by field name through reflection, and toolbar
 * clicks are simulated by raising mouse events on the ToolStrip, so renaming one of those fields
 * breaks these tests. Each test builds its own page on its own form, and the registry key the page
 * saves under is deleted before and after every test so settings from one test can't start the
 * next.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Shared;
using Microsoft.Win32;
using Xunit;
#endregion Using directives

// The pages share the registry and the X display: run one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PropertyPage.Tests
{
	#region Machine

	// The object that the tests show: each property is shaped for a rule of the tree.
	public class Machine : Component
	{
		/// <summary>
		/// Starts equal to Speed's DefaultValue of 5, so a fresh machine's Speed counts as
		/// unmodified; tests set it to 9 to make it modified and resettable.
		/// </summary>
		private int speed = 5;
		private int fuel = 1;
		private Engine engine = new Engine();
		/// <summary>
		/// Two parts give the Parts node the children "0 - Bolt" and "1 - Nut": the index, then
		/// each Part's ToString.
		/// </summary>
		private List<Part> parts = new List<Part> { new Part("Bolt"), new Part("Nut") };

		[DefaultValue(5)]
		public int Speed { get { return this.speed; } set { this.speed = value; } }

		// Its reset throws, wrapped by the reflection that calls ResetFuel.
		public int Fuel
		{
			get { return this.fuel; }
			// Rejecting negatives is what makes ResetFuel fail, producing the message the reset
			// test reads from the error box.
			set { if (value < 0) throw new ArgumentException("Fuel can't be negative"); this.fuel = value; }
		}
		/// <summary>
		/// PropertyDescriptor finds a private ResetX method by name and uses it as the property's
		/// reset, so Reset is offered for Fuel even without a DefaultValue.
		/// </summary>
		private void ResetFuel() { this.Fuel = -1; }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Engine Engine { get { return this.engine; } }

		public List<Part> Parts { get { return this.parts; } }

		// None of these gets a node.
		public List<Part> Spares { get { return new List<Part>(); } }
		public string Label { get; set; }
		/// <summary>
		/// A Point with no DefaultValue and no reset method, used to check that Reset is disabled.
		/// </summary>
		public Point Location { get; set; }
		public Font Font { get { return SystemFonts.DefaultFont; } }
		public BackgroundWorker Worker { get { return new BackgroundWorker(); } }
		public Type Kind { get { return typeof(Machine); } }
	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Engine
	{
		private Gear gear = new Gear();

		/// <summary>
		/// With a default of 0, a Power of 3 counts as modified in the Modified Only test, and a
		/// reset returns it to 0.
		/// </summary>
		[DefaultValue(0)]
		public int Power { get; set; }

		// Modified when Power is.
		[SurrogatePropertySerializer("Power")]
		public Gear Gear { get { return this.gear; } }

		// A value already above it in its branch.
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Engine Self { get { return this; } }
	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Gear
	{
		public int Ratio { get; set; }
	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Part
	{
		public Part(string name) { this.Name = name; }
		public string Name { get; set; }
		/// <summary>
		/// Supplies the text after the index in a part's tree node.
		/// </summary>
		public override string ToString() { return this.Name; }
	}

	#endregion Machine

	public class PageTests : IDisposable
	{
		/// <summary>
		/// Must match the key the page saves its settings under, or SavedSettingsStartTheNextPage
		/// reads nothing.
		/// </summary>
		private const string REG_KEY = @"Software\Infragistics\Shared\CustomPropertyPage";
		/// <summary>
		/// xUnit creates a new instance for each test, so every test gets a fresh form.
		/// </summary>
		private Form form = new Form();

		// Each page starts with no saved settings.
		public PageTests()
		{
			// Passing false stops DeleteSubKeyTree from throwing when the key doesn't exist yet.
			Registry.CurrentUser.DeleteSubKeyTree(REG_KEY, false);
		}

		public void Dispose()
		{
			this.form.Dispose();
			Registry.CurrentUser.DeleteSubKeyTree(REG_KEY, false);
		}

		#region Helpers

		// Shows the page in a dialog, as the designer's property page dialog does.
		private UltraObjectPropertiesPage Show(UltraObjectPropertiesPage page)
		{
			page.Dock = DockStyle.Fill;
			this.form.Controls.Add(page);
			this.form.Show();
			// Pumps pending messages so the page's controls are created and laid out before the
			// test reads them.
			Application.DoEvents();
			return page;
		}

		private static T Get<T>(UltraObjectPropertiesPage page, string field)
		{
			// Reads a private instance field by name; a missing field fails with a
			// NullReferenceException, and a field of another type fails with an
			// InvalidCastException.
			return (T)typeof(UltraObjectPropertiesPage).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
		}

		private static string[] Texts(TreeNodeCollection nodes)
		{
			return nodes.Cast<TreeNode>().Select(node => node.Text).ToArray();
		}

		// The labels of the properties that the grid shows.
		private static string[] GridLabels(PropertyGrid grid)
		{
			// The selected item's parent holds it and its siblings, so this lists one level; when
			// the grid is sorted by category, that level is a single category.
			return grid.SelectedGridItem.Parent.GridItems.Cast<GridItem>().Select(item => item.Label).ToArray();
		}

		// Clicks a toolbar button as a mouse does: the ToolStrip raises ItemClicked, then
		// a CheckOnClick button toggles.
		private static void Click(UltraObjectPropertiesPage page, string button)
		{
			ToolStrip toolBar = Get<ToolStrip>(page, "toolBarMain");
			Rectangle bounds = Get<ToolStripItem>(page, button).Bounds;
			// Bounds are relative to the ToolStrip, so this is the button's centre in the strip's
			// own coordinates.
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0);
			// Raises the events in a mouse's order: move over the button, press, release.
			foreach (string method in new string[] { "OnMouseMove", "OnMouseDown", "OnMouseUp" })
				typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(toolBar, new object[] { e });
			Application.DoEvents();
		}

		// Finds the first control of the type among the control's descendants.
		private static T Find<T>(Control parent) where T : Control
		{
			foreach (Control child in parent.Controls)
			{
				// Depth-first: a child's whole subtree is searched before its next sibling.
				T found = child as T ?? Find<T>(child);
				if (found != null)
					return found;
			}
			return null;
		}

		#endregion Helpers

		[Fact]
		public void ShowsTheObjectsTree()
		{
			Machine machine = new Machine();
			UltraObjectPropertiesPage page = this.Show(new UltraObjectPropertiesPage(machine));
			TreeView tree = Get<TreeView>(page, "treeViewObjects");

			TreeNode root = tree.Nodes[0];
			Assert.Equal(new[] { "Machine" }, Texts(tree.Nodes));
			Assert.Equal(new[] { "Engine", "Parts" }, Texts(root.Nodes));
			Assert.Equal(new[] { "Gear", "Self" }, Texts(root.Nodes[0].Nodes));
			// Self returns the engine already above it, so its node gets no children and the tree
			// stops there.
			Assert.Empty(root.Nodes[0].Nodes[1].Nodes);
			Assert.Equal(new[] { "0 - Bolt", "1 - Nut" }, Texts(root.Nodes[1].Nodes));
			Assert.Same(root, tree.SelectedNode);
			Assert.True(root.IsExpanded);
			// The grid gets the machine itself, not an adapter around it.
			Assert.Same(machine, Get<PropertyGrid>(page, "propertyGridObject").SelectedObject);

			page.IncludeBaseObject = false;
			// Reinitializing with IncludeBaseObject off makes the machine's children the tree's
			// top nodes.
			page.InitializeControl(machine);
			Assert.Equal(new[] { "Engine", "Parts" }, Texts(tree.Nodes));
		}

		[Fact]
		public void SelectingANodeShowsItsObject()
		{
			Machine machine = new Machine();
			UltraObjectPropertiesPage page = this.Show(new UltraObjectPropertiesPage(machine));
			TreeView tree = Get<TreeView>(page, "treeViewObjects");

			// Machine, then Parts, then its second child "1 - Nut".
			tree.SelectedNode = tree.Nodes[0].Nodes[1].Nodes[1];
			Assert.Same(machine.Parts[1], Get<PropertyGrid>(page, "propertyGridObject").SelectedObject);
		}

		[Fact]
		public void EditingAValueModifiesThePage()
		{
			Machine machine = new Machine();
			UltraObjectPropertiesPage page = this.Show(new UltraObjectPropertiesPage(machine));
			PropertyGrid grid = Get<PropertyGrid>(page, "propertyGridObject");

			// Type into the grid's editor and press Enter.
			grid.SelectedGridItem.Parent.GridItems["Speed"].Select();
			// The first TextBox under the grid is the editor of the Speed item just selected.
			TextBox editor = Find<TextBox>(grid);
			editor.Text = "9";
			// ProcessDialogKey with Enter commits the typed text as a keypress would.
			typeof(Control).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { Keys.Enter });
			Assert.Equal(9, machine.Speed);
			Assert.True(page.IsDirty);

			// ApplyChanges clears IsDirty.
			page.ApplyChanges();
			Assert.False(page.IsDirty);
		}

		[Fact]
		public void ObjectsButtonAndCloseButtonHideAndShowTheTree()
		{
			Machine machine = new Machine();
			UltraObjectPropertiesPage page = this.Show(new UltraObjectPropertiesPage(machine));
			TreeView tree = Get<TreeView>(page, "treeViewObjects");
			PropertyGrid grid = Get<PropertyGrid>(page, "propertyGridObject");
			Panel pane = Get<Panel>(page, "panelObjects");
			Splitter splitter = Get<Splitter>(page, "splitterVert");
			ToolStripButton objects = Get<ToolStripButton>(page, "toolBarButtonObject");
			// Engine is selected first so the test can check that it is selected again when the
			// tree comes back.
			tree.SelectedNode = tree.Nodes[0].Nodes[0];

			Click(page, "toolBarButtonObject");
			Assert.False(pane.Visible || splitter.Visible || objects.Checked);
			// While the tree is hidden, the grid shows the base machine.
			Assert.Same(machine, grid.SelectedObject);

			Click(page, "toolBarButtonObject");
			Assert.True(pane.Visible && splitter.Visible && objects.Checked);
			Assert.Same(machine.Engine, grid.SelectedObject);

			// The close button can't take the focus, so PerformClick ignores it as .NET's does.
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Get<Button>(page, "buttonCloseObjects"), new object[] { EventArgs.Empty });
			Assert.False(pane.Visible || splitter.Visible || objects.Checked);
		}

		[Fact]
		public void RefreshRebuildsTheTree()
		{
			Machine machine = new Machine();
			UltraObjectPropertiesPage page = this.Show(new UltraObjectPropertiesPage(machine));

			// The added part isn't in the tree until the refresh.
			machine.Parts.Add(new Part("Washer"));
			Click(page, "toolBarButtonRefresh");
			TreeNode parts = Get<TreeView>(page, "treeViewObjects").Nodes[0].Nodes[1];
			Assert.Equal(new[] { "0 - Bolt", "1 - Nut", "2 - Washer" }, Texts(parts.Nodes));

			machine.Parts.Clear();
			page.RefreshProperties();
			// An emptied Parts list loses its node.
			Assert.Equal(new[] { "Engine" }, Texts(Get<TreeView>(page, "treeViewObjects").Nodes[0].Nodes));
		}

		[Fact]
		public void ModifiedOnlyShowsModifiedPropertiesAndKeepsTheSelection()
		{
			Machine machine = new Machine();
			// 3 differs from Power's default of 0; Speed stays at its default of 5 and so is
			// unmodified.
			machine.Engine.Power = 3;
			UltraObjectPropertiesPage page = this.Show(new UltraObjectPropertiesPage(machine));
			TreeView tree = Get<TreeView>(page, "treeViewObjects");
			PropertyGrid grid = Get<PropertyGrid>(page, "propertyGridObject");

			Click(page, "toolBarButtonDirty");
			Assert.True(Get<ToolStripButton>(page, "toolBarButtonDirty").Checked);
			// Only the Engine branch, which holds the modified Power, is left under the root.
			Assert.Equal(new[] { "Engine" }, Texts(tree.Nodes[0].Nodes));
			// Gear stays because its SurrogatePropertySerializer points at the modified Power.
			Assert.Equal(new[] { "Gear", "Self" }, Texts(tree.Nodes[0].Nodes[0].Nodes));
			Assert.DoesNotContain("Speed", GridLabels(grid));

			Click(page, "toolBarButtonDirty");
			Assert.Equal(new[] { "Engine", "Parts" }, Texts(tree.Nodes[0].Nodes));
			Assert.Contains("Speed", GridLabels(grid));

			tree.SelectedNode = tree.Nodes[0].Nodes[0];
			Click(page, "toolBarButtonDirty");
			// The selection is kept across the toggle, and the path is joined with a dot.
			Assert.Equal("Machine.Engine", tree.SelectedNode.FullPath);
			Assert.Equal(new[] { "Gear", "Power", "Self" }, GridLabels(grid));
		}

		[Fact]
		public void ResetIsOfferedForResettablePropertiesAndResetsThem()
		{
			Machine machine = new Machine();
			machine.Speed = 9;
			UltraObjectPropertiesPage page = this.Show(new UltraObjectPropertiesPage(machine));
			PropertyGrid grid = Get<PropertyGrid>(page, "propertyGridObject");
			ContextMenuStrip menu = Get<ContextMenuStrip>(page, "PropertyGridContextMenu");
			ToolStripMenuItem reset = Get<ToolStripMenuItem>(page, "menuItemReset");

			// Read an error's message box and close it from its own modal loop.
			string caption = null, message = null;
			// Timer ticks fire inside the message box's own modal loop, so this handler can read
			// and close the box while PerformClick is still blocked.
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				// ToArray copies the list first, since closing a box removes it from OpenForms.
				foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
				{
					caption = box.Text;
					message = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
					box.Close();
				}
			};
			timer.Start();

			grid.SelectedGridItem.Parent.GridItems["Location"].Select();
			menu.Show(grid, Point.Empty);
			// Location can't be reset, so the menu disables Reset.
			Assert.False(reset.Enabled);

			grid.SelectedGridItem.Parent.GridItems["Speed"].Select();
			menu.Show(grid, Point.Empty);
			// Speed is 9 against a default of 5, so Reset is enabled.
			Assert.True(reset.Enabled);
			reset.PerformClick();
			Assert.Equal(5, machine.Speed);
			Assert.True(page.IsDirty);

			// Sorted by category, a property's parent item is its category.
			machine.Speed = 9;
			grid.PropertySort = PropertySort.Categorized;
			// In categorized mode the selected item's parent is a category and its grandparent the
			// root; Speed sits under Misc.
			grid.SelectedGridItem.Parent.Parent.GridItems["Misc"].GridItems["Speed"].Select();
			menu.Show(grid, Point.Empty);
			reset.PerformClick();
			// The reset reaches the machine although the item's parent is a category.
			Assert.Equal(5, machine.Speed);

			// A reset that throws.
			grid.SelectedGridItem.Parent.GridItems["Fuel"].Select();
			menu.Show(grid, Point.Empty);
			reset.PerformClick();
			// Disposed before the asserts so that no later message box is closed.
			timer.Dispose();
			Assert.Equal("Property Value Error", caption);
			// Although the reset runs through reflection, the box shows the setter's own message.
			Assert.Equal("Fuel can't be negative", message);
		}

		[Fact]
		public void ToolbarAndDescriptionFollowTheMenuAndTheProperties()
		{
			UltraObjectPropertiesPage page = this.Show(new UltraObjectPropertiesPage(new Machine()));
			PropertyGrid grid = Get<PropertyGrid>(page, "propertyGridObject");
			ToolStripMenuItem showToolBar = Get<ToolStripMenuItem>(page, "menuItemShowToolBar");
			ToolStripMenuItem showDescription = Get<ToolStripMenuItem>(page, "menuItemShowDescription");

			showToolBar.PerformClick();
			showDescription.PerformClick();
			Assert.False(grid.ToolbarVisible || showToolBar.Checked || page.PropertyGridToolbarVisible);
			// One click each turns the grid's toolbar off and its description on, and the menu
			// checks follow.
			Assert.True(grid.HelpVisible && showDescription.Checked && page.PropertyGridHelpVisible);

			// Setting the properties directly also updates the grid and the menu checks.
			page.PropertyGridToolbarVisible = true;
			page.PropertyGridHelpVisible = false;
			Assert.True(grid.ToolbarVisible && showToolBar.Checked);
			Assert.False(grid.HelpVisible || showDescription.Checked);
		}

		[Fact]
		public void SavedSettingsStartTheNextPage()
		{
			UltraObjectPropertiesPage page = this.Show(new UltraObjectPropertiesPage(new Machine()));
			Get<Splitter>(page, "splitterVert").SplitPosition = 150;
			page.PropertyGridToolbarVisible = false;
			page.PropertyGridHelpVisible = true;
			page.SaveState();
			// Takes the first page off the form so only the next one is shown.
			this.form.Controls.Clear();

			page = this.Show(new UltraObjectPropertiesPage(new Machine()));
			// The next page starts from the settings saved to the registry.
			Assert.Equal(150, Get<Splitter>(page, "splitterVert").SplitPosition);
			Assert.False(page.PropertyGridToolbarVisible || Get<ToolStripMenuItem>(page, "menuItemShowToolBar").Checked);
			Assert.True(page.PropertyGridHelpVisible && Get<ToolStripMenuItem>(page, "menuItemShowDescription").Checked);
			// The tree pane was shown when saved, so the Objects button starts checked.
			Assert.True(Get<ToolStripButton>(page, "toolBarButtonObject").Checked);

			// Mono's Splitter has no position while the tree pane is hidden: hide it last.
			Click(page, "toolBarButtonObject");
			page.SaveState();
			// A page built without an object also reads the saved state, here with the tree pane
			// hidden.
			Assert.False(Get<ToolStripButton>(new UltraObjectPropertiesPage(), "toolBarButtonObject").Checked);
		}

		[Fact]
		public void TextsComeFromTheStringResources()
		{
			UltraObjectPropertiesPage page = new UltraObjectPropertiesPage();

			Assert.Equal(new[] { "Objects", "Refresh", "Modified Only" }, Get<ToolStrip>(page, "toolBarMain").Items.Cast<ToolStripItem>().Select(item => item.Text));
			// OfType skips any item in the menu that isn't a ToolStripMenuItem.
			Assert.Equal(new[] { "Reset", "Show ToolBar", "Show Description" }, Get<ContextMenuStrip>(page, "PropertyGridContextMenu").Items.OfType<ToolStripMenuItem>().Select(item => item.Text));
			Assert.Equal("Objects", Get<Label>(page, "labelObjects").Text);
		}
	}
}
