// Stand-in for DNN's FileItem: a value and its text, for file lists.
namespace DotNetNuke.Common
{
    public class FileItem
    {
        public FileItem(string value, string text)
        {
            Value = value;
            Text = text;
        }

        public string Value { get; private set; }

        public string Text { get; private set; }
    }
}
