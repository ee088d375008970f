/*
 * Holds the data settings behind one displayed value and turns them into shown text. DataType
 * picks the source, and the single FieldName string holds that source's setting: a column or
 * variable name, a sequence step, a date and time format pair split by '|', or a clipboard prefix.
 * UpdateShownData builds ShownValue from these settings. UpdateInfoType turns them into
 * InfoChangeType flags that say which kinds of outside change concern this value. StepNext and
 * StepPrev advance the last number in a sequence's DataValue, and of all its dependency
 * properties, only DataValue changes are passed on as property-changed notifications.
 */
using System;
using System.ComponentModel;
using System.Windows;
using MELVEBEX.Objects;

namespace MELVEBEX
{
    public class DataProperty : PropertyChangedObject
    {
        // 数据标记
        public static readonly string s_DataMarkBegin = "{";
        public static readonly string s_DataMarkEnd = "}";

        // 列名称标记
        public static readonly string s_FieldMarkBegin = "[";
        public static readonly string s_FieldMarkEnd = "]";

        /// <summary>
        /// 合并数据标记
        /// </summary>
        public static string CombineDataMark(string dataMark) {
            // Wraps a name in the data braces, e.g. "Date" becomes "{Date}"; UpdateShownData uses
            // this for document and system values and for the empty-clipboard placeholder.
            return s_DataMarkBegin + dataMark + s_DataMarkEnd;
        }

        /// <summary>
        /// 合并列名称标记
        /// </summary>
        public static string CombineFieldMark(string fieldMark) {
            return s_FieldMarkBegin + fieldMark + s_FieldMarkEnd;
        }

        public static readonly string s_DataMarkDate = "Date"; // 必须区分大小写，区分Date和Day、DateTime等
        public static readonly string s_DataMarkYear = "Year";
        public static readonly string s_DataMarkMonth = "Month";
        public static readonly string s_DataMarkDay = "Day";
        public static readonly string s_DataMarkHour = "Hour";
        public static readonly string s_DataMarkMinute = "Minute";
        public static readonly string s_DataMarkSecond = "Second";
        public static readonly string s_DataMarkClipboard = "Clipboard";

        // 条码内容有更新
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public InfoChangeType InfoType {
            // Setting None clears the local value, so the property falls back to its registered
            // default of None instead of storing it.
            get { return (InfoChangeType)GetValue(InfoTypeProperty); }
            protected set {
                if (InfoChangeType.None == value)
                    ClearValue(InfoTypeProperty);
                else
                    SetValue(InfoTypeProperty, value);
            }
        }

        /// <summary>
        /// True when any bit of the given flags is set, so passing several flags ORed together
        /// tests whether at least one of them applies.
        /// </summary>
        public bool HasInfoType(InfoChangeType type) {
            return (InfoType & type) != 0;
        }

        /// <summary>
        /// Recomputes the flags from DataType and FieldName alone; Const, Combined, and any type
        /// not listed leave None, and database, document and system values count only once a field
        /// name is set.
        /// </summary>
        public void UpdateInfoType() {
            InfoChangeType type = InfoChangeType.None;
            switch(DataType) {
            case DataType.Combined:
                break;
            case DataType.Sequence:
                type |= InfoChangeType.SequenceData;
                break;
            case DataType.Database:
                if(!string.IsNullOrEmpty(FieldName)) {
                    type |= InfoChangeType.DatabaseData;
                }
                break;
            case DataType.Document:
                if(!string.IsNullOrEmpty(FieldName)) {
                    type |= InfoChangeType.DocumentData;
                }
                break;
            case DataType.System:
                if(!string.IsNullOrEmpty(FieldName)) {
                    type |= InfoChangeType.SystemData;
                }
                break;
            case DataType.DateTime:
                if(!string.IsNullOrEmpty(DateFormat))
                    type |= InfoChangeType.Date;
                // A time format containing "ss" shows seconds, so it is flagged TimeSS rather than
                // Time; e.g. "HH:mm:ss" gives TimeSS, "HH:mm" gives Time.
                if(!string.IsNullOrEmpty(TimeFormat)) {
                    if(TimeFormat.IndexOf("ss") >= 0)
                        type |= InfoChangeType.TimeSS;
                    else
                        type |= InfoChangeType.Time;
                }
                break;
            case DataType.Clipboard:
                type |= InfoChangeType.Clipboard;
                break;
            }

            // 变更
            InfoType = type;
        }

