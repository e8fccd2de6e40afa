/*
 * Presenter for the TE view that only links the view to its model through the module presenter
 * base. Its OnInit override is empty and it subscribes to no view events, so it loads and saves
 * nothing itself.
 */
using ZalneLix.UDM_Pro.Data;
using ZalneLix.UDM_Pro.Models;
using ZalneLix.UDM_Pro.Views;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.Mvp;
using WebFormsMvp;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace ZalneLix.UDM_Pro.Presenters
{
    public class TEViewPresenter : ModulePresenter<ITEView, TEViewModel>
    {
        public TEViewPresenter(ITEView view)
            : base(view)
        {
        }
        /// <summary>
        /// View initialization
        /// </summary>
        protected override void OnInit()
        {
        }
      
    }
}
