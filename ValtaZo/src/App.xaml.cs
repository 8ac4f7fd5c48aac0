/*
 * Builds the application's root: it initializes the shared current-user info and, on Android,
 * saves its serial and the current version through a platform service. It then shows a navigation
 * page rooted at the login page. The lifecycle callbacks keep the static visibility flag and
 * timestamp current. On sleep, a topmost modal MainContentPage gets GetScrollTopValue called; on
 * iOS resume, it gets StartAllTimer called.
 */
using System;
using Xamarin.Forms;
using System.Net.Http;


namespace ValtaZo
{
    public partial class App : Application
    {
        /// <summary>
        /// 软件显示中
        /// </summary>
        public static bool IsVisibleApp { get; set; }
        /// <summary>
        /// 退回到后台的时间
        /// </summary>
        public static DateTime GoBackTime { get; set; }

        /// <summary>
        /// Kept so the lifecycle handlers can inspect its modal stack; it is the same object
        /// assigned to MainPage.
        /// </summary>
        public NavigationPage RootNavigate { get; set; }

        public App()
        {
            InitializeComponent();

            GlobleConfig.CurUserInfo = new UserInfo();
            // Must run before the Android save below, which reads Softsn from this object.
            GlobleConfig.CurUserInfo.IntialUserInfo();

            if (Device.RuntimePlatform == Device.Android)
            {
                DependencyService.Get<IUserConfig>().SaveUserConfig(GlobleConfig.CurUserInfo.Softsn, GlobleConfig.curVersion);
            }

            //软件显示中
            IsVisibleApp = true;
            //退回到后台的时间
            GoBackTime = DateTime.Now;

            RootNavigate = new NavigationPage(new ZENDELORWebLoginPage());

            MainPage = RootNavigate;
        }

        protected override void OnStart()
        {
            IsVisibleApp = true;
            GoBackTime = DateTime.Now;
        }

        protected override void OnSleep()
        {
            IsVisibleApp = false;
            GoBackTime = DateTime.Now;

            // Only the topmost modal page is examined; a null or empty stack skips this.
            if (RootNavigate != null && RootNavigate.Navigation.ModalStack != null && RootNavigate.Navigation.ModalStack.Count > 0)
            {
                Page modalPage = RootNavigate.Navigation.ModalStack[RootNavigate.Navigation.ModalStack.Count - 1];
                // This is an exact type comparison, so subclasses of MainContentPage do not match.
                if (modalPage.GetType() == typeof(MainContentPage))
                {
                    (modalPage as MainContentPage).GetScrollTopValue();
                }
            }
        }

        protected override void OnResume()
        {
            IsVisibleApp = true;
            GoBackTime = DateTime.Now;

            // Timers are restarted only on iOS; on other platforms resume just updates the flag
            // and time.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (RootNavigate != null && RootNavigate.Navigation.ModalStack != null && RootNavigate.Navigation.ModalStack.Count > 0)
                {
                    Page modalPage = RootNavigate.Navigation.ModalStack[RootNavigate.Navigation.ModalStack.Count - 1];
                    if (modalPage.GetType() == typeof(MainContentPage))
                    {
                        (modalPage as MainContentPage).StartAllTimer();
                    }
                }
            }
        }
    }


}
