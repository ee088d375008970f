/*
 * Property page that edits where an item's data comes from: a constant, sequence, database field,
 * document or system variable, date/time, or clipboard. On load it clones the item's DataProperty
 * into m_CurrProperty and caches one property per DataType in m_typeToProperty, so switching away
 * from a type and back keeps the edits made under it. Control handlers write into m_CurrProperty,
 * call UpdateShownData and copy ShownValue into txtShownData. The internalChange flag makes those
 * handlers return while the page itself is changing controls. OnInfoChanged refreshes the date and
 * time previews and the shown value, and AcceptChanges hands m_CurrProperty to the item only when
 * it differs from the item's data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Beldator.Helpers;
using MELVEBEX.Objects;


namespace MELVEBEX {
  /// <summary>
  /// UcPropData.xaml 的交互逻辑
  /// </summary>
  public partial class UcPropData : UcPropertyPage, ISpyInfoChange {
    /// <summary>
    /// Property being edited; it is also the value stored in m_typeToProperty for its type, and is
    /// replaced whenever the selected data type changes.
    /// </summary>
    protected DataProperty m_CurrProperty;

    public IItemData Item { get; set; }

    /// <summary>
    /// Returns None when nothing was touched or when XamlEquals finds the edit equal to the item's
    /// current data. Otherwise it stores m_CurrProperty as the item's data, refreshes its shown
    /// value and applies that to the item, which may set preferSize. Any exception is swallowed and
    /// reported as None.
    /// </summary>
    public override UcPPChangeType AcceptChanges(ref System.Nullable<Size> preferSize) {
      if(!this.ContentIsChanged)
        return UcPPChangeType.None;
      try {
        if(m_CurrProperty.XamlEquals(Item.ItemData))
          return UcPPChangeType.None;
        Item.ItemData = m_CurrProperty;
        m_CurrProperty.UpdateShownData();
        Item.ApplyShownData(m_CurrProperty.ShownValue, ref preferSize);
        return UcPPChangeType.ItemData;
      }
      catch(Exception) {
      }
      return UcPPChangeType.None;
    }

    /// <summary>
    /// Starts true so that selection and text events raised while the XAML is built are ignored
    /// until UserControl_Loaded clears the flag.
    /// </summary>
    protected bool internalChange = true;
    /// <summary>
    /// One property per data type chosen in this session, e.g. a field picked under Database is
    /// still there after trying Const and returning.
    /// </summary>
    protected Dictionary<DataType, DataProperty> m_typeToProperty = new Dictionary<DataType, DataProperty>();
    public UcPropData() {
      InitializeComponent();
    }

    /// <summary>
    /// 绑定当前选中Item的属性到界面中转变量
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e) {
      if(this.Item == null)
        return;
      // Keeps the selection handlers from reacting while the controls are preset below.
      this.internalChange = true;

      // Runs first because it rebuilds cboFieldName, which the Database case then selects in.
      this.FillFieldNames();

      DataProperty property = this.Item.ItemData;
      // An item without data gets a new DataProperty, and no type-specific control is preset.
      if(property == null)
        property = new DataProperty();
      else {
        switch(property.DataType) {
          case DataType.Sequence:
            this.SetSequenceStep(property.SequenceStep);
            break;
          case DataType.Database:
            this.cboFieldName.SelectString(property.FieldName);
            break;
          case DataType.Document:
          case DataType.System:
            this.cboVariableName.SelectString(property.FieldName);
            break;
          case DataType.DateTime:
            this.cboDateFormat.SelectString(property.DateFormat);
            this.cboTimeFormat.SelectString(property.TimeFormat);
            break;
          case DataType.Clipboard:
            this.txtClipboardPrefix.Text = property.ClipboardPrefix;
            break;
        }
      }

      // Edits go to a clone; the item's data is replaced only in AcceptChanges.
      this.m_CurrProperty = property.Clone() as DataProperty;
      this.m_CurrProperty.UpdateShownData();
      // Keyed by the original type, so selecting that type again returns this clone rather than a
      // new property.
      m_typeToProperty[property.DataType] = m_CurrProperty;

      // Set while internalChange is true, so cboDataType_SelectionChanged returns at once.
      cboDataType.SelectEnum<DataType>(property.DataType);

      // Fills the format previews; the shown-text refresh is skipped because internalChange is
      // still set.
      this.OnInfoChanged(InfoChangeType.All);
      this.internalChange = false;

      // Called directly after the flag is cleared to lay out the controls for the current type; it
      // marks the page changed, hence the reset on the next line.
      this.cboDataType_SelectionChanged(this, null);
      this.ContentIsChanged = false;
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
      SystemInfo.SetSpyInfoChangeType(this, InfoChangeType.None);
    }

    /// <summary>
    /// Positive steps get an explicit sign before selection: 5 becomes "+5", while -3 and 0 are
    /// used unchanged.
    /// </summary>
    protected void SetSequenceStep(long step) {
      string stepStr = step.ToString();
      if(step > 0)
        stepStr = "+" + stepStr;
      cboSequenceStep.SelectContent(stepStr);
    }

    /// <summary>
    /// First item defined in XAML, captured before the first Clear; it serves as the placeholder
    /// and as the template for each field item.
    /// </summary>
    protected ComboBoxItem fieldItemNone;
    protected void FillFieldNames() {
      if(fieldItemNone == null)
        fieldItemNone = cboFieldName.Items[0] as ComboBoxItem;
      cboFieldName.Items.Clear();
      // Without a source there are no field names, so the list falls back to "(None)".
      if(DataManager.theDataManager.ExternalDataType != ExternalDataType.None) {
        TableDesc tableDesc = DataManager.theDataManager.DataTableDesc;
        if(tableDesc != null && tableDesc.FieldCount > 0) {
          // One item per field, built from the placeholder with the field's shown name.
          foreach(FieldName fieldname in tableDesc.Fields) {
            ComboBoxItem newItem = fieldItemNone.Clone(fieldname.ShownName, fieldname.ShownName);
            cboFieldName.Items.Add(newItem);
          }
        }
      }
      // With no source, no table or zero fields the list is empty, so the placeholder is put back,
      // selected and the box disabled; the Database case of cboDataType_SelectionChanged checks
      // IsEnabled for this.
      if(cboFieldName.Items.Count <= 0) {
        cboFieldName.Items.Add(fieldItemNone);
        this.cboFieldName.IsEnabled = false;
        this.cboFieldName.SelectedIndex = 0;
      }
      else
        this.cboFieldName.IsEnabled = true;
    }

    /// <summary>
    /// The argument is a flag set. Date and TimeSS rebuild each format item's preview by formatting
    /// the current time with the format in its Tag and storing the result in DataContext; a format
    /// that throws is skipped. The shown text is recomputed only when the current property uses the
    /// changed source and no internal update is running.
    /// </summary>
    public void OnInfoChanged(InfoChangeType type) {
      bool needRefresh = false;

      if((type & InfoChangeType.Date) != 0) {
        var now = DateTime.Now;
        foreach(ComboBoxItem item in cboDateFormat.Items) {
          try {
            string format = item.Tag as string;
            if(string.IsNullOrEmpty(format))
              continue;
            item.DataContext = now.ToString(format);
          }
          catch { }
        }
        needRefresh = m_CurrProperty.DataType == DataType.DateTime;
      }

      if((type & InfoChangeType.TimeSS) != 0) {
        var now = DateTime.Now;
        foreach(ComboBoxItem item in cboTimeFormat.Items) {
          try {
            string format = item.Tag as string;
            if(string.IsNullOrEmpty(format))
              continue;
            item.DataContext = now.ToString(format);
          }
          catch { }
        }
        needRefresh = m_CurrProperty.DataType == DataType.DateTime;
      }

      if((type & InfoChangeType.Clipboard) != 0
        && m_CurrProperty.DataType == DataType.Clipboard)
        needRefresh = true;  //剪切板时改变

      // The flag is raised around the update so txtShownData_TextChanged does not store the
      // computed text as DataValue.
      if(needRefresh && !internalChange) {
        internalChange = true;
        m_CurrProperty.UpdateShownData();
        txtShownData.Text = m_CurrProperty.ShownValue;
        internalChange = false;
      }
    }

    /// <summary>
    /// 数据类型改变时调整相应控件
    /// </summary>
    private void cboDataType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      // Returns before Loaded has run, when there is no item, or while another update is in
      // progress.
      if(!this.IsLoaded) return;
      if(this.Item == null)
        return;
      if(internalChange)
        return;

      try {
        internalChange = true;
        DataType type = cboDataType.GetSelectedTag<DataType>();
        // A type chosen for the first time gets a new property seeded from the current controls:
        // Const and Sequence take the shown text, DateTime both formats, and Clipboard the prefix.
        // Database takes a field only when an enabled list has nothing selected, and then it
        // selects the first entry. Document and System start with no field.
        if(!m_typeToProperty.ContainsKey(type)) {
          DataProperty property = new DataProperty();
          property.DataType = type;
          switch(type) {
            case DataType.Const:
            case DataType.Sequence:
              property.DataValue = txtShownData.Text;
              break;
            case DataType.Database:
              if(cboFieldName.Items.Count > 0 && cboFieldName.IsEnabled && cboFieldName.SelectedIndex < 0) {  //没有选中任何字段.默认设置第一个
                cboFieldName.SelectedIndex = 0;
                property.FieldName = cboFieldName.GetSelectedTag();
              }
              break;
            case DataType.DateTime:
              property.DateFormat = cboDateFormat.GetSelectedTag();
              property.TimeFormat = cboTimeFormat.GetSelectedTag();
              break;
            case DataType.Clipboard:
              property.ClipboardPrefix = txtClipboardPrefix.Text;
              break;
          }
          m_typeToProperty[type] = property;
        }
        this.m_CurrProperty = m_typeToProperty[type];

        // Only the current type's grid is shown; Hidden, unlike Collapsed, keeps the space the
        // other grids occupy.
        this.gridFieldName.Visibility = (type == DataType.Database) ? Visibility.Visible : Visibility.Hidden;
        this.gridVariableName.Visibility = (type == DataType.Document || type == DataType.System) ? Visibility.Visible : Visibility.Hidden;
        this.gridSequenceStep.Visibility = (type == DataType.Sequence) ? Visibility.Visible : Visibility.Hidden;
        this.gridDateFormat.Visibility = (type == DataType.DateTime) ? Visibility.Visible : Visibility.Hidden;
        this.gridClipboard.Visibility = (type == DataType.Clipboard) ? Visibility.Visible : Visibility.Hidden;

        // Const and Sequence take typed text. Every other type derives its shown value, so the box
        // becomes read-only and focus moves to that type's own input. iType lists the change kinds
        // relevant to the type and is passed to SystemInfo.
        InfoChangeType iType = InfoChangeType.None;
        switch(type) {
          case DataType.Sequence:
          case DataType.Const:
            this.txtShownData.IsReadOnly = false;
            txtShownData.Focus();
            break;
          case DataType.Database:
            iType = InfoChangeType.DatabaseData;
            this.txtShownData.IsReadOnly = true;
            this.cboFieldName.Focus();
            break;
          case DataType.System:
          case DataType.Document:
            iType = (type == DataType.System) ? InfoChangeType.SystemData : InfoChangeType.DocumentData;
            this.txtShownData.IsReadOnly = true;
            this.cboVariableName.Focus();
            break;
          case DataType.DateTime:
            iType = InfoChangeType.Date | InfoChangeType.Time;
            this.txtShownData.IsReadOnly = true;
            this.cboDateFormat.Focus();
            break;
          case DataType.Clipboard:
            iType = InfoChangeType.Clipboard;
            this.txtShownData.IsReadOnly = true;
            this.txtClipboardPrefix.FocusSelectAll();
            break;
          default:
            txtShownData.IsReadOnly = false;
            txtShownData.Focus();
            break;
        }
        SystemInfo.SetSpyInfoChangeType(this, iType);

        // Recomputed while internalChange is still true, so the text change below is not stored
        // back as DataValue.
        this.m_CurrProperty.UpdateShownData();
        this.txtShownData.Text = this.m_CurrProperty.ShownValue;
        this.internalChange = false;
        //若不允许用户输入, AcceptsReturn都设置为false
        if(txtShownData.IsReadOnly) {
          chkMultiLine.Visibility = Visibility.Hidden;
          txtShownData.AcceptsReturn = false;
        }
        else {
          chkMultiLine.Visibility = Visibility.Visible;

          // Saved because setting IsChecked below can run chkMultiLine_Checked, which overwrites
          // isMultiLineChecked. It is restored at the end, so a forced tick for text with line
          // breaks does not become the remembered choice.
          var HasChecked = isMultiLineChecked;
          // Text containing CR or LF always turns multi-line on. Otherwise the user's last choice
          // applies, and the default is off.
          if(txtShownData.Text.IndexOfAny(new Char[] { '\r', '\n' }) >= 0)
            chkMultiLine.IsChecked = true;
          else if(HasChecked != null)
            chkMultiLine.IsChecked = HasChecked;
          else
            chkMultiLine.IsChecked = false;

          txtShownData.AcceptsReturn = chkMultiLine.IsChecked.Value;
          isMultiLineChecked = HasChecked;
        }

        //显示字符串区域的顶部. 如果是常量,顶部与[字符串]对齐, 否则与[数据结构]对齐.
        if(null == originalShownDataMargin) {
          originalShownDataMargin = gridShownData.Margin;
        }
        if(DataType.Const == type) {
          var margin = gridShownData.Margin;
          margin.Top = gridFieldName.Margin.Top;
          gridShownData.Margin = margin;
        }
        else {
          gridShownData.Margin = originalShownDataMargin.Value;
        }

      }
      catch(Exception) {
      }
      // Marked changed even when the same type is chosen again; AcceptChanges then decides by
      // XamlEquals.
      ContentIsChanged = true;
    }

    private void txtShownData_TextChanged(object sender, TextChangedEventArgs e) {
      if(internalChange)
        return;

      // check for [ReadOnly]
      // [ReadOnly]会把text属性设置为field name, 导致原来的ShownData被冲掉
      if(txtShownData.IsReadOnly == true)
        return;

      // DataValue is taken from typed text only for these types; any other type returns without
      // marking a change.
      var dataType = m_CurrProperty.DataType;
      if(dataType == DataType.Const
        || dataType == DataType.Sequence
        || dataType == DataType.Document
        || dataType == DataType.System) {
        m_CurrProperty.DataValue = txtShownData.Text;
      }
      else
        return;
      ContentIsChanged = true;
    }

    /// <summary>
    /// Last multi-line choice recorded by chkMultiLine_Checked; it stays null until then.
    /// </summary>
    protected bool? isMultiLineChecked;
    /// <summary>
    /// XAML margin of the shown-data grid, taken on the first type switch.
    /// </summary>
    private Thickness? originalShownDataMargin;

    /// <summary>
    /// AcceptsReturn follows the check box, so Enter adds a line only in multi-line mode.
    /// </summary>
    private void chkMultiLine_Checked(object sender, RoutedEventArgs e) {
      isMultiLineChecked = chkMultiLine.IsChecked;
      txtShownData.AcceptsReturn = chkMultiLine.IsChecked.Value;
    }

    /// <summary>
    /// Ignored unless the property is a Database one; the selected field's tag becomes FieldName
    /// and the preview is refreshed.
    /// </summary>
    private void cboFieldName_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      if(internalChange)
        return;
      if(m_CurrProperty.DataType != DataType.Database)
        return;
      m_CurrProperty.FieldName = cboFieldName.GetSelectedTag();

      m_CurrProperty.UpdateShownData();
      txtShownData.Text = m_CurrProperty.ShownValue;
      ContentIsChanged = true;
    }

    private void cboVariableName_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      if(internalChange)
        return;
      DataType type = m_CurrProperty.DataType;
      if(type == DataType.Document || type == DataType.System) {
        m_CurrProperty.FieldName = cboVariableName.GetSelectedTag();
      }
      else
        return;

      m_CurrProperty.UpdateShownData();
      txtShownData.Text = m_CurrProperty.ShownValue;
      ContentIsChanged = true;
    }

    /// <summary>
    /// 常量序列号改变值
    /// </summary>
    private void cboSequenceStep_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      if(internalChange)
        return;
      if(m_CurrProperty.DataType != DataType.Sequence)
        return;
      if(cboSequenceStep.SelectedItem == null)
        return;
      // The step is stored as text in FieldName, in the form SetSequenceStep produces, such as
      // "+5".
      m_CurrProperty.FieldName = cboSequenceStep.GetSelectedContent();
      ContentIsChanged = true;
    }

    /// <summary>
    /// PreviewTextInput runs before the typed character reaches the combo box text, so reading Text
    /// is deferred through the Dispatcher until the input has been applied.
    /// </summary>
    private void cboSequenceStep_PreviewTextInput(object sender, TextCompositionEventArgs e) {
      if(internalChange)
        return;
      if(m_CurrProperty.DataType != DataType.Sequence)
        return;
      ContentIsChanged = true;
      Dispatcher.BeginInvoke(new Action(() => {
        m_CurrProperty.FieldName = cboSequenceStep.Text;
      }));
    }

    private void btnStepPrev_Click(object sender, RoutedEventArgs e) {
      if(internalChange)
        return;
      if(m_CurrProperty.DataType != DataType.Sequence)
        return;
      // After the property steps back, its new shown value is computed and displayed.
      m_CurrProperty.StepPrev();
      m_CurrProperty.UpdateShownData();
      txtShownData.Text = m_CurrProperty.ShownValue;
      ContentIsChanged = true;
    }

    private void btnStepNext_Click(object sender, RoutedEventArgs e) {
      if(internalChange)
        return;
      if(m_CurrProperty.DataType != DataType.Sequence)
        return;
      m_CurrProperty.StepNext();
      m_CurrProperty.UpdateShownData();
      txtShownData.Text = m_CurrProperty.ShownValue;
      ContentIsChanged = true;
    }

    private void cboDateFormat_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      if(internalChange)
        return;
      if(m_CurrProperty.DataType != DataType.DateTime)
        return;
      m_CurrProperty.DateFormat = cboDateFormat.GetSelectedTag();

      m_CurrProperty.UpdateShownData();
      txtShownData.Text = m_CurrProperty.ShownValue;
      ContentIsChanged = true;
    }

    private void cboTimeFormat_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      if(internalChange)
        return;
      if(m_CurrProperty.DataType != DataType.DateTime)
        return;
      m_CurrProperty.TimeFormat = cboTimeFormat.GetSelectedTag();

      m_CurrProperty.UpdateShownData();
      txtShownData.Text = m_CurrProperty.ShownValue;
      ContentIsChanged = true;
    }

    /// <summary>
    /// OnInfoChanged is reused with the Clipboard flag; because the type is Clipboard, it
    /// recomputes the shown text with the new prefix.
    /// </summary>
    private void txtClipboardPrefix_TextChanged(object sender, TextChangedEventArgs e) {
      if(internalChange)
        return;
      if(m_CurrProperty.DataType != DataType.Clipboard)
        return;
      m_CurrProperty.ClipboardPrefix = txtClipboardPrefix.Text;
      this.OnInfoChanged(InfoChangeType.Clipboard);
      ContentIsChanged = true;
    }
  }
}
