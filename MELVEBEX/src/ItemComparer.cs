/*
 * Wraps a delegate that compares two DesignerItems as a non-generic IComparer, so ArrayList
 * sorting can use it.
 */
using System.Collections;

namespace MELVEBEX
{
    public delegate int ItemComparer(DesignerItem item1, DesignerItem item2);

    /// <summary>
    /// Lets an ItemComparer sort an ArrayList of DesignerItems.
    /// </summary>
    public class ItemComparerAdapter : IComparer
    {
        private ItemComparer comparer;

        public ItemComparerAdapter(ItemComparer comparer)
        {
            this.comparer = comparer;
        }

        public int Compare(object x, object y)
        {
            // Objects that are not DesignerItems reach the delegate as null, because as yields
            // null instead of throwing.
            return comparer(x as DesignerItem, y as DesignerItem);
        }
    }
}
