/*
 * Wraps a HASP key bound to one feature, and passes the vendor code kept at construction on every
 * login attempt. VendorCode returns its static string as ASCII bytes.
 */
using System.Text;
using Aladdin.HASP;

namespace HaspLibWrapper
{
    public class HaspWrapper
    {
        private readonly Hasp _key;
        private readonly byte[] _vendorCode;

        public HaspWrapper(int featureId, byte[] vendorCode)
        {
            _vendorCode = vendorCode;

            // Initialize HASP with just the feature ID
            HaspFeature feature = new HaspFeature(featureId);
            _key = new Hasp(feature);
        }

        public bool Login()
        {
            return _key.Login(_vendorCode) == HaspStatus.StatusOk;
        }

        public void Logout()
        {
            _key.Logout();
        }

        public HaspStatus GetLoginStatus()
        {
            // Runs a new login with the stored vendor code and returns the raw status, which tells
            // callers why Login returned false.
            return _key.Login(_vendorCode);
        }
    }

    public class VendorCode
    {
        public static byte[] GetBytes()
        {
            return Encoding.ASCII.GetBytes(code);
        }

        protected static string code = "VENDOR_CODE_PLACEHOLDER";
    }
}
