using System.Collections.Generic;

namespace SydeLio
{
    /// <summary>
    /// The user API's answer: {"count": n, "results": [...]}.
    /// </summary>
    public class WebApiResult
    {
        public int count { get; set; }
        public List<WebApiDMR> results { get; set; }
    }
}
