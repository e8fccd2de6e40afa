// Stand-in for DNN's CommandButton: a link button with an optional image (plain HTML) that raises Click.
using System.Web.UI.WebControls;

namespace DotNetNuke.UI.WebControls
{
    public class CommandButton : LinkButton
    {
        public string ImageUrl { get; set; }

        public string ResourceKey { get; set; }

        public bool DisplayLink { get; set; }

        public bool DisplayIcon { get; set; }
    }
}
