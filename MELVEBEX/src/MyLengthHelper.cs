/*
 * Compares, rounds, formats and parses lengths at a fixed number of decimal places. Two decimals
 * is the default throughout.
 */
using System;
using System.Windows;

namespace MELVEBEX
{
    static public class MyLengthHelper
    {
        /// <summary>
        /// 比较两个长度值，允许存在的误差
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static bool Equals(double x, double y)
        {
            // The tolerance absorbs floating-point error: 0.1 + 0.2 and 0.3 compare equal. The
            // static method hides object.Equals for calls with two doubles.
            return Math.Abs(x - y) < 0.0001;
        }
        public static double Floor(double x)
        {
            // Truncates toward minus infinity at two decimals, for example 1.239 → 123.9 → 123 →
            // 1.23. Ceiling rounds 1.231 up to 1.24 in the same way.
            return Math.Floor(x * 100) / 100;
        }
        public static double Ceiling(double x)
        {
            return Math.Ceiling(x * 100) / 100;
        }

        public static string ToString(double x)
        {
            return ToString(x, DecimalPlaces.Digital_2);
        }

        public static string ToString(double x, DecimalPlaces digitalLen)
        {
            // The sign is removed first, so rounding works on the magnitude and the minus sign is
            // added back at the end.
            bool isNegative = x < 0;
            if (isNegative)
            {
                x = -x;
            }

            string sResult;
            switch (digitalLen)
            {
                case DecimalPlaces.Digital_0:
                    {// 小数点后（0）位

                        // Adding 0.5 before truncating rounds halves up, so 2.5 gives 3.
                        Int64 y = (Int64)(x + 0.5f);
                        sResult = string.Format("{0}", y);
                        break;
                    }
                case DecimalPlaces.Digital_1:
                    {// 小数点后（1）位

                        Int64 y = (Int64)(x * 10 + 0.5f);
                        if (0 == y % 10)
                        {
                            sResult = string.Format("{0}", y / 10);
                        }
                        else
                        {
                            sResult = string.Format("{0}.{1}", y / 10, y % 10);
                        }
                        break;
                    }
                case DecimalPlaces.Digital_2://默认，显示
                default:
                    {// 小数点后（2）位

                        // For example, 3.456 gives 345.6 + 0.5 = 346.1 → 346 → "3.46". An input of
                        // 2.5 gives 250, which prints as "2.5", and 3 prints as "3", because
                        // trailing zeros are dropped.
                        Int64 y = (Int64)(x * 100 + 0.5f);
                        if (0 == y % 100)
                        {
                            sResult = string.Format("{0}", y / 100);
                        }
                        else if (0 == y % 10)
                        {
                            sResult = string.Format("{0}.{1}", y / 100, (y % 100) / 10);
                        }
                        else
                        {
                            sResult = string.Format("{0}.{1}{2}", y / 100, (y % 100) / 10, y % 10);
                        }
                        break;
                    }
            }
            return isNegative ? "-" + sResult : sResult;
        }


        public static string ToStringZTE(double x)
        {
            // A value within 0.0001 of zero is shown as an empty string instead of "0".
            if (Equals(x, 0))
            {
                return string.Empty;
            }
            return ToString(x);
        }

        /// <summary>
        /// 字符串=>2位小数的长度
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static double FromString(string s)
        {
            return MyLengthHelper.FromString(s, 0);
        }

        public static double FromString(string s, double defaultValue)
        {
            double value;
            // Parsing uses the current culture's number format, and any text that fails to parse
            // takes the default value.
            if (!double.TryParse(s, out value))
            {
                value = defaultValue;
            }
            // The result is rounded to two decimals on the magnitude, as ToString does, for example
            // "1.235" → 123.5 + 0.5 = 124 → 1.24 and "-1.5" → -1.5.
            return Math.Sign(value) * (double)((Int64)(Math.Abs(value) * 100 + 0.5f)) / 100;
        }

        /// <summary>
        /// Selects the number of decimal places. Any value outside these three is formatted with
        /// two decimals by the default branch.
        /// </summary>
        public enum DecimalPlaces
        {
            Digital_0 = 0,
            Digital_1 = 1,
            Digital_2 = 2,
        }
    }
}
