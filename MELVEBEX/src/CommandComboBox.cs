using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MELVEBEX
{
    /// <summary>
    /// A combo box that is a command source: choosing an item, or pressing Enter after typing,
    /// runs Command with an ExecuteParameter; CanExecute gets the combo box itself, so the
    /// handlers can show the current value in it.
    /// </summary>
    public class CommandComboBox : ComboBox, ICommandSource
    {
        public enum ExecuteReason
        {
            SelectionChanged,
            // From here on the user committed a typed value.
            EnterKey,
        }

        public class ExecuteParameter
        {
            public ExecuteParameter(CommandComboBox source, ExecuteReason reason)
            {
                Source = source;
                Reason = reason;
            }

            public CommandComboBox Source { get; protected set; }
            public ExecuteReason Reason { get; protected set; }
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandComboBox), new PropertyMetadata(null, OnCommandChanged));
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(CommandComboBox), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(CommandComboBox), new PropertyMetadata(null));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// Not used by the handlers, which get an ExecuteParameter or the combo box itself.
        /// </summary>
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        // Kept as a field: CanExecuteChanged holds its handlers weakly.
        private EventHandler canExecuteChangedHandler;

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommandComboBox box = (CommandComboBox)d;
            if (box.canExecuteChangedHandler == null)
                box.canExecuteChangedHandler = new EventHandler(box.OnCanExecuteChanged);
            if (e.OldValue != null)
                (e.OldValue as ICommand).CanExecuteChanged -= box.canExecuteChangedHandler;
            if (e.NewValue != null)
                (e.NewValue as ICommand).CanExecuteChanged += box.canExecuteChangedHandler;
            box.OnCanExecuteChanged(box, EventArgs.Empty);
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            ICommand command = Command;
            if (command == null)
                return;
            RoutedCommand routed = command as RoutedCommand;
            IsEnabled = routed != null ? routed.CanExecute(this, CommandTarget ?? this) : command.CanExecute(this);
        }

        protected void ExecuteCommand(ExecuteReason reason)
        {
            ICommand command = Command;
            if (command == null)
                return;
            ExecuteParameter parameter = new ExecuteParameter(this, reason);
            RoutedCommand routed = command as RoutedCommand;
            if (routed != null)
            {
                IInputElement target = CommandTarget ?? this;
                if (routed.CanExecute(this, target))
                    routed.Execute(parameter, target);
            }
            else if (command.CanExecute(this))
                command.Execute(parameter);
        }

        /// <summary>
        /// Only a choice the user makes runs the command; a selection set from code (the
        /// CanExecute handlers show the current value this way) does not, nor does text being
        /// typed into an editable box (Enter commits it).
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedIndex >= 0 && (IsDropDownOpen || (!IsEditable && IsKeyboardFocusWithin)))
                ExecuteCommand(ExecuteReason.SelectionChanged);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter && !IsDropDownOpen && Command != null)
            {
                ExecuteCommand(ExecuteReason.EnterKey);
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
