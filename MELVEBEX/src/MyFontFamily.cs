/*
 * Wraps a WPF FontFamily with a display name, a preference rank and the set of styles its
 * typefaces offer, and builds one shared, sorted list of the installed system fonts. The first
 * read of NormalFontFamilies enumerates Fonts.SystemFontFamilies, skips families with no names or
 * no typeface, and fills both that list and an upper-cased name dictionary. GetMyFontFamily and
 * Default both read that property first, so the dictionary exists before it is used. Sorting goes
 * through CompareTo: first by favorite rank, then by display name ignoring case. The display name
 * comes from GetBestSource, which prefers the installed UI culture's name, then en-us, then the
 * family's Source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Markup;

namespace MELVEBEX
{
	public class MyFontFamily : IComparable<MyFontFamily>, IComparable
	{
		#region 属性

		public FontFamily FontFamily { get; protected set; }
		public FamilyFavoriteType FavoriteType { get; protected set; }
		public string Source { get; protected set; }
		public FontStyle Style { get; protected set; }
		public SupportedStyle SupportedStyle { get; protected set; }

		public static ArrayList NormalFontFamilies
		{
			get
			{
				if (normalFontFamilies == null)
				{
					normalFontFamilies = new ArrayList();
					dicMyFontFamilies = new Dictionary<string, MyFontFamily>();
					foreach (FontFamily ff in Fonts.SystemFontFamilies)
					{
						// An exception while reading one family skips only that family; the rest
						// of the enumeration continues.
						try
						{
							if (ff.FamilyNames == null || ff.FamilyNames.Count <= 0) continue;

							FamilyTypeface ftf = FirstTypeface(ff);
							if (ftf == null) continue;

							// The style passed in is the typeface FirstTypeface picked, so Style
							// reflects Normal, then Italic, then any style.
							MyFontFamily myFontFamily = new MyFontFamily(ff, ftf.Style);
							normalFontFamilies.Add(myFontFamily);
							foreach (string text in ff.FamilyNames.Values)
							{
								// Every localized name of the family becomes a key; if two
								// families share a name, the one enumerated later wins.
								dicMyFontFamilies[text.ToUpper()] = myFontFamily;
							}
						}
						catch (Exception)
						{
						}
					}
					// Sorts through IComparable, so favorite-ranked families come before the rest.
					normalFontFamilies.Sort();
				}
				return normalFontFamilies;
			}
		}

		public static MyFontFamily Default
		{
			get
			{
				if (defaultFontFamily == null)
				{
					ArrayList list = NormalFontFamilies;
					if (list != null && list.Count > 0)
					{
						// The first entry after sorting; stays null if no family could be loaded.
						defaultFontFamily = list[0] as MyFontFamily;
					}
				}
				return defaultFontFamily;
			}
		}
		public static MyFontFamily GetMyFontFamily(string fontName)
		{
			// Read only to make sure dicMyFontFamilies has been built; fontName must not be null,
			// since it is upper-cased before the lookup.
			ArrayList af = NormalFontFamilies;
			fontName = fontName.ToUpper();
			if (!dicMyFontFamilies.ContainsKey(fontName)) return null;
			return dicMyFontFamilies[fontName];
		}

		/// <summary>
		/// 是否支持style的特定样式
		/// </summary>
		/// <param name="ff"></param>
		/// <param name="style"></param>
		/// <returns></returns>
		public static bool IsStyleAvailable(FontFamily ff, FontStyle style)
		{
			// Needs an exact style match; a family with only Oblique typefaces returns false for
			// Italic.
			foreach (FamilyTypeface ftf in ff.FamilyTypefaces)
			{
				if (ftf.Style == style)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 获取某个字体中使用的第一个typeface
		/// 先查找样式正常的，否则查找样式斜体，否则最后任意返回一个继体样式。
		/// 如果出错返回null
		/// </summary>
		/// <param name="ff"></param>
		/// <returns></returns>
		public static FamilyTypeface FirstTypeface(FontFamily ff)
		{
			foreach (FamilyTypeface ftf in ff.FamilyTypefaces)
			{
				if (ftf.Style == FontStyles.Normal)
				{
					return ftf;
				}
			}
			foreach (FamilyTypeface ftf in ff.FamilyTypefaces)
			{
				if (ftf.Style == FontStyles.Italic)
				{
					return ftf;
				}
			}
			// Last fallback: returns the first typeface of whatever style, or falls through to
			// null when the family has none.
			foreach (FamilyTypeface ftf in ff.FamilyTypefaces)
			{
				return ftf;
			}
			return null;
		}
		#endregion

		#region 私有变量

		protected static ArrayList normalFontFamilies = null;
		protected static Dictionary<string, MyFontFamily> dicMyFontFamilies = null;
		protected static MyFontFamily defaultFontFamily;
		#endregion

		#region 静态构造函数
		static MyFontFamily()
		{
			// The static constructor runs before any static member is used, so both languages are
			// set before GetBestSource reads them.
			LanguageUS = XmlLanguage.GetLanguage("en-us");
			LanguageCurr = XmlLanguage.GetLanguage(CultureInfo.InstalledUICulture.Name);
		}

		public static XmlLanguage LanguageUS { get; protected set; }
		public static XmlLanguage LanguageCurr { get; protected set; }
		#endregion

		#region 构造函数

		public MyFontFamily(FontFamily ff)
		{
			FontFamily = ff;

			bool isCurr = false;
			Source = GetBestSource(ff, out isCurr);
			FavoriteType = GetFavoriteType(Source, isCurr);
			SupportedStyle = GetSupportedStyle(ff);

			// Tests the flags in order, so a family with both Normal and Italic gets Normal; with
			// none of the three, Style keeps its default value.
			if ((SupportedStyle & SupportedStyle.Normal) != 0) Style = FontStyles.Normal;
			else if ((SupportedStyle & SupportedStyle.Italic) != 0) Style = FontStyles.Italic;
			else if ((SupportedStyle & SupportedStyle.Oblique) != 0) Style = FontStyles.Oblique;
		}

		public MyFontFamily(FontFamily ff, FontStyle style)
		{
			FontFamily = ff;

			bool isCurr = false;
			Source = GetBestSource(ff, out isCurr);
			FavoriteType = GetFavoriteType(Source, isCurr);
			SupportedStyle = GetSupportedStyle(ff);

			// 强制指定
			Style = style;
		}

		protected static string GetBestSource(FontFamily ff, out bool isCurr)
		{
			isCurr = false;
			// Only families with more than one localized name are checked; a single-name family
			// always uses ff.Source. For example, with names for en-us and zh-cn and a zh-CN UI
			// culture, the zh-cn name is returned and isCurr is true.
			if (ff.FamilyNames != null && ff.FamilyNames.Count > 1)
			{
				if (ff.FamilyNames.ContainsKey(LanguageCurr))
				{
					isCurr = true;
					return ff.FamilyNames[LanguageCurr];
				}
				else if (ff.FamilyNames.ContainsKey(LanguageUS))
				{
					return ff.FamilyNames[LanguageUS];
				}
			}
			return ff.Source;
		}

		protected static FamilyFavoriteType GetFavoriteType(string source, bool isCurr)
		{
			if (source.Equals("黑体", StringComparison.OrdinalIgnoreCase)) return FamilyFavoriteType.Favorite1;
			if (source.Equals("宋体", StringComparison.OrdinalIgnoreCase) || source.Equals("新宋体", StringComparison.OrdinalIgnoreCase)) return FamilyFavoriteType.Favorite2;
			if (source.Equals("Microsoft YaHei", StringComparison.OrdinalIgnoreCase) || source.Equals("微软雅黑", StringComparison.OrdinalIgnoreCase)) return FamilyFavoriteType.Favorite3;
			if (source.Equals("仿宋", StringComparison.OrdinalIgnoreCase)
				|| source.Equals("楷体", StringComparison.OrdinalIgnoreCase)
				|| source.Equals("幼圆", StringComparison.OrdinalIgnoreCase)
				|| source.Equals("隶书", StringComparison.OrdinalIgnoreCase)) return FamilyFavoriteType.Favorite4;
			// Names not listed above get CurrentCulture only when the name came from the UI
			// culture's entry.
			return isCurr ? FamilyFavoriteType.CurrentCulture : FamilyFavoriteType.Default;
		}

		protected static SupportedStyle GetSupportedStyle(FontFamily ff)
		{
			SupportedStyle ss = SupportedStyle.None;
			foreach (FamilyTypeface ftf in ff.FamilyTypefaces)
			{
				if (ftf.Style == FontStyles.Normal) ss |= SupportedStyle.Normal;
				else if (ftf.Style == FontStyles.Italic) ss |= SupportedStyle.Italic;
				else if (ftf.Style == FontStyles.Oblique) ss |= SupportedStyle.Oblique;
			}
			return ss;
		}

		#endregion

		#region IComparable接口

		public int CompareTo(MyFontFamily obj)
		{
			if (obj == null)
			{
				// Any instance sorts after null.
				return 1;
			}
			if (FavoriteType == obj.FavoriteType)
			{
				return string.Compare(Source, obj.Source, true);
			}
			
			// The ranks differ here, so the family whose FavoriteType has the smaller underlying
			// value sorts first.
			return FavoriteType <= obj.FavoriteType ? -1 : 1;
		}

		public int CompareTo(object obj)
		{
			// Any object that is not a MyFontFamily becomes null and is compared as null.
			return CompareTo(obj as MyFontFamily);
		}
		#endregion

	}
}
