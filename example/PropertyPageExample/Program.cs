/*
 * Runs one window that hosts an UltraObjectPropertiesPage showing a Gauge. Gauge offers a plain
 * int, a read-only nested settings object and a list of ranges, each marked with the DefaultValue,
 * serialization and TypeConverter attributes that property grids read. When the window closes,
 * edits are applied only if the page reports itself dirty, while state is saved every time.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Shared;
#endregion Using directives

namespace PropertyPageExample
{
	// Does the part of a designer's property page dialog: shows the page for an object,
	// applies the page's changes and saves its state when the dialog closes.
	internal static class Program
	{
		/// <summary>
		/// Windows Forms needs a single-threaded apartment for its UI thread.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();

			Form dialog = new Form();
			dialog.Text = "Gauge Properties";
			dialog.Size = new Size(640, 480);

			UltraObjectPropertiesPage page = new UltraObjectPropertiesPage(new Gauge());
			page.Dock = DockStyle.Fill;
			dialog.Controls.Add(page);

			// FormClosing fires before the page is disposed, so it can still apply and save here.
			dialog.FormClosing += delegate
			{
				if (page.IsDirty)
					page.ApplyChanges();
				page.SaveState();
			};

			Application.Run(dialog);
		}
	}

	#region Gauge

	// The object that the page shows: a component with a nested settings object,
	// a property with a default value and a collection of expandable items.
	public class Gauge : Component
	{
		private int maximum = 100;
		private GaugeSettings settings = new GaugeSettings();
		private List<GaugeRange> ranges = new List<GaugeRange>();

		public Gauge()
		{
			// The three ranges meet end to start and cover 0 to 100, matching Maximum's starting
			// value.
			this.ranges.Add(new GaugeRange(0, 60, Color.Green));
			this.ranges.Add(new GaugeRange(60, 85, Color.Orange));
			this.ranges.Add(new GaugeRange(85, 100, Color.Red));
		}

		/// <summary>
		/// Must equal the field's initial 100, or a designer would treat the untouched value as
		/// changed.
		/// </summary>
		[DefaultValue(100)]
		public int Maximum
		{
			get { return this.maximum; }
			set { this.maximum = value; }
		}

		/// <summary>
		/// With no setter, Content makes serializers write the object's own properties instead of
		/// replacing it.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public GaugeSettings Settings
		{
			get { return this.settings; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public List<GaugeRange> Ranges
		{
			get { return this.ranges; }
		}
	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class GaugeSettings
	{
		private string caption = string.Empty;
		private Color needleColor = Color.Black;

		[DefaultValue("")]
		public string Caption
		{
			get { return this.caption; }
			set { this.caption = value; }
		}

		/// <summary>
		/// The string is converted through Color's converter and matches the Color.Black
		/// initializer.
		/// </summary>
		[DefaultValue(typeof(Color), "Black")]
		public Color NeedleColor
		{
			get { return this.needleColor; }
			set { this.needleColor = value; }
		}
	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class GaugeRange
	{
		private int start;
		private int end;
		private Color color;

		public GaugeRange(int start, int end, Color color)
		{
			this.start = start;
			this.end = end;
			this.color = color;
		}

		public int Start
		{
			get { return this.start; }
			set { this.start = value; }
		}

		public int End
		{
			get { return this.end; }
			set { this.end = value; }
		}

		public Color Color
		{
			get { return this.color; }
			set { this.color = value; }
		}

		public override string ToString()
		{
			// Gives the collapsed label, e.g. "60 to 85" for the second range.
			return this.start + " to " + this.end;
		}
	}

	#endregion Gauge
}
