/*
 * HaspValidate checks for a HASP licence, and the file also holds an equality comparer for
 * Vector3. HaspValidate first reads the API version to detect a missing or outdated driver, then
 * logs in to feature 1 with the vendor code. It returns true only when login succeeds; otherwise
 * it returns false with a message in errorText.
 */
using Aladdin.HASP;
using HaspLibWrapper;
using System;
using System.Numerics;

namespace ForestEngine.Shared.Models
{
    public static class SharedSafety
    {
        #region Constants

        private const int PRODUCT_FEATURE_ID = 1;

        #endregion

        #region Methods

        public static bool HaspValidate(out string errorText)
        {
            errorText = "";

            byte[] vendorCode = VendorCode.GetBytes();

            HaspVersion haspVersion = new HaspVersion();
            // Only NoDriver and OldDriver stop here; any other status from this call falls through
            // to the login attempt.
            HaspStatus hStatus = Hasp.GetApiVersion(vendorCode, ref haspVersion);
            if (hStatus == HaspStatus.NoDriver ||
                hStatus == HaspStatus.OldDriver)
            {
                errorText = "No appropriate HASP driver installed.";
                return false;
            }

            HaspFeature hfMain = new HaspFeature(PRODUCT_FEATURE_ID);
            Hasp hasp = new Hasp(hfMain);
            HaspStatus status = hasp.Login(vendorCode);

            if (status != HaspStatus.StatusOk)
            {
                errorText = $"HASP error: {status}";
                return false;
            }

            return true;
        }

        #endregion

    }

    public class Vector3Comparer : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        public bool Equals(Vector3 vector1, Vector3 vector2)
        {
            return vector1.X.Equals(vector2.X) && vector1.Y.Equals(vector2.Y) && vector1.Z.Equals(vector2.Z);
        }

        public int GetHashCode([System.Diagnostics.CodeAnalysis.DisallowNull] Vector3 vector)
        {
            // Each coordinate is multiplied by 10 and truncated, so X = 1.27 gives 12, printed as
            // 00012. Vectors that are equal under Equals always hash alike, while vectors that
            // share the same truncated tenths collide.
            return $"{(int)(vector.X * 10):D5}{(int)(vector.Y * 10):D5}{(int)(vector.Z * 10):D5}".GetHashCode();
        }
    }

}
