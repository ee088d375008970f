/*
 * Arrow buttons, Up/Down keys and parsed typing all go through ChangeValue, so the OnValueChanging
 * handler may rewrite the value before ApplyValue clamps and stores it. The Value, MinValue and
 * MaxValue setters call ApplyValue directly and so skip OnValueChanging. The text box shows the
 * value except while it has focus, and internalChange keeps those text writes from coming back as
 * typed input.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MELVEBEX
{
    /// <summary>
    /// An integer spinner: a text box with up and down buttons (and the arrow keys). Every new
    /// value first goes through OnValueChanging, whose handler may replace it, then is kept within
    /// MinValue..MaxValue; OnValueChanged tells about each actual change.
    /// </summary>
    public class NumericUpDown : UserControl
    {
        /// <summary>
        /// Passed in ValueChangingArgs so the OnValueChanging handler knows what caused the change.
        /// </summary>
        public enum ValueChangeReason
        {
            ArrowUp,
            ArrowDown,
            TextInput,
        }

        public class ValueChangedArgs : EventArgs
        {
            public ValueChangedArgs(int oldValue, int newValue)
            {
                this.oldValue = oldValue;
                this.newValue = newValue;
            }
            public readonly int oldValue;
            public readonly int newValue;
        }

        public class ValueChangingArgs : EventArgs
        {
            public ValueChangingArgs(int oldValue, int newValue, ValueChangeReason reason)
            {
                this.oldValue = oldValue;
                this.newValue = newValue;
                Reason = reason;
            }
            public readonly int oldValue;
            /// <summary>
            /// Writable so the OnValueChanging handler can replace it; ChangeValue stores the
            /// replaced value, clamped.
            /// </summary>
            public int newValue;
            public ValueChangeReason Reason { get; protected set; }
        }

        public event EventHandler<ValueChangedArgs> OnValueChanged;
        public event EventHandler<ValueChangingArgs> OnValueChanging;

        protected TextBox textBox = new TextBox();
        private int value = 0;
        private int minValue = 0;
        private int maxValue = int.MaxValue;
        /// <summary>
        /// True only while ShowValue writes the text, so textBox_TextChanged ignores that write.
        /// </summary>
        private bool internalChange = false;

        public NumericUpDown()
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());

            textBox.VerticalContentAlignment = VerticalAlignment.Center;
            textBox.Text = value.ToString();
            textBox.TextChanged += textBox_TextChanged;
            // Leaving the box rewrites the text from the stored value, so a lone "-" or an
            // out-of-range number such as "12" with MaxValue 5 turns into "5".
            textBox.LostFocus += (sender, e) => ShowValue();
            textBox.PreviewTextInput += (sender, e) =>
                e.Handled = e.Text.Length > 0 && !char.IsDigit(e.Text[0]) && !(e.Text[0] == '-' && minValue < 0);
            Grid.SetRowSpan(textBox, 2);
            grid.Children.Add(textBox);

            grid.Children.Add(CreateButton("M0,4 L4,0 L8,4 Z", 0, ValueChangeReason.ArrowUp));
            grid.Children.Add(CreateButton("M0,0 L8,0 L4,4 Z", 1, ValueChangeReason.ArrowDown));
            Content = grid;
        }

        private RepeatButton CreateButton(string arrow, int row, ValueChangeReason reason)
        {
            RepeatButton button = new RepeatButton();
            button.Content = new System.Windows.Shapes.Path()
            {
                Data = System.Windows.Media.Geometry.Parse(arrow),
                Fill = System.Windows.SystemColors.ControlTextBrush,
            };
            button.Width = 16;
            // Not focusable, so clicking an arrow leaves keyboard focus where it was; holding the
            // RepeatButton repeats Click, one Step each.
            button.Focusable = false;
            button.Padding = new Thickness(0);
            button.Click += (sender, e) => Step(reason);
            Grid.SetColumn(button, 1);
            Grid.SetRow(button, row);
            return button;
        }

        public int Value
        {
            get { return value; }
            set { ApplyValue(value); }
        }

        /// <summary>
        /// Changing a bound moves the value into the new range.
        /// </summary>
        public int MinValue
        {
            get { return minValue; }
            // The bounds aren't checked against each other; ApplyValue applies max before min, so
            // with MinValue 10 and MaxValue 5 the value becomes 10.
            set { minValue = value; ApplyValue(this.value); }
        }

        public int MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; ApplyValue(this.value); }
        }

        protected void ApplyValue(int newValue)
        {
            if (newValue > maxValue) newValue = maxValue;
            if (newValue < minValue) newValue = minValue;
            int oldValue = value;
            value = newValue;
            // The text isn't touched while the user types: after typing "12" with MaxValue 5 the
            // value is 5 but "12" stays shown until focus leaves.
            if (!textBox.IsKeyboardFocusWithin)
                ShowValue();
            // Fires for every real change, including a clamp caused by a new bound.
            if (oldValue != newValue && OnValueChanged != null)
                OnValueChanged(this, new ValueChangedArgs(oldValue, newValue));
        }

        protected void ChangeValue(int newValue, ValueChangeReason reason)
        {
            ValueChangingArgs args = new ValueChangingArgs(value, newValue, reason);
            if (OnValueChanging != null)
                OnValueChanging(this, args);
            ApplyValue(args.newValue);
        }

        protected void Step(ValueChangeReason reason)
        {
            // At int.MaxValue, Up does nothing, and at int.MinValue, Down does nothing, so value +
            // 1 or value - 1 never overflows.
            if (reason == ValueChangeReason.ArrowUp && value < int.MaxValue)
                ChangeValue(value + 1, reason);
            else if (reason == ValueChangeReason.ArrowDown && value > int.MinValue)
                ChangeValue(value - 1, reason);
            // Written here too because ApplyValue skipped the text while the box has focus, and
            // arrows must show their result.
            ShowValue();
        }

        protected void ShowValue()
        {
            internalChange = true;
            textBox.Text = value.ToString();
            internalChange = false;
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int typed;
            // Empty text, a lone "-" or a number beyond int range fails TryParse and leaves the
            // value as it was.
            if (!internalChange && int.TryParse(textBox.Text, out typed))
                ChangeValue(typed, ValueChangeReason.TextInput);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Step(e.Key == Key.Up ? ValueChangeReason.ArrowUp : ValueChangeReason.ArrowDown);
                // Selecting all after a step lets the next typed digits replace the whole number.
                textBox.SelectAll();
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
