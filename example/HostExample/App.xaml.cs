using System.Windows;

namespace HostExample
{
    public partial class App : Application
    {
    }
}
