/*
 * Android side of the shared text-storage and sound interfaces, registered with the Xamarin.Forms
 * dependency service. Text is saved and loaded as whole files in the Personal special folder under
 * the caller's file name. The bell and vibration calls are passed straight through to
 * SoundConfigAndroid.
 */
using System;
using Android.Content;
using System.Security.Policy;
using System.IO;
using ValtaZo;
using Xamarin.Forms;
using ValtaZo.Droid;

[assembly: Dependency(typeof(ValtaZo.Droid.SaveAndLoad))]
namespace ValtaZo.Droid
{
    public class SaveAndLoad : ISaveAndLoad
    {

        /// <summary>
        /// 保存文本内容
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="text"></param>
        public void SaveText(String filename, String text)
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // An absolute filename makes Path.Combine ignore the folder, so only a relative name
            // stays inside Personal.
            var filePath = System.IO.Path.Combine(path, filename);
            // Creates the file or replaces its whole content.
            System.IO.File.WriteAllText(filePath, text);
        }
        /// <summary>
        /// 读取文本内容
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public String LoadText(String filename)
        {
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            var filePath = System.IO.Path.Combine(path, filename);
            // A missing file also gives "", so callers cannot tell it apart from an empty file.
            if (System.IO.File.Exists(filePath))
                return System.IO.File.ReadAllText(filePath);
            else
                return "";

        }
        /// <summary>
        /// 获取指定字符串显示时的高度
        /// </summary>
        /// <param name="text"></param>
        /// <param name="contentWidth"></param>
        /// <returns></returns>
        public double GetFontDisplayHeight(string text, float fontSize, double contentWidth)
        {
            return 0;
        }

        public void PlaySoundWithBell()
        {
            SoundConfigAndroid.PlaySoundWithBell();
        }

        public void PlayVibrate()
        {
            SoundConfigAndroid.PlayVibrate();
        }
    }
}
