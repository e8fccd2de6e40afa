using System;
using System.IO;
using System.Text;
using System.Web;

namespace ZalneLix.SEO.URLProvider.Utils.LinkClick
{
    /// <summary>
    /// Base of the response filters that UrlRewriteModule installs on Response.Filter. The page is
    /// buffered as it is written; when the response is closed (the final flush at the end of the
    /// request), the whole text is transformed once and written to the wrapped stream, which is
    /// then closed in turn, so filters chained on each other run one after the other.
    /// </summary>
    public abstract class ResponseFilter : Stream
    {
        #region Fields

        private readonly Stream _responseStream;
        private readonly HttpResponse _response;
        private MemoryStream _buffer;
        private bool _closed;

        #endregion

        #region Constructor

        protected ResponseFilter(Stream responseStream)
        {
            if (responseStream == null)
            {
                throw new ArgumentNullException("responseStream");
            }
            _responseStream = responseStream;
            _buffer = new MemoryStream();
            // The filter is created inside the request, so the response is kept for the content
            // type and encoding that are only final when the page is closed.
            if (HttpContext.Current != null)
            {
                _response = HttpContext.Current.Response;
            }
        }

        #endregion

        #region Transform

        /// <summary>
        /// Returns the text to send instead of the buffered one.
        /// </summary>
        protected abstract string Transform(string content);

        /// <summary>
        /// By default only HTML is transformed; anything else (files sent by a page, JSON, ...)
        /// passes through byte for byte.
        /// </summary>
        protected virtual bool CanTransform(string contentType)
        {
            return contentType != null && contentType.ToLowerInvariant().StartsWith("text/html");
        }

        private void writeTransformed()
        {
            byte[] content = _buffer.ToArray();
            _buffer = new MemoryStream();

            string contentType = _response != null ? _response.ContentType : "text/html";
            // An empty body is transformed too: the robots filter replaces even an empty answer.
            if (CanTransform(contentType))
            {
                Encoding encoding = _response != null ? _response.ContentEncoding : Encoding.UTF8;
                content = encoding.GetBytes(Transform(encoding.GetString(content)));
            }
            if (content.Length > 0)
            {
                _responseStream.Write(content, 0, content.Length);
            }
        }

        #endregion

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

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_closed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            _buffer.Write(buffer, offset, count);
        }

        /// <summary>
        /// An intermediate flush keeps the page in the buffer: a transformation needs the whole
        /// page, so the text is written once, on Close.
        /// </summary>
        public override void Flush()
        {
        }

        public override void Close()
        {
            if (_closed)
            {
                return;
            }
            _closed = true;
            try
            {
                writeTransformed();
                _responseStream.Flush();
            }
            finally
            {
                _responseStream.Close();
                base.Close();
            }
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

        #endregion
    }
}
