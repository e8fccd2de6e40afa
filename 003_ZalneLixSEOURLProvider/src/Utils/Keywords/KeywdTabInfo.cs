using System;

namespace ZalneLix.SEO.URLProvider.Utils.Keywords
{
    /// <summary>
    /// One page in the keywords grid: its site map priority, name and the title, keywords and
    /// description that the page carries in its head.
    /// </summary>
    public class KeywdTabInfo
    {
        private readonly int _tabId;
        private readonly float _priority;
        private readonly string _name;
        private readonly string _title;
        private readonly string _keywords;
        private readonly string _description;

        public KeywdTabInfo(int tabId, float priority, string name, string title, string keywords, string description)
        {
            _tabId = tabId;
            _priority = priority;
            _name = name;
            _title = title;
            _keywords = keywords;
            _description = description;
        }

        public int TabId
        {
            get { return _tabId; }
        }

        public float Priority
        {
            get { return _priority; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Title
        {
            get { return _title; }
        }

        public string Keywords
        {
            get { return _keywords; }
        }

        public string Description
        {
            get { return _description; }
        }
    }
}
