using System.Windows;
using MELVEBEX.Objects;

namespace MELVEBEX
{
    // SKELETON
    public class PropertyChangedObject : DependencyObject
    {
        protected virtual void RaisePropertyChanged(DependencyPropertyChangedEventArgs e) { }
    }
}
