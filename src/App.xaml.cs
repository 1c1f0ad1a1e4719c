using System.Media;
using System.Windows;

namespace GreenCord__Client_
{
    public partial class App : Application
    {
    }
}
