/*
 * Carries out a configured action on the rows a query returned, one row at a time. The possible
 * effects are sending mail with per-row token substitution, adding and removing role memberships,
 * deleting users, and flagging users to change their password. Each method reads its settings from
 * the Actions object. The user methods also need a UserId column. In those methods the first
 * failing row ends the loop, and changes made for earlier rows stay in place.
 */
using ZalneLix.UMS_Pro.Entities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Mail;
using System;
using System.Data;
using System.Linq;


namespace ZalneLix.UMS_Pro.Tools
{
    public class QueryAndActions
    {
        public void SendEmail(DataTable dt, Actions action)
        {
            foreach (DataRow row in dt.Rows)
            {
                var to = action.ToEmail;
                var cc = action.CCEmail;
                var bcc = action.BCCEmail;
                var from = action.FromEmail;
                var subject = action.SubjectEmail;
                var body = action.BodyEmail;
                foreach (DataColumn col in dt.Columns)
                {
                    var tokenKey = "${" + col.ColumnName + "}";
                    var tokenValue = row.ItemArray[col.Ordinal].ToString();
                    to = to.Replace(tokenKey, tokenValue);
                    cc = cc.Replace(tokenKey, tokenValue);
                    bcc = bcc.Replace(tokenKey, tokenValue);
                    from = from.Replace(tokenKey, tokenValue);
                    subject = subject.Replace(tokenKey, tokenValue);
                    body = body.Replace(tokenKey, tokenValue);
                }
                foreach (DataColumn col in dt.Columns)
                {
                    var tokenKey = "${" + col.ColumnName + "}";
                    var tokenValue = row.ItemArray[col.Ordinal].ToString();
                    body = body.Replace(tokenKey, tokenValue);
                }
                // One plain-text UTF-8 message per row, sent with the host-level SMTP server and
                // credentials.
                Mail.SendMail(from, to, cc, bcc, MailPriority.Normal, subject, MailFormat.Text, System.Text.Encoding.UTF8, body, "",
                    DotNetNuke.Entities.Host.Host.SMTPServer, DotNetNuke.Entities.Host.Host.SMTPAuthentication, DotNetNuke.Entities.Host.Host.SMTPUsername, DotNetNuke.Entities.Host.Host.SMTPPassword);
               
            }
        }
     
        public void RolesSwitch(DataTable dt, Actions action)
        {
            foreach (DataRow row in dt.Rows)
            {
                int userId;
                try
                {
                    // Any parse failure, including a missing UserId column, is wrapped in an
                    // ApplicationException and ends the run.
                    userId = int.Parse(row["UserId"].ToString());
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(this.ToString() + ": UserId field not found.", ex);
                }
                // Ids are comma-separated and empty entries are skipped, so "4,,7," adds roles 4
                // and 7, while a non-numeric entry throws from int.Parse; additions run before
                // removals, so an id in both lists is added and then removed.
                foreach (var role in action.RoleIdsToSet.Split(',').ToList())
                {
                    
                    if (!string.IsNullOrEmpty(role))
                    {
                        var roleId = int.Parse(role);
                        Utils.AddUserToRole(action.PortalId, userId, roleId);
                    }
                }
                foreach (var role in action.RoleIdsToRemove.Split(',').ToList())
                {
                    if (!string.IsNullOrEmpty(role))
                    {
                        var roleId = int.Parse(role);
                        Utils.RemoveUserFromRole(action.PortalId, userId, roleId);
                    }
                }
            }
		}

		/// <summary>
		/// Returns how many users were found and passed to UserController.DeleteUser; a UserId with
		/// no user in the action's portal is skipped without counting.
		/// </summary>
		public int DeleteUser(DataTable dt, Actions action)
		{
			var deletedCount = 0;
			foreach (DataRow row in dt.Rows)
			{
				try
				{
					var userId = Int32.Parse(row["UserId"].ToString());
                    var user = ServiceLocator<IUserController, UserController>.Instance.GetUser(action.PortalId, userId);
					if (user != null)
					{
						// NotifyUser and DeleteAdmins come straight from the action's settings.
						UserController.DeleteUser(ref user, action.NotifyUser, action.DeleteAdmins);
						deletedCount++;
					}
				}
				catch (Exception ex)
				{
					Exceptions.LogException(ex);
					// Any failure in the row, not only a bad UserId, is logged and rethrown with
					// this message, so users deleted for earlier rows stay deleted.
					throw new ApplicationException(this + ": UserId field not found.", ex);
				}
			}

			return deletedCount;
		}
        public void ForceUpdatePassword(DataTable dt, Actions action)
        {
            foreach (DataRow row in dt.Rows)
            {
                try
                {
                    var userId = Int32.Parse(row["UserId"].ToString());
                    var user = ServiceLocator<IUserController, UserController>.Instance.GetUser(action.PortalId, userId);
                    // Superusers and ids with no user are left alone; every other user gets the
                    // UpdatePassword flag saved through UpdateUser.
                    if (user != null && !user.IsSuperUser)
                    {
                        user.Membership.UpdatePassword = true;
                        UserController.UpdateUser(action.PortalId, user);
                    }
                }
                catch (Exception ex)
                {
                    Exceptions.LogException(ex);
                    throw new ApplicationException(this + ": UserId field not found.", ex);
                }
            }

        }
    }
}
