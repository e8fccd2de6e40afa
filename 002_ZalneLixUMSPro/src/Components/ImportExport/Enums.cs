/*
 * Import/export options: password generation mode, combinable import kinds and file format.
 */
using DotNetNuke.Security.Roles;
using System;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components.ImportExport
{
    public enum AutogeneratePasswordType
    {
        None,
        WhereMissing,
        GenerateAll
    }

    /// <summary>
    /// Values are powers of two so they combine bitwise, e.g. Users | Roles = 3 and all four kinds
    /// = 15.
    /// </summary>
    [Flags()]
    public enum ImportType
    {
        Users = 1,
        Roles = 2,
        UserRoles = 4,
        AdditionalRoles = 8
    }

     /// <summary>
     /// Numbering starts at 1, so Xml = 1, CSV = 2, Excel = 3, and 0 names no format.
     /// </summary>
     public enum ImportExportFormat
    {
        Xml = 1,
        CSV,
        Excel
    }
}
