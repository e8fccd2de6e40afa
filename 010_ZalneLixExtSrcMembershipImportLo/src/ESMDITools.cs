/*
 * Draws cryptographically random numbers. GetSecureRandom folds four random bytes into [minValue,
 * maxValue). GetRandomPassword joins four draws as decimal text, giving a digits-only string of 4
 * to 40 characters.
 */
using System;

namespace ZalneLix.ExtSrcMembershipImportLogic
{
    public abstract class ESMDITools
    {

        public static string GetRandomPassword()
        {
            System.Text.StringBuilder password = new System.Text.StringBuilder();
            for (int i = 0; i < 4; i++)
            {
                password.Append(System.Convert.ToString(GetSecureRandom(0, int.MaxValue)));
            }
            return password.ToString();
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
            // For (0, 3) the range is 3, so results are 0, 1 or 2; equal bounds make the range 0,
            // and the modulo then throws DivideByZeroException.
            return minValue + (int)(System.BitConverter.ToUInt32(buffer, 0) % range);
        }
    }
}
