/*
 * Flattens an exception and its inner exceptions into text, outermost message first, one per line.
 */
using System.Text;
using System;

namespace ZalneLix.ExtSrcMembershipImport.Tools
{
    public abstract class Utils
    {
        public static string GetErrorFullInfo(Exception ex)
        {
            StringBuilder sbEx = new StringBuilder();
            Exception actual = ex;
            // The do-while reads ex before any null check, so ex must not be null. For example, an
            // exception A wrapping B gives "A\nB\n".
            do
            {
                sbEx.Append(actual.Message + "\n");
                actual = actual.InnerException;

            } while (actual != null);

            return sbEx.ToString();
        }
    }
}
