/*
 * Declares an empty settings model class with no members.
 */
using ZalneLix.UMS_Pro.Entities;
using System.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Models
{
    public class ModuleSettingsModel
    {
        
    }
}
