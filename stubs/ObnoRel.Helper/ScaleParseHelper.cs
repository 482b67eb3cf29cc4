// 대역(stand-in): 외부 라이브러리 ObnoRel.Helper의 ScaleParseHelper.
// 마우스 커서 위치를 화면 픽셀에서 WPF 단위(× 96 / DPI)로 바꿔 돌려준다.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObnoRel.Helper
{
    public static class ScaleParseHelper
    {
        public static void getMouseCursorPosition(out Point position)
        {
            Point pixels = Cursor.Position;
            using (Graphics screen = Graphics.FromHwnd(IntPtr.Zero))
            {
                position = new Point((int)(pixels.X * 96 / screen.DpiX), (int)(pixels.Y * 96 / screen.DpiY));
            }
        }
    }
}
