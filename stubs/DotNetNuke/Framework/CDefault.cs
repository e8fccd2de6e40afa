// Stand-in for DNN's CDefault: the class of DNN's Default.aspx page.
namespace DotNetNuke.Framework
{
    public class CDefault : PageBase
    {
    }
}
