// Stand-in for DNN's EditControl: the base of a property editor (one value of a property editor, e.g. a profile
// property), and the event arguments it raises when its value changes.
using System;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DotNetNuke.UI.WebControls
{
    public enum PropertyEditorMode
    {
        Edit,
        View
    }

    public class PropertyEditorEventArgs : EventArgs
    {
        public PropertyEditorEventArgs(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public object Value { get; set; }
        public object OldValue { get; set; }
        public string StringValue { get; set; }
        public bool Changed { get; set; }
    }

    public delegate void PropertyChangedEventHandler(object sender, PropertyEditorEventArgs e);

    public abstract class EditControl : WebControl, IPostBackDataHandler
    {
        public event PropertyChangedEventHandler ValueChanged;

        public string Name { get; set; }
        public object Value { get; set; }
        public object OldValue { get; set; }
        public PropertyEditorMode EditMode { get; set; }

        protected abstract string StringValue { get; set; }

        protected abstract void OnDataChanged(EventArgs e);

        protected virtual void OnValueChanged(PropertyEditorEventArgs e)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, e);
            }
        }

        /// <summary>Takes the posted value of the control's name as its value; true when it differs.</summary>
        public virtual bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null || posted == StringValue)
            {
                return false;
            }
            Value = posted;
            return true;
        }

        public void RaisePostDataChangedEvent()
        {
            OnDataChanged(EventArgs.Empty);
        }

        protected virtual void RenderEditMode(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, StringValue);
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }

        protected virtual void RenderViewMode(HtmlTextWriter writer)
        {
            writer.WriteEncodedText(StringValue ?? string.Empty);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (EditMode == PropertyEditorMode.Edit)
            {
                RenderEditMode(writer);
            }
            else
            {
                RenderViewMode(writer);
            }
        }
    }
}
