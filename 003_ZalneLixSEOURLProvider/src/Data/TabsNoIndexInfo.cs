/*
 * Holds one row of tab no-index settings: a tab id, its portal id and a no-index flag, each kept
 * in a private field behind a plain property. Identity rests on the tab id alone, so equality and
 * hashing ignore the other two values.
 */
using System;
using DotNetNuke;
using DotNetNuke.Entities.Users;

namespace ZalneLix.SEO.URLProvider.Data
{
    /// <summary>
    ///This is the Info class for ZalneLix_SEOUP_TabsNoIndex
    /// </summary>
    
    public class TabsNoIndexInfo 
    {      
        // local property declarations

        int MTabId;
        int MPortalId;
        bool MIsNoindex;
	

    	    
        // public property accessor methods

		public int TabID
		{
			get { return this.MTabId; }
			set { this.MTabId = value; }
		}
		
		public int PortalId
		{
			get { return this.MPortalId; }
			set { this.MPortalId = value; }
		}
		
		public bool IsNoindex
		{
			get { return this.MIsNoindex; }
			set { this.MIsNoindex = value; }
		}

        /// <summary>
        /// Two records that both have TabID 5 are equal even when their PortalId or IsNoindex
        /// differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            TabsNoIndexInfo compareObj = (TabsNoIndexInfo)obj;
            return this.MTabId.Equals(compareObj.TabID);        
        }

        public override int GetHashCode() 
        {   
            return this.MTabId.GetHashCode();
        }

    }
}
