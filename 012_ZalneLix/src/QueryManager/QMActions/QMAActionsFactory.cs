/*
 * Turns an action symbol into a new IQMAAction object on each call, so the scheduler client can
 * run the action stored for a query.
 */
using System;

namespace ZalneLix.QueryManager.QMActions
{
    public class QMAActionsFactory
    {
        public static IQMAAction GetAction(string actionSymbol)
        {
            switch (actionSymbol)
            { 
                case "ROLES":
                    return new QMARolesAction();
                case "EMAIL":
                    return new QMAEmailAction();
                case "NOACTION":
                    return new QMANoAction();
                case "DELETEUSER":
                    return new QMADeleteUserAction();
                default:
                    // Matching is exact and case-sensitive, so "roles" or a null symbol ends up
                    // here.
                    throw new Exception("Unknown Action symbol:" + actionSymbol);
            }
        }
    }
}
