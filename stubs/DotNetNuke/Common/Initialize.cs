// Stand-in for DNN's Initialize: the application's start-up on its first request. The host has installed and
// started the application before it serves, so nothing is left to do.
using System.Web;

namespace DotNetNuke.Common
{
    public class Initialize
    {
        public static void Init(HttpApplication app)
        {
        }
    }
}
