// Stand-in for the ComponentArt-style TabStrip and MultiPage: the tabs render as a list of links that post back; the
// chosen tab raises ItemSelected and shows the page view of the same place in the MultiPage named by MultiPageId (the
// other page views are on the page, hidden).
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
    public class TabStripTab
    {
        public string ID { get; set; }
        public string Text { get; set; }

        internal TabStrip Owner { get; set; }

        public bool IsSelected
        {
            get { return Owner != null && Owner.SelectedTab == this; }
        }
    }

    public class TabStripTabCollection : CollectionBase
    {
        private readonly TabStrip _owner;

        internal TabStripTabCollection(TabStrip owner)
        {
            _owner = owner;
        }

        public TabStripTab this[int index]
        {
            get { return (TabStripTab)List[index]; }
        }

        public int Add(TabStripTab tab)
        {
            return List.Add(tab);
        }

        protected override void OnInsert(int index, object value)
        {
            ((TabStripTab)value).Owner = _owner;
        }

        public int IndexOf(TabStripTab tab)
        {
            return List.IndexOf(tab);
        }
    }

    public class TabStripTabEventArgs : EventArgs
    {
        private readonly TabStripTab _tab;

        public TabStripTabEventArgs(TabStripTab tab)
        {
            _tab = tab;
        }

        public TabStripTab Tab
        {
            get { return _tab; }
        }
    }

    [ParseChildren(true, "Tabs")]
    public class TabStrip : ZalneLix.UDM.ComponentArt.Web.UI.WebControl, IPostBackEventHandler
    {
        public delegate void ItemSelectedEventHandler(object sender, TabStripTabEventArgs e);

        public event ItemSelectedEventHandler ItemSelected;

        private TabStripTabCollection _tabs;

        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public TabStripTabCollection Tabs
        {
            get
            {
                if (_tabs == null)
                {
                    _tabs = new TabStripTabCollection(this);
                }
                return _tabs;
            }
        }

        /// <summary>The id of the MultiPage whose page views the tabs show.</summary>
        public string MultiPageId { get; set; }

        public TabStripTab SelectedTab
        {
            get
            {
                object index = ViewState["SelectedIndex"];
                int i = index == null ? 0 : (int)index;
                return i < Tabs.Count ? Tabs[i] : null;
            }
            set { ViewState["SelectedIndex"] = Tabs.IndexOf(value); }
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            int index = int.Parse(eventArgument);
            SelectedTab = Tabs[index];
            MultiPage page = string.IsNullOrEmpty(MultiPageId) ? null : NamingContainer.FindControl(MultiPageId) as MultiPage;
            if (page != null)
            {
                page.SelectedIndex = index;
            }
            if (ItemSelected != null)
            {
                ItemSelected(this, new TabStripTabEventArgs(Tabs[index]));
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Ul; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            for (int i = 0; i < Tabs.Count; i++)
            {
                writer.Write("<li" + (Tabs[i].IsSelected ? " class=\"selected\"" : "") + "><a href=\"" +
                    HttpUtility.HtmlAttributeEncode(Page.ClientScript.GetPostBackClientHyperlink(this, i.ToString())) + "\">" + HttpUtility.HtmlEncode(Tabs[i].Text) + "</a></li>");
            }
        }
    }

    /// <summary>One page of a MultiPage: a container of controls.</summary>
    public class PageView : Control
    {
    }

    /// <summary>Shows the one of its page views at SelectedIndex.</summary>
    [ParseChildren(false)]
    public class MultiPage : ZalneLix.UDM.ComponentArt.Web.UI.WebControl
    {
        public int SelectedIndex
        {
            get { object index = ViewState["SelectedIndex"]; return index == null ? 0 : (int)index; }
            set { ViewState["SelectedIndex"] = value; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            int i = 0;
            foreach (Control child in Controls)
            {
                if (!(child is PageView))
                {
                    continue;
                }
                // Every page is on the page (its fields post back); the ones not selected are hidden.
                writer.Write(i == SelectedIndex ? "<div>" : "<div style=\"display:none\">");
                child.RenderControl(writer);
                writer.Write("</div>");
                i++;
            }
        }
    }
}
