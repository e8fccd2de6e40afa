/*
 * Plain data shapes: a user record whose profile values are carried as Entry key/value pairs, and
 * a standalone name/value pair for one profile property.
 */
using System.Collections.Generic;

namespace ZalneLix.UMS.Tools
{
    public class User
    {
        public int UserID;
        public string UserName;
        public string LastName;
        public string FirstName;
        public string Email;
        public string DisplayName;
        public bool Authorized;
        public List<Entry> ProfileProperties = new List<Entry>();
    }

    public class ProfileProperty
    {
        public string PropertyName;
        public string PropertyValue;

        public ProfileProperty() { }

        public ProfileProperty(string name, string value)
        {
            this.PropertyName = name;
            this.PropertyValue = value;
        }
    }
}
