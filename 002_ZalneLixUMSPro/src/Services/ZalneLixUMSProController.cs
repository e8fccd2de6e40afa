/*
 * A DNN Web API controller with one action that answers signed-in callers, over GET or POST, with
 * a JSON greeting; the fields resolve module, role, folder and user services when each controller
 * instance is created.
 */
using ZalneLix.UMS_Pro.Components;
using DotNetNuke.ComponentModel;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Web.Api;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace ZalneLix.UMS_Pro.Services
{
    #region User Controller

    public class ZalneLixUMSProController : DnnApiController
    {
        public const string ServicePath = "/DesktopModules/ZalneLix.UMS_Pro/API/ZalneLixUMSPro";
        private readonly IModuleController moduleController = ServiceLocator<IModuleController, ModuleController>.Instance;
        private readonly IRoleController roleController = ServiceLocator<IRoleController, RoleController>.Instance;
        private readonly IFolderManager folderManager = ComponentBase<IFolderManager, FolderManager>.Instance;
        private readonly IUsersRepository usersRepo = new UsersRepository();

        /// <summary>
        /// Both verb attributes let the same action answer GET and POST, and DnnAuthorize turns
        /// away anonymous requests.
        /// </summary>
        [HttpPost]
        [HttpGet]
        [DotNetNuke.Web.Api.DnnAuthorize]
        public HttpResponseMessage HelloWorld()
        {
            // SerializeObject already yields a quoted JSON string, which the response formatter
            // encodes again, so clients receive an escaped string literal.
            return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject("Hello World"));
        }
    }
    #endregion
}
