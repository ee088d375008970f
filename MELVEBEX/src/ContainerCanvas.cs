/*
 * Hosts a zoomable design canvas inside a scroll viewer, sets its size and position from the
 * current zoom, and keeps the inherited ruler offsets in step with scrolling. The named parts are
 * looked up lazily and cached. On Loaded, size, zoom and scroll events are hooked up. Size and
 * zoom changes go through UpdateChildrenPosition, which sizes the container, centres the designer
 * and then recomputes the ruler offsets as ScrollView_ScrollChanged does. The preview drag
 * handlers accept a dropped design file or XAML text, colour the area to show whether the drop is
 * accepted, and hand the result to the designer.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;

namespace MELVEBEX
{
    /// <summary>
    /// 包含滚动条、标尺、设计区域
    /// </summary>
    public class ContainerCanvas : RulerCanvas
    {
        #region 私有变量
        /// <summary>
        /// 标尺图标
        /// </summary>
        protected Image _rulerIcon;
        /// <summary>
        /// 滚动条
        /// </summary>
        protected ScrollViewer _scrollView;
        /// <summary>
        /// 用于控制Designer尺寸的容器，Designer总要比容器小一点点，方便用户将窗口四边外挪
        /// </summary>
        protected Canvas _container;
        /// <summary>
        /// 设计区域
        /// </summary>
        protected DesignerCanvas _designerCanvas;
        /// <summary>
        /// 设计区域左右两边空出的距离
        /// </summary>
        protected const double HorizontalMargin = 10d;
        /// <summary>
        /// 设计区域上下两边空出的距离
        /// </summary>
        protected const double VerticalMargin = 10d;
        #endregion

        #region 属性
        /// <summary>
        /// 标尺图标
        /// </summary>
        protected Image RulerIcon
        {
            // The part is found by name and cached only once the lookup succeeds, so a null result
            // is retried on the next access. The other three part properties follow the same
            // pattern.
            get
            {
                if (null == _rulerIcon)
                {
                    _rulerIcon = FindName("MyRulerIcon") as Image;
                }
                return _rulerIcon;
            }
        }

        /// <summary>
        /// 滚动条
        /// </summary>
        protected ScrollViewer ScrollView
        {
            get
            {
                if (null == _scrollView)
                {
                    _scrollView = FindName("MyScrollView") as ScrollViewer;
                }
                return _scrollView;
            }
        }
        /// <summary>
        /// 用于控制Designer尺寸的容器，Designer总要比容器小一点点，方便用户将窗口四边外挪
        /// </summary>
        protected Canvas Container
        {
            get
            {
                if (null == _container)
                {
                    _container = FindName("MyContainer") as Canvas;
                }
                return _container;
            }
        }
        /// <summary>
        /// 设计区域
        /// </summary>
        protected DesignerCanvas Designer
        {
            get
            {
                if (null == _designerCanvas)
                {
                    // While this lookup still returns null, UpdateChildrenPosition returns early
                    // and does no layout.
                    _designerCanvas = FindName("MyDesigner") as DesignerCanvas;
                }
                return _designerCanvas;
            }
        }

        #endregion

        #region 构造函数
        /// <summary>
        /// 静态构造函数
        /// </summary>
        static ContainerCanvas()
        {
            // Associate a style with this type of customer control
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContainerCanvas), new FrameworkPropertyMetadata(typeof(ContainerCanvas)));
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ContainerCanvas()
            : base()
        {
            // All wiring to the named parts waits for Loaded instead of running in the
            // constructor.
            Loaded += new RoutedEventHandler(ContainerCanvas_Loaded);
        }
        #endregion

        #region 消息响应
        /// <summary>
        /// 依赖属性注册完成，控件尺寸修改完成后，开始调整控件尺寸及位置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ContainerCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // 监视设计区域尺寸变化和缩放变化，作响应处理
            Designer.SizeChanged += new SizeChangedEventHandler(Designer_SizeChanged);
            // Size changes and zoom changes both lead to the same full recomputation in
            // UpdateChildrenPosition.
            Designer.ZoomRateChanged += new EventHandler(Designer_ViewerChanged);

            // 监视滚动条变化，用于更新标尺
            ScrollView.ScrollChanged += new ScrollChangedEventHandler(ScrollView_ScrollChanged);

            // 初始化标尺偏移量
            ScrollView_ScrollChanged(this, null);
        }

        /// <summary>
        /// 设计区域尺寸变化时，重新调整容器大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Designer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateChildrenPosition();
        }

        /// <summary>
        /// 放大或者缩小模式变化时，重新调整容器大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Designer_ViewerChanged(object sender, EventArgs e)
        {
            UpdateChildrenPosition();
        }

        /// <summary>
        /// 滚动条变化后，
        /// 计算标尺的偏移量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ScrollView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // 计算偏移量。
            HorizontalOffset = -((ScrollView.HorizontalOffset - Canvas.GetLeft(Designer)) / HorizontalZoom);
            // Both offsets turn a scroll position in screen pixels into design units. For example,
            // a horizontal scroll of 50, a designer left of 10 and a zoom of 2 give -((50 - 10) /
            // 2) = -20. The event argument is never read, which is why this method is also called
            // directly with null.
            VerticalOffset = -((ScrollView.VerticalOffset - Canvas.GetTop(Designer)) / VerticalZoom);
        }
        #endregion

        #region 虚函数
        /// <summary>
        /// 依次调整标尺、容器大小和位置
        /// </summary>
        protected override void UpdateChildrenPosition()
        {
            base.UpdateChildrenPosition();

            // Nothing can be placed until the designer part has been found.
            if ((null == Designer))
            {
                return;
            }

            // 标尺图标
            RulerIcon.Visibility = (IsHorizontalRulerVisible && IsVerticalRulerVisible) ? Visibility.Visible : Visibility.Hidden;

            // 放大、缩小的比率
            HorizontalZoom = Designer.HorizontalZoom;
            // The designer's zoom is copied into the inherited ruler state, so the rulers and the
            // offset calculation divide by the same factor.
            VerticalZoom = Designer.VerticalZoom;

            // 根据放大比率计算放大后的画布大小
            double designWidth = Designer.Width * Designer.HorizontalZoom;
            // For example, a designer 300 wide at zoom 2 takes 600 pixels on screen.
            double designHeight = Designer.Height * Designer.VerticalZoom;

            // 滚动条不能显示出来，不然会对可用区域尺寸产生影响
            ScrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            // The scrollbars stay hidden while the sizes are worked out, and Auto is restored at
            // the end of this method.
            ScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

            // 更新ScrollView的位置。
            // 设定水平、垂直标尺的位置，留出空间显示水平、垂直滚动条
            Canvas.SetLeft(ScrollView, (IsVerticalRulerVisible) ? RulerHeight : 0);
            // The scroll viewer is shifted right and down by RulerHeight on each side where a
            // ruler is shown. The same value is used for both axes.
            Canvas.SetTop(ScrollView, (IsHorizontalRulerVisible) ? RulerHeight : 0);

            // 更新ScrollView的大小
            ScrollView.Width = ViewWidth;
            ScrollView.Height = ViewHeight;

            //Container是设计区域的容器。
            //除了要大于放大后的设计区域外，四边还要空出来一点位置，方便用户把设计区域往左右移一点点，内容可以显示更完整
            Container.MinWidth = designWidth + (2 * HorizontalMargin);
            // The container is the zoomed design plus a margin on each side, for example 600 + 2 ×
            // 10 = 620. The code below then guesses which scrollbars will appear: lacking height
            // costs a vertical bar's width, which may in turn cause horizontal overflow, and the
            // reverse holds as well. If the view is still too small, the designer is pinned at the
            // margin; otherwise it is centred. For example, a view 800 wide with a design 600 wide
            // gives a left of (800 - 600) / 2 = 100.
            Container.MinHeight = designHeight + (2 * VerticalMargin);

            // 根据窗口尺寸大小，调整设计区域的位置。让设计画布尽可能在窗口的中央。
            // 当没有横向滚动条时,(＝也可以看作有滚动条情况下的尺寸)
            double viewWidth = ViewWidth;
            // 当没有纵向滚动条时,(＝也可以看作有滚动条情况下的尺寸)
            double viewHeight = ViewHeight;

            // 当高度不够，有垂直滚动条时……
            if (viewHeight < Container.MinHeight)
            {
                // 当前宽度要减去滚动条的宽度
                viewWidth -= SystemParameters.ScrollWidth;

                // 减了之后发现宽度还是不够，证明有水平滚动条
                if (viewWidth < Container.MinWidth)
                {
                    // 那么，更新高度
                    viewHeight -= SystemParameters.ScrollHeight;
                }
            }
            else if (viewWidth < Container.MinWidth)
            {
                // 当宽度不够，有水平滚动条时……
                viewHeight -= SystemParameters.ScrollHeight;
                // 如果高度不够了，证明有垂直滚动条
                if (viewHeight < Container.MinHeight)
                {
                    // 那么需要更新宽度
                    viewWidth -= SystemParameters.ScrollWidth;
                }
            }

            // 如果水平空间不够，居左边，否则水平居中
            Canvas.SetLeft(Designer, (viewWidth < Container.MinWidth) ? HorizontalMargin : (viewWidth - designWidth) / 2);
            // 如果垂直空间不够，居上边，否则垂直居中
            Canvas.SetTop(Designer, (viewHeight < Container.MinHeight) ? VerticalMargin : (viewHeight - designHeight) / 2);

            // 通知设计区域显示的可用区域
            Size viewport = new Size(ScrollView.Width - (2 * HorizontalMargin), ScrollView.Height - (2 * VerticalMargin));
            // 当前用可用区域修正尺寸为负数的情况
            if (viewport.Width < 100)
            {
                // The usable area is the scroll viewer size minus both margins, with a floor of
                // 100. For example, a width of 110 gives 110 - 20 = 90, which is raised to 100, so
                // the value is never negative.
                viewport.Width = 100;
            }
            if (viewport.Height < 100)
            {
                viewport.Height = 100;
            }

            // The designer learns the visible area it can use, measured inside the margins.
            Designer.Viewport = viewport;

            // 让滚动条显示出来
            ScrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            // With Auto, a bar appears only when the container exceeds the view. The scroll
            // handler then runs again, because the designer's Canvas position may have moved.
            ScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            //重新触发滚动条消息，修改标尺位置
            ScrollView_ScrollChanged(this, null);
        }

        /// <summary>
        /// 鼠标按下消息转发到设计区域
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // The base handler runs first. The event is then forwarded to the designer whether or
            // not the base marked it handled.
            Designer.OnParentMouseDown(e);
        }

        /// <summary>
        /// 鼠标滚轮消息转发到设计区域
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            // The wheel is forwarded on the tunnelling preview pass, before any child element sees
            // the event.
            Designer.OnParentMouseWheel(e);
        }

        /// <summary>
        /// 拖拽过来的文件名
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        protected string GetDragFile(DragEventArgs e)
        {
            // Three clipboard formats are tried in turn: the standard file drop, then the Unicode
            // and then the ANSI file name list.
            var fileNames = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (null == fileNames)
            {
                fileNames = e.Data.GetData("FileNameW") as string[]; // Unicode文件名内容
            }
            if (null == fileNames)
            {
                fileNames = e.Data.GetData("FileName") as string[]; // ANS、ISO文件名内容
            }

            // No names at all, or an empty list, means there is no file to open.
            if (null == fileNames || 0 >= fileNames.Count())
            {
                return null;
            }

            foreach (var fileName in fileNames)
            {
                // The first name whose extension matches App.EditFileExtension, ignoring case, is
                // returned and all later names are ignored. Path.GetExtension keeps the leading
                // dot, so the comparison includes it.
                if (0 == string.Compare(App.EditFileExtension, Path.GetExtension(fileName), true))
                {
                    return fileName;
                }
            }
            return null;
        }

        /// <summary>
        /// 拖拽进来的字符串
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        protected string GetDragItemsXaml(DragEventArgs e)
        {
            // Unicode text is preferred, with plain text used as the fallback.
            var itemsXaml = e.Data.GetData(DataFormats.UnicodeText) as string;
            if (null == itemsXaml)
            {
                itemsXaml = e.Data.GetData(DataFormats.Text) as string;
            }

            if (string.IsNullOrEmpty(itemsXaml))
            {
                return null;
            }

            // Only text whose very first character is '<' counts as XAML, so text that begins with
            // whitespace is rejected.
            if ('<' != itemsXaml[0])
            {
                return null;
            }

            return itemsXaml;
        }

        /// <summary>
        /// 当有可接受数据拖拽过来时，给出提示
        /// </summary>
        /// <param name="background"></param>
        protected void SetDesignerBackground(Brush background)
        {
            // Both the container and the designer are recoloured, so the whole area shows the drop
            // state. At rest (teal) the designer is transparent again, so the paper under it shows.
            Container.Background = background;
            Designer.Background = (Brushes.Teal == background) ? Brushes.Transparent : background;
        }

        /// <summary>
        /// 当有可接受数据拖拽过来时，给出提示
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);

            // Marking the preview event handled keeps it from reaching the inner elements'
            // ordinary handlers.
            e.Handled = true;

            // The drag is accepted as Copy when either a matching file or XAML-like text is found.
            if (string.IsNullOrEmpty(GetDragFile(e)) && string.IsNullOrEmpty(GetDragItemsXaml(e)))
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                e.Effects = DragDropEffects.Copy;
            }

            if (DragDropEffects.None == e.Effects)
            {
                // Dark red means the drop is refused and green means it is accepted. Only
                // DragEnter sets these colours, and DragLeave or Drop restores teal.
                SetDesignerBackground(Brushes.DarkRed);
            }
            else
            {
                SetDesignerBackground(Brushes.Green);
            }
        }

        /// <summary>
        /// 预览拖拽，设置拖拽效果
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            base.OnPreviewDragOver(e);

            e.Handled = true;

            // The check runs again on every DragOver, so the Copy or None effect is kept up to
            // date for as long as the drag lasts.
            if (string.IsNullOrEmpty(GetDragFile(e)) && string.IsNullOrEmpty(GetDragItemsXaml(e)))
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                e.Effects = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// 拖拽离开，修改设计区域颜色
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            base.OnPreviewDragLeave(e);

            e.Handled = true;

            // Teal is the resting colour that Drop also restores.
            SetDesignerBackground(Brushes.Teal);
        }

        /// <summary>
        /// 放下数据，修改设计区域颜色
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);

            e.Handled = true;

            SetDesignerBackground(Brushes.Teal);

            // A dropped file takes priority: when one matches, any text in the same drop is
            // ignored.
            string fileName = GetDragFile(e);
            // 如果是文件名，说明是打开文件
            if (!string.IsNullOrEmpty(fileName))
            {
                // The early return keeps the drop from also being treated as XAML.
                Designer.OnOpenFile(fileName, true);
                return;
            }

            // 如果是Xaml内容，说明拖进来的是XAML片段
            string itemsXaml = GetDragItemsXaml(e);
            // The drop point is converted into the designer's own coordinates before the items are
            // cloned there.
            Designer.CloneItems(itemsXaml, e.GetPosition(Designer));
        }

        #endregion
    }
}
