using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using DotNetNuke.Common;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Mail;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Host;
using ZalneLix.UDM_Pro.Entities;
using DotNetNuke.Data.PetaPoco;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Data;

namespace ZalneLix.UDM_Pro.Components
{
    /// <summary>
    /// Binds UDMTableManagement to EntityRepository and IUDMTableManagementRepository and adds no
    /// members, so all of its data access comes from the base class.
    /// </summary>
    public class UDMTableManagementRepository : EntityRepository<UDMTableManagement>, IUDMTableManagementRepository
    {

    }
}
