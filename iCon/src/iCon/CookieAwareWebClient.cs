using System;
using System.Net;

namespace iCon
{
    /// <summary>
    /// A WebClient whose requests carry the CookieContainer it is given, so the cookies of the page
    /// the parser read reach the video's server, and cookies that server sets are kept in it.
    /// </summary>
    public class CookieAwareWebClient : WebClient
    {
        private CookieContainer cookieContainer;

        public CookieAwareWebClient(CookieContainer container)
        {
            cookieContainer = container;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            // ftp requests have no cookies.
            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                httpRequest.CookieContainer = cookieContainer;
            }
            return request;
        }
    }
}
