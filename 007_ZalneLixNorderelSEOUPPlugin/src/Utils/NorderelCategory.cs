/*
 * Pairs a category name with a string of category ids.
 */
namespace ZalneLix.Norderel.SEOUP.Plugin.Utils
{
    public class NorderelCategory
	{
		public string CategoryIds { get; set; }

		public string CategoryName { get; set; }

		public NorderelCategory()
		{
		}
	}
}
