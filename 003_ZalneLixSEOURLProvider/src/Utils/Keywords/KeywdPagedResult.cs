using System;
using System.Collections.Generic;

namespace ZalneLix.SEO.URLProvider.Utils.Keywords
{
    /// <summary>
    /// Result of a grid page method, serialized to the client; the grid reads its lines from
    /// "rows".
    /// </summary>
    public class KeywdPagedResult<T>
    {
        public KeywdPagedResult()
        {
            rows = new List<T>();
        }

        public List<T> rows { get; set; }
    }
}
