/*
 * Android side of the INetWork service, registered with the Xamarin.Forms DependencyService. It
 * says whether a connected network is active, passes URLs through unchanged, and throws on
 * GetHtmlString.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Net;
using ValtaZo.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(NetWork))]
namespace ValtaZo.Droid
{
    /// <summary>
    /// 网络状态
    /// </summary>
    public class NetWork : INetWork
    {
        public bool IsNetworkAvailable()
        {
            ConnectivityManager manager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            NetworkInfo info = manager.ActiveNetworkInfo;
            // ActiveNetworkInfo is null when there is no active network; both that and a network
            // that is not connected give false.
            return info != null && info.IsConnected;
        }

        // Android web views take the address as it is; only iOS encodes it.
        public string YlWebUrlEnCodeString(string url)
        {
            return url;
        }

        public string YlWebUrlDeCodeString(string url)
        {
            return url;
        }

        public string GetHtmlString(string url, List<KeyValueDataItem> headerData, string postData, string cookieData)
        {
            // Callers must not use this on Android; it always throws.
            throw new NotSupportedException("Not used on Android.");
        }
    }
}
