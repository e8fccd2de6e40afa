using System.Collections.Generic;

namespace ZalneLix.UDM_Pro.Components
{
    /// <summary>
    /// Repository contract for a general entity class
    /// </summary>
    /// <typeparam name="T">The entity class</typeparam>
    public interface IEntityRepository<T>
    {
        /// <summary>
        /// Inserts a new entity item into the repository.
        /// </summary>
        /// <param name="entity">The entity item.</param>
        void InsertItem(T entity);

        /// <summary>
        /// Deletes an entity item from the repository.
        /// </summary>
        /// <param name="itemId">The ID of the entity item to delete.</param>
        void DeleteItem(int itemId);

        /// <summary>
        /// Deletes an entity item from the repository.
        /// </summary>
        /// <param name="entity">The entity item to delete.</param>
        void DeleteItem(T entity);

        /// <summary>
        /// Gets all entity items.
        /// </summary>
        /// <returns>An <see cref="IEnumerable{T}"/> that represents all entity items from the repository.</returns>
        IEnumerable<T> GetItems();

        /// <summary>
        /// Gets an entity item.
        /// </summary>
        /// <param name="itemId">The ID of the entity item to get.</param>
        /// <returns>A <typeparamref name="T"/> representing the desired entity item.</returns>
        T GetItem(int itemId);

        /// <summary>
        /// Updates an entity item.
        /// </summary>
        /// <param name="entity">The entity to update.</param>
        void UpdateItem(T entity);

        /// <summary>
        /// Builds a procedure name that is appropriate for the target database instance.
        /// </summary>
        /// <param name="procedure">The original procedure to fix.</param>
        /// <returns>A procedure name that is appropriate for the target database instance.</returns>
        string BuildAdoProcedureName(string procedure);
    }
}
