using System.Windows;

namespace AFS2GridGenerator
{
    /// <summary>
    /// Logique d'interaction pour Infos.xaml
    /// </summary>
    public partial class Infos : Window
    {
        public Infos()
        {
            InitializeComponent();
        }
    }
}
