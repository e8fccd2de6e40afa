// Stand-in for the ComponentArt-style Menu: its items and sub-items, kept in view state, rendered as nested lists of links; a link posts
// back and raises ItemSelected.
using System;
using System.Collections;
using System.Web;
using System.Web.UI;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
    public class ItemLook
    {
        public string LeftIconUrl { get; set; }
    }

    public class MenuItem
    {
        private readonly ItemLook _look = new ItemLook();
        private readonly MenuItemCollection _items = new MenuItemCollection();
        private readonly System.Web.UI.AttributeCollection _attributes = new System.Web.UI.AttributeCollection(new StateBag());

        public string ID { get; set; }

        public string Text { get; set; }

        public bool AutoPostBackOnSelect { get; set; }

        public bool Enabled { get; set; }

        public ItemLook Look
        {
            get { return _look; }
        }

        /// <summary>The item's sub-items.</summary>
        public MenuItemCollection Items
        {
            get { return _items; }
        }

        public System.Web.UI.AttributeCollection Attributes
        {
            get { return _attributes; }
        }

        public MenuItem()
        {
            Enabled = true;
        }
    }

    public class MenuItemCollection : CollectionBase
    {
        public MenuItem this[int index]
        {
            get { return (MenuItem)List[index]; }
        }

        public int Add(MenuItem item)
        {
            return List.Add(item);
        }
    }

    public class MenuItemEventArgs : EventArgs
    {
        private readonly MenuItem _item;

        public MenuItemEventArgs(MenuItem item)
        {
            _item = item;
        }

        public MenuItem Item
        {
            get { return _item; }
        }
    }

    public class Menu : ZalneLix.UDM.ComponentArt.Web.UI.WebControl, IPostBackEventHandler
    {
        public delegate void ItemSelectedEventHandler(object sender, MenuItemEventArgs e);

        private readonly MenuItemCollection _items = new MenuItemCollection();

        public event ItemSelectedEventHandler ItemSelected;

        public MenuItemCollection Items
        {
            get { return _items; }
        }

        protected override object SaveViewState()
        {
            return new object[] { base.SaveViewState(), SaveItems(_items) };
        }

        protected override void LoadViewState(object savedState)
        {
            object[] state = (object[])savedState;
            base.LoadViewState(state[0]);
            _items.Clear();
            LoadItems(_items, (ArrayList)state[1]);
        }

        private static ArrayList SaveItems(MenuItemCollection items)
        {
            ArrayList state = new ArrayList();
            foreach (MenuItem item in items)
            {
                state.Add(new object[] { item.ID, item.Text, item.AutoPostBackOnSelect, item.Enabled, item.Look.LeftIconUrl, SaveItems(item.Items) });
            }
            return state;
        }

        private static void LoadItems(MenuItemCollection items, ArrayList state)
        {
            foreach (object[] fields in state)
            {
                MenuItem item = new MenuItem();
                item.ID = (string)fields[0];
                item.Text = (string)fields[1];
                item.AutoPostBackOnSelect = (bool)fields[2];
                item.Enabled = (bool)fields[3];
                item.Look.LeftIconUrl = (string)fields[4];
                LoadItems(item.Items, (ArrayList)fields[5]);
                items.Add(item);
            }
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            MenuItem item = Find(_items, eventArgument);
            if (item != null && ItemSelected != null)
            {
                ItemSelected(this, new MenuItemEventArgs(item));
            }
        }

        private static MenuItem Find(MenuItemCollection items, string id)
        {
            foreach (MenuItem item in items)
            {
                MenuItem found = item.ID == id ? item : Find(item.Items, id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RenderItems(writer, _items);
        }

        private void RenderItems(HtmlTextWriter writer, MenuItemCollection items)
        {
            if (items.Count == 0)
            {
                return;
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (MenuItem item in items)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                if (item.Enabled)
                {
                    // Every enabled item's link posts back and raises ItemSelected, whatever
                    // AutoPostBackOnSelect holds, while ComponentArt's Menu posts back on
                    // selection only when auto postback on select is turned on.
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, item.ID));
                }
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(item.Text ?? string.Empty);
                writer.RenderEndTag();
                RenderItems(writer, item.Items);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }
}
