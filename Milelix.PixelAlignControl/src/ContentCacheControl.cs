/*
 * Adds two cached results on top of the pixel base: a content cache and a visual cache, rebuilt by
 * abstract methods in that order so the visual cache always starts from current content. Content
 * property changes and scaler changes rebuild both caches, while visual property changes and
 * LayoutTransform changes rebuild only the visual cache. Lock, applied between BeginInit and
 * EndInit, suppresses all rebuilds until Unlock does one full rebuild; Freeze defers only the
 * visual rebuilds until UnFreeze.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Milelix.PixelAlignControl
{
    /// <summary>
    /// 效验类编码的控件基类，提供固定类型的内容Cache。
    /// 派生类的属性修饰一定要添加属性修改通知，各派生类中加入下列类似代码：
    ///     protected static void OnContentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    ///     {
    ///         (d as BarcodeControl).UpdateContentAndVisualCache();
    ///     }
    /// </summary>
    public abstract class ContentCacheControl : PixelAlignControl
    {
        /// <summary>
        /// 控件在BeginInit和EndInit之间时，设置此标志为true，阻止更新内容缓冲和显示缓冲，并组织属性更改。
        /// </summary>
        private bool m_isLocked;
        /// <summary>
        /// 控件在Freeze和UnFreeze之间时，设置此标志为true，以拖延显示缓冲的更新。
        /// </summary>
        private bool m_isFreezed;

        /// <summary>
        /// 计算内容缓冲（renderText, renderEnabled, renderMapping）
        /// </summary>
        public abstract void UpdateContentCache();
        /// <summary>
        /// 计算显示缓冲（renderBitmap, renderTransform）
        /// </summary>
        public abstract void UpdateVisualCache();
        /// <summary>
        /// 同时更新两个缓冲。先更新内容，再更新显示。
        /// </summary>
        public virtual void UpdateContentAndVisualCache()
        {
            //如果没有加载完不更新显示
            if (IsLocked == false)
            {
                //更新内容缓冲，未冻结时再更新显示缓冲。
                UpdateContentCache();
                // While frozen the content cache keeps updating, so UnFreeze only has to rebuild
                // the visual cache.
                if (IsFreezed == false)
                    UpdateVisualCache();
            }
        }

        /// <summary>
        /// 更改了内部依赖属性值，使内容缓冲和显示缓冲无效。派生类调用此方法，用于实现属性更改通知：
        ///     protected static void OnContentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        ///     {
        ///         (d as BarcodeControl).UpdateContentAndVisualCache();
        ///     }
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        protected static void OnContentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //更新显示缓冲
            ((ContentCacheControl)d).UpdateContentAndVisualCache();
        }

        /// <summary>
        /// 更改了显示属性值，使显示缓冲无效。派生类调用此方法，用于实现属性更改通知：
        ///     protected static void OnVisualValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        ///     {
        ///         (d as ContentCacheControl).UpdateVisualCache();
        ///     }
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        protected static void OnVisualValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This static hides the base OnVisualValueChanged, so callbacks with that name in this
            // class and its derived classes rebuild the visual cache instead of only invalidating
            // it. They skip the rebuild entirely while the control is locked or frozen.
            ContentCacheControl control = d as ContentCacheControl;
            if ((control.IsLocked == false) && (control.IsFreezed == false))
                control.UpdateVisualCache();
        }

        /// <summary>
        /// 修改LayoutTranform第三个参数的无用方法
        /// </summary>
        /// <param name="d"></param>
        /// <param name="baseValue"></param>
        /// <returns></returns>
        protected static object OnDummyCoerceValueCallback(DependencyObject d, object baseValue)
        {
            // Returns the value unchanged, so coercion never alters LayoutTransform.
            return baseValue;
        }

        /// <summary>
        /// Any LayoutTransform change on this type and its derived types now rebuilds the visual
        /// cache.
        /// </summary>
        static ContentCacheControl()
        {
            //此属性的更改会导致显示的更改。
            LayoutTransformProperty.OverrideMetadata(typeof(ContentCacheControl), new FrameworkPropertyMetadata(OnVisualValueChanged, OnDummyCoerceValueCallback));
        }

        /// <summary>
        /// The update overrides run here, before any derived constructor body, so they must work
        /// with derived fields still at their default values.
        /// </summary>
        public ContentCacheControl() { UpdateContentAndVisualCache(); }
        protected override void OnControlScalerChanged(string propertyName)
        {
            base.OnControlScalerChanged(propertyName);
            // Any scaler change, including the empty-name batch notice, rebuilds both caches,
            // subject to Lock and Freeze.
            UpdateContentAndVisualCache();
        }

        /// <summary>
        /// 数据加载的标准通知。
        /// </summary>
        public override void BeginInit()
        {
            base.BeginInit();
            // XAML loading calls BeginInit before setting properties and EndInit afterwards, so
            // the property callbacks in between are skipped and a single rebuild follows in
            // Unlock.
            Lock();
        }

        /// <summary>
        /// 数据加载的标准通知。
        /// </summary>
        public override void EndInit()
        {
            base.EndInit();
            Unlock();
        }

        /// <summary>
        /// 锁定界面更新。
        /// </summary>
        public void Lock()
        {
            // Lock calls are not counted: one Unlock ends any number of them.
            m_isLocked = true;
        }

        /// <summary>
        /// 解锁界面更新，界面立即更新内容和显示缓冲。
        /// </summary>
        public void Unlock()
        {
            // Rebuilds only if the control was locked, so an unmatched Unlock does nothing.
            if (m_isLocked)
            {
                m_isLocked = false;
                UpdateContentAndVisualCache();
            }
        }

        /// <summary>
        /// 查询是否被锁定。
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsLocked
        {
            get { return m_isLocked; }
        }

        /// <summary>
        /// 冻结界面更新。
        /// </summary>
        public void Freeze()
        {
            // Not counted either; a single UnFreeze ends it.
            m_isFreezed = true;
        }

        /// <summary>
        /// 解冻界面更新，界面立即更新显示缓冲。
        /// </summary>
        public void UnFreeze()
        {
            if (m_isFreezed)
            {
                m_isFreezed = false;
                // While locked, Unlock does the full rebuild.
                if (m_isLocked == false)
                    UpdateVisualCache();
            }
        }
        /// <summary>
        /// 查询是否被冻结。
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsFreezed
        {
            get { return m_isFreezed; }
        }
    }
}
