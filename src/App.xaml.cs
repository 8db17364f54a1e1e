using System.Windows;

namespace AFS2GridGenerator
{
    public partial class App : Application
    {
    }
}
