/*
 * Implements the designer canvas's routed-command handlers. Each command has an _Executed handler
 * that does the work and usually an _Enabled handler that WPF calls to set CanExecute. When a
 * button, menu item, combo box or radio button is passed as the command parameter, the _Enabled
 * handler also syncs that element's shown state with the selection. Most edit commands branch on
 * InPlaceEdit: while text is being edited in place they act on inPlaceTextBox, otherwise on the
 * selected DesignerItems. Copy and paste move items through the clipboard as XAML text of an
 * ArrayList, and incoming XAML passes a type check before it is built. Formatting commands change
 * every selected item whose content implements the matching interface, then call
 * CommandManager.InvalidateRequerySuggested so the _Enabled handlers run again.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using Beldator.Helpers;
using MELVEBEX.Objects;

namespace MELVEBEX
{
    public partial class DesignerCanvas : Canvas, ISpyInfoChange
    {
        /// <summary>
        /// 外部数据类型
        /// </summary>
        [Category("Data")]                                                             // Default category to place this property in
        [Localizability(LocalizationCategory.NeverLocalize)]
        [Bindable(true)]                                                               // Make this property bindable
        [Description("外部数据类型。")]
        public ExternalDataType ExternalDataType
        {
            get { return (ExternalDataType)GetValue(ExternalDataTypeProperty); }
            set { SetValue(ExternalDataTypeProperty, value); }
        }

        /// <summary>
        /// Registered with ExternalDataType.None as default; every change of the value runs
        /// OnExternalDataChanged.
        /// </summary>
        public static readonly DependencyProperty ExternalDataTypeProperty =
            DependencyProperty.Register("ExternalDataType", typeof(ExternalDataType), typeof(DesignerCanvas),
            new FrameworkPropertyMetadata(ExternalDataType.None, new PropertyChangedCallback(OnExternalDataChanged)));

        protected static void OnExternalDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Makes WPF requery every command's CanExecute after the value changes; the old and
            // new values in e are not read.
            CommandManager.InvalidateRequerySuggested();
        }

        #region Command Bindings

        //新建
        private void New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnNewFile(false);
        }

        /// <summary>
        /// CanExecute handler that leaves a command always enabled, for commands that need no
        /// precondition.
        /// </summary>
        private void Dummy_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        //打开
        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnOpenFile();
        }

        //保存
        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Saves to the path in theLabelFile; because Save_Enabled also enables the command
            // when that path is null or empty, DoSaveFile is reached with such a path too.
            DoSaveFile(theLabelFile);
        }

        //保存
        private void Save_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled when there are unsaved changes, or when the label has no file name yet, so a
            // new, unchanged label can still be saved.
            e.CanExecute = ContentIsChanged || string.IsNullOrEmpty(theLabelFile);
        }

        //另存为
        private void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DoSaveAsFile();
        }

        //打印
        private void Print_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DoPrint();
        }

        /// <summary>
        /// Tries Unicode text first, then plain text. Returns true only for a non-empty string,
        /// which is left in value. Any exception raised while reading the clipboard is swallowed
        /// and gives false.
        /// </summary>
        private bool GetClipboardText(ref string value)
        {
            try
            {
                object data = Clipboard.GetData(DataFormats.UnicodeText);
                if (data == null)
                    data = Clipboard.GetData(DataFormats.Text);
                if (data == null)
                    return false;
                // value is written even when it turns out empty, but the method then returns
                // false, so callers must not use it.
                value = data.ToString();
                return !string.IsNullOrEmpty(value);
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Serializes the item list with XamlWriter, indented with one attribute per line. Returns
        /// an empty string when serialization throws, and callers use that empty result to tell
        /// that the selection can't be copied.
        /// </summary>
        private string ItemsToXamlContent(ArrayList items)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                XmlWriterSettings ws = new XmlWriterSettings();
                ws.Indent = true;
                ws.NewLineOnAttributes = true;
                // Disposing the writer at the end of the using block flushes it into sb before sb
                // is read on the next line.
                using (XmlWriter writer = XmlWriter.Create(sb, ws))
                {
                    System.Windows.Markup.XamlWriter.Save(items, writer);
                }
                return sb.ToString();
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Label files and copied items hold only the program's own classes, ArrayList, plain
        /// values, WPF's media values (brushes, transforms) and text decorations, and x:Null,
        /// x:Static and x:Type. The markup is read as XAML nodes, which creates no object, so any
        /// other type, or a factory method, is refused before XamlReader builds anything. Errors are
        /// thrown as the XamlParseException that XamlReader throws, with the line and position.
        /// </summary>
        private static void CheckXamlTypes(XmlReader reader)
        {
            // ProvideLineInfo makes LineNumber and LinePosition available, so the exceptions
            // thrown below can report where the refused node is.
            System.Xaml.XamlXmlReader xamlReader = new System.Xaml.XamlXmlReader(reader,
                System.Windows.Markup.XamlReader.GetWpfSchemaContext(), new System.Xaml.XamlXmlReaderSettings { ProvideLineInfo = true });
            try
            {
                // Only walks the node stream; no object described by the markup is created in this
                // loop.
                while (xamlReader.Read())
                {
                    // The message is the directive name, and the refusal happens on the member's
                    // start node, before any object the method would construct is reached.
                    if (xamlReader.NodeType == System.Xaml.XamlNodeType.StartMember && xamlReader.Member == System.Xaml.XamlLanguage.FactoryMethod)
                        throw new System.Windows.Markup.XamlParseException("x:FactoryMethod", xamlReader.LineNumber, xamlReader.LinePosition);
                    // Only StartObject nodes carry a type to check; member, value and end nodes
                    // are skipped.
                    if (xamlReader.NodeType != System.Xaml.XamlNodeType.StartObject)
                        continue;
                    // UnderlyingType is null when the schema can't map the XAML type to a CLR
                    // type, and such a type fails the check below.
                    Type type = xamlReader.Type.UnderlyingType;
                    // Allowed: types from this assembly or from assemblies whose name starts with
                    // the prefix shown, plus ArrayList, string, primitives, Freezable types whose
                    // namespace is exactly System.Windows.Media, TextDecoration,
                    // TextDecorationCollection and the three markup extensions. Because the
                    // namespace must match exactly, Freezables in sub-namespaces such as
                    // System.Windows.Media.Imaging are refused. For example, a SolidColorBrush
                    // passes, while a Button from System.Windows.Controls throws.
                    if (type == null ||
                        !(type.Assembly == typeof(DesignerCanvas).Assembly || type.Assembly.GetName().Name.StartsWith("Milelix.") ||
                          type == typeof(ArrayList) || type == typeof(string) || type.IsPrimitive ||
                          (typeof(Freezable).IsAssignableFrom(type) && type.Namespace == "System.Windows.Media") ||
                          type == typeof(TextDecoration) || type == typeof(TextDecorationCollection) ||
                          type == typeof(System.Windows.Markup.NullExtension) || type == typeof(System.Windows.Markup.StaticExtension) ||
                          type == typeof(System.Windows.Markup.TypeExtension)))
                        throw new System.Windows.Markup.XamlParseException(xamlReader.Type.Name, xamlReader.LineNumber, xamlReader.LinePosition);
                }
            }
            catch (System.Xaml.XamlException e)
            {
                // XAML reader errors are rethrown as XamlParseException with the original as inner
                // exception, so callers only see one exception type.
                throw new System.Windows.Markup.XamlParseException(e.Message, e.LineNumber, e.LinePosition, e);
            }
            catch (XmlException e)
            {
                // Malformed XML is rethrown the same way, keeping the XML line and position.
                throw new System.Windows.Markup.XamlParseException(e.Message, e.LineNumber, e.LinePosition, e);
            }
        }

        /// <summary>
        /// Validates the types first, then parses. Returns the list only when the content parsed to
        /// a non-empty ArrayList whose first element is a DesignerItem. Any other result, and any
        /// exception including a refused type, gives null.
        /// </summary>
        private ArrayList XamlContentToItems(string content)
        {
            try
            {
                {
                    // The check consumes its own XmlReader over the string, so XamlReader.Parse
                    // below reads the same string a second time, and only after the check has
                    // passed.
                    using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(content)))
                        CheckXamlTypes(reader);
                    // The as cast turns any other root type into null rather than an exception.
                    ArrayList items = System.Windows.Markup.XamlReader.Parse(content) as ArrayList;
                    if (items != null && items.Count > 0)
                    {
                        // Only the first element is tested; the type of later elements is not
                        // checked here.
                        DesignerItem di = items[0] as DesignerItem;
                        if (di != null)
                        {
                            return items;
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        //粘贴
        private void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            using (new OverrideBusyCursor())
            {
                string content = string.Empty;
                // When the clipboard holds no non-empty text, nothing happens.
                if (GetClipboardText(ref content))
                {
                    //粘贴文本
                    if (InPlaceEdit)
                    {
                        // During in-place editing the clipboard text replaces the text box
                        // selection as plain text, even when it is item XAML.
                        inPlaceTextBox.SelectedText = content;
                    }
                    else//粘贴对象
                    {
                        //以XML方式保存的控件
                        ArrayList items = XamlContentToItems(content);
                        // items is null when the text isn't acceptable item XAML, and it is passed
                        // to CloneItems unchanged; Paste_Enabled normally disables the command in
                        // that case.
                        CloneItems(items, null);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the full type check and parse of the clipboard XAML on every requery, so an enabled
        /// Paste means the current content already parsed into items.
        /// </summary>
        private void Paste_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            string content = string.Empty;
            if (GetClipboardText(ref content))
            {
                //粘贴文本
                if (InPlaceEdit)
                {
                    e.CanExecute = true;
                    return;
                }
                else//粘贴对象
                {
                    // content is non-empty here because GetClipboardText returned true, so
                    // content[0] is in range. Text not starting with '<' is rejected without
                    // parsing.
                    if (content[0] == '<')//以XML方式保存的控件
                        e.CanExecute = XamlContentToItems(content) != null;
                    else
                        e.CanExecute = false;
                }
            }
            else
            {
                e.CanExecute = false;
            }
        }

        //剪切
        private void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //剪切文本
            if (InPlaceEdit)
            {
                inPlaceTextBox.Cut();
            }
            else//剪切对象
            {
                // Copies first, then deletes only if the selection serializes to non-empty XAML;
                // serialization runs a second time just for this test.
                Copy_Executed(sender, e);
                // Items that can't be copied are kept, so they aren't lost.
                if (!string.IsNullOrEmpty(ItemsToXamlContent(GetZOrderSelectedItems())))
                    Delete_Executed(sender, e);
            }
        }

        private void Cut_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            //剪切文本
            if (InPlaceEdit)
            {
                // Cut, Copy and Delete share this rule: in text editing they need a non-empty text
                // selection, otherwise Selection_Enabled1N decides.
                e.CanExecute = inPlaceTextBox.SelectionLength > 0;
            }
            else//剪切对象
            {
                Selection_Enabled1N(sender, e);
            }
        }

        //复制
        private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            using (new OverrideBusyCursor())
            {
                //复制文本
                if (InPlaceEdit)
                {
                    inPlaceTextBox.Copy();
                }
                else//复制对象
                {
                    //以XML方式保存的控件
                    ArrayList items = GetZOrderSelectedItems();

                    // The selection is serialized in the order GetZOrderSelectedItems returns it,
                    // and pasted items come back in that order.
                    string xamlString = ItemsToXamlContent(items);
                    // When serialization failed, the clipboard is left unchanged and its earlier
                    // content stays.
                    if (!string.IsNullOrEmpty(xamlString))
                    {
                        Clipboard.SetDataObject(xamlString);
                    }
                }
            }
        }

        private void Copy_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copy is enabled under exactly the same conditions as Cut.
            Cut_Enabled(sender, e);
        }

        //删除
        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //如文本编辑状态
            if (InPlaceEdit)
            {
                // In text editing, Delete clears only the selected text of the in-place box, not
                // any items.
                inPlaceTextBox.SelectedText = string.Empty;
            }
            else//删除控件
            {
                DeleteSelected();
            }
        }

        private void Delete_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Delete uses the same enabling rule as Cut.
            Cut_Enabled(sender, e);
        }

        //标签属性
        private void LabelProperties_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnLabelProperty();
        }

        //属性
        private void Properties_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // With no selection it opens the label's properties, and with one selected item it
            // opens that item's properties. Two or more selected items do nothing. The second
            // argument is true when the method is called directly with null event args.
            if (SelectedCount == 0)
                OnLabelProperty();
            else if (SelectedCount == 1)
                OnItemProperty(SelectedItems[0] as DesignerItem, e == null);
        }

        //编辑锁定
        private void EditLock_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Flips the lock flag; on the next requery EditLock_Enabled shows the new state on the
            // element passed as parameter.
            labelProperty.IsLocked = !labelProperty.IsLocked;
        }

        private void EditLock_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            // Always enabled. It also sets the check mark of a ToggleButton or MenuItem passed as
            // parameter, showing unlocked when labelProperty is null.
            SetElementIsChecked(e.Parameter as FrameworkElement, labelProperty != null && labelProperty.IsLocked);
        }

        //SelectAll
        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SelectAll();
        }

        //至少存在一个对象
        private void Object_Enabled1N(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled as soon as any child of the canvas is a DesignerItem; children of other
            // types are ignored.
            foreach (object item in Children)
            {
                DesignerItem designerItem = item as DesignerItem;
                if (designerItem != null)
                {
                    e.CanExecute = true;
                    return;
                }
            }
            e.CanExecute = false;
        }

        //Undo
        private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //如文本编辑状态
            if (InPlaceEdit)
            {
                // In text editing, undo and redo use the text box's own history, not the canvas
                // history.
                inPlaceTextBox.Undo();
            }
            else//Undo对象
            {
                Undo();
            }
        }

        private void Undo_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            //如文本编辑状态
            if (InPlaceEdit)
            {
                e.CanExecute = inPlaceTextBox.CanUndo;
            }
            else//Undo对象
            {
                // CanUndo and CanRedo here are the canvas's own history flags.
                e.CanExecute = CanUndo;
            }
        }

        //Redo
        private void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //如文本编辑状态
            if (InPlaceEdit)
            {
                inPlaceTextBox.Redo();
            }
            else//Redo对象
            {
                Redo();
            }
        }

        private void Redo_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            //如文本编辑状态
            if (InPlaceEdit)
            {
                e.CanExecute = inPlaceTextBox.CanRedo;
            }
            else//Redo对象
            {
                e.CanExecute = CanRedo;
            }
        }

        /// <summary>
        /// Shared by the object-tool commands. It is always enabled, and a RadioButton given as
        /// parameter is checked only when CurrentObject equals enabledType, so buttons for other
        /// tools show unchecked.
        /// </summary>
        private void Object_Enabled(CanExecuteRoutedEventArgs e, ObjectType enabledType)
        {
            e.CanExecute = true;
            RadioButton rb = e.Parameter as RadioButton;
            if (rb != null)
            {
                rb.IsChecked = CurrentObject == enabledType;
            }
        }

        //ObjectBarcode1D
        private void ObjectBarcode1D_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The tool commands only set CurrentObject; the radio buttons follow through the
            // _Enabled handlers on the next requery.
            CurrentObject = ObjectType.Barcode1D;
        }

        private void ObjectBarcode1D_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            Object_Enabled(e, ObjectType.Barcode1D);
        }

        //ObjectBarcode2D
        private void ObjectBarcode2D_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentObject = ObjectType.Barcode2D;
        }

        private void ObjectBarcode2D_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            Object_Enabled(e, ObjectType.Barcode2D);
        }

        //ObjectSelect
        private void ObjectSelect_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentObject = ObjectType.Select;
        }

        private void ObjectSelect_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            Object_Enabled(e, ObjectType.Select);
        }

        //ObjectPDF417
        private void ObjectPDF417_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentObject = ObjectType.PDF417;
        }

        private void ObjectPDF417_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            Object_Enabled(e, ObjectType.PDF417);
        }

        //ObjectText
        private void ObjectText_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentObject = ObjectType.Text;
        }

        private void ObjectText_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            Object_Enabled(e, ObjectType.Text);
        }

        //ObjectTable
        private void ObjectTable_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentObject = ObjectType.Table;
        }

        private void ObjectTable_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            Object_Enabled(e, ObjectType.Table);
        }

        //ObjectImage
        private void ObjectImage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentObject = ObjectType.Image;
        }

        private void ObjectImage_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            Object_Enabled(e, ObjectType.Image);
        }

        //ObjectLine
        private void ObjectLine_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentObject = ObjectType.Line;
        }

        private void ObjectLine_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            Object_Enabled(e, ObjectType.Line);
        }

        //ObjectRectangle
        private void ObjectRectangle_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentObject = ObjectType.Rectangle;
        }

        private void ObjectRectangle_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            Object_Enabled(e, ObjectType.Rectangle);
        }

        /// <summary>
        /// Returns the check state of a ToggleButton (which includes CheckBox and RadioButton) or a
        /// MenuItem. Other elements and null give null, and so does a ToggleButton in its
        /// indeterminate state; ApplyToggleButtonIsChecked then does nothing.
        /// </summary>
        private bool? GetElementIsChecked(FrameworkElement element)
        {
            if (element is System.Windows.Controls.Primitives.ToggleButton)
            {
                return (element as System.Windows.Controls.Primitives.ToggleButton).IsChecked;
            }
            else if (element is MenuItem)
            {
                return (element as MenuItem).IsChecked;
            }
            return null;
        }

        /// <summary>
        /// Elements that are neither a ToggleButton nor a MenuItem, and null, are ignored.
        /// </summary>
        private void SetElementIsChecked(FrameworkElement element, bool isChecked)
        {
            if (element is System.Windows.Controls.Primitives.ToggleButton)
            {
                (element as System.Windows.Controls.Primitives.ToggleButton).IsChecked = isChecked;
            }
            else if (element is MenuItem)
            {
                (element as MenuItem).IsChecked = isChecked;
            }
        }

        /// <summary>
        /// Shows the parameter element as checked when the command is enabled and FirstSelected
        /// finds a selected item matching filter. Disabled commands always show unchecked. Without
        /// a FrameworkElement parameter, nothing is updated.
        /// </summary>
        private void UpdateToggleButtonIsChecked(CanExecuteRoutedEventArgs e, ItemFilter filter)
        {
            FrameworkElement fe = e.Parameter as FrameworkElement;
            if (fe == null)
                return;
            if (e.CanExecute)
            {
                SetElementIsChecked(fe, FirstSelected(filter) != null);
            }
            else
            {
                SetElementIsChecked(fe, false);
            }
        }

        /// <summary>
        /// Applies action with the new state to each selected item whose content passes filter. It
        /// returns early when the parameter isn't a ToggleButton or MenuItem, so these commands do
        /// nothing when invoked without such an element, for example from a key gesture with no
        /// parameter.
        /// </summary>
        private void ApplyToggleButtonIsChecked(ExecutedRoutedEventArgs e, ItemFilter filter, ItemActionCheck action)
        {
            bool? b = GetElementIsChecked(e.Parameter as FrameworkElement);
            if (!b.HasValue)
                return;
            // CanExecute runs just before and sets IsChecked back to the items' state (also on a
            // toggle button that has flipped it), so the new state is the opposite.
            bool isChecked = !(b.Value);
            foreach (DesignerItem item in SelectedItems)
            {
                object content = item.Content;
                if (filter(content))
                {
                    // Each item is changed inside its own try, so an item that throws is skipped
                    // and the rest are still changed.
                    try
                    {
                        action(item, isChecked);
                    }
                    catch { }
                }
            }
            // Requery so UpdateToggleButtonIsChecked shows the state the items now have.
            CommandManager.InvalidateRequerySuggested();
        }

        //FontList
        private void FontList_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Acts only when invoked by a CommandComboBox, whose ExecuteParameter carries the
            // combo box as Source.
            CommandComboBox.ExecuteParameter parameter = e.Parameter as CommandComboBox.ExecuteParameter;
            if (parameter == null)
                return;
            CommandComboBox list = parameter.Source;
            if (list == null)
                return;

            MyFontFamily family = list.SelectedItem as MyFontFamily;
            if (family == null)
                return;

            FontFamily fontFamily = family.FontFamily;
            // Each selected item with IFontFamily content gets the font and is repositioned inside
            // its own try, so one failing item leaves the others changed.
            foreach (DesignerItem item in SelectedItems)
            {
                object content = item.Content;
                if (content is IFontFamily)
                {
                    try
                    {
                        (content as Control).FontFamily = fontFamily;
                        BetterPosition(item);
                    }
                    catch { }
                }
            }
            CommandManager.InvalidateRequerySuggested();
        }

        private void FontList_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled when a selected item has IFontFamily content, and the list then shows the
            // font of the item FirstSelected returns.
            DesignerItem item = FirstSelected(delegate(object content) { return content is IFontFamily; });
            if (item != null)
            {
                e.CanExecute = true;
                ComboBox list = e.Parameter as ComboBox;
                if (list == null)
                    return;

                // The list isn't overwritten while it has keyboard focus, so a requery doesn't
                // replace what the user is choosing or typing.
                if (!list.IsKeyboardFocusWithin)
                {
                    Control ctrl = item.Content as Control;
                    // Maps the font's Source name to the matching list entry through
                    // MyFontFamily.GetMyFontFamily.
                    list.SelectedItem = MyFontFamily.GetMyFontFamily(ctrl.FontFamily.Source);
                }
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Reads the size through IFontSize2.GetFontSize when available, otherwise through
        /// Control.FontSize for IFontSize content; IFontSize2 wins when content implements both.
        /// Any other content returns false with fontSize set to 12.
        /// </summary>
        private bool GetItemFontSize(DesignerItem item, out double fontSize)
        {
            if (item.Content is IFontSize2)
            {
                IFontSize2 ctrl = item.Content as IFontSize2;
                fontSize = ctrl.GetFontSize();
                return true;
            }
            else if (item.Content is IFontSize)
            {
                Control ctrl = item.Content as Control;
                fontSize = ctrl.FontSize;
                return true;
            }

            fontSize = 12;
            return false;
        }

        /// <summary>
        /// Drops the found flag, so an item without font-size support reads as 12.
        /// </summary>
        private double GetItemFontSize(DesignerItem item)
        {
            double result;
            GetItemFontSize(item, out result);
            return result;
        }

        /// <summary>
        /// Sets the size through IFontSize2, which may hand back a new item size through ref size;
        /// in that case the item is resized unrotated and BetterPosition gets false, otherwise
        /// true. Returns false for content without font-size support, or when anything throws.
        /// </summary>
        private bool SetItemFontSize(DesignerItem item, double fontSize)
        {
            try
            {
                bool bAdjust = true;
                if (item.Content is IFontSize2)
                {
                    IFontSize2 ctrl = item.Content as IFontSize2;
                    // Starts as null so SetFontSize can leave it unset when the item keeps its
                    // size.
                    Size? size = null;
                    ctrl.SetFontSize(fontSize, ref size);
                    if (size.HasValue)
                    {
                        UpdateItemSizeUnrotated(item, size.Value.Width, size.Value.Height);
                        bAdjust = false;
                    }
                }
                else if (item.Content is IFontSize)
                {
                    Control ctrl = item.Content as Control;
                    ctrl.FontSize = fontSize;
                }
                else
                    return false;

                BetterPosition(item, bAdjust);
                return true;
            }
            catch
            {
            }
            return false;
        }

        //FontSize
        private void FontSize_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CommandComboBox.ExecuteParameter parameter = e.Parameter as CommandComboBox.ExecuteParameter;
            if (parameter == null)
                return;
            // Source is cast to MyFontSize here, so this command acts only when the font-size
            // control itself raised it.
            MyFontSize fontSize = parameter.Source as MyFontSize;
            if (fontSize == null)
                return;
            double size = 0;
            // When GetSize returns false no item changes, but the focus handling and requery below
            // still run.
            if (fontSize.GetSize(ref size))
            {
                foreach (DesignerItem item in SelectedItems)
                {
                    // Items without font-size support are skipped, because SetItemFontSize returns
                    // false for them without changing anything.
                    SetItemFontSize(item, size);
                }
            }

            // Compares the ExecuteReason values numerically: EnterKey and any reason declared
            // after it send keyboard focus back to the canvas unless focus is already inside it,
            // while earlier reasons leave focus in the box.
            if (parameter.Reason >= CommandComboBox.ExecuteReason.EnterKey && !IsKeyboardFocusWithin)
                this.Focus();

            CommandManager.InvalidateRequerySuggested();
        }

        private void FontSize_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            DesignerItem item = FirstSelected(delegate(object content)
            {
                return content is IFontSize || content is IFontSize2;
            });
            if (item != null)
            {
                e.CanExecute = true;
                MyFontSize fontSize = e.Parameter as MyFontSize;
                if (fontSize == null)
                    return;

                // Same rule as the font list: the shown size is refreshed from the item only while
                // the box lacks keyboard focus.
                if (!fontSize.IsKeyboardFocusWithin)
                {
                    fontSize.Size = GetItemFontSize(item);
                }
            }
            else
            {
                e.CanExecute = false;
            }
        }

        //FontBold
        private void FontBold_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Bold, Italic, Underline and Strikethrough each set one IFontStyle flag to the new
            // toggle state on the matching selected items, then call BetterPosition on each
            // changed item.
            ApplyToggleButtonIsChecked(e,
                delegate(object content) { return content is IFontStyle; },
                delegate(DesignerItem item, bool isChecked)
                {
                    (item.Content as IFontStyle).FontBold = isChecked;
                    BetterPosition(item);
                });
        }

        private void FontBold_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled if any selected item has IFontStyle content; the button shows checked when
            // FirstSelected finds a selected item that is bold.
            e.CanExecute = FirstSelected(delegate(object content) { return content is IFontStyle; }) != null;
            UpdateToggleButtonIsChecked(e,
                 delegate(object content) { return content is IFontStyle && (content as IFontStyle).FontBold; });
        }

        //FontItalic
        private void FontItalic_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ApplyToggleButtonIsChecked(e,
                delegate(object content) { return content is IFontStyle; },
                delegate(DesignerItem item, bool isChecked)
                {
                    (item.Content as IFontStyle).FontItalic = isChecked;
                    BetterPosition(item);
                });
        }

        private void FontItalic_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = FirstSelected(delegate(object content) { return content is IFontStyle; }) != null;
            UpdateToggleButtonIsChecked(e,
                 delegate(object content) { return content is IFontStyle && (content as IFontStyle).FontItalic; });
        }

        //FontUnderline
        private void FontUnderline_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ApplyToggleButtonIsChecked(e,
                delegate(object content) { return content is IFontStyle; },
                delegate(DesignerItem item, bool isChecked)
                {
                    (item.Content as IFontStyle).Underline = isChecked;
                    BetterPosition(item);
                });
        }

        private void FontUnderline_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = FirstSelected(delegate(object content) { return content is IFontStyle; }) != null;
            UpdateToggleButtonIsChecked(e,
                 delegate(object content) { return content is IFontStyle && (content as IFontStyle).Underline; });
        }

        //FontStrikethrough
        private void FontStrikethrough_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ApplyToggleButtonIsChecked(e,
                delegate(object content) { return content is IFontStyle; },
                delegate(DesignerItem item, bool isChecked)
                {
                    (item.Content as IFontStyle).Strikethrough = isChecked;
                    BetterPosition(item);
                });
        }

        private void FontStrikethrough_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = FirstSelected(delegate(object content) { return content is IFontStyle; }) != null;
            UpdateToggleButtonIsChecked(e,
                 delegate(object content) { return content is IFontStyle && (content as IFontStyle).Strikethrough; });
        }

        //ContentLeft
        private void ContentLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The alignment commands ignore isChecked and always set their own value, so pressing
            // an already checked button leaves it checked after the requery. Unlike the font
            // commands, they don't call BetterPosition.
            ApplyToggleButtonIsChecked(e,
                delegate(object content) { return content is IHorizontalContentAlignment; },
                delegate(DesignerItem item, bool isChecked)
                {
                    (item.Content as Control).HorizontalContentAlignment = HorizontalAlignment.Left;
                });
        }

        private void ContentLeft_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = FirstSelected(delegate(object content) { return content is IHorizontalContentAlignment; }) != null;
            // The check follows FirstSelected with this filter, so when selected items have
            // different alignments, more than one alignment button can show checked.
            UpdateToggleButtonIsChecked(e,
                 delegate(object content) { return content is IHorizontalContentAlignment && (content as Control).HorizontalContentAlignment == HorizontalAlignment.Left; });
        }

        //ContentCenter
        private void ContentCenter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ApplyToggleButtonIsChecked(e,
                delegate(object content) { return content is IHorizontalContentAlignment; },
                delegate(DesignerItem item, bool isChecked)
                {
                    (item.Content as Control).HorizontalContentAlignment = HorizontalAlignment.Center;
                });
        }

        private void ContentCenter_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = FirstSelected(delegate(object content) { return content is IHorizontalContentAlignment; }) != null;
            UpdateToggleButtonIsChecked(e,
                 delegate(object content) { return content is IHorizontalContentAlignment && (content as Control).HorizontalContentAlignment == HorizontalAlignment.Center; });
        }

        //ContentRight
        private void ContentRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ApplyToggleButtonIsChecked(e,
                delegate(object content) { return content is IHorizontalContentAlignment; },
                delegate(DesignerItem item, bool isChecked)
                {
                    (item.Content as Control).HorizontalContentAlignment = HorizontalAlignment.Right;
                });
        }

        private void ContentRight_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = FirstSelected(delegate(object content) { return content is IHorizontalContentAlignment; }) != null;
            UpdateToggleButtonIsChecked(e,
                 delegate(object content) { return content is IHorizontalContentAlignment && (content as Control).HorizontalContentAlignment == HorizontalAlignment.Right; });
        }

        //ContentJustify
        private void ContentJustify_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Justify is stored as HorizontalAlignment.Stretch.
            ApplyToggleButtonIsChecked(e,
                delegate(object content) { return content is IHorizontalContentAlignment; },
                delegate(DesignerItem item, bool isChecked)
                {
                    (item.Content as Control).HorizontalContentAlignment = HorizontalAlignment.Stretch;
                });
        }

        private void ContentJustify_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = FirstSelected(delegate(object content) { return content is IHorizontalContentAlignment; }) != null;
            UpdateToggleButtonIsChecked(e,
                 delegate(object content) { return content is IHorizontalContentAlignment && (content as Control).HorizontalContentAlignment == HorizontalAlignment.Stretch; });
        }

        //ContentVertTop
        private void ContentVertTop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The vertical alignment commands mirror the horizontal ones, using
            // IVerticalContentAlignment and VerticalContentAlignment.
            ApplyToggleButtonIsChecked(e,
                delegate(object content) { return content is IVerticalContentAlignment; },
                delegate(DesignerItem item, bool isChecked)
                {
                    (item.Content as Control).VerticalContentAlignment = VerticalAlignment.Top;
                });
        }

        private void ContentVertTop_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = FirstSelected(delegate(object content) { return content is IVerticalContentAlignment; }) != null;
            UpdateToggleButtonIsChecked(e,
                 delegate(object content) { return content is IVerticalContentAlignment && (content as Control).VerticalContentAlignment == VerticalAlignment.Top; });
        }

        //ContentVertCenter
        private void ContentVertCenter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ApplyToggleButtonIsChecked(e,
                delegate(object content) { return content is IVerticalContentAlignment; },
                delegate(DesignerItem item, bool isChecked)
                {
                    (item.Content as Control).VerticalContentAlignment = VerticalAlignment.Center;
                });
        }

        private void ContentVertCenter_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = FirstSelected(delegate(object content) { return content is IVerticalContentAlignment; }) != null;
            UpdateToggleButtonIsChecked(e,
                 delegate(object content) { return content is IVerticalContentAlignment && (content as Control).VerticalContentAlignment == VerticalAlignment.Center; });
        }

        //ContentVertBottom
        private void ContentVertBottom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ApplyToggleButtonIsChecked(e,
                delegate(object content) { return content is IVerticalContentAlignment; },
                delegate(DesignerItem item, bool isChecked)
                {
                    (item.Content as Control).VerticalContentAlignment = VerticalAlignment.Bottom;
                });
        }

        private void ContentVertBottom_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = FirstSelected(delegate(object content) { return content is IVerticalContentAlignment; }) != null;
            UpdateToggleButtonIsChecked(e,
                 delegate(object content) { return content is IVerticalContentAlignment && (content as Control).VerticalContentAlignment == VerticalAlignment.Bottom; });
        }

        //ContentVertJustify
        private void ContentVertJustify_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Vertical justify is stored as VerticalAlignment.Stretch.
            ApplyToggleButtonIsChecked(e,
                delegate(object content) { return content is IVerticalContentAlignment; },
                delegate(DesignerItem item, bool isChecked)
                {
                    (item.Content as Control).VerticalContentAlignment = VerticalAlignment.Stretch;
                });
        }

        private void ContentVertJustify_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = FirstSelected(delegate(object content) { return content is IVerticalContentAlignment; }) != null;
            UpdateToggleButtonIsChecked(e,
                 delegate(object content) { return content is IVerticalContentAlignment && (content as Control).VerticalContentAlignment == VerticalAlignment.Stretch; });
        }


        //FontSizeUp
        private void FontSizeUp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Each selected item with a font size steps from its own current size to
            // MyFontSize.NextSize of it, so items of different sizes each grow separately. Items
            // without font-size support keep theirs.
            double fontSize = 0;
            foreach (DesignerItem item in SelectedItems)
            {
                if (GetItemFontSize(item, out fontSize))
                {
                    fontSize = MyFontSize.NextSize(fontSize);
                    SetItemFontSize(item, fontSize);
                }
            }

            // Requery so the font-size box shows the new size of the item it reads from.
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion
    }
}
