using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace GreenCord__Client_
{
    /// <summary>
    /// None is the enum's default value.
    /// </summary>
    public enum SettingsResult { None, Logout, ChangeServer, Exit }
}
