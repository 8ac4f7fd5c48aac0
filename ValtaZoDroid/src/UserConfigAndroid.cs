/*
 * Saves the machine code and app version to the private "AppConfig" SharedPreferences under the
 * keys "machinecode" and "appversion".
 */
using Android.Content;
using Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(ValtaZo.Droid.UserConfigAndroid))]
namespace ValtaZo.Droid
{
    public class UserConfigAndroid : IUserConfig
    {
        /// <summary>
        /// 保存客户端配置信息版本以及客户端版本
        /// </summary>
        public void SaveUserConfig(string msn,string appVersion)
        {
            ISharedPreferences preferences = Application.Context.GetSharedPreferences("AppConfig", FileCreationMode.Private);
            ISharedPreferencesEditor editor = preferences.Edit();
            // A null or empty argument leaves the stored value as it was rather than clearing it.
            if (!string.IsNullOrEmpty(msn))
            {
                editor.PutString("machinecode", msn);
            }
            if (!string.IsNullOrEmpty(appVersion))
            {
                editor.PutString("appversion", appVersion);
            }
            // Commit writes synchronously; its success flag is ignored.
            editor.Commit();
        }
    }
}
