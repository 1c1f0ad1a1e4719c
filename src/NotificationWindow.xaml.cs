/*
 * Shows a short-lived toast: it fills in the title, message and an optional avatar, then places
 * the window centred horizontally just above the top edge of the primary screen. It slides the
 * window down while fading in, waits three seconds, then slides it back up while fading out and
 * closes itself when the slide ends. MainWindow creates a new instance for each notification.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace GreenCord__Client_
{
    public partial class NotificationWindow : Window
    {
        public NotificationWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Because this is async void, the caller returns right after Show, and the fade-out runs
        /// later on the UI thread.
        /// </summary>
        public async void ShowNotification(string title, string message, string avatarBase64)
        {
            TitleText.Text = title;
            MessageText.Text = message;

            try
            {
                // With no avatar the ellipse stays without a picture.
                if (!string.IsNullOrEmpty(avatarBase64))
                    AvatarImage.ImageSource = (System.Windows.Media.ImageSource)new Base64ToImageSourceConverter().Convert(avatarBase64, null, null, null);
            }
            catch { }
            // For example, with a 1920-wide working area and a 400-wide window, Left is 760.
            // Setting Top to minus Height starts the window fully hidden above the screen.
            var primaryScreen = Screen.PrimaryScreen;
            this.Left = (primaryScreen.WorkingArea.Width - this.Width) / 2;
            this.Top = -this.Height;

            this.Show();
            var slideDownAnimation = new DoubleAnimation(0, TimeSpan.FromSeconds(0.4))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            var fadeInAnimation = new DoubleAnimation(1, TimeSpan.FromSeconds(0.4));

            this.BeginAnimation(TopProperty, slideDownAnimation);
            MainBorder.BeginAnimation(OpacityProperty, fadeInAnimation);

            await Task.Delay(3000);

            var slideUpAnimation = new DoubleAnimation(-this.Height, TimeSpan.FromSeconds(0.4))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
            };
            var fadeOutAnimation = new DoubleAnimation(0, TimeSpan.FromSeconds(0.4));

            // The window closes when the slide finishes; the fade has the same 0.4 s length.
            slideUpAnimation.Completed += (s, e) => this.Close();

            this.BeginAnimation(TopProperty, slideUpAnimation);
            MainBorder.BeginAnimation(OpacityProperty, fadeOutAnimation);
        }
    }
}
