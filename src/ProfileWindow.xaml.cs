/*
 * Fills a read-only profile view from a UserProfile in the constructor: display name, first
 * username, avatar, and later usernames as aliases.
 */
using System.Linq;
using System.Windows;

namespace GreenCord__Client_
{
    public partial class ProfileWindow : Window
    {
        public ProfileWindow(UserProfile profile)
        {
            InitializeComponent();

            this.DataContext = profile;

            DisplayNameText.Text = profile.DisplayName;
            // An empty Usernames list gives just "@", since FirstOrDefault then returns null.
            PrimaryUsernameText.Text = "@" + profile.Usernames.FirstOrDefault();

            var converter = new Base64ToImageSourceConverter();
            AvatarImage.ImageSource = (System.Windows.Media.ImageSource)converter.Convert(profile.AvatarBase64, null, null, null);

            // Usernames after the first are aliases; with none, the placeholder text appears
            // instead of the list.
            var aliases = profile.Usernames.Skip(1).ToList();
            if (aliases.Any())
            {
                UsernamesItemsControl.ItemsSource = aliases;
            }
            else
            {
                NoAliasesText.Visibility = Visibility.Visible;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
