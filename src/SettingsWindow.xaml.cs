/*
 * Settings dialog that shows the current profile and lets the user pick a new avatar, edit the
 * display name, or choose to change server, log out or exit. Edits are only recorded in
 * NewDisplayName and NewAvatarBase64 for the caller to read after the window closes. The three
 * action buttons set Result and close with a true dialog result, while a plain Close leaves Result
 * as None.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace GreenCord__Client_
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Starts equal to the current name, so a caller reading it after close sees no change
        /// unless a valid name was saved.
        /// </summary>
        public string NewDisplayName { get; private set; }
        /// <summary>
        /// Holds the whole chosen file's raw bytes as Base64, not a resized or re-encoded image.
        /// </summary>
        public string NewAvatarBase64 { get; private set; }
        public SettingsResult Result { get; private set; } = SettingsResult.None;
        private readonly string _originalDisplayName;

        public SettingsWindow(string currentDisplayName, string currentUsername, string avatarBase64, string serverIp)
        {
            InitializeComponent();
            _originalDisplayName = currentDisplayName;
            NewDisplayName = currentDisplayName;

            DisplayNameTextBox.Text = currentDisplayName;
            UsernameTextBox.Text = currentUsername;

            // The avatar is Base64; an empty or unreadable one shows the default picture.
            AvatarImage.ImageSource = (ImageSource)new Base64ToImageSourceConverter().Convert(avatarBase64, null, null, null);

            // Обновляем информацию о версии, добавляя IP
            string version = "Alpha-Version 0.3";
            string appPath = AppContext.BaseDirectory;
            VersionInfoText.Text = $"Версия: {version} | Путь: {appPath}\nПодключен к: {serverIp} | Логин: {currentUsername}";
        }

        /// <summary>
        /// Closing this way sets no dialog result, so ShowDialog returns false and Result stays
        /// None.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        private void ChangeAvatarButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Изображения (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg" };
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // A read failure, such as a missing or locked file, is caught below and leaves
                    // both the shown avatar and NewAvatarBase64 as they were.
                    var bytes = File.ReadAllBytes(dialog.FileName);
                    BitmapImage newImage = new BitmapImage();
                    newImage.BeginInit();
                    newImage.StreamSource = new MemoryStream(bytes);
                    newImage.EndInit();
                    // Set only once decoding succeeds, so an unreadable file is never sent.
                    NewAvatarBase64 = Convert.ToBase64String(bytes);
                    AvatarImage.ImageSource = newImage;
                    MessageBox.Show("Аватар выбран. Изменения будут применены после закрытия окна.", "Информация", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Ошибка обработки изображения: {ex.Message}", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void SaveDisplayNameButton_Click(object sender, RoutedEventArgs e)
        {
            // Length is checked after trimming, so " ab " fails with length 2 while " abc " passes
            // as "abc".
            string newName = DisplayNameTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(newName) || newName.Length < 3 || newName.Length > 16)
            {
                MessageBox.Show("Имя должно содержать от 3 до 16 символов.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Only this button commits the text; editing the box without pressing it leaves
            // NewDisplayName at its prior value.
            NewDisplayName = newName;
            MessageBox.Show("Имя сохранено и будет применено после закрытия этого окна.", "Успех", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ChangeServerButton_Click(object sender, RoutedEventArgs e)
        {
            Result = SettingsResult.ChangeServer;
            DialogResult = true;
        }

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            Result = SettingsResult.Logout;
            DialogResult = true;
        }

        private void ExitAppButton_Click(object sender, RoutedEventArgs e)
        {
            Result = SettingsResult.Exit;
            DialogResult = true;
        }
    }

    /// <summary>
    /// None is the default and means the window closed without one of the three actions being
    /// chosen.
    /// </summary>
    public enum SettingsResult { None, Logout, ChangeServer, Exit }
}
