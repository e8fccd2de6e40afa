using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace ZalneLix.SEO.URLProvider.Utils.ViewState
{
    /// <summary>
    /// Request filter that puts a page's view state back into its post: when the posted
    /// __VIEWSTATE field holds a key written by ViewStatePageResponseStream, the value stored
    /// under that key by the portal's view state provider takes its place before ASP.NET reads
    /// the form. Url-encoded and multipart posts are handled. The key is left in
    /// HttpContext.Items["__VIEWSTATEKEY"], so the page's new state is stored under the same key.
    /// A value that is not a key, or a key whose state is gone (an empty state is posted then),
    /// is the only change; every other byte of the post passes as it is.
    /// </summary>
    public class ViewStatePageRequestStream : Stream
    {
        // ISO-8859-1 maps every byte to one char and back, so posted files and texts keep their
        // bytes; the key and the stored state are plain ASCII.
        private static readonly Encoding _latin1 = Encoding.GetEncoding(28591);
        private static readonly Regex _formField = new Regex("(?<=^|&)__VIEWSTATE=([^&]*)", RegexOptions.Compiled);
        private static readonly Regex _multipartField = new Regex("name=\"__VIEWSTATE\"\\r\\n\\r\\n([^\\r\\n]*)\\r\\n", RegexOptions.Compiled);

        private readonly Stream _source;
        private readonly int _portalId;
        private readonly HttpContext _context;
        private MemoryStream _content;

        public ViewStatePageRequestStream(Stream source, int portalId)
        {
            _source = source;
            _portalId = portalId;
            _context = HttpContext.Current;
        }

        #region Stream

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { return content().Length; }
        }

        public override long Position
        {
            get { return content().Position; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return content().Read(buffer, offset, count);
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
            throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        public override void Close()
        {
            _source.Close();
            base.Close();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The whole post is read from the source at the first read and changed once.
        /// </summary>
        private MemoryStream content()
        {
            if (_content == null)
            {
                MemoryStream raw = new MemoryStream();
                byte[] buffer = new byte[8192];
                int read;
                while ((read = _source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    raw.Write(buffer, 0, read);
                }
                _content = new MemoryStream(restoreViewState(raw.ToArray()));
            }
            return _content;
        }

        private byte[] restoreViewState(byte[] post)
        {
            if (post.Length == 0)
            {
                return post;
            }

            string text = _latin1.GetString(post);
            if (text.IndexOf("__VIEWSTATE", StringComparison.Ordinal) == -1)
            {
                return post;
            }

            string contentType = (_context != null) ? _context.Request.ContentType : null;
            bool multipart = contentType != null && contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase);
            Match field = multipart ? _multipartField.Match(text) : _formField.Match(text);
            if (!field.Success)
            {
                return post;
            }

            string key = multipart ? field.Groups[1].Value : HttpUtility.UrlDecode(field.Groups[1].Value);
            Guid guid;
            if (!Guid.TryParse(key, out guid))
            {
                // a view state that never left the page
                return post;
            }

            ViewStateProviderBase provider = ViewStateProviderBase.Instance(_portalId);
            if (provider == null)
            {
                return post;
            }

            string state = null;
            ArrayList stored = provider.LoadPageState(key);
            if (stored != null && stored.Count > 0 && stored[0] != null)
            {
                state = stored[0].ToString();
            }
            if (state == null)
            {
                state = "";
            }

            if (_context != null)
            {
                _context.Items["__VIEWSTATEKEY"] = key;
            }

            string value = multipart ? state : HttpUtility.UrlEncode(state);
            Group group = field.Groups[1];
            text = text.Substring(0, group.Index) + value + text.Substring(group.Index + group.Length);
            return _latin1.GetBytes(text);
        }

        #endregion
    }
}
