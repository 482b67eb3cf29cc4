/*
 * A WPF tray-menu window that loads its XAML layout and exposes a public open flag, initially
 * false.
 */
using System.Windows;

namespace QUABERIA.App.Views
{
    public partial class TrayMenu : Window
    {
        public bool _isTrayMenuOpen = false;

        public TrayMenu()
        {
            InitializeComponent();
        }
    }
}
