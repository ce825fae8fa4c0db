/*
 * Builds a WebRequest for the URL and, when ProtoModule.GetProxy returns a proxy for that URL,
 * assigns it; otherwise the request's Proxy stays as created.
 */
using System;
using System.Net;

namespace Proto.Core.Utilities
{
    public static class WebRequestWithProxy
    {
        public static WebRequest Create(String url)
        {
            WebRequest request = WebRequest.Create(url);

            var p = ProtoModule.GetProxy(url);
            if (p != null)
            {
                request.Proxy = p;
            }
            return request;
        }
    }

}
