// Stand-in for the Aladdin HASP licence dongle API (not served by any registry): only the members ForestEngine calls.
// It always refuses: no key is ever found, so no login succeeds.
namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk = 0,
        HaspNotFound = 7,
        NoDriver = 33,
        OldDriver = 41
    }

    public class HaspVersion
    {
    }

    public class HaspFeature
    {
        public HaspFeature(int feature)
        {
        }
    }

    public class Hasp
    {
        public Hasp(HaspFeature feature)
        {
        }

        public static HaspStatus GetApiVersion(byte[] vendorCode, ref HaspVersion version)
        {
            return HaspStatus.StatusOk;
        }

        public HaspStatus Login(byte[] vendorCode)
        {
            return HaspStatus.HaspNotFound;
        }

        public HaspStatus Logout()
        {
            return HaspStatus.StatusOk;
        }
    }
}
