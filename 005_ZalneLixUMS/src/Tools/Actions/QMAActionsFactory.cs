/*
 * Maps a query action kind to its handler object. Role switching, email, user deletion and
 * ForceUpdatePassword each get their own class, and every other value gets ActionNoAction.
 */
using Prinorex.MooTools;
using ZalneLix.UMS.BLL;

namespace ZalneLix.UMS.Tools.Actions
{
	/// <summary>
	/// Factory for manipulation of Query Actions
	/// </summary>
	public class QMAActionsFactory
	{
        public static IQMAAction GetAction(Consts.QueryActions action)
        {
            switch (action)
            {
                case (Consts.QueryActions.RolesSwitching):
                    return new ActionRoles();

                case Consts.QueryActions.SendEmail:
                    return new ActionEmail();

                case Consts.QueryActions.DeleteUsers:
                    return new ActionDeleteUser();

                case Consts.QueryActions.ForceUpdatePassword:
                    return new ActionForceUpdatePassword();

                // Unlisted values fall back to the action that performs no work.
                default:
                    return new ActionNoAction();
            }
        }
    }
}
