/*
 * Exposes task file records through the inherited generic repository, adding no queries.
 */
using ZalneLix.UMS_Pro.Entities;
using DotNetNuke.Data;

namespace ZalneLix.UMS_Pro.Components
{
    public class TaskFileRepository : EntityRepository<TaskFileInfo>, ITaskFileRepository
    {
    }
}