        // 数据类型，根据它确定是直接显示文字还是从数据库或者条码机取数据
        [Description("数据类型。")]
        public DataType DataType {
            get { return (DataType)GetValue(DataTypeProperty); }
            // Const is the registered default, so assigning it clears the local value rather than
            // storing it.
            set {
                if (DataType.Const == value)
                    ClearValue(DataTypeProperty);
                else
                    SetValue(DataTypeProperty, value);
            }
        }

        // 固定文字内容
        // 注：不允许为null，必须为string.Empty以保持shownValue的有效
        [Description("数据值，常量和序列号使用。")]
        public string DataValue {
            get { return (string)GetValue(DataValueProperty); }
            set {
                SetValue(DataValueProperty, value);
            }
        }

        /// <summary>
        /// Only DataValue changes reach the base notification; FieldName, ShownValue, InfoType and
        /// DataType changes raise nothing here.
        /// </summary>
        protected override void RaisePropertyChanged(DependencyPropertyChangedEventArgs e) {
            // 只侦听指定的属性，因为内部需要修改的属性变化不需要再update一次
            if (e.Property.Equals(DataValueProperty)) {
                base.RaisePropertyChanged(e);
            }
        }

        // 从DataManager获取数据的key（索引）
        [Description("列名称/变量名，外部数据、文档数据、系统数据、日期时间格式。")]
        public string FieldName {
            get {
                return (string)GetValue(FieldNameProperty);
            }
            set {
                // An empty or null name clears the value back to the registered string.Empty
                // default, so the getter never returns null.
                if(string.IsNullOrEmpty(value))
                    ClearValue(FieldNameProperty);
                else
                    SetValue(FieldNameProperty, value);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public long SequenceStep {
            // The step is kept as text in FieldName: "5" gives 5, while an empty or non-numeric
            // name gives the default step of 1.
            get {
                long val;
                if (long.TryParse(FieldName, out val))
                    return val;

                return 1;
            }

            set {
                // A step of 1 clears FieldName so the default needs no stored text; other values,
                // including 0 and negatives, are written as their digits.
                if (1 == value)
                    FieldName = null;
                else
                    FieldName = value.ToString();
            }
        }

        // 步进1
        public bool StepNext() {
            return StepNext(1);
        }

        // count步进count
        public bool StepNext(long count) {
            // The count is multiplied by SequenceStep, e.g. a step of 5 and a count of 3 move the
            // number by 15.
            return StepDiff(SequenceStep * count);
        }

        // 步进-1
        public bool StepPrev() {
            return StepPrev(1);
        }

        // count步退count
        public bool StepPrev(long count) {
            return StepDiff(-SequenceStep * count);
        }

        // 步进diff
        public bool StepDiff(long diff) {
            // Returns false and leaves DataValue untouched for a zero move, for any type but
            // Sequence, when the text has no digit, and when the number is already 0 and the move
            // is downward.
            if(0 == diff)
                return false;

            if(DataType.Sequence != DataType)
                return false;

            string shownVal = DataValue;
            // An empty value counts as "0", so stepping forward by one from nothing gives "1".
            if (string.IsNullOrEmpty(shownVal))
                shownVal = "0";

            // 获取最后一个数字片断
            // 如 "a123bcde43xyz",我们需要把43加上diff
            int indexLast = -1;
            int indexFirst = -1;
            // Scans from the end for the last digit, then extends left over the digits before it,
            // so only the last run of digits changes and any text around it stays.
            for (int i = shownVal.Length - 1; i >= 0; i--) {
                if (Char.IsDigit(shownVal[i])) {
                    indexLast = i;
                    break;
                }
            }
            if (indexLast < 0)
                return false;

            indexFirst = indexLast;
            for (; indexFirst > 0; indexFirst--) {
                if (!Char.IsDigit(shownVal[indexFirst - 1]))
                    break;
                // Caps the run at 18 digits so the parse fits in a long; any earlier digits stay
                // as text.
                if (indexLast - indexFirst >= 17) // 最多18个数字，long的最大值
                    break;
            }

            // 将数字段替换成真实的数字
            int len = indexLast - indexFirst + 1;
            long number = 0;
            if (!long.TryParse(shownVal.Substring(indexFirst, len), out number))
                return false;

            if (number < 0 || (0 == number && diff < 0)) {
                return false;
            }

            // 计算
            number += diff;

            // 低于0变为0
            if (number < 0)
                number = 0;

            // Leading zeros are kept by padding to the old width: "AB0099" plus 1 gives 100,
            // padded to "0100", so the result is "AB0100". A result wider than the old run is not
            // cut, e.g. "9" plus 1 gives "10".
            string numberString = number.ToString();

            // 补齐0
            if (numberString.Length < len)
                numberString = new string('0', len - numberString.Length) + numberString;

            // 替换字符串
            shownVal = shownVal.Substring(0, indexFirst) + numberString + shownVal.Substring(indexLast + 1);

            // 更新显示
            DataValue = shownVal;
            return true;
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DateFormat {
            get {
                if(string.IsNullOrEmpty(FieldName))
                    return string.Empty;

                // The date format is everything before the first '|', or the whole of FieldName
                // when there is no '|'; e.g. "yyyy-MM-dd|HH:mm" gives "yyyy-MM-dd".
                int index = FieldName.IndexOf('|');
                if(index >= 0)
                    return FieldName.Substring(0, index);
                else
                    return FieldName;
            }
            set {
                // Both setters rebuild FieldName as date + "|" + time, so after either one the
                // separator is always present, e.g. setting only the date gives "yyyy-MM-dd|".
                FieldName = (value ?? string.Empty) + "|" + TimeFormat;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string TimeFormat {
            get {
                if(string.IsNullOrEmpty(FieldName))
                    return string.Empty;
                int index = FieldName.IndexOf('|');
                if(index >= 0)
                    return FieldName.Substring(index + 1);
                else
                    return string.Empty;
            }
            set {
                FieldName = DateFormat + "|" + (value ?? string.Empty);
            }
        }

        protected string GetShownTime() {
            // Both parts use the same moment. A format that throws while formatting leaves its
            // part empty instead of failing.
            DateTime theTime = DateTime.Now;
            string strDate = string.Empty;
            string strTime = string.Empty;
            try {
                string strFormatDate = DateFormat;
                if(!string.IsNullOrEmpty(strFormatDate))
                    strDate = theTime.ToString(strFormatDate);
            }catch {
            }
            try {
                string strFormatTime = TimeFormat;
                if(!string.IsNullOrEmpty(strFormatTime))
                    strTime = theTime.ToString(strFormatTime);
            }catch {
            }

            // Parts are joined with one space only when both are present; with neither, the result
            // is empty.
            if(string.IsNullOrEmpty(strDate)) {
                if(string.IsNullOrEmpty(strTime))
                    return string.Empty;
                else
                    return strTime;
            } else {
                if(string.IsNullOrEmpty(strTime))
                    return strDate;
                else
                    return strDate + " " + strTime;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ClipboardPrefix {
            // The clipboard prefix is FieldName itself.
            get {
                return FieldName;
            }
            set {
                FieldName = value;
            }
        }

        protected string GetShownClipboard() {
            // 如果剪贴板有内容，输出剪贴板内容，如果有前缀，自动分割剪贴板内容，并返回实际剪贴板内容
            // 如果剪贴板没有内容，显示{Clipboard}
            string shownClipboard = SystemInfo.CurrentClipboard;
            // With a prefix set, the clipboard must start with it, ignoring case, and the
            // remainder is trimmed, e.g. "SN: 123" with the prefix "SN:" gives "123". Text that
            // does not match gives empty.
            if (!string.IsNullOrEmpty(shownClipboard)) {
                if (!string.IsNullOrEmpty(ClipboardPrefix)) {
                        if (shownClipboard.StartsWith(ClipboardPrefix, StringComparison.OrdinalIgnoreCase)) {
                            shownClipboard = shownClipboard.Substring(ClipboardPrefix.Length).Trim();
                        } else {
                            shownClipboard = string.Empty;
                        }
                }

                if (!string.IsNullOrEmpty(shownClipboard))
                    return shownClipboard;
            }

            // Empty clipboard text, or text without the prefix, shows the "{Clipboard}"
            // placeholder.
            if (string.IsNullOrEmpty(shownClipboard))
                shownClipboard = CombineDataMark(s_DataMarkClipboard);
            return shownClipboard;
        }

        public static readonly DependencyProperty ItemDataProperty =
            DependencyProperty.Register("ItemData", typeof(DataProperty), typeof(PropertyChangedObject), new UIPropertyMetadata(null));

        public static readonly DependencyProperty InfoTypeProperty =
            DependencyProperty.Register("InfoType", typeof(InfoChangeType), typeof(PropertyChangedObject), new UIPropertyMetadata(InfoChangeType.None));

        public static readonly DependencyProperty DataTypeProperty =
            DependencyProperty.Register("DataType", typeof(DataType), typeof(DataProperty), new UIPropertyMetadata(DataType.Const));

        /// <summary>
        /// A newly created value shows "1234567890" until DataValue is set.
        /// </summary>
        public static readonly DependencyProperty DataValueProperty =
            DependencyProperty.Register("DataValue", typeof(string), typeof(DataProperty), new UIPropertyMetadata("1234567890"));

        public static readonly DependencyProperty FieldNameProperty =
            DependencyProperty.Register("FieldName", typeof(string), typeof(DataProperty), new UIPropertyMetadata(string.Empty));

        // 根据数据类型和内容，显示的数据
        [Description("显示数据。")]
        public string ShownValue {
            get { return (string)GetValue(ShownValueProperty); }
            set {
                // Empty or null clears back to the string.Empty default, so ShownValue is never
                // null.
                if(string.IsNullOrEmpty(value))
                    ClearValue(ShownValueProperty);
                else
                    SetValue(ShownValueProperty, value);
            }
        }

        public static readonly DependencyProperty ShownValueProperty =
            DependencyProperty.Register("ShownValue", typeof(string), typeof(DataProperty), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Computes the text for the current DataType and stores it, returning true only when the
        /// text differs from the previous ShownValue.
        /// </summary>
        public bool UpdateShownData() {
            string strOldShownValue = ShownValue;
            string shownValue = strOldShownValue;

            // 根据类型确定如何显示值
            switch (DataType) {
            case DataType.Const:
            case DataType.Sequence:
            default:
                shownValue = DataValue;
                break;

            // The lookup gets the current shown value by ref as its starting point.
            case DataType.Database:
                // 这里只能通过DataManager获取数据了，条码控件不应该也不能关联数据的，最多本身提供一个接口常用语查询外部数据
                DataManager.theDataManager.GetExternalDataValue(FieldName, ref shownValue);
                break;

            // Document and system values are shown as their braced field name, e.g. "{Page}".
            case DataType.Document:
                // 文档会一次性给出所有变动
                shownValue = CombineDataMark(FieldName);
                break;

            case DataType.System:
                // 系统会给出所有变动
                shownValue = CombineDataMark(FieldName);
                break;

            case DataType.DateTime:
                // 开始输出日期
                shownValue = GetShownTime();
                break;

            case DataType.Clipboard:
                shownValue = GetShownClipboard();
                break;
            }

            if (shownValue == strOldShownValue)
                return false;

            // 更新显示
            ShownValue = shownValue;

            return true;
        }
    }
}
