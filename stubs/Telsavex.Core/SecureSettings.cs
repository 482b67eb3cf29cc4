// 대역(stand-in): 제작사 라이브러리 Telsavex.Core의 SecureOptions와 SecureSettings.
// App이 설정하는 옵션을 받아 정적 속성 하나에 보관한다.
using System.Security.Cryptography;

namespace Telsavex.Core.Security
{
    public class SecureOptions
    {
        public string BrandName { get; set; }
        public string HomeURL { get; set; }
        public string AdmURL { get; set; }
        public byte[] Entropy { get; set; }
        public DataProtectionScope Scope { get; set; }
        public string DefaultConnectSelected { get; set; }
        public string DefaultDisConnectSelected { get; set; }
        public string AppVersion { get; set; }
    }

    public static class SecureSettings
    {
        public static SecureOptions Options { get; private set; }

        public static void Initialize(SecureOptions options)
        {
            Options = options;
        }
    }
}
