/*
 * Provides a font size combo box. It lists named sizes first and plain numeric sizes after them,
 * with some sizes appearing twice. The static constructor indexes the table by size times ten,
 * rounded, and builds a sorted array of the distinct sizes. That array gives NextSize, PrevSize
 * and the range the control clamps to. The Size property maps a number to a list selection or to
 * free text, and GetSize reads it back from either one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;

namespace MELVEBEX
{
    public class MyFontSize : CommandComboBox
    {
        /// <summary>
        /// One list entry: the size in points and the text the combo box shows, which ToString
        /// returns.
        /// </summary>
        public class FontSizeDesc {
            public FontSizeDesc(double size, string desc) {
                Size = size;
                Desc = desc;
            }

            public double Size { get; protected set; }
            public string Desc { get; protected set; }

            public override string ToString() {
                return Desc;
            }
        }

        /// <summary>
        /// Order here is the order shown in the list; the static constructor and the Size setter
        /// depend on it through list indexes.
        /// </summary>
        static FontSizeDesc[] s_AllFontSize = {
                                               new FontSizeDesc(54, MELVEBEX.Properties.Resources.FontSize_54pt),
                                               new FontSizeDesc(42, MELVEBEX.Properties.Resources.FontSize_42pt),
                                               new FontSizeDesc(36, MELVEBEX.Properties.Resources.FontSize_36pt),
                                               new FontSizeDesc(26, MELVEBEX.Properties.Resources.FontSize_26pt),
                                               new FontSizeDesc(24, MELVEBEX.Properties.Resources.FontSize_24pt),
                                               new FontSizeDesc(22, MELVEBEX.Properties.Resources.FontSize_22pt),
                                               new FontSizeDesc(18, MELVEBEX.Properties.Resources.FontSize_18pt),
                                               new FontSizeDesc(16, MELVEBEX.Properties.Resources.FontSize_16pt),
                                               new FontSizeDesc(15, MELVEBEX.Properties.Resources.FontSize_15pt),
                                               new FontSizeDesc(14, MELVEBEX.Properties.Resources.FontSize_14pt),
                                               new FontSizeDesc(12, MELVEBEX.Properties.Resources.FontSize_12pt),
                                               new FontSizeDesc(10.5, MELVEBEX.Properties.Resources.FontSize_10_5pt),
                                               new FontSizeDesc(9, MELVEBEX.Properties.Resources.FontSize_9pt),
                                               new FontSizeDesc(7.5, MELVEBEX.Properties.Resources.FontSize_7_5pt),
                                               new FontSizeDesc(6.5, MELVEBEX.Properties.Resources.FontSize_6_5pt),
                                               new FontSizeDesc(5.5, MELVEBEX.Properties.Resources.FontSize_5_5pt),
                                               new FontSizeDesc(5, MELVEBEX.Properties.Resources.FontSize_5pt),
                                               new FontSizeDesc(4, "4"),
                                               new FontSizeDesc(5, "5"),
                                               new FontSizeDesc(6, "6"),
                                               new FontSizeDesc(7, "7"),
                                               new FontSizeDesc(7.5, "7.5"),
                                               new FontSizeDesc(8, "8"),
                                               new FontSizeDesc(9, "9"),
                                               new FontSizeDesc(10, "10"),
                                               new FontSizeDesc(10.5, "10.5"),
                                               new FontSizeDesc(11, "11"),
                                               new FontSizeDesc(12, "12"),
                                               new FontSizeDesc(14, "14"),
                                               new FontSizeDesc(16, "16"),
                                               new FontSizeDesc(18, "18"),
                                               new FontSizeDesc(20, "20"),
                                               new FontSizeDesc(22, "22"),
                                               new FontSizeDesc(24, "24"),
                                               new FontSizeDesc(26, "26"),
                                               new FontSizeDesc(28, "28"),
                                               new FontSizeDesc(30, "30"),
                                               new FontSizeDesc(32, "32"),
                                               new FontSizeDesc(36, "36"),
                                               new FontSizeDesc(40, "40"),
                                               new FontSizeDesc(44, "44"),
                                               new FontSizeDesc(48, "48"),
                                               new FontSizeDesc(50, "50"),
                                               new FontSizeDesc(52, "52"),
                                               new FontSizeDesc(56, "56"),
                                               new FontSizeDesc(60, "60"),
                                               new FontSizeDesc(64, "64"),
                                               new FontSizeDesc(68, "68"),
                                               new FontSizeDesc(70, "70"),
                                               new FontSizeDesc(72, "72"),
                                               new FontSizeDesc(76, "76"),
                                               new FontSizeDesc(80, "80"),
                                               new FontSizeDesc(84, "84"),
                                               new FontSizeDesc(88, "88"),
                                               new FontSizeDesc(92, "92"),
                                               new FontSizeDesc(96, "96"),
                                               new FontSizeDesc(100, "100"),
                                               new FontSizeDesc(110, "110"),
                                               new FontSizeDesc(120, "120"),
                                               new FontSizeDesc(130, "130"),
                                               new FontSizeDesc(140, "140"),
                                               new FontSizeDesc(150, "150"),
                                               new FontSizeDesc(160, "160"),
                                               new FontSizeDesc(170, "170"),
                                               new FontSizeDesc(180, "180"),
                                               new FontSizeDesc(190, "190"),
                                               new FontSizeDesc(200, "200"),
                                               new FontSizeDesc(210, "210"),
                                               new FontSizeDesc(220, "220"),
                                               new FontSizeDesc(230, "230"),
                                               new FontSizeDesc(240, "240"),
                                               new FontSizeDesc(250, "250"),
                                               new FontSizeDesc(260, "260"),
                                               new FontSizeDesc(270, "270"),
                                               new FontSizeDesc(280, "280"),
                                               new FontSizeDesc(290, "290"),
                                               new FontSizeDesc(300, "300")
                                      };
        /// <summary>
        /// Maps size times ten to the index of its first entry in the table; integer keys let 10.5
        /// and 7.5 match exactly, as 105 and 75.
        /// </summary>
        static Dictionary<int, int> s_FontSize10ToIndex = null;
        /// <summary>
        /// Distinct sizes times ten in ascending order, from 40 to 3000.
        /// </summary>
        static int[] s_FontSizeSortList = null;
        public static double s_MinFontSize { get; protected set; }
        public static double s_MaxFontSize { get; protected set; }

        // 返回比期望字体大一个级别的字体
        public static double NextSize(double size) {
            int index;
            // The bound checks keep the largest size (300) from stepping past the end, and a size
            // above it, whose index is the list length, gives the largest.
            if (FindFontSizeInSortList((int)(size * 10 + 0.5), out index) &&
                index < s_FontSizeSortList.Count() - 1) {
                index += 1;
            }
            if (index >= s_FontSizeSortList.Count()) {
                index = s_FontSizeSortList.Count() - 1;
            }
            return s_FontSizeSortList[index] / 10d;
        }

        public static double PrevSize(double size) {
            int index;
            // Steps down one from a match or from the first larger entry: 12 gives 11, 13 gives
            // 12. Anything at or below the smallest size gives 4, and anything above 300 gives
            // 300.
            FindFontSizeInSortList((int)(size * 10 + 0.5), out index);
            if (index > 0) {
                index -= 1;
            }
            return s_FontSizeSortList[index] / 10d;
        }

        // 返回true：index为等于期望字体的下标
        // 返回false：index为大于期望字体的第一项下标
        protected static bool FindFontSizeInSortList(int size10, out int index) {
            // Binary search on the sorted array. When no entry matches, first ends at the insert
            // position, which equals the array length for sizes above 300.
            int first = 0;
            int last = s_FontSizeSortList.Count() - 1;
            // first <= last
            while (first <= last) {
                int middle = first + (last - first) / 2; //中间位置

                if (s_FontSizeSortList[middle] == size10) {
                    index = middle;
                    return true;
                } else if (s_FontSizeSortList[middle] < size10) //在右半部分查找
                {
                    first = middle + 1;
                } else //在左半部分查找
                {
                    last = middle - 1;
                }
            }

            index = first;
            return false;
        }

        static MyFontSize() {
            s_FontSize10ToIndex = new Dictionary<int, int>();
            ArrayList sortList = new ArrayList();
            int index = 0;
            foreach (FontSizeDesc sizeDesc in s_AllFontSize) {
                int size10 = (int)(sizeDesc.Size * 10 + 0.5);
                // Only the first entry with a given size is indexed, so 12 maps to the named entry
                // rather than to "12", and duplicates enter the sorted list once.
                if (!s_FontSize10ToIndex.ContainsKey(size10)) {
                    s_FontSize10ToIndex[size10] = index;
                    sortList.Add(size10);
                }
                index++;
            }
            sortList.Sort();
            s_FontSizeSortList = (int[])sortList.ToArray(typeof(int));

            // These limits, 4 and 300, are the bounds GetSize clamps to.
            s_MinFontSize = s_FontSizeSortList[0] / 10d;
            s_MaxFontSize = s_FontSizeSortList[s_FontSizeSortList.Count() - 1] / 10d;
        }
        public MyFontSize()
            : base() {
            foreach (FontSizeDesc sizeDesc in s_AllFontSize) {
                Items.Add(sizeDesc);
            }

            // Starts on 12, which selects the named twelve-point entry.
            Size = 12;
        }

        public double Size {
            get {
                double fSize = 0;
                if (GetSize(ref fSize))
                    return fSize;

                // 12 is the fallback when neither the selection nor the text gives a number.
                return 12;
            }
            set {
                int size10 = (int)(value * 10 + 0.5);
                // A size in the table selects its first entry. Any other size clears the selection
                // and is written as text with one decimal, e.g. 13.26 becomes 133 and shows as
                // "13.3".
                if (s_FontSize10ToIndex.ContainsKey(size10)) {
                    SelectedIndex = s_FontSize10ToIndex[size10];
                } else {
                    SelectedIndex = -1;
                    if (size10 % 10 == 0)
                        Text = string.Format("{0}", size10 / 10);
                    else
                        Text = string.Format("{0}.{1}", size10 / 10, size10 % 10);
                }
            }
        }

        /// <summary>
        /// Uses the selected entry's size, or else parses the typed text, and clamps the result to
        /// 4 through 300, e.g. "500" gives 300. Returns false only when the text does not parse.
        /// </summary>
        public bool GetSize(ref double fontSize) {
            try {
                FontSizeDesc sizeDesc = SelectedItem as FontSizeDesc;
                if (null == sizeDesc) {
                    if (!double.TryParse(Text, out fontSize))
                        return false;
                } else {
                    fontSize = sizeDesc.Size;
                }

                // 限制范围
                if (fontSize < s_MinFontSize)
                    fontSize = s_MinFontSize;
                else if (fontSize > s_MaxFontSize)
                    fontSize = s_MaxFontSize;

                return true;
            } catch (System.Exception) {
                return false;
            }
        }
    }
}
