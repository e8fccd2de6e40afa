using System;
using System.Data;
using System.Collections;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using System.Data.SqlClient;

namespace ZalneLix.SEO.URLProvider.Data
{
    /// <summary>
    ///The Controller class for ZalneLix_SEOUP_TabsNoIndex Module
    /// </summary>
    public class TabsNoIndexController
    {    
 
        /// <summary>
        ///Add a new ZalneLix_SEOUP_TabsNoIndex object to the database
        /// </summary>
        public void Add(TabsNoIndexInfo zalneLix_SEOUP_TabsNoIndex)
        {
            // No id is returned; the row is keyed by TabID, so adding a tab that already has a row
            // depends on how the database handles duplicate keys.
            DataProvider.Instance().ZalneLix_SEOUP_TabsNoIndexAdd(zalneLix_SEOUP_TabsNoIndex.TabID,zalneLix_SEOUP_TabsNoIndex.PortalId,zalneLix_SEOUP_TabsNoIndex.IsNoindex);
        }


        /// <summary>
        ///Update an existing ZalneLix_SEOUP_TabsNoIndex object in the database
        /// </summary>
        public void Update(TabsNoIndexInfo zalneLix_SEOUP_TabsNoIndex)
        {
           // Update matches on TabID and rewrites PortalId and IsNoindex.
           DataProvider.Instance().ZalneLix_SEOUP_TabsNoIndexUpdate(zalneLix_SEOUP_TabsNoIndex.TabID,zalneLix_SEOUP_TabsNoIndex.PortalId,zalneLix_SEOUP_TabsNoIndex.IsNoindex);
        }


        /// <summary>
        ///Delete a ZalneLix_SEOUP_TabsNoIndex object from the database
        /// </summary>
        public void Delete(int TabID)
        {
            // Only TabID is passed, so the delete is not limited to a portal.
            DataProvider.Instance().ZalneLix_SEOUP_TabsNoIndexDelete(TabID);
        }


        /// <summary>
        ///Gets a single ZalneLix_SEOUP_TabsNoIndex object from the database
        /// </summary>
        public TabsNoIndexInfo GetItem(int TabID)
        {
            TabsNoIndexInfo zalneLix_SEOUP_TabsNoIndex = null;
            IDataReader dr = null;
            try
            {
                
                 dr = DataProvider.Instance().ZalneLix_SEOUP_TabsNoIndexGet(TabID);
                
                // Null when the tab has no row; callers should treat that as a tab with no stored
                // flag.
                zalneLix_SEOUP_TabsNoIndex = (TabsNoIndexInfo)CBO.FillObject(dr,typeof(TabsNoIndexInfo));

             }
            finally 
            {
                // Closing in finally frees the connection whether or not mapping succeeds.
                if ((dr != null))
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }               
			return zalneLix_SEOUP_TabsNoIndex;
            
        }


        /// <summary>
        ///Return the number of records in the table
        /// </summary>
        public int CountAll()
        {
            // A null count converts to 0.
            return Convert.ToInt32(DataProvider.Instance().ZalneLix_SEOUP_TabsNoIndexCountAll());
        }
        /// <summary>
        ///Return All Records for Table
        /// </summary>
        public ArrayList GetAll()
        {
            ArrayList al = null ;
            IDataReader dr = null ;
            try
            {
                 dr = DataProvider.Instance().ZalneLix_SEOUP_TabsNoIndexGetAll();
                
                 // Returns an empty list, not null, when no rows exist.
                 al = CBO.FillCollection(dr,typeof(TabsNoIndexInfo));
             }
            finally 
            {
                // The reader is released here even if FillCollection throws.
                if ((dr != null))
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }               
            return al;          
        }
        /// <summary>
        ///Delete All records for Table
        /// </summary>
        public void DeleteAll()
        {
            DataProvider.Instance().ZalneLix_SEOUP_TabsNoIndexDeleteAll();
        }
    }
}
