using System;

namespace ZalneLix.ExtSrcMembershipImportLogic
{
    public abstract class ESMDITools
    {

        public static string GetRandomPassword()
        {
            return System.Convert.ToString(GetSecureRandom(0, int.MaxValue));
        }

        /// <summary>
        /// Cryptographically strong random number in range [minValue, maxValue)
        /// </summary>
        internal static int GetSecureRandom(int minValue, int maxValue)
        {
            byte[] buffer = new byte[4];
            using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(buffer);
            }
            uint range = (uint)(maxValue - minValue);
            return minValue + (int)(System.BitConverter.ToUInt32(buffer, 0) % range);
        }
    }
}
