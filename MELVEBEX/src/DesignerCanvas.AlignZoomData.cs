/*
 * Handles the canvas's WPF commands, mostly as CanExecute/Executed pairs: layout and font-size
 * edits on selected items, view zoom, picking and stepping through external data, and the label
 * printer DPI. Zoom needs both viewZoomRate and LabelDpiX/LabelDpiY, so the DPI must be positive
 * before a zoom change reaches RenderTransform. Record navigation moves theDataManager first, then
 * steps every sequence-data item by the same number of rows and raises one SystemInfo notice. Most
 * Executed handlers end with CommandManager.InvalidateRequerySuggested so the enabled state of
 * buttons is checked again after positions or sizes change. The nested classes and enums hold
 * undo-log and drag-backup records.
 */
using System;
using System.Collections;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;

using Microsoft.Win32;
using MELVEBEX.Objects;
using Beldator.Helpers;
using Milelix.PixelAlignControl;

namespace MELVEBEX
{
  public partial class DesignerCanvas : Canvas, ISpyInfoChange
  {
    /// <summary>
    /// Same shape as the (item, param) lambdas given to LoopAllItems below. ItemFilter matches the
    /// content predicates given to FirstSelected and CountSelected.
    /// </summary>
    public delegate void ItemAction(DesignerItem item, object param);
    private delegate void ItemActionCheck(DesignerItem item, bool isChecked);
    public delegate bool ItemFilter(object itemContent);

    #region 对象布局操作

    private void FontSizeUp_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      // Only the first qualifying selected item decides the state. Its size must sit more than
      // 0.01 below the maximum, so a size that is at the limit within rounding error counts as
      // reached.
      var firstSelected = FirstSelected((content) => (content is IFontSize || content is IFontSize2));
      if (firstSelected != null)
      {
        e.CanExecute = GetItemFontSize(firstSelected) < MyFontSize.s_MaxFontSize - 0.01;
        return;
      }
      e.CanExecute = false;
    }

