// Stand-in for DNN's DnnGrid (DotNetNuke.Web): DNN's skinned Telerik grid, here the plain grid of the Telerik stand-in.
namespace DotNetNuke.Web.UI.WebControls
{
    public class DnnGrid : Telerik.Web.UI.RadGrid
    {
    }
}
