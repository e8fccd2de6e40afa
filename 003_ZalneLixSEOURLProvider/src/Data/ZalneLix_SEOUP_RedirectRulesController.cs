namespace ZalneLix.SEO.URLProvider.Data
{
	using System;
	using System.Data;
	using DotNetNuke;
	using System.Collections;
	using System.Data.SqlClient;
	using DotNetNuke.Common.Utilities;
	using ZalneLix.SEO.URLProvider.Data;
		
	/// <summary>
	/// The Controller class for ZalneLix_SEOUP_RedirectRules
	/// </summary>
	public class ZalneLix_SEOUP_RedirectRulesController
	{
		#region Public Methods 

		/// <summary>
		/// Add A new ZalneLix_SEOUP_RedirectRules object to the database
		/// </summary>   
		/// <param name="zalneLix_SEOUP_RedirectRules">ZalneLix_SEOUP_RedirectRulesInfo Object: A ZalneLix_SEOUP_RedirectRulesInfo object that contains all the information associated with the new ZalneLix_SEOUP_RedirectRules object</param>
		/// <param name="DeleteOldHttpStatus200">bool Object: This boolean indicates up to delete the old redirect records registered as Http Status 200</param>
		public int Add(ZalneLix_SEOUP_RedirectRulesInfo zalneLix_SEOUP_RedirectRules, bool DeleteOldHttpStatus200)
		{
			// The id comes back as an object from the provider and Convert.ToInt32 turns it into
			// an int; a null result becomes 0 and a non-numeric one throws. Set
			// DeleteOldHttpStatus200 to also clear the older rules stored with HttpStatus 200.
			return Convert.ToInt32(DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesAdd(zalneLix_SEOUP_RedirectRules.PortalId, zalneLix_SEOUP_RedirectRules.TabId, zalneLix_SEOUP_RedirectRules.HttpStatus, zalneLix_SEOUP_RedirectRules.Active, zalneLix_SEOUP_RedirectRules.Url, zalneLix_SEOUP_RedirectRules.Auto, zalneLix_SEOUP_RedirectRules.Manual, zalneLix_SEOUP_RedirectRules.IsDeleted, zalneLix_SEOUP_RedirectRules.Hidden, zalneLix_SEOUP_RedirectRules.Disabled, zalneLix_SEOUP_RedirectRules.DomainId, DeleteOldHttpStatus200));
		}
	
		/// <summary>
        /// Update an existing ZalneLix_SEOUP_RedirectRules object.
		/// </summary>   
		/// <param name="zalneLix_SEOUP_RedirectRules">ZalneLix_SEOUP_RedirectRulesInfo Object: A ZalneLix_SEOUP_RedirectRulesInfo object that contains all the information associated with the ZalneLix_SEOUP_RedirectRules object</param>
		public void Update(ZalneLix_SEOUP_RedirectRulesInfo zalneLix_SEOUP_RedirectRules)
		{
            // Every field is written from the passed object, so read the rule with GetItem first
            // to keep values the caller does not mean to change. RedirectId picks the row and
            // DomainAlias is not sent.
            DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesUpdate(zalneLix_SEOUP_RedirectRules.RedirectId, zalneLix_SEOUP_RedirectRules.PortalId, zalneLix_SEOUP_RedirectRules.TabId, zalneLix_SEOUP_RedirectRules.HttpStatus, zalneLix_SEOUP_RedirectRules.Active, zalneLix_SEOUP_RedirectRules.Url, zalneLix_SEOUP_RedirectRules.Auto, zalneLix_SEOUP_RedirectRules.Manual, zalneLix_SEOUP_RedirectRules.IsDeleted, zalneLix_SEOUP_RedirectRules.Hidden, zalneLix_SEOUP_RedirectRules.Disabled, zalneLix_SEOUP_RedirectRules.DomainId);
		}

		/// <summary>
		/// Deletes an instance of the ZalneLix_SEOUP_RedirectRules object from the database
		/// </summary>
		/// <param name="redirectId">int representing ZalneLix_SEOUP_RedirectRules ID</param>
		public void Delete(int redirectId)
		{
			DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesDelete(redirectId);
		}
	
		/// <summary>
		/// Gets an instance of the ZalneLix_SEOUP_RedirectRules object from the database
		/// </summary>    
		/// <param name="redirectId">int representing ZalneLix_SEOUP_RedirectRules ID</param>
		public ZalneLix_SEOUP_RedirectRulesInfo GetItem(int redirectId)
		{		
			ZalneLix_SEOUP_RedirectRulesInfo zalneLix_SEOUP_RedirectRules = null;			
			
			// read datareader
			IDataReader dr = null;
			try
			{
                dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGet(redirectId);
                // FillObject fills only the first row, so if the id matches nothing the method
                // returns null, not an empty object.
                zalneLix_SEOUP_RedirectRules = (ZalneLix_SEOUP_RedirectRulesInfo)CBO.FillObject(dr, typeof(ZalneLix_SEOUP_RedirectRulesInfo));
			}
			finally
			{
				// The reader stays null if the provider call throws, so this check keeps a null
				// reference error from hiding that first exception.
				if (dr != null)
				{
					// The reader holds an open database connection until it is closed. Closing it
					// here, even after a failed fill, keeps connections from leaking out of the
					// pool.
					dr.Close();
					  dr.Dispose();
					  dr = null;
				}
			}
			return zalneLix_SEOUP_RedirectRules;
		}

		/// <summary>
		/// Gets a count of the all ZalneLix_SEOUP_RedirectRules objects from the database.
		/// </summary>
		/// <returns>int</returns>
		public int CountAll()
		{
			// A null count from the provider becomes 0.
			return Convert.ToInt32(DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesCountAll());
		}
        
		/// <summary>
		/// Gets a collection of all ZalneLix_SEOUP_RedirectRules objects from the database.
		/// </summary>
		/// <returns>ArrayList</returns>     
		public ArrayList GetAll()
		{	
			ArrayList arrZalneLix_SEOUP_RedirectRules = null;
				
			// read datareader
			IDataReader dr = null;			
			try
			{												
				dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGetAll();												
				// FillCollection reads every row into a new ArrayList, so callers get an empty
				// list, not null, when there are no rules.
				arrZalneLix_SEOUP_RedirectRules = CBO.FillCollection(dr, typeof(ZalneLix_SEOUP_RedirectRulesInfo));
			}
			finally
			{
				if (dr != null)
				{
					dr.Close();
					  dr.Dispose();
					  dr = null;
				}
			}
						
			return arrZalneLix_SEOUP_RedirectRules;		
		}

		/// <summary>
		/// Gets a collection of all ZalneLix_SEOUP_RedirectRules objects from the database Pending to Process Redirect
		/// </summary>
		/// <returns>ArrayList</returns>     
		public ArrayList GetAllByStatus200()
		{	
			ArrayList arrZalneLix_SEOUP_RedirectRules = null;
				
			// read datareader
			IDataReader dr = null;			
			try
			{												
                // This reads only the rules still stored with HttpStatus 200, which the summary
                // calls pending redirects.
                dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGetAll_ByStatus200();												
				arrZalneLix_SEOUP_RedirectRules = CBO.FillCollection(dr, typeof(ZalneLix_SEOUP_RedirectRulesInfo));
			}
			finally
			{
				if (dr != null)
				{
					dr.Close();
					  dr.Dispose();
					  dr = null;
				}
			}
						
			return arrZalneLix_SEOUP_RedirectRules;		
		}

		/// <summary>
		/// Deletes all ZalneLix_SEOUP_RedirectRules objects from the database
		/// </summary>
		public void DeleteAll()
		{
			DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesDeleteAll();
		}
	
		/// <summary>
		/// Gets a collection of ZalneLix_SEOUP_RedirectRules objects from the database.
		/// </summary>
		/// <param name="tabId">int representing the TabId</param>
		/// <returns>ArrayList</returns>    
		public ArrayList GetByTabId(int tabId)
		{	
			ArrayList arrZalneLix_SEOUP_RedirectRules = null;
				
			// read datareader
			IDataReader dr = null;			
			try
			{												
				dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGet_ByTabId(tabId);				
				arrZalneLix_SEOUP_RedirectRules = CBO.FillCollection(dr, typeof(ZalneLix_SEOUP_RedirectRulesInfo));
			}
			finally
			{
				if (dr != null)
				{
					dr.Close();
					  dr.Dispose();
					  dr = null;
				}
			}
						
			return arrZalneLix_SEOUP_RedirectRules;	
		}

        /// <summary>
        /// This returns one rule or null. If several status 200 rows share the tab, only the first
        /// row read is used.
        /// </summary>
        public ZalneLix_SEOUP_RedirectRulesInfo GetByTabId_Status200(int tabId)
		{
            ZalneLix_SEOUP_RedirectRulesInfo zalneLix_SEOUP_RedirectRules = null;
				
			// read datareader
			IDataReader dr = null;			
			try
			{												
				dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGet_ByTabId_Status200(tabId);
                zalneLix_SEOUP_RedirectRules = (ZalneLix_SEOUP_RedirectRulesInfo)CBO.FillObject(dr, typeof(ZalneLix_SEOUP_RedirectRulesInfo));
			}
			finally
			{
				if (dr != null)
				{
					dr.Close();
					  dr.Dispose();
					  dr = null;
				}
			}
						
            return zalneLix_SEOUP_RedirectRules;
		}

        /// <summary>
        /// This method will generate the redirect rules for the given portal.
        /// </summary>
        /// <param name="portalId">int: representing the Portal ID</param>
        /// <param name="notAllowedPortals">string: the portals that are excluded</param>
        public void GenerateRedirectRules(int portalId, string notAllowedPortals)
        {
            // The false argument is fixed here, so callers cannot change it. notAllowedPortals
            // goes to the provider unchanged.
            DataProvider.Instance().ZalneLix_SEOUP_GenerateRedirectRules(portalId, false, notAllowedPortals);
        }
		#endregion 

        #region Get By Url 29.04.10 -------------
        /// <summary>
        /// Both the alias and the url must match, and more than one rule can come back.
        /// </summary>
        public ArrayList GetByUrl(string domainAlias, string url)
        {
            ArrayList arrZalneLix_SEOUP_RedirectRules = null;

            // read datareader
            IDataReader dr = null;
            try
            {
                dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGet_ByUrl(domainAlias, url);
                arrZalneLix_SEOUP_RedirectRules = CBO.FillCollection(dr, typeof(ZalneLix_SEOUP_RedirectRulesInfo));
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }

            return arrZalneLix_SEOUP_RedirectRules;
        }

        /// <summary>
        /// The url is handed to the provider unchanged; matching it against stored patterns happens
        /// in the provider.
        /// </summary>
        public ArrayList GetByUrlRegex(string url)
        {
            ArrayList arrZalneLix_SEOUP_RedirectRules = null;

            // read datareader
            IDataReader dr = null;
            try
            {
                dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGet_ByUrlRegex(url);
                arrZalneLix_SEOUP_RedirectRules = CBO.FillCollection(dr, typeof(ZalneLix_SEOUP_RedirectRulesInfo));
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }

            return arrZalneLix_SEOUP_RedirectRules;
        }

        /// <summary>
        /// This narrows GetByTabId to one domain alias, so a page reached through several aliases
        /// can have a different rule set for each.
        /// </summary>
        public ArrayList GetByTabIdAlias(int tabId, string domainAlias)
        {
            ArrayList arrZalneLix_SEOUP_RedirectRules = null;

            // read datareader
            IDataReader dr = null;
            try
            {
                dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGet_ByTabIdAlias(tabId, domainAlias);
                arrZalneLix_SEOUP_RedirectRules = CBO.FillCollection(dr, typeof(ZalneLix_SEOUP_RedirectRulesInfo));
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }

            return arrZalneLix_SEOUP_RedirectRules;
        }

        /// <summary>
        /// Checks whether the redirect cache needs to be rebuilt.
        /// </summary>
        /// <returns>bool: to able or no Rebuild action</returns>
        public bool NeedRebuild()
        {
            // A null result from the provider converts to false, so no rebuild is reported. A
            // value that is not boolean or numeric throws instead.
            return Convert.ToBoolean(DataProvider.Instance().ZalneLix_SEOUP_Update_RebuildCache());
        }

        #endregion
        
    }
}
