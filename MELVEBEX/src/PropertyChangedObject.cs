using System.ComponentModel;
using System.Windows;
using MELVEBEX.Objects;

namespace MELVEBEX
{
    /// <summary>
    /// A dependency object that reports its property changes, so the designer can log them for
    /// undo. Derived classes choose which changes go out by overriding RaisePropertyChanged.
    /// </summary>
    public class PropertyChangedObject : DependencyObject, IPropertyChanged
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public event PropertyChangedHandler PropertyChanged;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            RaisePropertyChanged(e);
        }

        protected virtual void RaisePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }
}
