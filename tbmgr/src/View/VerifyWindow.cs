/*
 * Runs a dialog of five verification-code text boxes, each meant to hold one letter. The
 * constructor lets the application's main window own the dialog when that window has content.
 * OnKeyUpHandler handles key-up from a text box. A letter keeps one character and moves focus on,
 * Right and Left step around the five boxes, and Delete or Backspace empties the box.
 * SelectCurrentWord selects a box's whole text on a mouse event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using hpUIFramework;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for VerifyWindow.xaml
    /// </summary>
    public partial class VerifyWindow : StyleWindow
    {

        public VerifyWindow()
        {
            // Owner is set only when a main window exists, is not this dialog and already has
            // content; otherwise the dialog stays unowned.
            if (Application.Current.MainWindow != null)
            {
                if (this != Application.Current.MainWindow && Application.Current.MainWindow.Content != null)
                {
                    Owner = Application.Current.MainWindow;
                }
            }
            InitializeComponent();
        }

        /// <summary>
        /// Only a TextBox sender is handled; any other sender, or a key other than a letter, arrow,
        /// Delete or Backspace, changes nothing.
        /// </summary>
        public void OnKeyUpHandler(object sender, KeyEventArgs e)
        {
            //if the sender is a text box...else do nothing.
            if (sender is TextBox)
            {

                //pass through if keys are letters
                if ((e.Key >= Key.A && e.Key <= Key.Z))
                {
                    //Single character button
                    if (((TextBox)sender).Text.Length > 1)
                    {
                        //If clipboard was set to default and ctrl-v was pressed...convert
                        //back to text character value
                        if (e.OriginalSource is TextBox button)
                        {
                            // When the box holds more than one character, for example after a
                            // paste, its text is replaced by the key's name, so pressing B leaves
                            // "B".
                            button.Text = e.Key.ToString();
                        }
                    }

                    // Focus moves to the next element after every letter, whatever the length was,
                    // so typing a code advances box by box.
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);

                    if (Keyboard.FocusedElement is UIElement focusedElement)
                    {
                        focusedElement.MoveFocus(tRequest);
                    }
                }

                //Should probably remove the following since it conflicts with some
                //key bindings. Keeping for now as a nice to have
                else if (e.Key == Key.Right)
                {
                    // Right walks boxes 1, 2, 3, 4, 5 and wraps from 5 back to 1; SelectAll lets
                    // the next letter replace the old one.
                    if (VerificationCode1_TB.IsFocused)
                    {
                        VerificationCode2_TB.Focus();
                        VerificationCode2_TB.SelectAll();
                    }
                    else if (VerificationCode2_TB.IsFocused)
                    {
                        VerificationCode3_TB.Focus();
                        VerificationCode3_TB.SelectAll();
                    }
                    else if (VerificationCode3_TB.IsFocused)
                    {
                        VerificationCode4_TB.Focus();
                        VerificationCode4_TB.SelectAll();
                    }
                    else if (VerificationCode4_TB.IsFocused)
                    {
                        VerificationCode5_TB.Focus();
                        VerificationCode5_TB.SelectAll();
                    }
                    else if (VerificationCode5_TB.IsFocused)
                    {
                        VerificationCode1_TB.Focus();
                        VerificationCode1_TB.SelectAll();
                    }
                }
                else if (e.Key == Key.Left)
                {
                    // Left walks the same ring backwards, so 2 goes to 1 and 1 wraps to 5.
                    if (VerificationCode3_TB.IsFocused)
                    {
                        VerificationCode2_TB.Focus();
                        VerificationCode2_TB.SelectAll();
                    }
                    else if (VerificationCode4_TB.IsFocused)
                    {
                        VerificationCode3_TB.Focus();
                        VerificationCode3_TB.SelectAll();
                    }
                    else if (VerificationCode5_TB.IsFocused)
                    {
                        VerificationCode4_TB.Focus();
                        VerificationCode4_TB.SelectAll();
                    }
                    else if (VerificationCode1_TB.IsFocused)
                    {
                        VerificationCode5_TB.Focus();
                        VerificationCode5_TB.SelectAll();
                    }
                    else if (VerificationCode2_TB.IsFocused)
                    {
                        VerificationCode1_TB.Focus();
                        VerificationCode1_TB.SelectAll();
                    }
                }
                else if (e.Key == Key.Delete || e.Key == Key.Back)
                {
                    if (e.OriginalSource is TextBox button)
                    {

                        // Delete and Backspace clear the whole box, not one character.
                        button.Text = "";
                    }
                }
            }
        }

        private void SelectCurrentWord(object sender, MouseEventArgs e)
        {
            // Only a TextBox original source gets selected; other sources are ignored.
            if (e.OriginalSource is TextBox button)
            {
                button.SelectAll();
            }
        }

    }
}
