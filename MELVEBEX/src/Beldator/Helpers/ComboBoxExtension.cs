/*
 * Selection helpers for combo boxes whose items are ComboBoxItems carrying their value in Tag
 * (enum values, strings or objects), and a copy of a template item with new content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Beldator.Helpers
{
    public static class ComboBoxExtension
    {
        /// <summary>
        /// The selected item's Tag as T; default(T) when nothing is selected or the Tag is no T.
        /// </summary>
        public static T GetSelectedTag<T>(this ComboBox This)
        {
            FrameworkElement item = This.SelectedItem as FrameworkElement;
            if (item != null && item.Tag is T)
                return (T)item.Tag;
            return default(T);
        }

        public static string GetSelectedTag(this ComboBox This)
        {
            return This.GetSelectedTag<string>();
        }

        public static bool SelectEnum<T>(this ComboBox This, T value)
        {
            return This.SelectObject(value);
        }

        /// <summary>
        /// Selects the first item whose Tag equals value (null selects an item without Tag); the
        /// selection is left alone when none matches.
        /// </summary>
        public static bool SelectObject(this ComboBox This, object value)
        {
            for (int i = 0; i < This.Items.Count; i++)
            {
                FrameworkElement item = This.Items[i] as FrameworkElement;
                if (item != null && object.Equals(item.Tag, value))
                {
                    This.SelectedIndex = i;
                    return true;
                }
            }
            return false;
        }

        public static bool SelectString(this ComboBox This, string value)
        {
            return This.SelectObject(value);
        }

        /// <summary>
        /// Selects the item whose content text is value; an editable box without such an item
        /// shows value as typed text.
        /// </summary>
        public static bool SelectContent(this ComboBox This, string value)
        {
            for (int i = 0; i < This.Items.Count; i++)
            {
                if (GetContent(This.Items[i]) == value)
                {
                    This.SelectedIndex = i;
                    return true;
                }
            }
            This.SelectedIndex = -1;
            if (This.IsEditable)
                This.Text = value;
            return false;
        }

        public static string GetSelectedContent(this ComboBox This)
        {
            if (This.SelectedItem == null)
                return This.IsEditable ? This.Text : null;
            return GetContent(This.SelectedItem);
        }

        static string GetContent(object item)
        {
            ContentControl cc = item as ContentControl;
            object content = cc != null ? cc.Content : item;
            return content == null ? null : content.ToString();
        }

        /// <summary>
        /// A new item with the template's local values and bindings; content becomes its
        /// DataContext, and also its Content unless the template binds Content.
        /// </summary>
        public static ComboBoxItem Clone(this ComboBoxItem This, object content)
        {
            ComboBoxItem item = new ComboBoxItem();
            LocalValueEnumerator values = This.GetLocalValueEnumerator();
            while (values.MoveNext())
            {
                DependencyProperty dp = values.Current.Property;
                if (dp.ReadOnly || dp == ComboBoxItem.IsSelectedProperty || dp == FrameworkElement.NameProperty)
                    continue;
                BindingBase binding = BindingOperations.GetBindingBase(This, dp);
                if (binding != null)
                    BindingOperations.SetBinding(item, dp, binding);
                else
                    item.SetValue(dp, values.Current.Value);
            }
            item.DataContext = content;
            if (!BindingOperations.IsDataBound(item, ContentControl.ContentProperty))
                item.Content = content;
            return item;
        }

        public static ComboBoxItem Clone(this ComboBoxItem This, object content, object tag)
        {
            ComboBoxItem item = This.Clone(content);
            item.Tag = tag;
            return item;
        }
    }
}
