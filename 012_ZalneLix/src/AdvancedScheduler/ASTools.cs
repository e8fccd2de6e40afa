/*
 * Dbg has an empty body, so every trace call made through it does nothing.
 */
namespace ZalneLix.AdvancedScheduler
{
	internal static class ASTools
	{
		public static void Dbg(string text)
		{
		}
	}
}
