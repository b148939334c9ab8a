using System;
using System.Windows;
using System.Windows.Input;

namespace tbmgr.View
{
    /// <summary>
    /// Attached property for the windows' XAML: runs the bound view-model command once the window
    /// has closed. The view models keep their close handling in commands (WindowClosedCommand,
    /// AuthWinClosedCommand, ClosePMWindowCommand) that no event reaches otherwise.
    /// </summary>
    public static class WindowBehavior
    {
        public static readonly DependencyProperty ClosedCommandProperty =
            DependencyProperty.RegisterAttached("ClosedCommand", typeof(ICommand), typeof(WindowBehavior),
                new PropertyMetadata(null, OnClosedCommandChanged));

        public static void SetClosedCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(ClosedCommandProperty, value);
        }

        public static ICommand GetClosedCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(ClosedCommandProperty);
        }

        private static void OnClosedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window window = d as Window;
            if (window == null)
            {
                return;
            }
            // Removed first, so a window never holds the handler twice.
            window.Closed -= OnClosed;
            if (e.NewValue != null)
            {
                window.Closed += OnClosed;
            }
        }

        private static void OnClosed(object sender, EventArgs e)
        {
            ICommand command = GetClosedCommand((Window)sender);
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }
}
