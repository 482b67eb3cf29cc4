using System.ComponentModel;
using System.Windows;

namespace QUABERIA.App.Views
{
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // 종료 중이 아니면 닫지 않고 숨긴다 (트레이 아이콘 더블 클릭으로 다시 표시)
            if (!((App)Application.Current)._isExit)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnClosing(e);
        }
    }
}
