/*
 * Declares four callback delegate types; each takes a sender object plus zero, one or two strings,
 * and only the last returns a bool.
 */
using Android.Content;
using Java.Interop;
using Xamarin.Forms;

namespace ValtaZo.Droid
{
        #region 委托
        public delegate void VoidEvent(object obj);

        public delegate void VoidEventParam(object obj, string strParam);

        public delegate void VoidEventParam1(object obj, string url, string strParam);

        public delegate bool BoolEventParam(object obj, string urlParam);
        #endregion
}
