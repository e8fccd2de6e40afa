/*
 * Declares an internal contract for templates addressed by name, with a settable ControlNames
 * string and a read-only FileListing table; it holds no implementation or state.
 */
using System.Web.UI;
using System.Data;
using System.Web.UI.WebControls;

namespace ZalneLix.ExtSrcMembershipImport.Tools.DataTemplates
{
	internal interface ITemplates
	{
		string ControlNames { get; set; }
		DataTable FileListing { get; }

		void SaveTemplate(string templateName);
		void LoadTemplate(string templateName);
		void RenameTemplate(string templateName, string newName);
		void PurgeTemplate(string templateName);
		void SetFormValues();
		void CollectFormValues();
	}
}
