/*
 * Extends the generic UDMPeople repository into the contract for people records. It covers paged,
 * sorted and searched listings and their counts, and changes to custom-data columns (add, resize,
 * rename, delete, existence check). It also covers custom-data reads and writes by people or user
 * ID, and user listings by portal and role IDs. Listing methods return dynamic rows, so callers
 * read fields by name rather than through a fixed type. The people-view and user listings each
 * pair with a Count method that takes the same arguments, so one argument set can fill a grid page
 * and its total.
 */
using ZalneLix.UDM_Pro.Domain;
using ZalneLix.UDM_Pro.Entities;
using System.Collections.Generic;
using System.Data;

namespace ZalneLix.UDM_Pro.Components
{
    public interface IUDMPeopleRepository : IEntityRepository<UDMPeople>
    {
        List<UDMPeople> GetPeoples(int CategoryId, int ModuleId);
        /// <summary>
        /// Skip and Take select one page; the sort column and direction arrive as plain strings.
        /// </summary>
        List<dynamic> GetAllData(string Search, string OrderBy, string SortOrder, int Skip, int Take, int ModuleId, int CategoryId);
        int CountFilteredData(string Search, int ModuleId, int CategoryId);
        int CountAllData(int ModuleId, int CategoryId);
        UDMPeople GetPeopleByOrderId(int orderId, int moduleId);
        /// <summary>
        /// Besides search, sort and paging, takes three filter slots, each given as a field, an
        /// operator and an input value.
        /// </summary>
        List<dynamic> GetAllPeopleView(string Search, string OrderBy, string SortOrder, int Skip, int Take, string firstFilter, string secondFilter, string thirdFilter, string operatorFirstFilter, string operatorSecondFilter, string operatorThirdFilter, string inputFirstFilter, string inpuSecondFilter, string inputThirdFilter, string categoryName, int moduleId, int currentModuleId, int portalId);
        /// <summary>
        /// Takes exactly the same arguments as GetAllPeopleView, including Skip and Take, so
        /// callers can pass one set to both.
        /// </summary>
        int CountFilteredPeopleView(string Search, string OrderBy, string SortOrder, int Skip, int Take, string firstFilter, string secondFilter, string thirdFilter, string operatorFirstFilter, string operatorSecondFilter, string operatorThirdFilter, string inputFirstFilter, string inpuSecondFilter, string inputThirdFilter, string categoryName, int moduleId, int currentModuleId, int portalId);
        int CountAllPeopleView(int ModuleId, string categoryName);
        DataTable GetPeopleDT(int peopleId);
        /// <summary>
        /// Column methods take the column name as a string and, where relevant, a length.
        /// </summary>
        void AddNewColumn(string ColumnName, int ColumnLength);

        void DeleteColumn(string ColumnName);

        bool CheckIfColumnExist(string ColumnName);

        void EditColumn(string ColumnName, int ColumnLength);

        void EditColumnName(string OldColumnName, string NewColumnName);


        /// <summary>
        /// Custom values arrive as a list of DictClass entries, scoped to one module.
        /// </summary>
        void InsertCustomData(List<DictClass> data, int moduleId);
        void UpdateCustomData(List<DictClass> data, int moduleId);
        dynamic GetPeopleCustomDataByPeopleId(int peopleId);
        dynamic GetPeopleCustomDataByUserId(int userId);

        /// <summary>
        /// Role filtering takes a single string of role IDs rather than a list.
        /// </summary>
        List<dynamic> GetAllUsers(string Search, string OrderBy, string SortOrder, int Skip, int Take, string firstFilter, string secondFilter, string thirdFilter, string operatorFirstFilter, string operatorSecondFilter, string operatorThirdFilter, string inputFirstFilter, string inpuSecondFilter, string inputThirdFilter, int portalId, string rolesIds);
        int CountFilteredUsers(string Search, string OrderBy, string SortOrder, int Skip, int Take, string firstFilter, string secondFilter, string thirdFilter, string operatorFirstFilter, string operatorSecondFilter, string operatorThirdFilter, string inputFirstFilter, string inpuSecondFilter, string inputThirdFilter, int portalId, string rolesIds);
        int CountAllUsers(int portalId);
        List<string> GetCustomDataColumns();
    }
}
