/*
 * Carries a position or size change: nullable new coordinates and dimensions, an optional original
 * rectangle, and a flag allowing every value to change.
 */
using System.Windows;

namespace MELVEBEX.Objects
{
    public class ItemPositionChangeInfo
    {
        public bool AllowChangeAll;
        public Rect? OriginalRect;
        /// <summary>
        /// Null means no new value was given for that coordinate or dimension.
        /// </summary>
        public double? NewX;
        public double? NewY;
        public double? NewWidth;
        public double? NewHeight;

        public ItemPositionChangeInfo(){}
        public ItemPositionChangeInfo(bool AllowChangeAll)
        {
            this.AllowChangeAll = AllowChangeAll;
        }
		public ItemPositionChangeInfo(bool AllowChangeAll, Rect OriginalRect)
		{
			this.AllowChangeAll = AllowChangeAll;
			this.OriginalRect = OriginalRect;
		}
	}
}
