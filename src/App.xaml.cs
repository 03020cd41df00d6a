using System.Windows;

namespace seltalor
{
    public partial class App : Application
    {
    }
}
