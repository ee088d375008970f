/*
 * Property page for an item's position, size, rotation, lock and print flags. Loaded converts the
 * canvas coordinates and size from device-independent pixels (96 per inch) to millimetres for the
 * text boxes. AcceptChanges converts the values back with × 96 / 25.4 and applies them through the
 * parent DesignerCanvas. Any edit only sets ContentIsChanged, and the returned flags add Position
 * or Dimension when those values differ from the item's.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MELVEBEX {
  /// <summary>
  /// UcPropGeneral.xaml 的交互逻辑
  /// </summary>
  public partial class UcPropGeneral : UcPropertyPage {
    public DesignerItem Item { get; set; }

    /// <summary>
    /// 为简单,设置值不进行有效性判断
    /// </summary>
    public override UcPPChangeType AcceptChanges(ref Size? preferSize) {
      if(!this.ContentIsChanged)
        return UcPPChangeType.None;

      UcPPChangeType changeType = UcPPChangeType.General;
      // MyLengthHelper.Equals compares the item's pixels with the edited millimetres converted to
      // pixels; for example, 25.4 mm becomes 96 px.
      if(!MyLengthHelper.Equals(Canvas.GetLeft(Item), txtLeft.GetLength() * 96 / 25.4) ||
        !MyLengthHelper.Equals(Canvas.GetTop(Item), txtTop.GetLength() * 96 / 25.4)) {
        changeType |= UcPPChangeType.Position;
      }
      if(!MyLengthHelper.Equals(Item.Width, txtWidth.GetLength() * 96 / 25.4) ||
        !MyLengthHelper.Equals(Item.Height, txtHeight.GetLength() * 96 / 25.4)) {
        changeType |= UcPPChangeType.Dimension;
      }
      DesignerCanvas dc = VisualTreeHelper.GetParent(Item) as DesignerCanvas;
      // Position and size are written every time, not only when a flag was raised.
      dc.SetPos(Item, txtLeft.GetLength() * 96 / 25.4, txtTop.GetLength() * 96 / 25.4);
      dc.SetSize(Item, txtWidth.GetLength() * 96 / 25.4, txtHeight.GetLength() * 96 / 25.4);
      if(radioRotate90.IsChecked.Value) {
        Item.RotateAngle = 90;
      }
      else if(radioRotate180.IsChecked.Value) {
        Item.RotateAngle = 180;
      }
      else if(radioRotate270.IsChecked.Value) {
        Item.RotateAngle = 270;
      }
      else {
        Item.RotateAngle = 0;
      }

      Item.IsLocked = chkLock.IsChecked.Value;
      // The check box shows the inverse: ticked means the item is not printed.
      Item.IsPrint = !chkPrint.IsChecked.Value;


      // Only a size change reports the canvas size back to the caller through preferSize.
      if(changeType.HasFlag(UcPPChangeType.Dimension))
        preferSize = dc.GetSize(Item);

      return changeType;
    }
 
    public UcPropGeneral() {
      InitializeComponent();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e) {
      if(Item == null) return;
      txtLeft.Text = MyLengthHelper.ToString(Canvas.GetLeft(Item) * 25.4 / 96);
      txtTop.Text = MyLengthHelper.ToString(Canvas.GetTop(Item) * 25.4 / 96);
      txtWidth.Text = MyLengthHelper.ToString(Item.Width * 25.4 / 96);
      txtHeight.Text = MyLengthHelper.ToString(Item.Height * 25.4 / 96);

      // Angles other than 90, 180 and 270 select 0, which AcceptChanges then writes back as 0.
      switch(Item.RotateAngle) {
        case 90:
          radioRotate90.IsChecked = true;
          break;
        case 180:
          radioRotate180.IsChecked = true;
          break;
        case 270:
          radioRotate270.IsChecked = true;
          break;
        default:
          radioRotate0.IsChecked = true;
          break;
      }
      chkLock.IsChecked = Item.IsLocked;
      chkPrint.IsChecked = !Item.IsPrint;

      ContentIsChanged = false;
    }


    private void txt_TextChanged(object sender, TextChangedEventArgs e) {
      ContentIsChanged = true;
    }

    private void radio_Checked(object sender, RoutedEventArgs e) {
      ContentIsChanged = true;
    }

    private void check_Checked(object sender, RoutedEventArgs e) {
      ContentIsChanged = true;
    }
  }
}
