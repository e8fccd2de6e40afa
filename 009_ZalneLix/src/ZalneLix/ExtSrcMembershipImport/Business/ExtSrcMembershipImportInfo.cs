/*
 * Plain data record for one stored module item, filled by CBO from a data reader row. Its property
 * names must therefore match the column names the provider returns.
 */
using DotNetNuke;

namespace ZalneLix.ExtSrcMembershipImport.Business
{
	public class ExtSrcMembershipImportInfo 
	{
		#region Private Members

        private int _ItemId;
        private int _ModuleId;       
        private string _Field1;

		#endregion

		#region Constructors

        public ExtSrcMembershipImportInfo()
		{
        }
		#endregion

		#region Public Properties

        public int ItemId
        {
            get { return _ItemId; }
            set { _ItemId = value; }
        }

        public int ModuleId
        {
            get { return _ModuleId; }
            set { _ModuleId = value; }
        }

        public string Field1
        {
            get { return _Field1; }
            set { _Field1 = value; }
        }
		#endregion
	}
}
