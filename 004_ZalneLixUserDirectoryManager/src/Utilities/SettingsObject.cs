using System.Collections;

namespace ZalneLix.UserDirectoryManager.Utilities
{
    /// <summary>
    /// One column-order setting: its key ("txt" + column) and its value, the column's place.
    /// </summary>
    public class SettingsObject
    {
        private string _key;
        private string _value;

        public SettingsObject(string key, string value)
        {
            _key = key;
            _value = value;
        }

        public string Key
        {
            get { return _key; }
        }

        public string Value
        {
            get { return _value; }
        }
    }

    /// <summary>
    /// Orders column-order settings by their place (numbers by value; a place that is no number
    /// comes after the numbered ones, by its text).
    /// </summary>
    public class SettingsComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            string a = ((SettingsObject)x).Value;
            string b = ((SettingsObject)y).Value;
            int ia, ib;
            bool na = int.TryParse(a, out ia);
            bool nb = int.TryParse(b, out ib);
            if (na && nb)
                return ia.CompareTo(ib);
            if (na != nb)
                return na ? -1 : 1;
            return string.Compare(a, b);
        }
    }
}
