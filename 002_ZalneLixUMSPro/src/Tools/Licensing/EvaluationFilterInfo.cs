using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace ZalneLix.UMS_Pro.Tools.Licensing
{
    /// <summary>
    /// Response filter set by TrialBannerHttpModule once the evaluation has expired and no domain is registered:
    /// it keeps the response and, for an HTML page, puts the evaluation notice right after the body tag before
    /// handing the response on.
    /// </summary>
    public class EvaluationFilterInfo : MemoryStream
    {
        private const string _notice = "<div id=\"UMSProEvaluationNotice\" style=\"padding:8px;border:2px solid #c00;background:#ffd;color:#c00;font-weight:bold;text-align:center;\">" +
            "The evaluation period of ZalneLix UMS Pro has expired. Please register a licence for this domain.</div>";

        private readonly Stream _responseStream;
        private readonly HttpResponse _response;
        private bool _closed;

        public EvaluationFilterInfo(Stream responseStream)
        {
            _responseStream = responseStream;
            _response = HttpContext.Current != null ? HttpContext.Current.Response : null;
        }

        public override void Close()
        {
            if (_closed)
            {
                return;
            }
            _closed = true;
            byte[] content = ToArray();
            if (_response != null && _response.ContentType != null && _response.ContentType.StartsWith("text/html"))
            {
                Encoding encoding = _response.ContentEncoding;
                Match body = Regex.Match(encoding.GetString(content), @"<body\b[^>]*>", RegexOptions.IgnoreCase);
                if (body.Success)
                {
                    content = encoding.GetBytes(encoding.GetString(content).Insert(body.Index + body.Length, _notice));
                }
            }
            // An empty answer (an async handler's) writes nothing: the response stream refuses an empty buffer.
            if (content.Length > 0)
            {
                _responseStream.Write(content, 0, content.Length);
            }
            _responseStream.Close();
            base.Close();
        }
    }
}
