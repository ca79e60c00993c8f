/*
 * A WebClient whose requests use a configurable timeout in milliseconds, 30000 (30 seconds) unless
 * another is passed.
 */
using System;
using System.Net;

namespace CallaRen.Helper
{
    public class TimeoutWebClient : WebClient
    {
        public int Timeout { get; set; }

        public TimeoutWebClient() : this(30000) // 默认超时为30秒
        {
        }

        public TimeoutWebClient(int timeout)
        {
            this.Timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            // Applied to every request the client creates; base.GetWebRequest may return null,
            // hence the check.
            var request = base.GetWebRequest(address);
            if (request != null)
            {
                request.Timeout = this.Timeout;
            }
            return request;
        }
    }
}
