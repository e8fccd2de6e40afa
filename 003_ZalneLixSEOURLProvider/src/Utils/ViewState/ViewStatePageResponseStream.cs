using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace ZalneLix.SEO.URLProvider.Utils.ViewState
{
    /// <summary>
    /// Response filter that takes the page's view state out of the page: the value of the
    /// __VIEWSTATE hidden field is stored through the portal's view state provider and the page
    /// gets the provider's key in its place. Partial-page (UpdatePanel) responses, which send the
    /// field as "length|hiddenField|__VIEWSTATE|value|", are handled the same way.
    /// ViewStatePageRequestStream puts the value back when the page posts the key.
    /// The whole response is held until Close, then written changed to the next stream.
    /// </summary>
    public class ViewStatePageResponseStream : Stream
    {
        // ISO-8859-1 maps every byte to one char and back, so the page's own bytes (whatever its
        // encoding) pass through unchanged; the view state and its key are plain ASCII.
        private static readonly Encoding _latin1 = Encoding.GetEncoding(28591);
        private static readonly Regex _hiddenField = new Regex("<input[^>]*\\sname=\"__VIEWSTATE\"[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _valueAttribute = new Regex("\\svalue=\"([^\"]*)\"", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _asyncField = new Regex("(?<=^|\\|)(\\d+)\\|hiddenField\\|__VIEWSTATE\\|", RegexOptions.Compiled);

        private readonly Stream _sink;
        private readonly int _portalId;
        private readonly HttpContext _context;
        private readonly MemoryStream _buffer;
        private ViewStateProviderBase _provider;
        private bool _closed;

        public ViewStatePageResponseStream(Stream sink, int portalId)
        {
            _sink = sink;
            _portalId = portalId;
            _context = HttpContext.Current;
            _buffer = new MemoryStream();
        }

        #region Stream

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return !_closed; }
        }

        public override long Length
        {
            get { return _buffer.Length; }
        }

        public override long Position
        {
            get { return _buffer.Position; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _buffer.Write(buffer, offset, count);
        }

        /// <summary>
        /// Nothing is sent before Close: the field can only be replaced in the whole page.
        /// </summary>
        public override void Flush()
        {
        }

        public override void Close()
        {
            if (!_closed)
            {
                _closed = true;
                byte[] content = replaceViewState(_buffer.ToArray());
                _sink.Write(content, 0, content.Length);
                _sink.Flush();
                _sink.Close();
            }
            base.Close();
        }

        #endregion

        #region Private Methods

        private byte[] replaceViewState(byte[] content)
        {
            if (content.Length == 0)
            {
                return content;
            }
            // Pages are text/html and partial-page responses text/plain; anything else
            // (files, images) passes as it is.
            if (_context != null && !string.IsNullOrEmpty(_context.Response.ContentType)
                && !_context.Response.ContentType.StartsWith("text/", StringComparison.OrdinalIgnoreCase))
            {
                return content;
            }

            string text = _latin1.GetString(content);
            if (text.IndexOf("__VIEWSTATE", StringComparison.Ordinal) == -1)
            {
                return content;
            }

            _provider = ViewStateProviderBase.Instance(_portalId);
            if (_provider == null)
            {
                return content;
            }

            text = _hiddenField.Replace(text, new MatchEvaluator(replaceHiddenField));
            text = replaceAsyncFields(text);
            return _latin1.GetBytes(text);
        }

        private string replaceHiddenField(Match field)
        {
            string tag = field.Value;
            Match value = _valueAttribute.Match(tag);
            if (!value.Success || !isState(value.Groups[1].Value))
            {
                return tag;
            }

            string key = _provider.SavePageState(tag);
            if (string.IsNullOrEmpty(key))
            {
                return tag;
            }
            return tag.Substring(0, value.Groups[1].Index) + key + tag.Substring(value.Groups[1].Index + value.Groups[1].Length);
        }

        /// <summary>
        /// Each field of a partial-page response is "length|type|id|content|"; the length is
        /// rewritten with the key.
        /// </summary>
        private string replaceAsyncFields(string text)
        {
            int position = 0;
            Match field = _asyncField.Match(text, position);
            while (field.Success)
            {
                int length = int.Parse(field.Groups[1].Value);
                int start = field.Index + field.Length;
                if (start + length > text.Length)
                {
                    break;
                }

                string state = text.Substring(start, length);
                position = start + length;
                if (isState(state))
                {
                    string key = _provider.SavePageState("value=\"" + state + "\"");
                    if (!string.IsNullOrEmpty(key))
                    {
                        string replacement = key.Length + "|hiddenField|__VIEWSTATE|" + key;
                        text = text.Substring(0, field.Index) + replacement + text.Substring(start + length);
                        position = field.Index + replacement.Length;
                    }
                }
                field = _asyncField.Match(text, position);
            }
            return text;
        }

        /// <summary>
        /// An empty value has nothing to store, and a key (a GUID) was stored already.
        /// </summary>
        private static bool isState(string value)
        {
            Guid key;
            return !string.IsNullOrEmpty(value) && !Guid.TryParse(value, out key);
        }

        #endregion
    }
}
