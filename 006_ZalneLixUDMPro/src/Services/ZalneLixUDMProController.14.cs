using System.Net.Http;
using System.Web;
using System.Web.Http;
using ZalneLix.UDM_Pro.Components;
using DotNetNuke.Web.Api;
using System.Data.SqlClient;
using DotNetNuke.Services.Exceptions;
using System.Web.Hosting;
using ZalneLix.UDM_Pro.Models;
using Newtonsoft.Json;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Security.Roles;

namespace ZalneLix.UDM_Pro.Services
{
    public partial class ZalneLixUDMProController : DnnApiController
    {
    }
}
