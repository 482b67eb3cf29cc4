// 대역(stand-in): 제작사 라이브러리 Telsavex.Core의 LogManager. App이 부르는 Log만 있다.
// 메시지를 날짜, 시각과 함께 프로그램 폴더의 Log\yyyyMMdd.log에 덧붙인다.
using System;
using System.IO;

namespace Telsavex.Core.Utils
{
    public class LogManager
    {
        public static LogManager Instance { get; } = new LogManager();

        private readonly object _lock = new object();

        public void Log(string message)
        {
            DateTime now = DateTime.Now;
            string logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            lock (_lock)
            {
                Directory.CreateDirectory(logDir);
                File.AppendAllText(Path.Combine(logDir, now.ToString("yyyyMMdd") + ".log"),
                    $"[{now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}");
            }
        }
    }
}
