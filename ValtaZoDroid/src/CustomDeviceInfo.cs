using Android.App;
using Android.Content;
using Android.Provider;
using Android.Telephony;
using ValtaZo.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(CustomDeviceInfo))]
namespace ValtaZo.Droid
{
    /// <summary>
    /// 设备信息：Android id 与本机号码
    /// </summary>
    public class CustomDeviceInfo : ICustomDeviceInfo
    {
        public string GetCustomDeviceUDID()
        {
            return Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }

        /// <summary>
        /// The line number, or "" when the SIM has none or READ_PHONE_STATE is not granted.
        /// </summary>
        public string GetCustomDevicePhoneNum()
        {
            try
            {
                TelephonyManager manager = (TelephonyManager)Application.Context.GetSystemService(Context.TelephonyService);
                return manager.Line1Number ?? "";
            }
            catch (Java.Lang.SecurityException)
            {
                return "";
            }
        }
    }
}
