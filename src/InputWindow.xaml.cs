/*
 * Modal prompt that shows a caption and a question. OK copies the typed text into InputValue and
 * closes with a true dialog result. Cancel closes with false and leaves InputValue null.
 */
using System.Windows;
using System.Windows.Controls;

namespace GreenCord__Client_
{
    public partial class InputWindow : Window
    {
        public string InputValue { get; private set; }

        public InputWindow(string title, string prompt)
        {
            InitializeComponent();
            Title = title;
            PromptText.Text = prompt;
            InputTextBox.Focus();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            InputValue = InputTextBox.Text;
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
