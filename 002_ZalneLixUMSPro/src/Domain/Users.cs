/*
 * Response shapes for server-side DataTables pages of users and of user roles, each with draw,
 * total and filtered counts and the rows.
 */
using ZalneLix.UMS_Pro.Entities;
using System;
using System.Collections.Generic;

namespace ZalneLix.UMS_Pro.Domain
{
    public class UserGetAllResponse
    {
        // Used For ASP.Net DataTables
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
        /// <summary>
        /// Rows are typed as object, so any row shape can be sent.
        /// </summary>
        public List<Object> data { get; set; }
    }

    public class UsersRolesTableResponse
    {
        // Used For ASP.Net DataTables
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
        public List<UsersRolesInfo> data { get; set; }
    }
}
