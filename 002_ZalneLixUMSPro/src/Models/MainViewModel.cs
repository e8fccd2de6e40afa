/*
 * Declares an empty view model class with no members.
 */
using ZalneLix.UMS_Pro.Entities;
using DotNetNuke.Entities.Users;
using System.Net.Mail;
using System.Web.UI.WebControls;

namespace ZalneLix.UMS_Pro.Models
{
    public class MainViewModel
    {
        
    }
}
