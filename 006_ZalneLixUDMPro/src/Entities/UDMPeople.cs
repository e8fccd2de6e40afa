/*
 * Maps one row of the people table for the platform's data layer, which builds its reads, inserts
 * and updates from these properties.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UDM_Pro.Entities
{
    /// <summary>
    /// A person of a module's own list; custom columns of the table are read and written apart.
    /// </summary>
    [TableName("ZalneLix_UDM_Pro_People"), PrimaryKey("PeopleId", AutoIncrement = true)]
    public class UDMPeople : IEntity
    {
        /// <summary>
        /// The key is exposed as EntityId but stored in the PeopleId column, which the database
        /// fills on insert.
        /// </summary>
        [ColumnName("PeopleId")]
        public int EntityId { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Mobile { get; set; }
        public string Website { get; set; }
        public string Skype { get; set; }
        public string Twitter { get; set; }
        public string Facebook { get; set; }
        public string LinkedIn { get; set; }
        public string Speciality { get; set; }
        public string Photo { get; set; }
        public int CategoryId { get; set; }
        public int ModuleId { get; set; }
        public int OrderId { get; set; }
        public int DnnUserId { get; set; }
        public decimal LAT { get; set; }
        public decimal LNG { get; set; }

        /// <summary>
        /// Read-only columns are filled when rows are read but left out of inserts and updates, so
        /// these two appear only in query results.
        /// </summary>
        [ReadOnlyColumn]
        public int CurrentModuleId { get; set; }

        [ReadOnlyColumn]
        public string FilesButton { get; set; }
    }
}