    private void FontSizeDown_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      double fontSize = 0;
      // The out overload returns false for items that have no font size, so those items are
      // skipped. Each remaining item steps down from its own current size, not from the primary
      // item's size.
      foreach (DesignerItem item in SelectedItems)
        if (GetItemFontSize(item, out fontSize))
        {
          fontSize = MyFontSize.PrevSize(fontSize);
          SetItemFontSize(item, fontSize);
        }
      CommandManager.InvalidateRequerySuggested();
    }

    private void FontSizeDown_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      var firstSelected = FirstSelected((content) => (content is IFontSize || content is IFontSize2));
      if (firstSelected != null)
      {
        e.CanExecute = GetItemFontSize(firstSelected) > MyFontSize.s_MinFontSize + 0.01;
        return;
      }
      e.CanExecute = false;
    }

    private void Alignment_Enabled_ChangePos1N(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = !IsLocked && SelectedCount >= 1;
    }

    private void Alignment_Enabled_ChangePos2N(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = !IsLocked && SelectedCount >= 2;
    }

    private void Alignment_Enabled_ChangePos3N(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = !IsLocked && SelectedCount >= 3;
    }

    private void Alignment_Enabled_ChangeWidthN(object sender, CanExecuteRoutedEventArgs e)
    {
      // Counts the selected items whose width can be changed. At least two are needed: one to
      // supply the width and one to receive it.
      e.CanExecute = !IsLocked && CountSelected((content) => (!(content is INChangeWidth))) >= 2;
    }

    private void Alignment_Enabled_ChangeHeightN(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = !IsLocked && CountSelected((content) => (!(content is INChangeHeight))) >= 2;
    }

    private void AlignLeft_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // The filter accepts any content, so the primary item is whatever FirstSelected returns
      // first. That item is the reference and is never moved itself.
      DesignerItem primaryItem = FirstSelected((content) => (true));
      if (primaryItem == null)
        return;

      double left = Canvas.GetLeft(primaryItem);
      foreach (DesignerItem item in SelectedItems)
        if (item != primaryItem && !item.IsLocked)
          SetLeft(item, left);
      CommandManager.InvalidateRequerySuggested();
    }

    private void AlignTop_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      DesignerItem primaryItem = FirstSelected((content) => (true));
      if (primaryItem == null)
        return;
      double top = Canvas.GetTop(primaryItem);

      foreach (DesignerItem item in SelectedItems)
        if (item != primaryItem && !item.IsLocked)
          SetTop(item, top);
      CommandManager.InvalidateRequerySuggested();
    }

    private void AlignRight_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      DesignerItem primaryItem = FirstSelected((content) => (true));
      if (primaryItem == null)
        return;

      // Right edges are matched by moving left edges. With the primary at left 10 and width 50,
      // the right edge is 60, so an item of width 20 gets left 40.
      double right = Canvas.GetLeft(primaryItem) + primaryItem.Width;
      foreach (DesignerItem item in SelectedItems)
        if (item != primaryItem && !item.IsLocked)
        {
          SetLeft(item, right - item.Width);
        }
      CommandManager.InvalidateRequerySuggested();
    }

    private void AlignBottom_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      DesignerItem primaryItem = FirstSelected((content) => (true));
      if (primaryItem == null)
        return;

      double bottom = Canvas.GetTop(primaryItem) + primaryItem.Height;
      foreach (DesignerItem item in SelectedItems)
        if (item != primaryItem && !item.IsLocked)
        {
          SetTop(item, bottom - item.Height);
        }
      CommandManager.InvalidateRequerySuggested();
    }

    private void AlignSameWidth_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // The reference item must itself be width-changeable. Targets that are INChangeWidth or
      // locked keep their width.
      DesignerItem primaryItem = FirstSelected((content) => (!(content is INChangeWidth)));
      if (primaryItem == null)
        return;

      double width = primaryItem.Width;
      foreach (DesignerItem item in SelectedItems)
        if (item != primaryItem && !(item.Content is INChangeWidth) && !item.IsLocked)
          ChangeDimension(item, width, null);
      CommandManager.InvalidateRequerySuggested();
    }

    private void AlignSameHeight_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      DesignerItem primaryItem = FirstSelected((content) => (!(content is INChangeHeight)));
      if (primaryItem == null)
        return;

      double height = primaryItem.Height;
      foreach (DesignerItem item in SelectedItems)
        if (item != primaryItem && !(item.Content is INChangeHeight) && !item.IsLocked)
          ChangeDimension(item, null, height);
      CommandManager.InvalidateRequerySuggested();
    }

    private void AlignSameAll_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // Only the height filter picks the items; an item that is INChangeWidth but not
      // INChangeHeight gets the height alone.
      DesignerItem primaryItem = FirstSelected((content) => (!(content is INChangeHeight)));
      if (primaryItem == null)
        return;

      double width = primaryItem.Width;
      double height = primaryItem.Height;
      foreach (DesignerItem item in SelectedItems)
        if (item != primaryItem && !(item.Content is INChangeHeight) && !item.IsLocked)
          ChangeDimension(item, (item.Content is INChangeWidth) ? (double?)null : width, height);
      CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Centers each unlocked item on the canvas, not on a primary item. With a canvas width of 400
    /// and an item width of 100, left becomes 150.
    /// </summary>
    private void AlignHorizontalCenter_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      foreach (DesignerItem item in SelectedItems)
        if (!item.IsLocked)
          SetLeft(item, (this.Width - item.Width) / 2);
      CommandManager.InvalidateRequerySuggested();
    }

    private void AlignVerticalCenter_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      foreach (DesignerItem item in SelectedItems)
        if (!item.IsLocked)
          SetTop(item, (this.Height - item.Height) / 2);
      CommandManager.InvalidateRequerySuggested();
    }

    private static int ItemHorizontalCenterComparer(DesignerItem item1, DesignerItem item2)
    {
      double left1 = item1.CenterHorizontal;
      double left2 = item2.CenterHorizontal;
      if (left1 > left2)
        return 1;
      if (left1 < left2)
        return -1;
      return 0;
    }

    private void AlignSameHorizontalGap_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // The selection is copied before sorting, so SelectedItems keeps its own order.
      ArrayList sorted = (ArrayList)SelectedItems.Clone();
      sorted.Sort(new ItemComparerAdapter(ItemHorizontalCenterComparer));

      // Fewer than three items have no interior item to move.
      if (sorted.Count < 3)
        return;

      DesignerItem begin = sorted[0] as DesignerItem;
      DesignerItem end = sorted[sorted.Count - 1] as DesignerItem;

      // The two outer items stay fixed, and interior centers are spaced evenly between them. With
      // centers 0, 10 and 100, the gap is 50, so the middle center becomes 50.
      double gap = (end.CenterHorizontal - begin.CenterHorizontal) / (sorted.Count - 1);
      double left = begin.CenterHorizontal + gap;
      for (int i = 1; i <= sorted.Count - 2; i++)
      {
        DesignerItem item = sorted[i] as DesignerItem;
        if (!item.IsLocked)
          SetLeft(item, left - item.Width / 2);
        // The position advances even for a locked item, so the items after it still land in their
        // slots.
        left += gap;
      }
      CommandManager.InvalidateRequerySuggested();
    }

    private static int ItemVerticalCenterComparer(DesignerItem item1, DesignerItem item2)
    {
      double top1 = item1.CenterVertical;
      double top2 = item2.CenterVertical;
      if (top1 > top2)
        return 1;
      if (top1 < top2)
        return -1;
      return 0;
    }

    private void AlignSameVerticalGap_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      ArrayList sorted = (ArrayList)SelectedItems.Clone();
      sorted.Sort(new ItemComparerAdapter(ItemVerticalCenterComparer));

      if (sorted.Count < 3)
        return;

      DesignerItem begin = sorted[0] as DesignerItem;
      DesignerItem end = sorted[sorted.Count - 1] as DesignerItem;

      double gap = (end.CenterVertical - begin.CenterVertical) / (sorted.Count - 1);
      double top = begin.CenterVertical + gap;
      for (int i = 1; i <= sorted.Count - 2; i++)
      {
        DesignerItem item = sorted[i] as DesignerItem;
        if (!item.IsLocked)
          SetTop(item, top - item.Height / 2);
        top += gap;
      }
      CommandManager.InvalidateRequerySuggested();
    }

    private void AlignHorizontalSame_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      DesignerItem primaryItem = FirstSelected((content) => (true));
      if (primaryItem == null)
        return;

      double center = primaryItem.CenterHorizontal;
      foreach (DesignerItem item in SelectedItems)
        if (item != primaryItem && !item.IsLocked)
          SetLeft(item, center - item.Width / 2);
      CommandManager.InvalidateRequerySuggested();
    }

    private void AlignVerticalSame_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      DesignerItem primaryItem = FirstSelected((content) => (true));
      if (primaryItem == null)
        return;

      double center = primaryItem.CenterVertical;
      foreach (DesignerItem item in SelectedItems)
        if (item != primaryItem && !item.IsLocked)
          SetTop(item, center - item.Height / 2);
      CommandManager.InvalidateRequerySuggested();
    }

    private void Rotate_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      int angle = 0;
      // The command parameter must be an integer string of degrees. It is added to each unlocked
      // item's current angle. Nothing rotates when the canvas is locked or the parameter does not
      // parse.
      if (!IsLocked && int.TryParse(e.Parameter as string, out angle))
        foreach (DesignerItem item in SelectedItems)
          if (!item.IsLocked)
            item.RotateAngle += angle;
      CommandManager.InvalidateRequerySuggested();
    }
    #endregion    

    #region 对象选择

    private void Selection_Enabled_1(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = SelectedCount == 1;
    }

    private void Selection_Enabled_01(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = SelectedCount <= 1;
    }

    private void Selection_Enabled1N(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = SelectedCount >= 1;
    }
    #endregion    

    #region 视图缩放
    public event EventHandler ZoomRateChanged;

    /// <summary>
    /// The lower bound used by SetViewZoomRate. The upper bound of 5 is written inline there and in
    /// ViewZoomIn_Enabled.
    /// </summary>
    protected const double MinZoomRate = 0.1;

    protected void InvokeZoomRateChanged()
    {
      if (ZoomRateChanged != null)
        ZoomRateChanged(this, EventArgs.Empty);
    }

    public double ViewZoomRate
    {
      get { return viewZoomRate; }
    }

    /// <summary>
    /// Returns true only when the stored rate changed and the transform was applied. When LabelDpiX
    /// is 0 or less, the new rate is stored but no transform is set and no event fires.
    /// </summary>
    public bool SetViewZoomRate(double value)
    {
      if (value < MinZoomRate)
        value = MinZoomRate;
      else if (value > 5)
        value = 5;

      // Truncates to two decimals: 1.237 becomes 1.23. This keeps the equality check below stable.
      value = (long)(value * 100) / 100.0;

      if (viewZoomRate == value)
        return false;

      viewZoomRate = value;

      if (LabelDpiX <= 0)
        return false;

      // The scale combines label DPI with the zoom rate. See HorizontalZoom.
      this.RenderTransform =
        new ScaleTransform(HorizontalZoom, VerticalZoom);

      InvokeZoomRateChanged();
      return true;
    }

    public string ShownZoomRate
    {
      get
      {
        // Rounds to a whole percent: 1.23 gives 123.5, which truncates to 123 and shows as "123%".
        int rate4display = (int)(viewZoomRate * 100 + 0.5);
        return string.Format("{0}%", rate4display);
      }
    }

    public double HorizontalZoom
    {
      get
      {
        if (LabelDpiX <= 0)
          return 1;
        else
          return LabelDpiX * ViewZoomRate / 96;
      }
    }

    public double VerticalZoom
    {
      get
      {
        if (LabelDpiY <= 0)
          return 1;
        else
          return LabelDpiY * ViewZoomRate / 96;
      }
    }

    public Size Viewport
    {
      get;
      set;
    }

    public delegate void CenterViewRequestHandler(object sender);
    public event CenterViewRequestHandler CenterViewRequest;
    protected void InvokeCenterViewRequest()
    {
      if (CenterViewRequest != null)
        CenterViewRequest(this);
    }

    /// <summary>
    /// The integer division turns fixedRate 1, 2, 5 and 10 into multipliers 10, 5, 2 and 1. The
    /// rate is then truncated to steps of 0.1, 0.2, 0.5 and 1. For example, 1.205 with fixedRate 2
    /// gives 6.025, which truncates to 6, and 6/5 = 1.2.
    /// </summary>
    private static double GetFixedZoomRate(double zoomRate, int fixedRate)
    {
      fixedRate = 10 / fixedRate;
      return (double)((long)(zoomRate * fixedRate)) / fixedRate;
    }

    private void ViewZoomIn_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      double zoomRate = ViewZoomRate;
      // The step grows with the rate. The extra 0.005 keeps a value that should land exactly on a
      // step from truncating just below it. From 0.95: 1.055 becomes 1.0. From 1.0: 1.205 becomes
      // 1.2. From 4.5: 5.005 becomes 5.
      if (zoomRate < 1)
        zoomRate = GetFixedZoomRate(zoomRate + 0.105, 1);
      else if (zoomRate < 2)
        zoomRate = GetFixedZoomRate(zoomRate + 0.205, 2);
      else if (zoomRate < 5)
        zoomRate = GetFixedZoomRate(zoomRate + 0.505, 5);
      else
        zoomRate = GetFixedZoomRate(zoomRate + 1.005, 10);
      if (SetViewZoomRate(zoomRate))
        InvokeCenterViewRequest();
    }

    private void ViewZoomIn_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = ViewZoomRate < 4.999; //5
    }

    private void ViewZoomOut_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      double zoomRate = ViewZoomRate;
      // Subtracting 0.005 and then truncating drops to the step below. From 1.2: 1.195 with
      // fixedRate 2 gives 5.975, which truncates to 5, and 5/5 = 1.0. From 5: 4.995 with fixedRate
      // 10 becomes 4.
      if (zoomRate >= 5)
        zoomRate = GetFixedZoomRate(zoomRate - 0.005, 10);
      else if (zoomRate >= 2)
        zoomRate = GetFixedZoomRate(zoomRate - 0.005, 5);
      else if (zoomRate >= 1)
        zoomRate = GetFixedZoomRate(zoomRate - 0.005, 2);
      else
        zoomRate = GetFixedZoomRate(zoomRate - 0.005, 1);
      if (SetViewZoomRate(zoomRate))
        InvokeCenterViewRequest();
    }

    private void ViewZoomOut_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = ViewZoomRate > 0.101; //MinZoomRate
    }

    private void ViewRefresh_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      DoRefresh();
    }

    private void ViewFitWindow_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      if (LabelDpiX <= 0)
        return;

      // A null argument marks the first call. Resetting the stored rate ensures SetViewZoomRate
      // does not skip the transform because the fitted value equals the old one.
      if (e == null) //initialize
        viewZoomRate = 0; //initialize

      // Each ratio is the viewport size over the label size converted to dots at the label DPI.
      // The smaller ratio is used so the whole label fits in both directions.
      double zoomRateX = Viewport.Width / (labelProperty.LabelWidth * LabelDpiX / LabelProperty.mmPerInch);
      double zoomRateY = Viewport.Height / (labelProperty.LabelHeight * LabelDpiY / LabelProperty.mmPerInch);
      SetViewZoomRate(Math.Min(zoomRateX, zoomRateY));
    }
    #endregion

    #region 外部数据
    private void DataCompany_Executed(object sender, ExecutedRoutedEventArgs e)
    {
    }

    private void DataDepartment_Executed(object sender, ExecutedRoutedEventArgs e)
    {
    }

    private void DataAuthor_Executed(object sender, ExecutedRoutedEventArgs e)
    {
    }

    private void DataSystemOther_Executed(object sender, ExecutedRoutedEventArgs e)
    {
    }

    private void DataDocument_Executed(object sender, ExecutedRoutedEventArgs e)
    {
    }
    #endregion

    #region 数据库连接
    private void ExternalData_Enabled(CanExecuteRoutedEventArgs e, ExternalDataType enabledType)
    {
      // These data commands are always enabled. The handler also syncs the RadioButton passed as
      // the parameter, so exactly the button for the current source shows as checked.
      e.CanExecute = true;
      RadioButton button = e.Parameter as RadioButton;
      if (button != null)
        button.IsChecked = (this.ExternalDataType == enabledType);
    }

    private void ShowExternalDataProperty()
    {
      theDataManager.ShowExternalDataProperty(this);
      // The manager's type after the dialog becomes the canvas's type, whether the user kept or
      // changed the source.
      this.ExternalDataType = theDataManager.ExternalDataType;
    }

    private void ShowExternalDataProperty(ExternalDataType dataType, string connectionString)
    {
      theDataManager.ShowExternalDataProperty(dataType, connectionString, this);
      this.ExternalDataType = theDataManager.ExternalDataType;
    }

    private bool ShowFileTypeDataSelector(ExternalDataType type, string title, string filter)
    {
      // The type is set before the dialog opens. A cancel restores the manager's type, so nothing
      // changes unless a file is chosen.
      this.ExternalDataType = type;
      OpenFileDialog dlgOpenFile = new OpenFileDialog();
      dlgOpenFile.CheckFileExists = true;
      dlgOpenFile.Title = title;
      dlgOpenFile.Filter = filter;
      if (dlgOpenFile.ShowDialog(this))
      {
        ShowExternalDataProperty(type, dlgOpenFile.FileName);
        return true;
      }
      else
      {
        this.ExternalDataType = theDataManager.ExternalDataType;
        return false;
      }
    }

    private void DataExcel_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // Choosing the source that is already active reopens its property view instead of asking for
      // a new file. The other file-based sources follow the same rule.
      if (this.ExternalDataType == ExternalDataType.Excel)
        ShowExternalDataProperty();
      else
        ShowFileTypeDataSelector(ExternalDataType.Excel, Properties.Resources.SelectExcelTitle, Properties.Resources.ExcelFileFilter);
    }

    private void DataExcel_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      ExternalData_Enabled(e, ExternalDataType.Excel);
    }

    private void DataAccess_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      if (this.ExternalDataType == ExternalDataType.Access)
        ShowExternalDataProperty();
      else
        ShowFileTypeDataSelector(ExternalDataType.Access, Properties.Resources.SelectAccessTitle, Properties.Resources.AccessFileFilter);
    }

    private void DataAccess_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      ExternalData_Enabled(e, ExternalDataType.Access);
    }

    private void DataText_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      if (this.ExternalDataType == ExternalDataType.Text)
        ShowExternalDataProperty();
      else
        ShowFileTypeDataSelector(ExternalDataType.Text, Properties.Resources.SelectTextTitle, Properties.Resources.TextFileFilter);
    }

    private void DataText_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      ExternalData_Enabled(e, ExternalDataType.Text);
    }

    private void DataODBC_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      if (this.ExternalDataType == ExternalDataType.ODBC)
        ShowExternalDataProperty();
      else
      {
        // An empty or null DSN counts as a cancel and restores the manager's type.
        this.ExternalDataType = ExternalDataType.ODBC;
        string dsn = ODBCSelector.SelectODBC();
        if (!string.IsNullOrEmpty(dsn))
          ShowExternalDataProperty(ExternalDataType.ODBC, dsn);
        else
          this.ExternalDataType = theDataManager.ExternalDataType;
      }
    }

    private void DataODBC_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      ExternalData_Enabled(e, ExternalDataType.ODBC);
    }

    private void DataView_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      ShowExternalDataProperty();
    }

    private void DataFind_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      theDataManager.SearchExternalData(this);
    }


    private void DataExternal_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = (ExternalDataType != ExternalDataType.None);
    }

    private void DataBegin_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // The starting row is also the number of rows moved back. From row 3, each sequence item
      // steps back 3 times, so the items stay aligned with the data.
      int cacheIndex = theDataManager.CurrentRow;
      theDataManager.MoveFirst();

      if (HasSequenceData && cacheIndex > 0)
      {
        LoopAllItems(
          content => content is IItemData,
          (item, param) =>
          {
            var itemData = GetItemData(item);
            if (itemData != null && itemData.HasInfoType(InfoChangeType.SequenceData))
            {
              string shownValue = itemData.DataValue;
              itemData.StepPrev(cacheIndex);
              // Receives the value shown before the step.
              item_SequenceChanged(item, shownValue);
            }
          });
        // Sent once after all items are stepped, not once per item.
        SystemInfo.NotifyChange(InfoChangeType.SequenceData);
      }
    }

    private void DataBegin_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      if (ExternalDataType != ExternalDataType.None)
        e.CanExecute = (theDataManager.CurrentRow > 0);
      else
        e.CanExecute = false;
    }

    private void DataLeft_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      theDataManager.MovePrev();

      if (HasSequenceData)
      {
        LoopAllItems(
          content => content is IItemData,
          (item, param) =>
          {
            var itemData = GetItemData(item);
            if (itemData != null && itemData.HasInfoType(InfoChangeType.SequenceData))
            {
              string shownValue = itemData.DataValue;
              itemData.StepPrev();
              item_SequenceChanged(item, shownValue);
            }
          });
        SystemInfo.NotifyChange(InfoChangeType.SequenceData);
      }
    }

    private void DataLeft_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      // With sequence data and no cached rows, stepping is always allowed, because only the
      // sequences move. Otherwise the record rules of DataBegin_Enabled and DataEnd_Enabled apply.
      if (HasSequenceData && theDataManager.CacheCount <= 0)
        e.CanExecute = true;
      else
        DataBegin_Enabled(sender, e);
    }

    private void DataRight_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      theDataManager.MoveNext();

      if (HasSequenceData)
      {
        LoopAllItems(
          content => content is IItemData,
          (item, param) =>
          {
            var itemData = GetItemData(item);
            if (itemData != null && itemData.HasInfoType(InfoChangeType.SequenceData))
            {
              string shownValue = itemData.DataValue;
              itemData.StepNext();
              item_SequenceChanged(item, shownValue);
            }
          });
        SystemInfo.NotifyChange(InfoChangeType.SequenceData);
      }
    }

    private void DataRight_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      if (HasSequenceData && theDataManager.CacheCount <= 0)
        e.CanExecute = true;
      else
        DataEnd_Enabled(sender, e);
    }

    private void DataEnd_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      int cacheIndex = theDataManager.CurrentRow;
      theDataManager.MoveLast();
      // Turns the start row into the distance moved. Going from row 2 to the last of 10 rows
      // (index 9) steps each sequence forward 7 times.
      cacheIndex = theDataManager.CurrentRow - cacheIndex;

      if (HasSequenceData && cacheIndex > 0)
      {
        LoopAllItems(
          content => content is IItemData,
          (item, param) =>
          {
            var itemData = GetItemData(item);
            if (itemData != null && itemData.HasInfoType(InfoChangeType.SequenceData))
            {
              string shownValue = itemData.DataValue;
              itemData.StepNext(cacheIndex);
              item_SequenceChanged(item, shownValue);
            }
          });
        SystemInfo.NotifyChange(InfoChangeType.SequenceData);
      }
    }

    private void DataEnd_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      if (ExternalDataType != ExternalDataType.None)
        e.CanExecute = (theDataManager.CurrentRow < theDataManager.DataTotalRows - 1);
      else
        e.CanExecute = false;
    }
    #endregion

    public bool IsLocked
    {
      // With no label property loaded, the canvas counts as unlocked.
      get { return labelProperty != null && labelProperty.IsLocked; }
    }

    #region 标签页背景

    protected Image BackgroundImage
    {
      get
      {
        // The lookup is cached only once it succeeds. While the named element is missing, each
        // access searches again and returns null.
        if (_backgroundImage == null)
          _backgroundImage = FindName("imgBackground") as Image;
        return _backgroundImage;
      }
    }

    protected Rectangle BackgroundRect
    {
      get
      {
        if (_backgroundRect == null)
          _backgroundRect = FindName("rectBackground") as Rectangle;
        return _backgroundRect;
      }
    }
    #endregion

    #region 标签打印属性
    public int LabelDpiX { get; protected set; }
    public int LabelDpiY { get; protected set; }

    protected bool RefreshLabelDpi()
    {
      // The 300 DPI values are defaults, kept whenever GetPrinterDpi leaves its ref arguments
      // untouched.
      int dpiX = 300;
      int dpiY = 300;
      labelProperty.GetPrinterDpi(ref dpiX, ref dpiY);
      return SetLabelDpi(dpiX, dpiY);
    }

    protected bool SetLabelDpi(int DpiX, int DpiY)
    {
      // Returns false with no side effects when neither value changed.
      if (LabelDpiX == DpiX && LabelDpiY == DpiY)
        return false;
      LabelDpiX = DpiX;
      LabelDpiY = DpiY;

      if (labelScaler != null)
      {
        // Both resolutions are set between Lock and Unlock, as one change to the scaler.
        labelScaler.Lock();
        labelScaler.HorizontalResolution = this.LabelDpiX;
        labelScaler.VerticalResolution = this.LabelDpiY;
        labelScaler.Unlock();
      }

      // The zoom properties depend on DPI, so listeners are told to update. RenderTransform itself
      // is not replaced here.
      InvokeZoomRateChanged();
      return true;
    }
    #endregion


    #region 编辑可逆记录

    /// <summary>
    /// Records a created item and its index. LogUndoItemDelete records the same pair for a deleted
    /// item.
    /// </summary>
    protected class LogUndoItemCreate : LogUndoItem
    {
      public DesignerItem Item { get; protected set; }
      public int Index { get; protected set; }

      public LogUndoItemCreate(DesignerItem item, int index)
      {
        Item = item;
        Index = index;
      }
    }
    protected class LogUndoItemDelete : LogUndoItem
    {
      public DesignerItem Item { get; protected set; }
      public int Index { get; protected set; }

      public LogUndoItemDelete(DesignerItem item, int index)
      {
        Item = item;
        Index = index;
      }
    }

    /// <summary>
    /// Holds a property's value before and after an edit on one DependencyObject.
    /// </summary>
    protected class LogUndoPropChange : LogUndoItem
    {
      public DependencyObject Object { get; protected set; }
      public DependencyProperty Property { get; protected set; }
      public object OldValue { get; protected set; }
      public object NewValue { get; protected set; }
      public LogUndoPropChange(DependencyObject obj, DependencyProperty prop, object oldValue, object newValue)
      {
        Object = obj;
        Property = prop;
        OldValue = oldValue;
        NewValue = newValue;
      }
    }

    protected interface LogUndoOwnerItem
    {
      DesignerItem Item { get; }
    }

    /// <summary>
    /// Adds the DesignerItem that owns the changed object, reached through LogUndoOwnerItem.
    /// </summary>
    protected class LogUndoOwnedPropChange : LogUndoPropChange, LogUndoOwnerItem
    {
      public DesignerItem Item { get; protected set; }
      public LogUndoOwnedPropChange(DependencyObject obj, DependencyProperty prop, object oldValue, object newValue, DesignerItem ownerItem)
        : base(obj, prop, oldValue, newValue)
      {
        Item = ownerItem;
      }
    }
    #endregion

    #region 拖动时备份
    /// <summary>
    /// Holds an item's rectangle from before a drag, together with a byte of change flags.
    /// </summary>
    protected class ItemDraggingChangedInfo
    {
      public Rect OriginalRect;
      public byte ChangedFlags;
    }
    #endregion


    #region 编辑可逆记录

    /// <summary>
    /// Each value uses its own bit, so values can be combined as flags.
    /// </summary>
    protected enum LogUndoItemType : uint
    {
      None = 0x00000000,
      SelectItem = 0x00000001,
      LabelProperty = 0x00000010,
      DataManager = 0x00000020,
    }

    protected enum LogUndoStage : int
    {
      Disable = 0,
      NotStart = 1,
      Logging = 2,
    }
    #endregion
  }
}
