/*
 * Builds a tabbed property dialog for one DesignerItem. The general page is always added, a data
 * page is added when the content implements IItemData, and a type-specific page is added when the
 * content's CreatePropertyPage returns one. The font tab is always removed. Each page is hosted in
 * gridContainer, linked to its tab through TabItem.Tag, and made visible only while its tab is
 * selected. OK accepts each changed page's edits and combines their change flags. The last
 * selected page type is remembered per content type in a static dictionary that all dialogs share.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Beldator.Helpers;
using MELVEBEX;
using MELVEBEX.Objects;

namespace MELVEBEX
{
    public partial class ItemPropertyDialog : Window
    {
        protected DesignerItem item = null;

        protected UcPropGeneral propGeneral = null;
        protected UcPropData propData = null;
        protected UcPropertyPage propDefined = null;

        /// <summary>
        /// Keyed by the item's content type and holding the page type last shown, so the next
        /// dialog for the same kind of content reopens on that page.
        /// </summary>
        protected static Dictionary<Type, Type> s_LastSelectedTab
            = new Dictionary<Type, Type>();

        public Size? PreferSize { get; protected set; }

        public UcPPChangeType ChangeType { get; protected set; }

        /// <summary>
        /// True when any page that exists reports unsaved edits.
        /// </summary>
        public bool ContentIsChanged {
            get {
                if (null != propGeneral && propGeneral.ContentIsChanged)
                    return true;
                if (null != propData && propData.ContentIsChanged)
                    return true;
                if (null != propDefined && propDefined.ContentIsChanged)
                    return true;

                return false;
            }
        }

        public ItemPropertyDialog() {
            InitializeComponent();
        }

        /// <summary>
        /// Pages are created in the order general, data, type-specific; the tab header for the
        /// type-specific page takes its icon and name from the content's ItemTypeDesc.
        /// </summary>
        public ItemPropertyDialog(DesignerItem item)
            : this() {
            this.item = item;

            object itemContent = item.Content;

            // 基本属性设置
            propGeneral = new UcPropGeneral();
            propGeneral.Item = item;
            SetTabControl(tabGeneral, propGeneral);

            // 数据设置
            if (itemContent is IItemData) {
                propData = new UcPropData();
                propData.Item = itemContent as IItemData;
                SetTabControl(tabData, propData);
            } else {
                tabCtrl.Items.Remove(tabData);
            }

            // 字体
            tabCtrl.Items.Remove(tabFont);

            // 该类型自定义属性
            if (itemContent is IItemContent) {
                propDefined = (itemContent as IItemContent).CreatePropertyPage();
            }

            if (null != propDefined) {
                // 设置抬头
                ItemTypeDesc desc = (item.Content as IItemContent).ItemTypeDesc;
                imgDefined.Source = MyApplication.LoadImage(desc.IconFile);
                tbDefined.Text = desc.TypeName;
                SetTabControl(tabDefined, propDefined);
            } else
                tabCtrl.Items.Remove(tabDefined);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            LoadSelectedTab();

            // Called once with null arguments so page visibility matches the tab chosen by
            // LoadSelectedTab.
            tabCtrl_SelectionChanged(this, null);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            SaveSelectedTab();
        }
        
        /// <summary>
        /// Pages start collapsed and become their own focus scopes. Storing the page in the tab's
        /// Tag is what lets the selection handler and SelectTab find it.
        /// </summary>
        protected void SetTabControl(TabItem item, UserControl ctrl) {
            ctrl.HorizontalAlignment = HorizontalAlignment.Stretch;
            ctrl.VerticalAlignment = VerticalAlignment.Stretch;
            ctrl.Visibility = Visibility.Collapsed;
            FocusManager.SetIsFocusScope(ctrl, true);
            item.Tag = ctrl;
            gridContainer.Children.Add(ctrl);
        }

        private void tabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            foreach (TabItem tabItem in tabCtrl.Items) {
                Control ctrl = tabItem.Tag as Control;
                if (null != ctrl) {
                    if (tabItem.IsSelected) {
                        ctrl.Visibility = Visibility.Visible;
                        // 必须这么写，否则Visibility刚刚更改时，Focus不能正确工作
                        ctrl.Focus();
                    } else {
                        ctrl.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e) {
            // When focus moves from a button to the window itself, the event is marked handled and
            // the base handler is skipped.
            if (this == e.NewFocus && e.OldFocus is System.Windows.Controls.Primitives.ButtonBase) {
                e.Handled = true;
            } else {
                base.OnPreviewLostKeyboardFocus(e);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e) {
            if(ContentIsChanged) {
                Size? preferSize = null;
                UcPPChangeType type = UcPPChangeType.None;
                // The prefer-size value is passed by ref to each changed page in turn, so a later
                // page may replace a size set by an earlier one.
                if(null != propGeneral && propGeneral.ContentIsChanged)
                    type |= propGeneral.AcceptChanges(ref preferSize);
                if(null != propData && propData.ContentIsChanged)
                    type |= propData.AcceptChanges(ref preferSize);
                if(null != propDefined && propDefined.ContentIsChanged)
                    type |= propDefined.AcceptChanges(ref preferSize);

                // The dialog ends with true, publishing PreferSize and ChangeType, only when some
                // page reported a change flag.
                if(type != UcPPChangeType.None) {
                    PreferSize = preferSize;
                    ChangeType = type;
                    this.EndDialog(true);
                } else
                    this.EndDialog(false);
            } else
                this.EndDialog(false);
        }

        // 记录最后编辑的控件类型
        protected void LoadSelectedTab() {
            if (null == item)
                return;

            // Tries in order: the page last used for this content type, then the data page, then
            // the type-specific page; if none is chosen, the tab control's own selection stays.
            Type itemContentType = item.Content.GetType();
            if (s_LastSelectedTab.ContainsKey(itemContentType)) {
                if (SelectTab(s_LastSelectedTab[itemContentType]))
                    return;
            }

            if (null != propData) {
                if (SelectTab(propData.GetType()))
                    return;
            }

            if (null != propDefined) {
                SelectTab(propDefined.GetType());
                return;
            }
        }

        protected void SaveSelectedTab() {
            if (null == item)
                return;

            // Records the type of the control in the selected tab's Tag under the content type.
            Type pageType = (tabCtrl.SelectedItem as TabItem).Tag.GetType();
            s_LastSelectedTab[item.Content.GetType()] = pageType;
        }

        protected bool SelectTab(Type pageType) {
            foreach (TabItem tabItem in tabCtrl.Items) {
                // Matches a tab by the type of the page in its Tag and selects the first match.
                if (tabItem.Tag.GetType().Equals(pageType)) {
                    tabItem.IsSelected = true;
                    return true;
                }
            }

            return false;
        }
    }
}
