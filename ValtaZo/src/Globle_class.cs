/*
 * Declares the shared enums, callback delegate shapes and platform-service interfaces for the
 * ValtaZo namespace. The interfaces carry only method signatures. The news item cell, for example,
 * obtains an ISaveAndLoad through DependencyService.Get to measure text heights.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ValtaZo
{
    /// <summary>
    /// No member has an explicit value, so phone is 0 and is the value of any unassigned field of
    /// this type.
    /// </summary>
    public enum CustomDeviceType
    {
        phone,
        pad,
        pc,
        Formal
    }

    public enum CustomViewState
    {
        /// <summary>
        /// Explicit values fix ZENDELOR at 0 and CFINX at 1, so integer casts map to them the same
        /// way every time.
        /// </summary>
        ZENDELOR = 0,
        CFINX = 1
    }

    public delegate void VoidEvent(object obj);
    public delegate void VoidEventParam(object obj, string strParam);
    public delegate void VoidEventParam1(object obj, bool isSupportZoom);
    public delegate void VoidEventParam2(object obj, string url, string postDataStr);
    /// <summary>
    /// VoidEventParam3 and VoidEventParam4 have identical signatures but are distinct delegate
    /// types, so an instance of one cannot be assigned to a variable of the other.
    /// </summary>
    public delegate void VoidEventParam3(object obj, string url, List<KeyValueDataItem> headerData);
    public delegate void VoidEventParam4(object obj, string url, List<KeyValueDataItem> headerData);
    public delegate void VoidEventParam5(object obj, double dbParam);

    public delegate string StringEventParam(string htmlcode, string password);
    //获取基金代码名称的代理方法 
    public delegate string StringEventStrParam(string id);
    
    public delegate bool BoolEventParam(object obj, string urlParam);

    public delegate ImageSource CustomImageSourceDelegate();

    public interface ICustomDeviceInfo
    {
        string GetCustomDeviceUDID();
        string GetCustomDevicePhoneNum();
    }

    public interface INxLoginHelper
    {
        string LoginNx(string url, List<KeyValueDataItem> headerData, string postData);
        //从NX获取消息列表
        string GetNxMessagaList(string url, List<KeyValueDataItem> headerData, string cookieStr);

        void SetLocalNotification(List<ylHybridMessage> notifyData, Action notifyClicked);
    }

    //判断WEB类型，CFI或NX
    public enum WebType
    {
        ZENDELORWeb,
        CFINXWeb,
        OtherWeb
    }

    public interface INetWork
    {
        bool IsNetworkAvailable();
        //Url加密
        string YlWebUrlEnCodeString(string url);
        //url解密
        string YlWebUrlDeCodeString(string url);
        string GetHtmlString(string url, List<KeyValueDataItem> headerData, string postData, string cookieData);
    }

    public interface ISaveAndLoad
    {
        void SaveText(string filename, string text);
        string LoadText(string filename);
        //获取字符串显示后的高度
        double GetFontDisplayHeight(string text, float fontSize, double contentWidth);

        void PlaySoundWithBell();

        void PlayVibrate();
    }

    public interface IUserConfig
    {
        void SaveUserConfig(string msn, string appVersion);
    }

    public interface IClsCrypto
    {
        //静态认证的用户登录
        string Decrypt(string strPlainText, string password);
        string Encrypt(string strPlainText, string password);

        //用户认证的用户登录
        string EncryptUser(string pstr);
        string DecryptUser(string pstr);
    }
}
