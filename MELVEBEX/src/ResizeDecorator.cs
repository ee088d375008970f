/*
 * Control that shows or hides a ResizeAdorner for the item in its DataContext, driven by the
 * ShowDecorator dependency property. The adorner is created on the first show and added to this
 * control's adorner layer. After that, false only hides it. Unloaded removes it from the layer and
 * drops the reference.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MELVEBEX
{
	public class ResizeDecorator : Control
	{
		public ResizeChrome Chrome
		{
			get
			{
				// Null until an adorner has been created, and again after Unloaded.
				if (adorner == null) return null;
				return adorner.chrome;
			}
		}

		#region Show/HideDecorator

		private ResizeAdorner adorner;

		public static readonly DependencyProperty ShowDecoratorProperty =
		   DependencyProperty.Register(
			  "ShowDecorator",
			  typeof(bool),
			  typeof(ResizeDecorator),
			  new FrameworkPropertyMetadata(false, new PropertyChangedCallback(ShowDecoratorProperty_Changed)));

		public bool ShowDecorator
		{
			get { return (bool)GetValue(ShowDecoratorProperty); }
			set { SetValue(ShowDecoratorProperty, value); }
		}


		private static void ShowDecoratorProperty_Changed(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			ResizeDecorator decorator = (ResizeDecorator)d;

			if ((bool)e.NewValue)
				decorator.ShowAdorner();
			else
				decorator.HideAdorner();
		}

		private void HideAdorner()
		{
			if (adorner != null)
				adorner.Visibility = Visibility.Hidden;
		}

		private void ShowAdorner()
		{
			// If no adorner layer is found yet, nothing is created, and a later ShowAdorner call
			// tries again.
			if (adorner == null && ShowDecorator)
			{
				AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
				if (adornerLayer != null)
				{
					// A null result is still passed to ResizeAdorner when the DataContext is not a
					// ContentControl.
					ContentControl designerItem = DataContext as ContentControl;
					adorner = new ResizeAdorner(designerItem);
					adornerLayer.Add(adorner);
				}
			}
			if (adorner != null)
			{
				if (ShowDecorator)
				{
					adorner.Visibility = Visibility.Visible;
				}
				else
				{
					adorner.Visibility = Visibility.Hidden;
				}
			}
		}

		#endregion

		public ResizeDecorator()
		{
			this.Unloaded += new RoutedEventHandler(ResizeDecorator_Unloaded);
		}

		private void ResizeDecorator_Unloaded(object sender, RoutedEventArgs e)
		{
			if (adorner != null)
			{
				AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
				if (adornerLayer != null)
				{
					adornerLayer.Remove(adorner);
				}
				// Cleared so that showing after a reload builds a new adorner instead of reusing
				// the removed one.
				adorner = null;
			}
		}
	}
}
