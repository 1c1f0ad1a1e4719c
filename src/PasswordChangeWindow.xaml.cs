/*
 * Collects and checks a new password for a dialog: the value is published through NewPassword only
 * after all checks pass, then DialogResult true closes a window shown with ShowDialog.
 */
using System.Windows;

namespace GreenCord__Client_
{
    public partial class PasswordChangeWindow : Window
    {
        public string NewPassword { get; private set; }

        public PasswordChangeWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Checks stop at the first failure, so only one message shows and the window stays
            // open for another try.
            if (string.IsNullOrWhiteSpace(NewPasswordBox.Password))
            {
                StatusText.Text = "Пароль не может быть пустым.";
            }
            else if (NewPasswordBox.Password.Length < 4)
            {
                StatusText.Text = "Пароль должен быть не менее 4 символов.";
            }
            else if (NewPasswordBox.Password != ConfirmPasswordBox.Password)
            {
                StatusText.Text = "Пароли не совпадают.";
            }
            else
            {
                NewPassword = NewPasswordBox.Password;
                this.DialogResult = true;
            }
        }
    }
}
