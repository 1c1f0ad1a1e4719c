// MainWindow.xaml.cs
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Brushes = System.Windows.Media.Brushes;
using System.Runtime.InteropServices.ComTypes;
using Newtonsoft.Json.Converters;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using static System.Net.Mime.MediaTypeNames;
using System.Windows.Media.Effects;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using System.Linq.Expressions;
using MessageBox = System.Windows.MessageBox;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using System.Windows.Automation;


namespace GreenCord__Client_
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// ShowScreen uses this to pick what is visible: Connection and Login both show the overlay
        /// grid with their own panel, and Main hides the overlay and shows the chat grid.
        /// </summary>
        private enum ScreenType { Connection, Login, Main }
        /// <summary>
        /// ConnectButton_Click replaces this on every connect. ListenForServerMessages keeps its
        /// own copy and compares it with this field to learn whether its connection is still the
        /// current one.
        /// </summary>
        private TcpClient _client;
        /// <summary>
        /// AutoFlush makes each WriteLineAsync in SendMessage reach the socket at once. The wire
        /// format is one JSON object per line.
        /// </summary>
        private StreamWriter _writer;
        /// <summary>
        /// Only the ListenForServerMessages loop reads from this. It is replaced together with
        /// _writer on each connect.
        /// </summary>
        private StreamReader _reader;

        /// <summary>
        /// This is set by login_success. It decides which messages count as the user's own, which
        /// are right-aligned, and whether display_name_changed and avatar_changed concern this
        /// user.
        /// </summary>
        private string _currentUserNickname;
        private string _currentUserDisplayName;
        private string _currentUserAvatarBase64;
        /// <summary>
        /// This holds the nickname of the open chat and is null until a dialog is selected. The
        /// value "system" makes the chat read-only, and incoming private messages are added to the
        /// view only when their author equals it.
        /// </summary>
        private string _currentChatPartner;
        /// <summary>
        /// This is non-null only while DialogsListBox shows search hits instead of _dialogs.
        /// DialogsListBox_SelectionChanged uses it to tell a search hit from an existing dialog.
        /// </summary>
        private List<User> _searchResults;
        /// <summary>
        /// ConnectButton_Click copies this from the IP box, and it is passed to SettingsWindow for
        /// display.
        /// </summary>
        private string _serverIp;

        /// <summary>
        /// RegisterButton_Click checks these as lower-cased substrings of both nickname and display
        /// name, so a match anywhere inside either one rejects registration.
        /// </summary>
        private readonly string[] _forbiddenWords = { "fuck", "dildo", "dick" };
        /// <summary>
        /// This is bound to ChatMessagesListBox. chat_history replaces its contents, while sending
        /// a message and private_message each append one entry.
        /// </summary>
        private readonly ObservableCollection<ChatMessage> _chatMessages = new ObservableCollection<ChatMessage>();
        /// <summary>
        /// This is bound to DialogsListBox whenever no search is shown. dialog_list rebuilds it
        /// completely, and choosing a search hit appends that user.
        /// </summary>
        private readonly ObservableCollection<User> _dialogs = new ObservableCollection<User>();
        /// <summary>
        /// The flag is true while SearchBox shows its hint text. SearchBox_TextChanged returns
        /// early while it is set, so writing the hint never sends a search for it.
        /// </summary>
        private bool _isPlaceholderActive = true;

        /// <summary>
        /// A relative path, so it resolves against the process working directory. It stores LastIP
        /// and LastPort.
        /// </summary>
        private const string SETTINGS_FILE = "client_settings.json";

        /// <summary>
        /// LoadSettings must run after InitializeComponent because it writes into the IP and port
        /// boxes. The window then opens on the connection screen, and no socket exists until
        /// ConnectButton_Click runs.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            LoadSettings();
            ChatMessagesListBox.ItemsSource = _chatMessages;
            DialogsListBox.ItemsSource = _dialogs;
            ShowScreen(ScreenType.Connection, "Добро пожаловать!");
        }

        // Окно

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the top 30 pixels act as a drag handle. DragMove is called only for the left
            // button, which it requires to be pressed.
            if (e.ChangedButton == MouseButton.Left && e.GetPosition(this).Y < 30) DragMove();
        }
        /// <summary>
        /// This shuts down the whole application, not just this window.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e) => System.Windows.Application.Current.Shutdown();
        private void MinimizeButton_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
        private void MaximizeButton_Click(object sender, RoutedEventArgs e) => WindowState = (WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Rounded corners are dropped while maximized so the border meets the screen edges.
            WindowBorder.CornerRadius = (WindowState == WindowState.Maximized) ? new CornerRadius(0) : new CornerRadius(8);
        }
        /// <summary>
        /// The body runs through Dispatcher.Invoke so it can be called from the listener thread, as
        /// the finally block in ListenForServerMessages does. The status message goes only to the
        /// text of the screen being shown and is ignored for Main.
        /// </summary>
        private void ShowScreen(ScreenType screen, string statusMessage = "")
        {
            Dispatcher.Invoke(() => {
                OverlayGrid.Visibility = (screen == ScreenType.Connection || screen == ScreenType.Login) ? Visibility.Visible : Visibility.Collapsed;
                ConnectionGrid.Visibility = (screen == ScreenType.Connection) ? Visibility.Visible : Visibility.Collapsed;
                LoginRegisterGrid.Visibility = (screen == ScreenType.Login) ? Visibility.Visible : Visibility.Collapsed;
                MainAppGrid.Visibility = (screen == ScreenType.Main) ? Visibility.Visible : Visibility.Collapsed;

                if (screen == ScreenType.Connection) ConnectionStatusText.Text = statusMessage;
                if (screen == ScreenType.Login) LoginStatusText.Text = statusMessage;

                // The window is resized only when it is not already 950×600. For example, after
                // logging in from the smaller overlay layout, it animates to 950×600.
                if (screen == ScreenType.Main && (this.Width != 950 || this.Height != 600))
                    AnimateWindowSize(950, 600);
            });
        }

        /// <summary>
        /// Only target values are given, so both animations start from the current size and run
        /// together for 0.3 s with ease-out.
        /// </summary>
        private void AnimateWindowSize(double newWidth, double newHeight)
        {
            var animationDuration = TimeSpan.FromSeconds(0.3);
            var easingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };

            var widthAnimation = new DoubleAnimation(newWidth, new Duration(animationDuration)) { EasingFunction = easingFunction };
            var heightAnimation = new DoubleAnimation(newHeight, new Duration(animationDuration)) { EasingFunction = easingFunction };

            this.BeginAnimation(WidthProperty, widthAnimation);
            this.BeginAnimation(HeightProperty, heightAnimation);
        }

        /// <summary>
        /// A true dialog result means one of the three session actions was chosen. Otherwise the
        /// window was closed without one, and any profile edits made in it are sent to the server.
        /// </summary>
        private async void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            var settingsWindow = new SettingsWindow(_currentUserDisplayName, _currentUserNickname, _currentUserAvatarBase64, _serverIp) { Owner = this };

            if (settingsWindow.ShowDialog() == true)
            {
                switch (settingsWindow.Result)
                {
                    case SettingsResult.Logout:
                        // A new connection to the same server starts logged out; it closes the old
                        // one and shows the login screen.
                        ConnectButton_Click(sender, e);
                        break;
                    case SettingsResult.ChangeServer:
                        // Closing the socket makes the pending read in ListenForServerMessages
                        // end.
                        _client?.Close();
                        ShowScreen(ScreenType.Connection, "Вы вышли с сервера.");
                        break;
                    case SettingsResult.Exit:
                        System.Windows.Application.Current.Shutdown();
                        break;
                }
            }
            else
            {
                // The new name is sent only when it differs. Local state changes later, when the
                // server answers with display_name_changed.
                if (settingsWindow.NewDisplayName != _currentUserDisplayName)
                {
                    await SendMessage(new { type = "change_display_name", display_name = settingsWindow.NewDisplayName });
                }
                // Any non-empty avatar is sent, even if it matches the current one. avatar_changed
                // then updates the local image.
                if (!string.IsNullOrEmpty(settingsWindow.NewAvatarBase64))
                {
                    await SendMessage(new { type = "change_avatar", base64 = settingsWindow.NewAvatarBase64 });
                }
            }
        }
        /// <summary>
        /// The port is saved as typed. Errors are swallowed, so a settings file that cannot be
        /// written never blocks a connection.
        /// </summary>
        private void SaveSettings(string ip, string port)
        {
            try
            {
                var settings = new { LastIP = ip, LastPort = port };
                File.WriteAllText(SETTINGS_FILE, JsonConvert.SerializeObject(settings));
            }
            catch { /* Игнорируем ошибки сохранения */ }
        }
        /// <summary>
        /// A missing or unreadable file leaves the boxes as XAML defines them. A missing key sets
        /// that box to null text.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                if (File.Exists(SETTINGS_FILE))
                {
                    var json = File.ReadAllText(SETTINGS_FILE);
                    var settings = JObject.Parse(json);
                    IpTextBox.Text = settings["LastIP"]?.ToString();
                    PortTextBox.Text = settings["LastPort"]?.ToString();
                }
            }
            catch { /* Игнорируем ошибки загрузки */ }
        }
        private void SetSearchPlaceholder()
        {
            // The flag is set before the text is changed, so the TextChanged raised by the
            // assignment returns early.
            _isPlaceholderActive = true;
            SearchBox.Text = "Поиск...";
            SearchBox.Foreground = System.Windows.Media.Brushes.Gray;
        }

        // Действия с сайдбаром 
        private void SearchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_isPlaceholderActive)
            {
                SearchBox.Text = "";
                SearchBox.Foreground = System.Windows.Media.Brushes.White;
                // The flag is cleared after the box is emptied, so the TextChanged from clearing
                // is still ignored.
                _isPlaceholderActive = false;
            }
        }
        private void SearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only blank text brings the hint back; a typed query stays when focus leaves.
            if (string.IsNullOrWhiteSpace(SearchBox.Text))
            {
                SetSearchPlaceholder();
            }
        }
        /// <summary>
        /// Each keystroke sends a new search, whose answer arrives as search_result. A blank query
        /// restores the dialog list locally without asking the server, and searches are sent only
        /// while the main grid is visible, that is, after login.
        /// </summary>
        private async void SearchBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (_isPlaceholderActive) return;
            var query = SearchBox.Text;

            if (string.IsNullOrWhiteSpace(query))
            {
                DialogsListBox.ItemsSource = _dialogs;
                _searchResults = null;
                return;
            }
            if (MainAppGrid.IsVisible)
                await SendMessage(new { type = "search", query = query });
        }

        // Уведомления

        private void TriggerNotification(string title, string message, string avatarBase64)
        {
            // Each notification gets a fresh NotificationWindow, which closes itself once its
            // slide-up animation finishes.
            Dispatcher.Invoke(() =>
            {
                var notificationWindow = new NotificationWindow();
                notificationWindow.ShowNotification(title, message, avatarBase64);
            });
        }

        // Подключение и настройка сокетов

        private async void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            _serverIp = IpTextBox.Text;
            if (!int.TryParse(PortTextBox.Text, out int port)) { ConnectionStatusText.Text = "Неверный порт."; return; }
            try
            {
                ConnectionStatusText.Text = "Подключение...";
                // The old listener's finally block compares its captured client with _client
                // before it shows the connection screen.
                _client?.Close();
                _client = new TcpClient();
                await _client.ConnectAsync(_serverIp, port);
                var stream = _client.GetStream();
                _writer = new StreamWriter(stream, Encoding.UTF8) { AutoFlush = true };
                _reader = new StreamReader(stream, Encoding.UTF8);
                ShowScreen(ScreenType.Login);
                SaveSettings(_serverIp, PortTextBox.Text);
                // The listener is not awaited; it runs on the thread pool for the life of this
                // connection.
                _ = Task.Run(ListenForServerMessages);
            }
            catch (Exception) { _client.Close(); ShowScreen(ScreenType.Connection, "Ошибка подключения к серверу."); }
        }
        /// <summary>
        /// Every request is an anonymous object carrying a "type" field, serialized to one line.
        /// HandleResponse matches the server's replies by their own "type". With no writer or a
        /// closed socket, nothing is sent and no error is shown; a failed write switches to the
        /// connection screen.
        /// </summary>
        private async Task SendMessage(object data)
        {
            if (_writer != null && _client.Connected)
            {
                try
                {
                    string json = JsonConvert.SerializeObject(data);
                    await _writer.WriteLineAsync(json);
                }
                catch (Exception) { ShowScreen(ScreenType.Connection, "Соединение с сервером потеряно."); }
            }
        }
        /// <summary>
        /// Reads lines until the stream ends, which ReadLineAsync reports as null, or an error
        /// occurs. Each line is parsed off the UI thread and handled on it. However the loop ends,
        /// the finally block shows the connection screen, unless a newer connection has replaced
        /// this one, as logout does.
        /// </summary>
        private async Task ListenForServerMessages()
        {
            // The client is captured so the finally block can tell whether this loop's connection
            // is still current.
            var client = _client;
            try
            {
                while (_client != null && _client.Connected)
                {
                    string message = await _reader.ReadLineAsync();
                    if (message == null) { break; }

                    // Parsing runs on the background thread. A malformed line throws, which ends
                    // the loop through the catch.
                    var response = JObject.Parse(message);
                    // Invoke blocks this loop until the handler returns, so responses are handled
                    // one at a time and in order.
                    Dispatcher.Invoke(() => HandleResponse(response));
                }
            }
            catch (Exception) { }
            finally { if (client == _client) ShowScreen(ScreenType.Connection, "Соединение с сервером потеряно."); }
        }


        // Регистрация


        private void HandleResponse(JObject response)
        {
            // This runs on the UI thread and dispatches on "type". Types with no case, including
            // request_error without "exploit", are ignored.
            var type = response["type"]?.ToString();

            var reason = response["reason"]?.ToString();
            // A request_error whose reason contains "exploit" is shown as a modal error box, and
            // handling stops there.
            if (type == "request_error" && reason != null && reason.Contains("exploit"))
            {
                System.Windows.MessageBox.Show(reason, "Ошибка безопасности", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            switch (type)
            {
                case "register_success": RegisterStatusText.Foreground = Brushes.LightGreen; RegisterStatusText.Text = "Аккаунт создан. Теперь войдите."; break;
                case "register_fail": RegisterStatusText.Foreground = Brushes.Red; RegisterStatusText.Text = reason; break;
                case "login_success":
                    _currentUserNickname = response["nickname"]?.ToString();
                    _currentUserDisplayName = response["displayName"]?.ToString();
                    // The avatar is held as a base64 string and is decoded through the same
                    // converter the XAML bindings use.
                    _currentUserAvatarBase64 = response["avatar_base64"]?.ToString();


                    // The converter is called directly, with null type, parameter and culture.
                    var converter = new Base64ToImageSourceConverter();
                    MyAvatarImage.Source = (System.Windows.Media.ImageSource)converter.Convert(_currentUserAvatarBase64, null, null, null);

                    ShowScreen(ScreenType.Main);
                    // The dialog list is requested as soon as the main screen shows, and its
                    // dialog_list reply fills _dialogs.
                    SendMessage(new { type = "get_dialogs" });
                    // A missing or false force_password_change flag skips this block. If the user
                    // cancels the dialog, the connection is closed and the connection screen is
                    // shown.
                    if (response["force_password_change"]?.ToObject<bool>() ?? false)
                    {
                        Dispatcher.Invoke(async () => {
                            var passChangeWindow = new PasswordChangeWindow { Owner = this };
                            if (passChangeWindow.ShowDialog() == true)
                            {
                                await SendMessage(new { type = "force_password_update", new_password = passChangeWindow.NewPassword });
                                TriggerNotification("Успех", "Пароль успешно изменен.", _currentUserAvatarBase64);
                            }
                            else
                            {
                                _client?.Close();
                                ShowScreen(ScreenType.Connection, "Смена пароля отменена. Вы отключены от сервера.");
                            }
                        });
                    }
                    break;

                case "login_fail": LoginStatusText.Text = reason; break;
                case "dialog_list":
                    // The whole list is replaced. If the dialogs array is missing, the list is
                    // left empty.
                    var dialogs = response["dialogs"]?.ToObject<List<User>>();
                    _dialogs.Clear();
                    if (dialogs != null) { foreach (var user in dialogs) _dialogs.Add(user); }
                    break;
                case "search_result":
                    // The hits become the list's item source. They are kept in _searchResults so
                    // that selecting one can be recognised as a search hit.
                    _searchResults = response["users"]?.ToObject<List<User>>();
                    DialogsListBox.ItemsSource = _searchResults;
                    break;

                case "chat_history":
                    var messages = response["messages"]?.ToObject<List<ChatMessage>>();
                    _chatMessages.Clear();
                    if (messages != null)
                    {
                        foreach (var msg in messages)
                        {
                            // Ownership is decided by comparing AuthorUsername with the logged-in
                            // nickname. Own messages go on the right with one background, and
                            // others go on the left with another.
                            msg.Alignment = (msg.AuthorUsername == _currentUserNickname) ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                            msg.Background = (msg.AuthorUsername == _currentUserNickname) ? "#2F3136" : "#36393F";
                            _chatMessages.Add(msg);
                        }
                    }
                    break;
                case "private_message":
                    var message = response["message"]?.ToObject<ChatMessage>();
                    if (message != null)
                    {
                        // The sender is looked up in _dialogs only to get an avatar. An unknown
                        // sender means a new conversation, so dialogs are re-requested, and this
                        // notification shows without an avatar.
                        var sender = _dialogs.FirstOrDefault(u => u.Nickname == message.AuthorUsername);
                        var avatarBase64 = sender?.AvatarBase64;
                        if (sender == null)
                        {
                            SendMessage(new { type = "get_dialogs" });
                        }
                        // The message is added to the view only when its author's chat is open;
                        // otherwise it appears only as a notification.
                        if (message.AuthorUsername == _currentChatPartner)
                        {
                            message.Alignment = HorizontalAlignment.Left;
                            message.Background = "#36393F";
                            _chatMessages.Add(message);
                        }
                        // A notification appears unless the window is active and the message
                        // belongs to the open chat. For example, a message from the open partner
                        // while the window is focused shows no notification.
                        if (!this.IsActive || message.AuthorUsername != _currentChatPartner)
                        {
                            TriggerNotification(message.Author, message.Content, avatarBase64);
                        }
                    }
                    break;

                case "profile_data":
                    var profile = response["profile"]?.ToObject<UserProfile>();
                    if (profile != null)
                    {
                        // ShowDialog keeps this handler running until the profile closes. Because
                        // the listener waits on Dispatcher.Invoke, no further server messages are
                        // handled until then.
                        var profileWindow = new ProfileWindow(profile) { Owner = this };
                        profileWindow.ShowDialog();
                    }
                    break;
                case "display_name_changed":
                    // The change may belong to any user, so dialogs are refreshed in every case to
                    // pick up other users' new names.
                    var nickChanged = response["nickname"]?.ToString();
                    var newDisplayName = response["newDisplayName"]?.ToString();

                    if (nickChanged == _currentUserNickname) {
                            _currentUserDisplayName = newDisplayName;
                            TriggerNotification("Успех", "Ваше имя было изменено.", _currentUserAvatarBase64);
                    }

                    SendMessage(new { type = "get_dialogs" });
                    break;

                case "avatar_changed":
                    // As with names, only the user's own change updates the local avatar and shows
                    // a notification. The dialog list is refreshed either way.
                    string newAvatar = response["new_avatar_base64"]?.ToString();
                    string nick = response["nickname"]?.ToString();

                    if (nick == _currentUserNickname)
                    {
                        _currentUserAvatarBase64 = newAvatar;

                        MyAvatarImage.Source = (System.Windows.Media.ImageSource)new Base64ToImageSourceConverter().Convert(newAvatar, null, null, null);
                        TriggerNotification("Успех", "Ваш аватар был изменен.", newAvatar);
                    }

                    SendMessage(new { type = "get_dialogs" });
                    break;
            }
        }


        /// <summary>
        /// The checks run in order: passwords match, no field is blank, nickname and display name
        /// are each 3 to 16 characters, and neither contains a forbidden word. For example, "ab"
        /// fails the length check while a 16-character name passes; the password has no length
        /// limit here. The server answers with register_success or register_fail.
        /// </summary>
        private async void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            if (RegisterPasswordBox.Password != RegisterConfirmPasswordBox.Password) { RegisterStatusText.Text = "Пароли не совпадают."; return; }

            // Валидация клиента
            string nick = RegisterNickTextBox.Text;
            string display = RegisterDisplayTextBox.Text;
            string password = RegisterPasswordBox.Password;

            if (string.IsNullOrWhiteSpace(nick) || string.IsNullOrWhiteSpace(display) || string.IsNullOrWhiteSpace(password))
            {
                RegisterStatusText.Text = "Все поля должны быть заполнены.";
                return;
            }

            if (nick.Length < 3 || nick.Length > 16 || display.Length < 3 || display.Length > 16)
            {
                RegisterStatusText.Text = "Ник и имя должны быть от 3 до 16 символов.";
                return;
            }

            if (_forbiddenWords.Any(word => nick.ToLower().Contains(word) || display.ToLower().Contains(word)))
            {
                RegisterStatusText.Text = "Ник или имя содержат запрещенные слова.";
                return;
            }

            await SendMessage(new { type = "register", nickname = nick, display_name = display, password = password });
        }
        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // Only blankness is checked here; the server's login_success or login_fail reply
            // decides the rest.
            if (string.IsNullOrWhiteSpace(LoginNickTextBox.Text) || string.IsNullOrWhiteSpace(LoginPasswordBox.Password))
            {
                LoginStatusText.Text = "Введите ник и пароль."; return;
            }
            await SendMessage(new { type = "login", nickname = LoginNickTextBox.Text, password = LoginPasswordBox.Password });
        }

        // Действия с диалогами

        private async void DialogsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A search hit is added to _dialogs only when no dialog has the same nickname. The
            // list then switches back to the dialog source, the hit is selected again, and the
            // search box returns to its hint.
            if (DialogsListBox.SelectedItem is User selectedUser)
            {
                if (_searchResults != null && _searchResults.Contains(selectedUser))
                {
                    if (!_dialogs.Any(u => u.Nickname == selectedUser.Nickname))
                    {
                        _dialogs.Add(selectedUser);
                    }

                    DialogsListBox.ItemsSource = _dialogs;

                    DialogsListBox.SelectedItem = selectedUser;

                    _searchResults = null;

                    SetSearchPlaceholder();
                }

                _currentChatPartner = selectedUser.Nickname;
                ChatHeader.Text = selectedUser.DisplayName;

                // The "system" chat is read-only, so input is disabled and the hint explains why.
                if (_currentChatPartner == "system")
                {
                    MessageInputBox.Text = "Это системные сообщения, вы не можете писать системе.";
                    MessageInputBox.IsEnabled = false;
                }
                else
                {
                    MessageInputBox.Text = "Написать сообщение...";
                    MessageInputBox.IsEnabled = true;
                }

                // The reply, chat_history, replaces the visible messages.
                await SendMessage(new { type = "get_history", partner = _currentChatPartner });
            }
        }
        private async void MessageInputBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter sends only non-blank text to a selected chat other than "system".
            if (e.Key == Key.Enter && !string.IsNullOrWhiteSpace(MessageInputBox.Text) && _currentChatPartner != null && _currentChatPartner != "system")
            {
                string content = MessageInputBox.Text;
                MessageInputBox.Clear();

                // The message is shown at once, stamped with the local time as HH:mm and styled as
                // the user's own, before the send completes.
                var message = new ChatMessage
                {
                    Author = _currentUserDisplayName,
                    AuthorUsername = _currentUserNickname,
                    Content = content,
                    Timestamp = DateTime.Now.ToString("HH:mm"),
                    Alignment = HorizontalAlignment.Right,
                    Background = "#2F3136"
                };
                _chatMessages.Add(message);

                await SendMessage(new { type = "send_message", recipient = _currentChatPartner, content = content });
            }
        }
        /// <summary>
        /// "Написать сообщение..." is a hint put in as text when a chat is opened; it is cleared
        /// as soon as the box takes focus, so it is never sent or typed into.
        /// </summary>
        private void MessageInputBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (MessageInputBox.Text == "Написать сообщение...") MessageInputBox.Clear();
        }
        private async void ChatHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left click with an open chat requests the profile, whose profile_data reply
            // opens ProfileWindow.
            if (e.ChangedButton == MouseButton.Left && !string.IsNullOrEmpty(_currentChatPartner)) { await SendMessage(new { type = "get_profile", nickname = _currentChatPartner }); }
        }
    }
}
