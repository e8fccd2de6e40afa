/*
 * Generic contract for entity repositories: insert, update, delete by id or entity, fetch one or
 * all, and build ADO procedure names.
 */
using System.Collections.Generic;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components
{
    public interface IEntityRepository<T> 
    {
        void InsertItem(T entity);
        void DeleteItem(int itemId);
        void DeleteItem(T entity);
        IEnumerable<T> GetItems();
        T GetItem(int itemId);
        void UpdateItem(T entity);
        string BuildAdoProcedureName(string procedure);
    }
}
