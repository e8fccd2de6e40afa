using System.IO;
using System.Web.UI;
using System.Web.UI.Design;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
	/// <summary>
	/// Shows the Grid at design time as its plain table.
	/// </summary>
	public class GridDesigner : ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
			StringWriter html = new StringWriter();
			((Grid)Component).RenderDesignTime(new HtmlTextWriter(html));
			return html.ToString();
		}
	}
}
