/*
 * Holds the first step's state for the Excel import: every worksheet read as a DataTable, and the
 * one the user chose. Serializable, like the wizard object that holds it.
 */
using System;
using System.Collections.Generic;
using System.Web;

using System.Data;

using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Framework;

namespace ZalneLix.SEO.URLProvider.Utils.Import
{
    [Serializable()]
    public class ImportExcelStep1
    {
        public List<DataTable> ExcelWorksheets { get; set; }

        public DataTable SelectedExcelWorksheet { get; set; }
    }
}
