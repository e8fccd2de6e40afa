// Stand-in for DNN's event log: an entry is written to the trace (the host's console).
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace DotNetNuke.Services.Log.EventLog
{
    public class LogInfo
    {
        private readonly List<KeyValuePair<string, string>> _properties = new List<KeyValuePair<string, string>>();

        public string LogTypeKey { get; set; }

        public void AddProperty(string propertyName, string propertyValue)
        {
            _properties.Add(new KeyValuePair<string, string>(propertyName, propertyValue));
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder(LogTypeKey);
            foreach (KeyValuePair<string, string> property in _properties)
            {
                text.Append("; ").Append(property.Key).Append(": ").Append(property.Value);
            }
            return text.ToString();
        }
    }

    public class EventLogController
    {
        public void AddLog(LogInfo logInfo)
        {
            Trace.TraceInformation(logInfo.ToString());
        }

        public enum EventLogType
        {
            USER_CREATED,
            USER_DELETED,
            USER_UPDATED,
            USERPROFILE_UPDATED,
            ROLE_CREATED,
            ROLE_UPDATED,
            ROLE_DELETED,
            GENERAL_EXCEPTION,
            ADMIN_ALERT
        }

        /// <summary>Logs an event about an object (its type and name) by the user.</summary>
        public void AddLog(object businessObject, DotNetNuke.Entities.Portals.PortalSettings portalSettings, int userID, string userName, string logType)
        {
            // In this stub portalSettings and userName are not used; DNN records the portal and
            // the user name with the entry.
            LogInfo logInfo = new LogInfo();
            logInfo.LogTypeKey = logType;
            logInfo.AddProperty("UserID", userID.ToString());
            logInfo.AddProperty("Object", businessObject == null ? string.Empty : businessObject.GetType().Name);
            AddLog(logInfo);
        }
    }
}
