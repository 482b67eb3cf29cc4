// 대역(stand-in): 제작사 라이브러리 Telsavex.Core의 SettingManager.
// 업데이트 서버는 구할 수 없다: 확인을 기록하고 끝내서 로그인 창이 이어 열린다.
using System.Threading.Tasks;
using Telsavex.Core.Utils;

namespace Telsavex.Core.Services
{
    public class SettingManager
    {
        private readonly string _brandName;

        public SettingManager(string brandName)
        {
            _brandName = brandName;
        }

        public Task CheckForUpdatesAsync(string updaterName, int mode)
        {
            LogManager.Instance.Log($"[Update] {_brandName} 업데이트 확인 ({updaterName}, {mode})");
            return Task.CompletedTask;
        }
    }
}
