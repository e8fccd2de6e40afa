/*
 * January is 1, so (Month)date.Month maps DateTime months directly.
 */
namespace ZalneLix.UMS_Pro.Domain
{
    public enum Month {January=1, February, March, April, May, June, July, August, September, October, November, December }
}
