/*
 * Binds a DataTables-style request for the users-in-role table: paging values, columns, search and
 * order, plus the portal and role ids passed to the queries.
 */
using System.Collections.Generic;
using ZalneLix.UMS_Pro.Entities;
using Newtonsoft.Json;

namespace ZalneLix.UMS_Pro.Models
{
    public class UsersRolesModel
    {
        public int draw { get; set; }
        public int start { get; set; }
        public int length { get; set; }
        public List<Column> columns { get; set; }
        public Search search { get; set; }
        public List<Order> order { get; set; }
        public int portalId { get; set; }
        public int roleId { get; set; }
    }
}
