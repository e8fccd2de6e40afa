/*
 * Binds UDMDnnImport to EntityRepository and IUDMDnnImportRepository, adding no members, so all of
 * its behaviour comes from the base class.
 */
using ZalneLix.UDM_Pro.Entities;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Data.PetaPoco;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using ZalneLix.UDM_Pro.Models;

namespace ZalneLix.UDM_Pro.Components
{
    public class UDMDnnImportRepository : EntityRepository<UDMDnnImport>, IUDMDnnImportRepository
    {
        
    }
}
