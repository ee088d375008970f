/*
 * Event contract reporting property changes with WPF dependency-property change arguments.
 */
using System.Windows;

namespace MELVEBEX.Objects
{
    public delegate void PropertyChangedHandler(object sender, DependencyPropertyChangedEventArgs e);

    public interface IPropertyChanged
	{
		event PropertyChangedHandler PropertyChanged;
	}
}
