/*
 * Holds the data-access objects shared by every action of this controller across its partial
 * files. Each repository is built here, and the folder manager is DNN's shared
 * FolderManager.Instance.
 */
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
        private readonly UDMCategoryRepository categoryRepo;
        private readonly UDMPeopleRepository peopleRepo;
        /// <summary>
        /// Read through GetOption(moduleId, name).Value, this supplies the per-module settings,
        /// such as UserData, that decide which data source and which action buttons the endpoints
        /// use.
        /// </summary>
        private readonly GlobalOptionsRepository globalOptionsRepo;
        private readonly UDMGalleryRepository galleryRepo;
        private readonly UDMGalleryTagRepository galleryTagRepo;
        private readonly UDMTagsRepository tagsRepo;
        private readonly UDMFilesRepository filesRepo;
        private readonly UDMDnnImportRepository importSettingsRepo;
        private readonly UDMTableManagementRepository tablesRepo;
        private readonly UDMGridViewSettingsRepository gridViewSettingsRepo;
        private readonly UDMSearchOptionsRepository searchOptionsRepo;
        private readonly UDMSearchOperatorsRepository searchOperatorsRepo;
        private readonly UDMTemplateRepository miTemplateRepository;
        private readonly IFolderManager folderManager;

        /// <summary>
        /// Being parameterless, the constructor builds each dependency itself with new instead of
        /// receiving it. Every field is readonly and assigned only here, so each controller
        /// instance gets its own repository objects.
        /// </summary>
        public ZalneLixUDMProController()
        {
            categoryRepo = new UDMCategoryRepository();
            peopleRepo = new UDMPeopleRepository();
            globalOptionsRepo = new GlobalOptionsRepository();
            galleryRepo = new UDMGalleryRepository();
            galleryTagRepo = new UDMGalleryTagRepository();
            tagsRepo = new UDMTagsRepository();
            filesRepo = new UDMFilesRepository();
            importSettingsRepo = new UDMDnnImportRepository();
            tablesRepo = new UDMTableManagementRepository();
            gridViewSettingsRepo = new UDMGridViewSettingsRepository();
            searchOptionsRepo = new UDMSearchOptionsRepository();
            searchOperatorsRepo = new UDMSearchOperatorsRepository();
            miTemplateRepository = new UDMTemplateRepository();
            folderManager = FolderManager.Instance;
        }
    }
}
