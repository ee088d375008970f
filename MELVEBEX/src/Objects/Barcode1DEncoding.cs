/*
 * The program's 1D barcode object: a Barcode1DControl whose text comes from the item's data, with
 * the readable text's font set from the ribbon and the bars placed by the horizontal content
 * alignment.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Milelix.Barcode1D.Encoding.Windows.WPF;

namespace MELVEBEX.Objects
{
	public class Barcode1DEncoding : Barcode1DControl, IItemContent, IPropertyChanged, IItemData, IObjectSize, IFontFamily, IFontSize, IHorizontalContentAlignment
	{
		private static ItemTypeDesc _itemTypeDesc = new ItemTypeDesc() { TypeName = Properties.Resources.Barcode1D, IconFile = @"Images\ObjectBarcode1D.png" };
		public ItemTypeDesc ItemTypeDesc
		{
			get { return Barcode1DEncoding._itemTypeDesc; }
		}

		public UcPropertyPage CreatePropertyPage()
		{
			return new UcPropBarcode1D(this);
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Description("对象数据。")]
		public DataProperty ItemData
		{
			get { return (DataProperty)GetValue(DataProperty.ItemDataProperty); }
			set
			{
				if (value == null)
					ClearValue(DataProperty.ItemDataProperty);
				else
					SetValue(DataProperty.ItemDataProperty, value);
			}
		}

		/// <summary>
		/// The least size draws each narrow bar one device pixel wide (barShownMinWidth, the bars
		/// at widths 1, 2, 3, 4 for Code128 and 1, 2 otherwise); a click proposes 0.25 mm
		/// narrow bars, rounded to whole pixels, 15 mm high with the readable text.
		/// </summary>
		public void CalcInitSize(ref Size minSize, ref Size preferSize)
		{
			if (!Valid) return;

			var helper = GetPixelAlignHelper();
			int modules = barShownMinWidth;
			minSize = new Size(helper.PixelToWidth(modules), MinBarHeight);
			int narrow = Math.Max(1, (int)Math.Round(0.25 / 25.4 * Resolution.Width));
			preferSize = new Size(helper.PixelToWidth(modules * narrow), 15 * 96 / 25.4);
		}

		/// <summary>
		/// When the new text's bars don't fit the width even at one pixel each, the least width is
		/// proposed.
		/// </summary>
		public void ApplyShownData(string shownData, ref Size? preferSize)
		{
			if (Text == shownData) return;

			Text = shownData;
			double minWidth = GetPixelAlignHelper().PixelToWidth(barShownMinWidth);
			if (Valid && ActualWidth < minWidth)
				preferSize = new Size(minWidth, ActualHeight);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public event PropertyChangedHandler PropertyChanged;

		/// <summary>
		/// Forwards every change except Text, which follows the item's data.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (PropertyChanged != null && !e.Property.Equals(TextProperty))
				PropertyChanged(this, e);
		}
	}
}
