/*
 * Draws text as single lines, wrapping lines or vertical columns, and works out the font size and
 * element size that the text needs. GetDrawnTexts splits the text into lines, measures each
 * character as its own FormattedText and places it, then DrawnLines.Arrange stacks the lines. For
 * single-line and column modes, GetFontSize repeats that layout until the content height matches
 * the element height, and caches the result in _fontSize. OnRender, ApplyShownData, SetFontSize,
 * ChangePosition and OwnerCalcSize all use that same layout at the fitted size. Size changes,
 * redraws and the temporary ActualWidth/ActualHeight overrides clear the cache so the next call
 * fits the size again.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Milelix.PixelAlignControl;

namespace MELVEBEX.Objects
{
	public class FullTextBlock : PixelAlignControl, IItemContent, IPropertyChanged, IItemData, IFontFamily, IFontSize2, IFontStyle, IHorizontalContentAlignment, IVerticalContentAlignment, IOwnerCalcSize, IObjectSize
	{
		/// <summary>
		/// Static, so every instance returns the same type description.
		/// </summary>
		private static ItemTypeDesc _itemTypeDesc = new ItemTypeDesc() { TypeName = Properties.Resources.Text, IconFile = @"Images\ObjectText.png" };
		public ItemTypeDesc ItemTypeDesc
		{
			get { return FullTextBlock._itemTypeDesc; }
		}

		public UcPropertyPage CreatePropertyPage()
		{
			return new UcPropText(this);
		}

		/// <summary>
		/// Every layout-affecting property uses OnVisualValueChanged, and the setters below clear
		/// the local value when it equals these defaults.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(FullTextBlock), new UIPropertyMetadata("1234567890", OnVisualValueChanged));

		public static readonly DependencyProperty LineModeProperty = DependencyProperty.Register("LineMode", typeof(TextLineMode), typeof(FullTextBlock), new UIPropertyMetadata(TextLineMode.MultiLine, OnVisualValueChanged));

		public static readonly DependencyProperty WidthZoomProperty = DependencyProperty.Register("WidthZoom", typeof(double), typeof(FullTextBlock), new UIPropertyMetadata(1.0, OnVisualValueChanged));

		public static readonly DependencyProperty CharSpaceProperty = DependencyProperty.Register("CharSpace", typeof(double), typeof(FullTextBlock), new UIPropertyMetadata(0.0, OnVisualValueChanged));

		public static readonly DependencyProperty LineSpaceModeProperty = DependencyProperty.Register("LineSpaceMode", typeof(TextLineSpace), typeof(FullTextBlock), new UIPropertyMetadata(TextLineSpace.Single, OnVisualValueChanged));

		public static readonly DependencyProperty LineSpaceLengthProperty = DependencyProperty.Register("LineSpaceLength", typeof(double), typeof(FullTextBlock), new UIPropertyMetadata(0.0, OnVisualValueChanged));

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Description("对象数据。")]
		public DataProperty ItemData
		{
			get
			{
				return (DataProperty)GetValue(DataProperty.ItemDataProperty);
			}
			set
			{
				// Assigning null removes the local value instead of storing null.
				if (value == null)
				{
					ClearValue(DataProperty.ItemDataProperty);
				}
				else
				{
					SetValue(DataProperty.ItemDataProperty, value);
				}
			}
		}

		/// <summary>
		/// Measures the new text at the current fitted font size and reports its unscaled width
		/// times WidthZoom, with its height, as the preferred size. When the text is unchanged,
		/// preferSize is left as it is.
		/// </summary>
		public void ApplyShownData(string shownData, ref Size? preferSize)
		{
			if (Text == shownData)
			{
				return;
			}

			Text = shownData;
			DrawnLines lines = GetDrawnTexts(LineMode, GetFontSize());
			if (lines.Count > 0)
			{
				Rect drawnRect = lines.drawnRect;
				preferSize = new Size(drawnRect.Width * WidthZoom, drawnRect.Height);
			}
			if (preferSize != null)
			{
				// In wrapping mode or with horizontal Stretch, the text fills the element's width,
				// so only the height comes from the measured text.
				if (HorizontalContentAlignment == HorizontalAlignment.Stretch || LineMode == TextLineMode.MultiLine)
				{
					preferSize = new Size(ActualWidth, preferSize.Value.Height);
				}

				if (VerticalContentAlignment == VerticalAlignment.Stretch)
				{
					preferSize = new Size(preferSize.Value.Width, ActualHeight);
				}
			}
		}

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Common"), Description("文本内容。")]
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Common"), Description("文本行模式。")]
		public TextLineMode LineMode
		{
			get
			{
				// A stored Auto value reads back as SingleLine, so callers never see Auto.
				TextLineMode mode = (TextLineMode)GetValue(LineModeProperty);
				if (mode != TextLineMode.Auto)
				{
					return mode;
				}
				return TextLineMode.SingleLine;
			}
			set
			{
				if (value == TextLineMode.MultiLine)
				{
					ClearValue(LineModeProperty);
				}
				else
				{
					SetValue(LineModeProperty, value);
				}
			}
		}

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Common"), Description("文本宽度方向缩放倍数。")]
		public double WidthZoom
		{
			get { return (double)GetValue(WidthZoomProperty); }
			set
			{
				// The default 1.0 is stored as a cleared value, so only non-default zooms are kept
				// locally.
				if (MyLengthHelper.Equals(value, 1.0))
				{
					ClearValue(WidthZoomProperty);
				}
				else
				{
					SetValue(WidthZoomProperty, value);
				}
			}
		}

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Common"), Description("字符间距。")]
		public double CharSpace
		{
			get { return (double)GetValue(CharSpaceProperty); }
			set
			{
				if (MyLengthHelper.Equals(value, 0.0))
				{
					ClearValue(CharSpaceProperty);
				}
				else
				{
					SetValue(CharSpaceProperty, value);
				}
			}
		}

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Common"), Description("文本行间距模式。")]
		public TextLineSpace LineSpaceMode
		{
			get { return (TextLineSpace)GetValue(LineSpaceModeProperty); }
			set
			{
				if (value == TextLineSpace.Single)
				{
					ClearValue(LineSpaceModeProperty);
				}
				else
				{
					SetValue(LineSpaceModeProperty, value);
				}
			}
		}

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Common"), Description("文本行间距长度（行间距模式为自定义时有效）。")]
		public double LineSpaceLength
		{
			get { return (double)GetValue(LineSpaceLengthProperty); }
			set
			{
				if (MyLengthHelper.Equals(value, 0.0))
				{
					ClearValue(LineSpaceLengthProperty);
				}
				else
				{
					SetValue(LineSpaceLengthProperty, value);
				}
			}
		}

		/// <summary>
		/// Cached fitted font size. A negative value means it must be recomputed; InvalidateVisual,
		/// SetFontSize and the ActualWidth/ActualHeight setters reset it.
		/// </summary>
		protected double _fontSize = -1.0;

		/// <summary>
		/// A non-negative value replaces the layout width during ChangePosition; -1 falls back to
		/// the real size.
		/// </summary>
		protected double _actualWidth = -1.0;

		protected double _actualHeight = -1.0;

		/// <summary>
		/// Only SingleLine and Couplet fit the font to the element height. Empty text and wrapping
		/// mode return the FontSize property unchanged.
		/// </summary>
		public double GetFontSize()
		{
			if (string.IsNullOrEmpty(Text) == false)
			{
				TextLineMode mode = LineMode;
				if (mode == TextLineMode.SingleLine || mode == TextLineMode.Couplet)
				{
					//已计算，返回之前计算的结果
					if (_fontSize >= 0)
					{
						return _fontSize;
					}

					// The cached size stays valid only while this height is unchanged, which is
					// why the height setter resets _fontSize.
					double actualHeight = ActualHeight;

					//重新计算方式：每次调整字号进行测试
					_fontSize = actualHeight;
					// Starts with the font size equal to the height and makes at most 10
					// proportional corrections. Example: height 40 gives content height 50 at size
					// 40, so the next size is 40*40/50 = 32.
					for (int iTime = 0; iTime < 10; iTime ++)
					{
						//需要的字号太小，不再更改计算
						if (_fontSize < 10.0 / 2.645833333333333333333333)
						{
							_fontSize = 10.0 / 2.645833333333333333333333;
							break;
						}

						//获取使用该调整后字号的实际值
						double autoH = CalcContentSize(LineMode, _fontSize).Height;

						//已达到目的，不再更改计算
						if (autoH >= actualHeight - 0.0001 && autoH <= actualHeight)
						{
							break;
						}

						//参考补偿计算
						_fontSize *= actualHeight / autoH;
					}

					return _fontSize;
				}
			}

			return FontSize;
		}

		/// <summary>
		/// The ratio is taken from the previous fitted size before the cache is cleared. Example:
		/// an old size of 20 and a new size of 30 give 1.5, so a 100-wide wrapping block is
		/// proposed as 150 wide.
		/// </summary>
		public void SetFontSize(double fontSize, ref Size? preferSize)
		{
			if (string.IsNullOrEmpty(Text) == false)
			{
				double sizeRatio = fontSize / GetFontSize();
				_fontSize = -1.0;
				DrawnLines lines = GetDrawnTexts(LineMode, fontSize);
				if (lines.Count > 0)
				{
					Rect drawnRect = lines.drawnRect;
					preferSize = new Size(drawnRect.Width * WidthZoom, drawnRect.Height);
				}
				// A wrapping block is measured at the old width, so its width is scaled instead of
				// taken from the measurement.
				if (preferSize != null && LineMode == TextLineMode.MultiLine)
				{
					preferSize = new Size(ActualWidth * sizeRatio, preferSize.Value.Height);
				}
			}

			// Assigned last, after the measurement above has used the explicit size argument.
			FontSize = fontSize;
		}

		/// <summary>
		/// Returns the zoomed width and the height of the laid-out text. When no lines result, it
		/// returns the current element size instead.
		/// </summary>
		protected Size CalcContentSize(TextLineMode lineMode, double fontSize)
		{
			DrawnLines lines = GetDrawnTexts(lineMode, fontSize);
			if (lines.Count <= 0)
			{
				return new Size(ActualWidth, ActualHeight);
			}

			Rect drawnRect = lines.drawnRect;
			return new Size(drawnRect.Width * WidthZoom, drawnRect.Height);
		}

		public void CalcInitSize(ref Size minSize, ref Size preferSize)
		{
			if (string.IsNullOrEmpty(Text))
			{
				return;
			}

			// The initial size is always measured at a fixed font size of 200. For empty text,
			// minSize and preferSize are left untouched.
			preferSize = CalcContentSize(LineMode, 200);
		}

		/// <summary>
		/// Hides the base property so that layout code can try a width that has not been applied
		/// yet. Setting it clears the fitted font cache.
		/// </summary>
		protected double ActualWidth
		{
			get
			{
				if (_actualWidth >= 0)
				{
					return _actualWidth;
				}
				return base.ActualWidth;
			}
			set
			{
				_actualWidth = value;
				_fontSize = -1.0;
			}
		}

		protected double ActualHeight
		{
			get
			{
				if (_actualHeight >= 0)
				{
					return _actualHeight;
				}
				return base.ActualHeight;
			}
			set
			{
				_actualHeight = value;
				_fontSize = -1.0;
			}
		}

		/// <summary>
		/// Adjusts either the layout or the reported size so the text fits a new box, in up to 10
		/// passes. The finally block always removes the temporary width and height overrides.
		/// </summary>
		public void ChangePosition(ItemPositionChangeInfo changeInfo)
		{
			try
			{
				if (changeInfo.NewWidth != null)
				{
					ActualWidth = changeInfo.NewWidth.Value;
				}

				if (changeInfo.NewHeight != null)
				{
					ActualHeight = changeInfo.NewHeight.Value;
				}

				// Each pass lays out the text again, because changing WidthZoom or ActualHeight
				// changes the fitted font and the measured width.
				for (int iOptimizeTime = 9; iOptimizeTime >= 0; iOptimizeTime--)
				{
					DrawnLines lines = GetDrawnTexts(LineMode, GetFontSize());
					if (lines.Count <= 0)
					{
						return;
					}

					Size drawnSize = lines.drawnRect.Size;
					drawnSize.Width = drawnSize.Width * WidthZoom;

					if (LineMode == TextLineMode.MultiLine)
					{
						// Wrapping text keeps the requested width and takes its height from the
						// wrapped lines.
						changeInfo.NewHeight = drawnSize.Height;
						return;
					}
					else if (changeInfo.AllowChangeAll)
					{
						//当前绘制参数合适
						if (drawnSize.Width >= ActualWidth - 0.0001 && drawnSize.Width <= ActualWidth)
						{
							return;
						}

						//调整参数，以便下一次执行能正确绘制
						double calcWidthZoom = (WidthZoom * ActualWidth) / drawnSize.Width;
						// The zoom is kept within 0.01–99.99, and the loop ends once it stops
						// changing.
						if (calcWidthZoom <= 0.01)
						{
							calcWidthZoom = 0.01;
						}
						else if (calcWidthZoom > 99.99)
						{
							calcWidthZoom = 99.99;
						}
						if (MyLengthHelper.Equals(calcWidthZoom, WidthZoom))
						{
							return;
						}

						WidthZoom = calcWidthZoom;
					}
					else
					{
						//当前绘制参数合适
						if (drawnSize.Width <= ActualWidth || (iOptimizeTime <= 0))
						{
							changeInfo.NewWidth = drawnSize.Width;
							changeInfo.NewHeight = drawnSize.Height;
							return;
						}

						//调整参数，以便下一次执行能正确绘制
						double calcHeight = ActualHeight * ActualWidth / drawnSize.Width;
						// If the height would not shrink by more than 0.001, further passes cannot
						// help, so the current drawn size is reported.
						if (calcHeight + 0.001 >= ActualHeight)
						{
							changeInfo.NewWidth = drawnSize.Width;
							changeInfo.NewHeight = drawnSize.Height;
							return;
						}

						// The setter clears _fontSize, so the next pass fits a smaller font to
						// this height.
						ActualHeight = calcHeight;
					}
				}
			}
			finally
			{
				ActualWidth = -1.0;
				ActualHeight = -1.0;
			}
		}

		/// <summary>
		/// Preferred size of the text at the fitted font size. Empty layouts fall back to the
		/// current element size.
		/// </summary>
		public void OwnerCalcSize(ref Size preferSize)
		{
			DrawnLines lines = GetDrawnTexts(LineMode, GetFontSize());
			if (lines.Count > 0)
			{
				Rect drawnRect = lines.drawnRect;
				preferSize = new Size(drawnRect.Width * WidthZoom, drawnRect.Height);
			}
			else
			{
				preferSize = new Size(ActualWidth, ActualHeight);
			}
		}

		/// <summary>
		/// 扩展属性，是否加粗字体。
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool FontBold
		{
			get { return fontStyleHelper.FontBold; }
			set { fontStyleHelper.FontBold = value; }
		}

		/// <summary>
		/// 扩展属性，是否为斜体字。
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool FontItalic
		{
			get { return fontStyleHelper.FontItalic; }
			set { fontStyleHelper.FontItalic = value; }
		}

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Text"), Description("下划线")]
		public bool Underline
		{
			get { return (bool)GetValue(UnderlineProperty); }
			set { SetValue(UnderlineProperty, value); }
		}

		public static readonly DependencyProperty UnderlineProperty = DependencyProperty.Register("Underline", typeof(bool), typeof(FullTextBlock), new UIPropertyMetadata(false, OnUnderlineChanged));

		/// <summary>
		/// Copies the flag into the style helper and redraws through the hiding InvalidateVisual,
		/// which also clears the font cache.
		/// </summary>
		protected static void OnUnderlineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			FullTextBlock s = d as FullTextBlock;
			s.fontStyleHelper.Underline = (bool)e.NewValue;
			s.InvalidateVisual();
		}

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), Category("Text"), Description("删除线")]
		public bool Strikethrough
		{
			get { return (bool)GetValue(StrikethroughProperty); }
			set { SetValue(StrikethroughProperty, value); }
		}

		public static readonly DependencyProperty StrikethroughProperty = DependencyProperty.Register("Strikethrough", typeof(bool), typeof(FullTextBlock), new UIPropertyMetadata(false, OnStrikethroughChanged));

		protected static void OnStrikethroughChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			FullTextBlock s = d as FullTextBlock;
			s.fontStyleHelper.Strikethrough = (bool)e.NewValue;
			s.InvalidateVisual();
		}

		protected FontStyleHelper fontStyleHelper;

		static FullTextBlock()
		{
			// Sets the defaults to top-left alignment, size 9, UltraBlack weight and a black
			// foreground, and makes every font property trigger OnVisualValueChanged.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(typeof(FullTextBlock)));
			HorizontalContentAlignmentProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(HorizontalAlignment.Left, OnVisualValueChanged));
			VerticalContentAlignmentProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(VerticalAlignment.Top, OnVisualValueChanged));
			FontFamilyProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(OnVisualValueChanged, OnDummyCoerceValueCallback));
			FontSizeProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(9.0, OnVisualValueChanged, OnDummyCoerceValueCallback));
			FontStretchProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(OnVisualValueChanged, OnDummyCoerceValueCallback));
			FontStyleProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(OnVisualValueChanged, OnDummyCoerceValueCallback));
			FontWeightProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(FontWeights.UltraBlack, OnVisualValueChanged, OnDummyCoerceValueCallback));
			ForegroundProperty.OverrideMetadata(typeof(FullTextBlock), new FrameworkPropertyMetadata(Brushes.Black, OnVisualValueChanged, OnDummyCoerceValueCallback));
		}

		public FullTextBlock()
		{
			// The helper must exist before any property callback runs, because FontBold,
			// FontItalic, Underline and GetFormattedText all go through it.
			fontStyleHelper = new FontStyleHelper(this);
			Loaded += FullTextBlock_Loaded;
		}

		private void FullTextBlock_Loaded(object sender, RoutedEventArgs e)
		{
			InvalidateVisual();
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public event PropertyChangedHandler PropertyChanged;

		/// <summary>
		/// Forwards every dependency property change except Text to PropertyChanged subscribers.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (PropertyChanged != null)
			{
				if (!e.Property.Equals(TextProperty))
				{
					PropertyChanged(this, e);
				}
			}
		}

		protected FormattedText GetFormattedText(string text, double fontSize)
		{
			// Always measured left to right in the current culture with the element's typeface, so
			// all segments share one font.
			FormattedText result = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), fontSize, Foreground);
			if (fontStyleHelper.TextDecorations != null)
			{
				result.SetTextDecorations(fontStyleHelper.TextDecorations);
			}

			return result;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			// Positions in the layout are in unscaled units. The horizontal ScaleTransform applies
			// WidthZoom, so element widths are divided by the zoom here.
			DrawnLines lines = GetDrawnTexts(LineMode, GetFontSize());
			if (lines.Count > 0)
			{
				double left = 0;
				double stepX = 0;
				double top = 0, stepY = 0;
				double columnLeft, lineTop;
				double widthZoom = WidthZoom;
				bool hasZoom = !MyLengthHelper.Equals(widthZoom, 1.0);
				if (!hasZoom)
				{
					widthZoom = 1.0;
				}
				Rect drawnRect = lines.drawnRect;
				try
				{
					if (hasZoom)
					{
						drawingContext.PushTransform(new ScaleTransform(widthZoom, 1));
					}

					// Columns run left to right; horizontal alignment moves the whole block, and
					// vertical alignment is applied to each column.
					if (LineMode == TextLineMode.Couplet)
					{
						switch (HorizontalContentAlignment)
						{
							case HorizontalAlignment.Center:
								{
									left = (ActualWidth / widthZoom - drawnRect.Width) / 2;
								}
								break;
							case HorizontalAlignment.Right:
								{
									left = ActualWidth / widthZoom - drawnRect.Width;
								}
								break;
							case HorizontalAlignment.Stretch:
								{
									if (lines.Count <= 1)
									{
										left = (ActualWidth / widthZoom - drawnRect.Width) / 2;
									}
									else
									{
										// With several columns, stepX holds the extra gap added
										// after each column. Example: width 100, zoom 1, block
										// width 70 and 4 columns give 10 per gap.
										stepX = (ActualWidth / widthZoom - drawnRect.Width) / (lines.Count - 1);
									}
								}
								break;
							case HorizontalAlignment.Left:
							default:
								{
									//eq left = 0
								}
								break;
						}
						foreach (DrawnLine dtl in lines.lines)
						{
							top = stepY = 0;
							switch (VerticalContentAlignment)
							{
								case VerticalAlignment.Center:
									{
										top = (ActualHeight - dtl.drawnRect.Height) / 2;
									}
									break;
								case VerticalAlignment.Bottom:
									{
										top = ActualHeight - dtl.drawnRect.Height;
									}
									break;
								case VerticalAlignment.Stretch:
									{
										if (dtl.segments.Count <= 1)
										{
											top = (ActualHeight - dtl.drawnRect.Height) / 2;
										}
										else
										{
											// Here top is the column's top offset and stepY the extra
											// gap between its characters, taken from the column's
											// own height.
											stepY = (ActualHeight - dtl.drawnRect.Height) / (dtl.Count - 1);
										}
									}
									break;
								case VerticalAlignment.Top:
								default:
									{
									}
									break;
							}

							columnLeft = left + dtl.drawnRect.X;
							foreach (DrawnSegment ds in dtl.segments)
							{
								drawingContext.DrawText(ds.text, new Point(columnLeft + ds.drawnRect.X, top + ds.drawnRect.Y));
								top += stepY;
							}
							left += stepX;
						}
					}
					else
					{
						//垂直方向的对齐处理
						switch (VerticalContentAlignment)
						{
							case VerticalAlignment.Center:
								{
									top = (ActualHeight - drawnRect.Height) / 2;
								}
								break;
							case VerticalAlignment.Bottom:
								{
									top = ActualHeight - drawnRect.Height;
								}
								break;
							case VerticalAlignment.Stretch:
								{
									if (lines.Count <= 1)
									{
										top = (ActualHeight - drawnRect.Height) / 2;
									}
									else
									{
										stepY = (ActualHeight - drawnRect.Height) / (lines.Count - 1);
									}
								}
								break;
							case VerticalAlignment.Top:
							default:
								{
								}
								break;
						}

						foreach (DrawnLine dtl in lines.lines)
						{
							left = stepX = 0;

							//水平方向的对齐处理
							switch (HorizontalContentAlignment)
							{
								case HorizontalAlignment.Center:
									{
										left = (ActualWidth / widthZoom - dtl.drawnRect.Width) / 2;
									}
									break;
								case HorizontalAlignment.Right:
									{
										left = ActualWidth / widthZoom - dtl.drawnRect.Width;
									}
									break;
								case HorizontalAlignment.Stretch:
									{
										if (dtl.segments.Count <= 1)
										{
											left = (ActualWidth / widthZoom - dtl.drawnRect.Width) / 2;
										}
										else
										{
											// Horizontal Stretch spreads the line's spare width
											// between its characters as an extra step, in stepX.
											stepX = (ActualWidth / widthZoom - dtl.drawnRect.Width) / (dtl.Count - 1);
										}
									}
									break;
								case HorizontalAlignment.Left:
								default:
									{
										//eq left = 0
									}
									break;
							}

							lineTop = top + dtl.drawnRect.Y;
							foreach (DrawnSegment ds in dtl.segments)
							{
								drawingContext.DrawText(ds.text, new Point(left + ds.drawnRect.X, lineTop + ds.drawnRect.Y));
								left += stepX;
							}
							top += stepY;
						}
					}
				}
				finally
				{
					// Pops only when a transform was pushed, so the push and the pop stay paired
					// even if drawing throws.
					if (hasZoom)
					{
						drawingContext.Pop();
					}
				}
			}
		}

		protected virtual DrawnLines GetDrawnTexts(TextLineMode lineMode, double fontSize)
		{
			return GetDrawnTexts(Text, lineMode, fontSize);
		}

		/// <summary>
		/// Builds positioned character segments. Each '\n'-separated line becomes a row in
		/// SingleLine, wraps in MultiLine, or becomes one vertical column in Couplet.
		/// </summary>
		protected virtual DrawnLines GetDrawnTexts(string text, TextLineMode lineMode, double fontSize)
		{
			DrawnLines result = new DrawnLines(lineMode);

			//字符行处理——替换'\r\r\n','\r\n','\r'为'\n'
			text = text.Replace("\r\r\n", "\n");
			text = text.Replace("\r\n", "\n");
			text = text.Replace("\r", "\n");

			string lineText;
			FormattedText ft;
			DrawnLine dtl;
			DrawnSegment ds;
			double charSpace;
			double x, maxWidth;
			// Each pass takes the text up to the next '\n' and resumes after it. The pass that
			// finds no '\n' takes the rest and ends the loop.
			for (int i = 0, index = 0; i < text.Length; i = index + 1)
			{
				index = text.IndexOf('\n', i);
				lineText = index < 0 ? text.Substring(i) : text.Substring(i, index - i);

				x = 0;
				dtl = new DrawnLine();

				if (lineText.Length <= 0)
				{
					// An empty line is laid out as a space so it still takes one line of height.
					lineText = " ";
				}

				switch (lineMode)
				{
					case TextLineMode.SingleLine:
						{
							// Spacing is divided by the zoom because rendering scales horizontally
							// by WidthZoom, which makes the drawn gap equal CharSpace.
							charSpace = CharSpace / WidthZoom;
							foreach (char c in lineText)
							{
								ft = GetFormattedText(new String(c, 1), fontSize);
								ds = new DrawnSegment(ft);
								PurifySegmentWidth(ds, fontSize);
								ds.drawnRect.X = x;
								dtl.Add(ds);
								dtl.drawnRect.Union(ds.drawnRect);
								x += charSpace + ds.drawnRect.Width;
							}
						}
						break;
					case TextLineMode.MultiLine://保留原有换行，对宽度超限的进行换行
						{
							charSpace = CharSpace / WidthZoom;
							maxWidth = ActualWidth / WidthZoom;
							foreach (char c in lineText)
							{
								ft = GetFormattedText(new String(c, 1), fontSize);
								ds = new DrawnSegment(ft);
								PurifySegmentWidth(ds, fontSize);
								// Wraps before a character that would pass ActualWidth /
								// WidthZoom, but every line keeps at least one character, even if
								// it alone is too wide.
								if (dtl.Count > 0 && ds.drawnRect.Width + x > maxWidth)
								{
									result.Add(dtl);
									x = 0;
									dtl = new DrawnLine();
								}
								ds.drawnRect.X = x;
								dtl.Add(ds);
								dtl.drawnRect.Union(ds.drawnRect);
								x += charSpace + ds.drawnRect.Width;
							}
						}
						break;
					case TextLineMode.Couplet:
						{
							// Columns stack characters vertically, and vertical distances are not
							// scaled, so spacing is used as given and x tracks the vertical
							// position.
							charSpace = CharSpace;
							foreach (char c in lineText)
							{
								ft = GetFormattedText(new String(c, 1), fontSize);
								ds = new DrawnSegment(ft);
								PurifySegmentWidth(ds, fontSize);
								ds.drawnRect.Y = x;
								dtl.Add(ds);
								dtl.drawnRect.Union(ds.drawnRect);
								x += charSpace + ds.drawnRect.Height;
							}
						}
						break;
					default:
						{
							// Any other mode produces no lines, which callers treat as having
							// nothing to draw.
							dtl = null;
						}
						break;
				}

				if (dtl != null)
				{
					result.Add(dtl);
				}
				if (index < 0)
				{
					break;
				}
			}
			// A trailing break ends the loop without a final pass, so a blank line is added here
			// to keep its height. For example, "ab\n" yields "ab" plus one blank line.
			if (text.EndsWith("\n"))
			{
				ft = GetFormattedText(" ", fontSize);
				result.Add(new DrawnLine(ft));
			}

			result.Arrange(this);

			return result;
		}

		/// <summary>
		/// A character that measures below 0.0001 wide on its own gets the width it adds between
		/// two "A" characters. Example: "AxA" 30 and "AA" 22 give 8.
		/// </summary>
		protected void PurifySegmentWidth(DrawnSegment segment, double fontSize)
		{
			if (segment.drawnRect.Width < 0.0001)
			{
				double deltaWidth = GetFormattedText("A" + segment.text.Text + "A", fontSize).Width - GetFormattedText("AA", fontSize).Width;
				if (deltaWidth > 0)
				{
					segment.drawnRect.Width = deltaWidth;
				}
			}
		}

		protected class DrawnSegment
		{
			public DrawnSegment(FormattedText text)
			{
				this.text = text;
				// Starts at the origin with the measured size; GetDrawnTexts later sets X for rows
				// or Y for columns.
				this.drawnRect = new Rect(0, 0, text.Width, text.Height);
			}

			public FormattedText text { get; protected set; }

			public Rect drawnRect;
		}

		protected class DrawnLine
		{
			public DrawnLine()
			{
				drawnRect = default(Rect);
			}

			public DrawnLine(FormattedText text)
			{
				DrawnSegment ds = new DrawnSegment(text);
				segments.Add(ds);
				drawnRect = ds.drawnRect;
			}

			public int Count
			{
				get { return segments.Count; }
			}

			public DrawnSegment this[int index]
			{
				get { return segments[index] as DrawnSegment; }
			}

			public void Add(DrawnSegment segment)
			{
				segments.Add(segment);
			}

			public ArrayList segments = new ArrayList();

			/// <summary>
			/// Union of this line's segment rectangles; Arrange later sets its X or Y offset.
			/// </summary>
			public Rect drawnRect;
		}

		protected class DrawnLines
		{
			public DrawnLines(TextLineMode mode)
			{
				this.Mode = mode;
			}

			public TextLineMode Mode { get; protected set; }

			public int Count
			{
				get { return lines.Count; }
			}

			public double CharSpace { get; protected set; }
			public double LineSpace { get; protected set; }

			public DrawnLine this[int index]
			{
				get { return lines[index] as DrawnLine; }
			}

			public void Add(DrawnLine line)
			{
				lines.Add(line);
				drawnRect.Union(line.drawnRect);
			}

			/// <summary>
			/// Spacing is computed before drawnRect is reset, so the relative line spacings use the
			/// bounding box that Add built up. The box is then rebuilt from the positioned lines.
			/// </summary>
			public void Arrange(FullTextBlock textBlock)
			{
				CharSpace = GetCharSpace(textBlock);
				LineSpace = GetLineSpace(textBlock);

				if (Count <= 0)
				{
					return;
				}

				double newLinePos = 0;
				drawnRect = default(Rect);
				// Columns are placed left to right, each offset by the previous column's width
				// plus LineSpace.
				if (Mode == TextLineMode.Couplet)
				{
					foreach (DrawnLine dtl in lines)
					{
						dtl.drawnRect.X = newLinePos;
						newLinePos += dtl.drawnRect.Width + LineSpace;
						this.drawnRect.Union(dtl.drawnRect);
					}
					{
						DrawnLine dtl = this[Count - 1];
						if (dtl.Count >= 1)
						{
							// The last column is widened to its widest character, with any
							// negative OverhangTrailing magnitude added. The block width grows by
							// the same amount.
							double lastWidth = dtl[0].drawnRect.Width;
							if (dtl[0].text.OverhangTrailing < 0.0)
							{
								lastWidth -= dtl[0].text.OverhangTrailing;
							}
							foreach (DrawnSegment ds in dtl.segments)
							{
								double dsWidth = ds.drawnRect.Width;
								if (ds.text.OverhangTrailing < 0.0)
								{
									dsWidth -= ds.text.OverhangTrailing;
								}
								if (lastWidth < dsWidth)
								{
									lastWidth = dsWidth;
								}
							}
							this.drawnRect.Width += lastWidth - dtl.drawnRect.Width;
							dtl.drawnRect.Width = lastWidth;
						}
					}
					return;
				}

				foreach (DrawnLine dtl in lines)
				{
					// Rows are stacked top to bottom, with LineSpace added after each row.
					dtl.drawnRect.Y = newLinePos;
					newLinePos += dtl.drawnRect.Height + LineSpace;
					if (dtl.Count > 0)
					{
						FormattedText ftxt = dtl[dtl.Count - 1].text;
						// A negative OverhangTrailing on a row's last character adds its magnitude
						// to the row width.
						if (ftxt.OverhangTrailing < 0.0)
						{
							dtl.drawnRect.Width = dtl.drawnRect.Width - ftxt.OverhangTrailing;
						}
					}

					this.drawnRect.Union(dtl.drawnRect);
				}
			}

			protected double GetCharSpace(FullTextBlock textBlock)
			{
				if (Mode == TextLineMode.Couplet)
				{
					return textBlock.CharSpace;
				}
				return textBlock.CharSpace / textBlock.WidthZoom;
			}

			protected double GetLineSpace(FullTextBlock textBlock)
			{
				if (Mode == TextLineMode.Couplet)
				{
					switch (textBlock.LineSpaceMode)
					{
						case TextLineSpace.Line1_2:
							// In column mode the spacing is horizontal and drawn scaled, so it is
							// divided by the zoom. Example: block width 50, zoom 1 and Line1_2
							// give 10.
							return drawnRect.Width * 0.2 / textBlock.WidthZoom;
						case TextLineSpace.Line1_5:
							return drawnRect.Width / 2 / textBlock.WidthZoom;
						case TextLineSpace.Line2_0:
							return drawnRect.Width / textBlock.WidthZoom;
						case TextLineSpace.Custom:
							return textBlock.LineSpaceLength / textBlock.WidthZoom;
						case TextLineSpace.Single:
							return 0.0;
						default:
							return 0.0;
					}
				}

				switch (textBlock.LineSpaceMode)
				{
					case TextLineSpace.Line1_2:
						// Example: a block height of 40 gives gaps of 8, 20 and 40 for Line1_2,
						// Line1_5 and Line2_0.
						return drawnRect.Height * 0.2;
					case TextLineSpace.Line1_5:
						return drawnRect.Height / 2;
					case TextLineSpace.Line2_0:
						return drawnRect.Height;
					case TextLineSpace.Custom:
						return textBlock.LineSpaceLength;
					case TextLineSpace.Single:
						return 0.0;
					default:
						return 0.0;
				}
			}

			public Rect drawnRect;

			public ArrayList lines = new ArrayList();
		}

		/// <summary>
		/// Hides the base method so that every redraw requested through this type also clears the
		/// fitted font size.
		/// </summary>
		public void InvalidateVisual()
		{
			_fontSize = -1.0;
			CommandManager.InvalidateRequerySuggested();
			base.InvalidateVisual();
		}

		/// <summary>
		/// Hides the base callback, which reaches only the base InvalidateVisual, so that a new
		/// text, font or mode also clears the fitted font size.
		/// </summary>
		protected static new void OnVisualValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((FullTextBlock)d).InvalidateVisual();
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo info)
		{
			base.OnRenderSizeChanged(info);
			InvalidateVisual();
		}

		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			base.OnVisualParentChanged(oldParent);
			InvalidateVisual();
		}

		/// <summary>
		/// Returns the value unchanged; the overrides that use it never adjust the value they
		/// receive.
		/// </summary>
		protected static object OnDummyCoerceValueCallback(DependencyObject d, object baseValue)
		{
			return baseValue;
		}
	}
}
