/*
 * Compares and copies WPF objects by serializing them to XAML with XamlWriter.Save. Two objects
 * count as equal when their XAML strings match. A clone is the object parsed back from that
 * string, or null if saving or parsing throws.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace Beldator.Helpers
{
    public static class DependencyObjectExtension
    {
        /// <summary>
        /// 比较DependencyObject是否相等
        /// </summary>
        public static bool XamlEquals(this DependencyObject This, DependencyObject compareTo)
        {
            if (compareTo == null)
            {
                return false;
            }
            return XamlWriter.Save(This) == XamlWriter.Save(compareTo);
        }

        /// <summary>
        /// 克隆一个DependencyObject
        /// </summary>
        public static DependencyObject Clone(this DependencyObject This)
        {
            try
            {
                return XamlReader.Parse(XamlWriter.Save(This)) as DependencyObject;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
