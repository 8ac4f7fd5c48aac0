/*
 * Static helpers for user feedback: a one-stream SoundPool that plays a single raw sound resource,
 * and a short vibration. PlaySoundWithBell builds the pool on first use through InitialSound and
 * plays at the music stream's current volume; every method catches its own exceptions, so failures
 * are silent.
 */
using System;
using Android.Media;
using Android.OS;
using Java.IO;
namespace ValtaZo.Droid
{
    /// <summary>
    /// 定义Android中各种声音的配置及方法功能
    /// </summary>
    public class SoundConfigAndroid
    {
        public static SoundPool CurSoundPool { get; set; }
        /// <summary>
        /// 声音文件的Id.指向已加载的声音
        /// </summary>
        public static int SoundId = -1;
        /// <summary>
        /// 初始化声音
        /// </summary>
        public static void InitialSound()
        {
            try
            {
                // 在这设置声音池最大同时播放流数
                var builder = new SoundPool.Builder();
                builder.SetMaxStreams(1);
                // 在这设置播放类型
                var attrBuilder = new AudioAttributes.Builder();
                attrBuilder.SetLegacyStreamType(global::Android.Media.Stream.Music);
                builder.SetAudioAttributes(attrBuilder.Build());
                CurSoundPool = builder.Build();
                //加载声音源文件
                SoundId = CurSoundPool.Load(global::Android.App.Application.Context, Resource.Raw.bllclick, 1);
            }
            catch (Exception)
            {
            }
         }
        /// <summary>
        /// 播放铃声
        /// </summary>
        public static void PlaySoundWithBell()
        {
            // A pool left null by a failed InitialSound is retried on the next call.
            if (CurSoundPool == null)
            {
                InitialSound();
            }
            try
            {
                AudioManager mgr = (AudioManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.AudioService);    //实例化AudioManager对象
                //返回当前AudioManager对象的音量值
                float streamVolumeCurrent = mgr.GetStreamVolume(Android.Media.Stream.Music);
                //返回当前AudioManager对象最大音量值
                float streamVolumeMax = mgr.GetStreamMaxVolume(Android.Media.Stream.Music);

                // Scales playback to the user's music volume, e.g. 5 of 15 gives 0.333 on both
                // channels.
                float volume = streamVolumeCurrent / streamVolumeMax;

                //Play方法:播放声音池中指定声音id的声音

                if (SoundId != -1)
                {
                    // Priority 1; loop 0 plays once; rate 1f is normal speed.
                    CurSoundPool.Play(SoundId, volume, volume, 1, 0, 1f);
                }
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// 手机短震
        /// </summary>
        public static void PlayVibrate()
        {
            try
            {
                Vibrator vibrator = (Vibrator)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.VibratorService);
                // Devices without a vibrator are skipped; the one-shot lasts 500 ms at the default
                // amplitude.
                if (vibrator.HasVibrator)
                {
                    VibrationEffect ve = VibrationEffect.CreateOneShot(500, VibrationEffect.DefaultAmplitude);
                    vibrator.Vibrate(ve);
                }
            }
            catch (Exception)
            {

            }
        }

    }
}
