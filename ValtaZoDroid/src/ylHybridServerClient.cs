/*
 * A WebClient that gives each request one TimeOut, in milliseconds, for both the response wait and
 * stream reads; ylHybridMsgConfig sets it before every DownloadString.
 */
using System;
using System.Net;

namespace ValtaZo.Droid
{
    /// <summary>
    /// 自定义与服务器交互的类
    /// </summary>
    public class ylHybridServerClient : WebClient
    {
        /// <summary>
        /// 超时时间定义
        /// </summary>
        public int TimeOut { get; set; }

        /// <summary>
        /// 重写通讯超时类
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
            request.Timeout = this.TimeOut;
            request.ReadWriteTimeout = this.TimeOut;
            return request;
        }
    }
}
