// 대역(stand-in): 제작사 라이브러리 Telsavex.Core의 VpnConnection.
// VPN은 운영체제의 것이라 다시 만들지 않는다: 이름 붙은 연결의 해제를 기록하고 끝낸다.
using System.Threading.Tasks;
using Telsavex.Core.Utils;

namespace Telsavex.Core.Services
{
    public class VpnConnection
    {
        public static VpnConnection Instance { get; private set; }

        private readonly string _name;

        private VpnConnection(string name)
        {
            _name = name;
        }

        public static void Initialize(string name)
        {
            Instance = new VpnConnection(name);
        }

        public Task DisconnectAsync()
        {
            LogManager.Instance.Log($"[VPN] {_name} 연결 해제");
            return Task.CompletedTask;
        }
    }
}
