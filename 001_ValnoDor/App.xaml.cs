using System.Windows;

namespace ValnoDor
{
    /// <summary>
    /// The bootstrapper, created as a resource in App.xaml, starts the program.
    /// </summary>
    public partial class App : Application
    {
    }
}
