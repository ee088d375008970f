using System;
using System.Windows.Controls;

namespace MELVEBEX
{
    // SKELETON
    public class NumericUpDown : Control
    {
        public class ValueChangedArgs : EventArgs { }
        public class ValueChangingArgs : EventArgs { }
    }
}
