/*
 * Maps bold, italic, underline and strikethrough flags onto a WPF Control's font weight and style.
 * Decorations are kept in the helper's own TextDecorations collection, not on the control.
 * Decoration setters first compare with the current state, add a new decoration when turning one
 * on, and remove the first match when turning one off, setting the collection to null once it is
 * empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace MELVEBEX.Objects
{
	public class FontStyleHelper : IFontStyle
	{
		protected Control mControl;
		public FontStyleHelper(Control control)
		{
			mControl = control;
		}

		#region IFontStyle Members
		public bool FontBold
		{
			// Any weight other than Normal reads as bold, while setting true writes UltraBlack.
			get { return (mControl.FontWeight != FontWeights.Normal); }
			set { mControl.FontWeight = (value ? FontWeights.UltraBlack : FontWeights.Normal); }
		}
        public bool FontItalic
        {
            get { return mControl.FontStyle != FontStyles.Normal; }
            set { mControl.FontStyle = (value ? FontStyles.Italic : FontStyles.Normal); }
        }

		public bool Underline
		{
			get { return HasTextDecoration(TextDecorationLocation.Underline); }
			set { SetTextDecoration(TextDecorationLocation.Underline, value); }
		}

		public bool Strikethrough
		{
			get { return HasTextDecoration(TextDecorationLocation.Strikethrough); }
			set { SetTextDecoration(TextDecorationLocation.Strikethrough, value); }
		}
		public TextDecorationCollection TextDecorations { get; set; }

		protected bool HasTextDecoration(TextDecorationLocation location)
		{
			if (TextDecorations == null || TextDecorations.Count <= 0)
				return false;
			foreach (TextDecoration td in TextDecorations)
			{
				if (td.Location == location)
					return true;
			}
			return false;
		}
		protected void SetTextDecoration(TextDecorationLocation location, bool has)
		{
			// Returning early on no change prevents duplicate entries when turning on, and means
			// TextDecorations is non-null in the removal branch.
			if (has == HasTextDecoration(location))
				return;
			if (has)
			{
				if (TextDecorations == null)
					TextDecorations = new TextDecorationCollection();
				TextDecoration td = new TextDecoration();
				td.Location = location;
				TextDecorations.Add(td);
			}
			else
			{
				// The loop breaks right after Remove, so enumeration never continues over the
				// changed collection.
				foreach (TextDecoration td in TextDecorations)
				{
					if (td.Location == location)
					{
						TextDecorations.Remove(td);
						if (TextDecorations.Count <= 0)
							TextDecorations = null;
						break;
					}
				}
			}
        }
        #endregion
    }
}
