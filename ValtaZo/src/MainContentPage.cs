/*
 * Hosts the app's main screen: three web views stacked in one AbsoluteLayout under a toolbar of
 * back and tab buttons, plus a settings button and a one-line message ticker. The constructor only
 * builds the controls and layout. OnAppearing calls IntialControl, which starts two browser
 * timers, loads the portal view and either opens a fresh header-authenticated page in the second
 * view or offers to restore a saved session. The navigation handlers, the back button, refresh and
 * both timer callbacks share CurViewState and CFINXHistoryUrlList. That list is the only back
 * history for the second view, because its pages are reissued with cookies and custom headers
 * instead of being left to the browser. The 1-second tick drives the ticker, the icon blink and
 * saving state while the app is in the background; the slower tick drives timed reloads and
 * message polling.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using System.Linq;
using System.Text;

namespace ValtaZo
{
    /// <summary>
    /// Rows and children are fixed in the constructor; afterwards only OnSizeAllocated changes the
    /// root grid's row heights and the visibility of the two bars.
    /// </summary>
    public class MainContentPage : ContentPage
    {
        public bool IsIntial;
        private Grid MainGridLayout
        {
            get;
            set;
        }

        /// <summary>
        /// On phones this grid is the top bar holding the back and tab buttons. On pads it holds
        /// the button strip and BottomGridLayout side by side in a single 42-unit bar.
        /// </summary>
        private Grid TopGridLayout
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the settings button (60-unit column) and the message ticker (star column). On
        /// phones it sits in the last row of the root grid; on pads it is nested inside
        /// TopGridLayout with 30 units of left padding.
        /// </summary>
        private Grid BottomGridLayout
        {
            get;
            set;
        }

        /// <summary>
        /// The message ticker. The whole grid, not only the label, carries the tap recognizer that
        /// opens the news center.
        /// </summary>
        private Grid BottomLayout
        {
            get;
            set;
        }

        private BoxView TopLineBoxView
        {
            get;
            set;
        }

        private BoxView BottomLineBoxView
        {
            get;
            set;
        }

        /// <summary>
        /// Every web view fills this layout through proportional bounds of 0,0,1,1, so they overlap
        /// completely. Which one the user sees is decided by IsVisible and RaiseChild in
        /// ShowWebViewWithKey.
        /// </summary>
        private AbsoluteLayout ABSLayout
        {
            get;
            set;
        }

        /// <summary>
        /// Portal view, active when CurViewState is ZENDELOR. Its back navigation uses the
        /// browser's own history through myGoBack, not CFINXHistoryUrlList.
        /// </summary>
        private MyWebBrowser cficnWeb
        {
            get;
            set;
        }

        /// <summary>
        /// Second view, active when CurViewState is CFINX. It is only added to the layout when
        /// IsShowNx is set. Its loads go through MyLoadUrlWithHeaderFun with synced cookies and
        /// nine identity headers, and each one is recorded in CFINXHistoryUrlList.
        /// </summary>
        private MyWebBrowser zendelorNxWeb
        {
            get;
            set;
        }

        /// <summary>
        /// Shows quote and news pages opened from the other two views. While it is visible the back
        /// button always returns to the second view, and CurViewState is not changed.
        /// </summary>
        private MyWebBrowser zendelorOtherWeb
        {
            get;
            set;
        }

        private CustomButton backImgBtn
        {
            get;
            set;
        }

        private CustomButton zendelorCNBtn
        {
            get;
            set;
        }


        private CustomButton zendelorNxImgBtn
        {
            get;
            set;
        }

        private Image newsInfoImg
        {
            get;
            set;
        }

        private Label newsLabel
        {
            get;
            set;
        }

        private Label BottomLeftInfoLabel
        {
            get;
            set;
        }

        private Image BottomInfoImg
        {
            get;
            set;
        }

        private Label BottomRightInfoLabel
        {
            get;
            set;
        }

        private AboutZENDELORPage aboutZENDELORView
        {
            get;
            set;
        }

        private NewsCenterView newsCenterView
        { 
           get;
           set;
        }

        /// <summary>
        /// Loading overlay. Load-start handlers show it and load-finished or error handlers dismiss
        /// it.
        /// </summary>
        private HudView hudView
        {
            get;
            set;
        }

        /// <summary>
        /// Last page size seen. OnAppearing fills both values from the page size, and
        /// OnSizeAllocated does nothing while either is still zero.
        /// </summary>
        double width = 0;
        double height = 0;
        /// <summary>
        /// Selects the active tab: ZENDELOR for cficnWeb, CFINX for zendelorNxWeb. RefreshFunction,
        /// GoBackFunction, CheckBackBtnState, the timed reload and SaveAppInfoToDisk all branch on
        /// it.
        /// </summary>
        public CustomViewState CurViewState;
        /// <summary>
        /// Back stack for zendelorNxWeb, newest URL last. AddHistoryUrl pushes and skips an entry
        /// equal to the current last one, and GoBackFunction pops. RefreshFunction, the timed
        /// reload and restore all read the last element, so they need at least one entry, which
        /// IntialControl or a restore supplies.
        /// </summary>
        List<string> CFINXHistoryUrlList = new List<string>();
        /// <summary>
        /// Fallback page that either web view's load-error handler shows in place of the failed
        /// page. Its link uses the winform:relogin scheme, which the should-start handlers route to
        /// the re-login path instead of loading it.
        /// </summary>
        string outHTML = "<html><head><title></title></head><body> <div style='width:100%;'></div>无法连接到当前页面，请检测网络是否畅通！点击<a    href='winform:relogin'>重新登陆</a>当前页面.</body></html>";
        /// <summary>
        /// Counts 1-second ticks of cficnWeb's timer; on reaching 3 the ticker label is refreshed
        /// from MessageList[0] and the count restarts.
        /// </summary>
        int IntervalCount = 0;
        /// <summary>
        /// Counts 1-second ticks toward the 60-tick message refresh in cficnWeb_TimerElapsedEvent.
        /// </summary>
        int IntervalIndexData = 0;
        int CurMessageIndex = 0;
        /// <summary>
        /// Filled lazily by RefreshMessageList with five blank white entries; the code here writes
        /// and reads only slot 0, which the ticker label copies.
        /// </summary>
        public List<PushMessageData> MessageList = new List<PushMessageData>();
        /// <summary>
        /// Latch so that SaveAppInfoToDisk runs once per stretch in the background; each tick while
        /// the app is visible clears it again.
        /// </summary>
        bool isSaveAppInfo = false;
        /// <summary>
        /// Time of the last timer-driven reload of zendelorNxWeb, compared against the user's
        /// IntervalTime before reloading again.
        /// </summary>
        DateTime LastDateTime = DateTime.Now;
        /// <summary>
        /// Scroll offset taken from restored state. DecryptNxHtml applies it once after injecting
        /// decrypted content, then sets it back to 0 so later loads do not scroll.
        /// </summary>
        double tempCFINXWebScrollTop = 0;
        /// <summary>
        /// Latest scroll position the second view reported through a winform getvalue command;
        /// SaveAppInfoToDisk stores it so a restore can scroll back.
        /// </summary>
        double CFINXWebScrollTopValue = 0;
        /// <summary>
        /// Builds every control and wires every handler, but loads no page; loading waits for
        /// IntialControl because that needs the page size and the user's settings.
        /// </summary>
        public MainContentPage()
        {
           
            IsIntial = false;
            BackgroundColor = Color.White;
            #region 添加控件到列

            // The back button's image is swapped between backBtn.png and blackBtn.png by
            // CheckBackBtnState to show whether going back is possible; the tap always calls
            // GoBackFunction.
            backImgBtn = new CustomButton();
            backImgBtn.BackgroundImg.Source = ImageSource.FromFile("backBtn.png");
            backImgBtn.WidthRequest = 80;
            backImgBtn.HeightRequest = 42;
            var backGesture = new TapGestureRecognizer();
            backGesture.NumberOfTapsRequired = 1;
            backGesture.Tapped += backGesture_Tapped;
            backImgBtn.GestureRecognizers.Add(backGesture);

            // Tab buttons: a gray background marks the active tab, and the tap handlers and
            // restore code set the two images in opposite pairs.
            zendelorCNBtn = new CustomButton();
            zendelorCNBtn.BackgroundImg.Source = ImageSource.FromFile("blackBtn.png");
            zendelorCNBtn.WidthRequest = 100;
            zendelorCNBtn.HeightRequest = 42;
            zendelorCNBtn.TextLabel.Text = "ZENDELOR.CN";
            zendelorCNBtn.TextLabel.TextColor = Color.White;
            var zendelorCNGesture = new TapGestureRecognizer();
            zendelorCNGesture.NumberOfTapsRequired = 1;
            zendelorCNGesture.Tapped += zendelorGesture_Tapped;
            zendelorCNBtn.GestureRecognizers.Add(zendelorCNGesture);

            zendelorNxImgBtn = new CustomButton();
            zendelorNxImgBtn.BackgroundImg.Source = ImageSource.FromFile("blackBtn.png");
            zendelorNxImgBtn.TextLabel.Text = "中财内线";
            zendelorNxImgBtn.WidthRequest = 100;
            zendelorNxImgBtn.HeightRequest = 42;
            zendelorNxImgBtn.TextLabel.TextColor = Color.White;
            var zendelorNxImgBtnGesture = new TapGestureRecognizer();
            zendelorNxImgBtnGesture.NumberOfTapsRequired = 1;
            zendelorNxImgBtnGesture.Tapped += zendelorNxGestrue_Tapped;
            zendelorNxImgBtn.GestureRecognizers.Add(zendelorNxImgBtnGesture);

            newsInfoImg = new Image();
            newsInfoImg.WidthRequest = 30;
            newsInfoImg.HeightRequest = 25;
            newsInfoImg.HorizontalOptions = LayoutOptions.End;
            newsInfoImg.VerticalOptions = LayoutOptions.Center;
            newsInfoImg.Source = ImageSource.FromFile("xinfeng.png");

            newsLabel = new Label();
            newsLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            newsLabel.TextColor = Color.White;
            newsLabel.Text = "点击查看消息列表!";

            // Ticker layout: a 40-unit column for the envelope icon and a star column for the
            // text. The proportional bounds are set but only matter if the grid is placed inside
            // an AbsoluteLayout.
            BottomLayout = new Grid();
            BottomLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            BottomLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            BottomLayout.Padding = 0;
            BottomLayout.ColumnSpacing = 0;
            BottomLayout.RowSpacing = 0;
            AbsoluteLayout.SetLayoutBounds(BottomLayout, new Rectangle(0, 0, 1, 1)); 
            AbsoluteLayout.SetLayoutFlags(BottomLayout, AbsoluteLayoutFlags.All);
            BottomLayout.BackgroundColor = Color.Black;
            BottomLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BottomLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
            BottomLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            BottomLayout.Children.Add(newsInfoImg, 0, 0);
            BottomLayout.Children.Add(newsLabel, 1, 0);
            var newsLabelGesture = new TapGestureRecognizer();
            newsLabelGesture.NumberOfTapsRequired = 1;
            newsLabelGesture.Tapped += newsLabelGesture_Tapped;
            BottomLayout.GestureRecognizers.Add(newsLabelGesture);


            var settingBtn = new CustomButton();
            settingBtn.HorizontalOptions = LayoutOptions.End;
            settingBtn.HeightRequest = 42;
            settingBtn.WidthRequest = 80;
            settingBtn.BackgroundImg.Source = ImageSource.FromFile("settingBtn.png");
            var settingGesture = new TapGestureRecognizer();
            settingGesture.NumberOfTapsRequired = 1;
            settingGesture.Tapped += settingGestrue_Tapped;
            settingBtn.GestureRecognizers.Add(settingGesture);

            // Each should-start handler returns true to let its web view carry on and false to
            // cancel the navigation, often after starting a rewritten load itself.
            cficnWeb = new MyWebBrowser();
            cficnWeb.MyLoadErrorEvent += cficnWeb_MyLoadErrorEvent;
            cficnWeb.MyShouldStartLoadEvent += zendelorWeb_MyShouldStartLoadEvent;
            cficnWeb.MyLoadStartedEvent += cficnWeb_MyLoadStartedEvent;
            cficnWeb.MyLoadFinishedEvent += cficnWeb_MyLoadFinishedEvent;

            zendelorNxWeb = new MyWebBrowser();
            zendelorNxWeb.MyLoadErrorEvent += zendelorNxWeb_MyLoadErrorEvent;
            zendelorNxWeb.MyShouldStartLoadEvent += zendelorNxWeb_MyShouldStartLoadEvent;
            zendelorNxWeb.MyLoadFinishedEvent += zendelorNxWeb_MyLoadFinishedEvent;
            zendelorNxWeb.MyLoadStartedEvent += zendelorNxWeb_MyLoadStartedEvent;
            zendelorNxWeb.GetJSValueCallBackEvent += zendelorNxWeb_GetJSValueCallBackEvent;

            // No handlers are attached here, so loads in this view neither show the hud nor update
            // the back button.
            zendelorOtherWeb = new MyWebBrowser();
           
            // Only X is proportional, so 0.5 centres the hud horizontally while 0.7 is read as an
            // absolute Y offset in layout units.
            hudView = new HudView();
            hudView.Dismiss();
            AbsoluteLayout.SetLayoutBounds(hudView, new Rectangle(0.5, 0.7, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(hudView, AbsoluteLayoutFlags.XProportional);
            
            // Both overlays start hidden. The settings menu shows the about view, and the ticker
            // and its close button show and hide the news center.
            aboutZENDELORView = new AboutZENDELORPage();
            aboutZENDELORView.DismissAboutZENDELORView();
            newsCenterView = new NewsCenterView();
            var newsCenterViewCloseBtnGesture = new TapGestureRecognizer();
            newsCenterViewCloseBtnGesture.NumberOfTapsRequired = 1;
            newsCenterViewCloseBtnGesture.Tapped += NewsCenterViewCloseBtnGestrue_Tapped;
            newsCenterView.CloseBtn.GestureRecognizers.Add(newsCenterViewCloseBtnGesture);
            newsCenterView.DismissNewsView();
            TopLineBoxView = new BoxView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Gray
            };

            BottomLineBoxView = new BoxView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Gray
            };

            // Both branches give the web views the full area; they differ only in overlay size,
            // centred at 0.5,0.5: 80%×85% for both overlays on phones, and 60%×70% for news and
            // 60%×60% for about on pads.
            if (GlobleConfig.CurDeviceType != CustomDeviceType.pad)
            {
                AbsoluteLayout.SetLayoutBounds(cficnWeb, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(cficnWeb, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(zendelorNxWeb, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(zendelorNxWeb, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(zendelorOtherWeb, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(zendelorOtherWeb, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(newsCenterView, new Rectangle(0.5,  0.5, 0.8, 0.85));
                AbsoluteLayout.SetLayoutFlags(newsCenterView, AbsoluteLayoutFlags.All);

                AbsoluteLayout.SetLayoutBounds(aboutZENDELORView, new Rectangle(0.5, 0.5, 0.8, 0.85));
                AbsoluteLayout.SetLayoutFlags(aboutZENDELORView, AbsoluteLayoutFlags.All);
            }
            else if (GlobleConfig.CurDeviceType == CustomDeviceType.pad)
            {
                AbsoluteLayout.SetLayoutBounds(cficnWeb, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(cficnWeb, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(zendelorNxWeb, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(zendelorNxWeb, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(zendelorOtherWeb, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(zendelorOtherWeb, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(newsCenterView, new Rectangle(0.5, 0.5, 0.6, 0.7));
                AbsoluteLayout.SetLayoutFlags(newsCenterView, AbsoluteLayoutFlags.All);

                AbsoluteLayout.SetLayoutBounds(aboutZENDELORView, new Rectangle(0.5, 0.5, 0.6, 0.6));
                AbsoluteLayout.SetLayoutFlags(aboutZENDELORView, AbsoluteLayoutFlags.All);

            }


          
            // Children are stacked in the order added, so the overlays added last start above the
            // web views; ShowWebViewWithKey later changes the order with RaiseChild.
            ABSLayout = new AbsoluteLayout();
            ABSLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            ABSLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            ABSLayout.Children.Add(cficnWeb);
            // Without IsShowNx zendelorNxWeb is never placed on screen, although its handlers are
            // attached and IntialControl still sets up and starts its timer.
            if (GlobleConfig.CurUserInfo.IsShowNx)
            {
                ABSLayout.Children.Add(zendelorNxWeb);
            }
            ABSLayout.Children.Add(zendelorOtherWeb);
            ABSLayout.Children.Add(hudView);
            ABSLayout.Children.Add(aboutZENDELORView);
            ABSLayout.Children.Add(newsCenterView);
       

            BottomGridLayout = new Grid();
            BottomGridLayout.BackgroundColor = Color.Black;
            BottomGridLayout.Padding = 0;
            BottomGridLayout.ColumnSpacing = 0;
            BottomGridLayout.RowSpacing = 0;
            BottomGridLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            BottomGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            BottomGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
            BottomGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            BottomGridLayout.Children.Add(settingBtn, 0, 0);
            BottomGridLayout.Children.Add(BottomLayout, 1, 0);


            // Pad layout: one bar holding the back and tab buttons (Auto-width column) next to
            // BottomGridLayout (star column); the content takes the rest of the height.
            if (GlobleConfig.CurDeviceType == CustomDeviceType.pad)
            {

                var cficnBottomGridLayout = new Grid();
                cficnBottomGridLayout.BackgroundColor = Color.Black;
                cficnBottomGridLayout.Padding = 0;
                cficnBottomGridLayout.ColumnSpacing = 0;
                cficnBottomGridLayout.RowSpacing = 0;
                cficnBottomGridLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                cficnBottomGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // The inner pad test always passes inside this branch, so the back column here is
                // 80 units wide.
                double BackBtnW = 60;
                if (GlobleConfig.CurDeviceType == CustomDeviceType.pad)
                {
                    BackBtnW = 80;
                }
                cficnBottomGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(BackBtnW, GridUnitType.Absolute) });
                cficnBottomGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                cficnBottomGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // With IsShowNx off, only the back and portal buttons are placed, leaving the
                // third star column empty.
                if (GlobleConfig.CurUserInfo.IsShowNx)
                {
                    cficnBottomGridLayout.Children.Add(backImgBtn, 0, 0);
                    cficnBottomGridLayout.Children.Add(zendelorCNBtn, 1, 0);
                    cficnBottomGridLayout.Children.Add(zendelorNxImgBtn, 2, 0);
                }
                else
                {
                    cficnBottomGridLayout.Children.Add(backImgBtn, 0, 0);
                    cficnBottomGridLayout.Children.Add(zendelorCNBtn, 1, 0);
                }

                TopGridLayout = new Grid();
                TopGridLayout.Padding = 0;
                TopGridLayout.ColumnSpacing = 0;
                TopGridLayout.RowSpacing = 0;
                TopGridLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                TopGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                TopGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                TopGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                TopGridLayout.Children.Add(cficnBottomGridLayout, 0, 0);
                TopGridLayout.Children.Add(BottomGridLayout, 1, 0);
            }
            else 
            {
                // Phone layout: back button column plus two equal star columns for the tab
                // buttons; the settings and ticker grid goes into the root grid's last row
                // instead.
                TopGridLayout = new Grid();
                TopGridLayout.BackgroundColor = Color.Black;
                TopGridLayout.Padding = 0;
                TopGridLayout.ColumnSpacing = 0;
                TopGridLayout.RowSpacing = 0;
                TopGridLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                TopGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // This branch only runs when the device is not a pad, so the inner test never
                // passes and the back column stays 60 units.
                var backBtnW = 60;
                if (GlobleConfig.CurDeviceType == CustomDeviceType.pad)
                {
                    backBtnW = 80;
                }
                TopGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(backBtnW, GridUnitType.Absolute) });
                TopGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                TopGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                if (GlobleConfig.CurUserInfo.IsShowNx)
                {
                    TopGridLayout.Children.Add(backImgBtn, 0, 0);
                    TopGridLayout.Children.Add(zendelorCNBtn, 1, 0);
                    TopGridLayout.Children.Add(zendelorNxImgBtn, 2, 0);
                }
                else
                {
                    TopGridLayout.Children.Add(backImgBtn, 0, 0);
                    TopGridLayout.Children.Add(zendelorCNBtn, 1, 0);
                }
            }

            MainGridLayout = new Grid();
            MainGridLayout.Padding = 0;
            MainGridLayout.ColumnSpacing = 0;
            MainGridLayout.RowSpacing = 0;
            MainGridLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            // Phone rows: 42-unit top bar, 1-unit gray line, content, 1-unit line, 42-unit bottom
            // bar. OnSizeAllocated rebuilds exactly five rows with the same indexes, so children
            // must keep rows 0 to 4.
            if (GlobleConfig.CurDeviceType != CustomDeviceType.pad)
            {
                MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(42, GridUnitType.Absolute) });
                MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(42, GridUnitType.Absolute) });
                MainGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                MainGridLayout.Children.Add(TopGridLayout, 0, 0);
                MainGridLayout.Children.Add(TopLineBoxView, 0, 1);
                MainGridLayout.Children.Add(ABSLayout, 0, 2);
                MainGridLayout.Children.Add(BottomLineBoxView, 0, 3);
                MainGridLayout.Children.Add(BottomGridLayout, 0, 4);
            }
            else
            {
                // Pads have no separator lines: one 42-unit bar and the content row.
                MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(42, GridUnitType.Absolute) });
                MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                MainGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                BottomGridLayout.Padding = new Thickness(30, 0, 0, 0);
                MainGridLayout.Children.Add(TopGridLayout, 0, 0);
                MainGridLayout.Children.Add(ABSLayout, 0, 1);
            }
            #endregion
            // Keeps 20 units free at the top on iOS so the content starts below the status bar.
            if (Device.RuntimePlatform == "iOS")
            {
                base.Padding = new Thickness(0, 20, 0, 0);
            } else{
                base.Padding = new Thickness(0, 0, 0, 0);
            }
            base.Content = MainGridLayout;
        }

        /// <summary>
        /// Called from OnAppearing each time the page appears. It resets the timers, history and
        /// ringing state for a fresh start, loads the portal page, then either loads the second
        /// view's start page or hands a saved session to LoadHistoryAppInfo. The portal tab is
        /// shown first on the fresh path.
        /// </summary>
        public void IntialControl()
        {
            hudView.Show("正在加载页面,请稍后...");
            // Narrow screens (width of 320 or less) get a 13-point ticker font so the message
            // fits; wider ones get 14.
            if (this.Width <= 320)
            {
                newsLabel.FontSize = 13;
            }
            else
            {
                newsLabel.FontSize = 14;
            }
            // cficnWeb's 1-second timer drives the ticker, blinking and background save;
            // zendelorNxWeb's timer starts at 60 seconds for reloads and message polls, whatever
            // IntervalTime was saved.
            cficnWeb.InitialTimerFun();
            cficnWeb.SetTimerIntervalFun(1000);
            //页面每次出现都会执行此方法，先移除再订阅，避免重复订阅
            cficnWeb.TimerElapsedEvent -= cficnWeb_TimerElapsedEvent;
            cficnWeb.TimerElapsedEvent += cficnWeb_TimerElapsedEvent;

            zendelorNxWeb.InitialTimerFun();
            zendelorNxWeb.SetTimerIntervalFun(60000);
            zendelorNxWeb.TimerElapsedEvent -= zendelorNxWeb_TimerElapsedEvent;
            zendelorNxWeb.TimerElapsedEvent += zendelorNxWeb_TimerElapsedEvent;

            if (GlobleConfig.CurUserInfo.IsShowNx)
            {
                //消息请求在后台线程执行，不阻塞界面
                Task.Run(() => CheckNxMessagaFunction());
            }

            zendelorNxWeb.MySetSupportZoomFun(true);
            cficnWeb.MySetSupportZoomFun(true);

            // History starts empty on every appearance; the fresh path or a restore fills it
            // before anything reads the last element.
            CFINXHistoryUrlList = new List<string>();

            // Portal start page; devices of type pc get a different host.
            var loadUrl = "http://zendelor.cn/bcA0A4127A5531.html";

            if (GlobleConfig.CurDeviceType == CustomDeviceType.pc)
            {
                loadUrl = "http://sj.zendelor.cn";
            }
            cficnWeb.myLoadUrl(loadUrl);

            // Restore is offered only on pc-type devices running iOS or Android, when the saved
            // state is under one day old and was saved by the current login name. A guest login
            // always qualifies; any other user also needs IsShowNx. Example: state saved 10 hours
            // ago by the same non-guest user with IsShowNx set goes to restore, and state saved 30
            // hours ago loads fresh.
            bool isNotHistoryLoadApp = true;

            var curAppInfo = default(AppInfoState);
            if (GlobleConfig.CurDeviceType == CustomDeviceType.pc)
            {
                if (GlobleConfig.OsType == "ios" || GlobleConfig.OsType == "android")
                {
                    curAppInfo = GlobleConfig.ReadAppInfoObject();
                    if (curAppInfo != null)
                    {
                        var curDT = DateTime.Now;
                        if (curDT.Subtract(curAppInfo.SaveTime).TotalDays < 1)
                        {
                            if (curAppInfo.SaveUserName == GlobleConfig.CurUserInfo.UserLoginName)
                            {
                                if (curAppInfo.SaveUserName.ToLower().Trim() != "guest")
                                {

                                    if (GlobleConfig.CurUserInfo.IsShowNx)
                                    {
                                        isNotHistoryLoadApp = false;
                                    }
                                }
                                else
                                {
                                    isNotHistoryLoadApp = false;
                                }
                            }
                        }
                    }
                }
            }
            // The saved state is cleared right after reading and before the decision, so the same
            // snapshot is not offered again on the next appearance unless SaveAppInfoToDisk writes
            // a new one.
            DependencyService.Get<ISaveAndLoad>().SaveText(GlobleConfig.ZENDELORCloudAppInfoPath, "");
            if (isNotHistoryLoadApp)
            {
                if (GlobleConfig.CurUserInfo.IsShowNx)
                {
                    // Appending tm= with a 14-digit local timestamp makes the URL unique. It also
                    // marks the load so zendelorNxWeb_MyShouldStartLoadEvent lets it through
                    // instead of reissuing it.
                    var newCommondStr = GlobleConfig.CurUserInfo.SelectNXServerAddress + "/vip2008.aspx?tm=" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    zendelorNxWeb.IsVisible = true;


                    // Cookies are synced before the load so the first request already carries the
                    // login session; the nine headers identify the user and client to the server.
                    zendelorNxWeb.SynWebviewCookieFun(newCommondStr, GlobleConfig.CurUserInfo.NxLoginCookies);


                    var curNxheaderData = new List<KeyValueDataItem>();
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "netkey", MyValue = GlobleConfig.CurUserInfo.NetKey });
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "secstring", MyValue = GlobleConfig.CurUserInfo.Secstring });
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "softtype", MyValue = GlobleConfig.CurUserInfo.Softtype });
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "version", MyValue = GlobleConfig.CurUserInfo.Version });
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "clientype", MyValue = GlobleConfig.CurUserInfo.Clientype });
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "softsn", MyValue = GlobleConfig.CurUserInfo.Softsn });
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "app", MyValue = GlobleConfig.CurUserInfo.AppName });
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "ostype", MyValue = GlobleConfig.OsType });
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "dtype", MyValue = GlobleConfig.CurDeviceType.ToString() });

                    zendelorNxWeb.MyLoadUrlWithHeaderFun(newCommondStr, curNxheaderData);

                    // Seeds the history with the start page, which RefreshFunction and the timed
                    // reload later read as the last entry.
                    AddHistoryUrl(newCommondStr, CustomViewState.CFINX);
                   
                }


                // The second view loads behind, but the portal tab is the one shown first.
                CurViewState = CustomViewState.ZENDELOR;
                

                ShowWebViewWithKey(WebType.ZENDELORWeb);
                zendelorCNBtn.BackgroundImg.Source = ImageSource.FromFile("grayBtn.png");
                zendelorNxImgBtn.BackgroundImg.Source = ImageSource.FromFile("blackBtn.png");

            }
            else
            {
                LoadHistoryAppInfo(curAppInfo);
            }
        }

        /// <summary>
        /// On phones, switches between portrait and landscape bars. In landscape the top and bottom
        /// bars shrink to 1-unit rows and are hidden; in portrait the 42-unit rows come back.
        /// Example: 375×667 keeps the bars, and rotating to 667×375 (width greater than height)
        /// collapses them. Pads and allocations before OnAppearing has recorded a size are ignored.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (this.width == 0 || this.height == 0)
            {
                return;
            }
            if (GlobleConfig.CurDeviceType == CustomDeviceType.pad)
            {
                return;
            }
            // Only a real change of size rebuilds the rows, because layout passes repeat the same
            // allocation many times.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;
                if (width > height)
                {
                    MainGridLayout.RowDefinitions.Clear();
                    MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                    MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                    MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                    MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });

                    TopGridLayout.IsVisible = false;
                    BottomGridLayout.IsVisible = false;
                }
                else
                {
                    MainGridLayout.RowDefinitions.Clear();
                    MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(42, GridUnitType.Absolute) });
                    MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                    MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                    MainGridLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(42, GridUnitType.Absolute) });

                    TopGridLayout.IsVisible = true;
                    BottomGridLayout.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Marks every unread message as read before rebuilding slot 0, so the ticker falls back to
        /// its default text. The label itself changes on the next third tick of the 1-second timer.
        /// </summary>
        void NewsCenterViewCloseBtnGestrue_Tapped(object sender, EventArgs e)
        {
            var spNxMeg = GlobleConfig.CurUserInfo.NxMessagaList.Where(q => q.IsRead == false).ToList();
            if (spNxMeg != null && spNxMeg.Count > 0)
            {
                for (var i = 0; i < spNxMeg.Count; i++)
                {
                    spNxMeg[i].IsRead = true;
                }
            }
            RefreshMessageList(true, false);
            newsCenterView.DismissNewsView();
        }

        void newsLabelGesture_Tapped(object sender, EventArgs e)
        {
            newsCenterView.ShowNewsView();
        }

        /// <summary>
        /// Shows the settings action sheet. The switch compares the response with the same literal
        /// texts passed as buttons, so a label changed in one place must change in the other. A
        /// cancel or dismiss returns null and does nothing.
        /// </summary>
        async void settingGestrue_Tapped(object sender, EventArgs e)
        {
            var RefeshCurPage = "刷新当前页面";
            var nxTime = "设置内线自动刷新时间"; 
            var msgType = "设置消息接收响铃震动";
            var zendelorServer = "客户服务";
            var reLogin = "重新登陆";

            var responseStr = await DisplayActionSheet("", "取消", null, RefeshCurPage, nxTime, msgType, zendelorServer, reLogin);
            if (responseStr != null)
            {
                switch (responseStr)
                {
                    case "刷新当前页面":
                        RefreshFunction();
                        break;
                    case "设置内线自动刷新时间":
                        EditNxTimerIntervalTimerFun();
                        break;
                    case "设置消息接收响铃震动":
                        EditNxPushMessageFun();
                        break;
                    case "客户服务":
                        aboutZENDELORView.ShowAboutZENDELORView();
                        break;
                    // Re-login: on Android the login page still on the modal stack is told to
                    // reinitialise. On pc-type iOS or Android devices the saved session is cleared
                    // so no restore is offered. This modal page is then popped to reveal the login
                    // page.
                    case "重新登陆":
                        if (GlobleConfig.OsType == "android")
                        {
                            IntialLoginPage();
                        }
                       
                        if (GlobleConfig.CurDeviceType == CustomDeviceType.pc)
                        {
                            if (GlobleConfig.OsType == "ios" || GlobleConfig.OsType == "android")
                            {
                                DependencyService.Get<ISaveAndLoad>().SaveText(GlobleConfig.ZENDELORCloudAppInfoPath, "");
                            }
                        }
                       
                        await Navigation.PopModalAsync(true);
                        break;
                }
            }
        }

        /// <summary>
        /// Searches the modal stack for the login page, either directly or as the current page of a
        /// NavigationPage, and calls InitailServerFunc on the first match only. It runs on the main
        /// thread because it touches pages.
        /// </summary>
        private void IntialLoginPage()
        {
            Device.BeginInvokeOnMainThread(() => {

                for (var i = 0; i < this.Navigation.ModalStack.Count; i++)
                {
                    var curPageItem = this.Navigation.ModalStack[i];
                    if (curPageItem.GetType() == typeof(ZENDELORWebLoginPage))
                    {
                        (curPageItem as ZENDELORWebLoginPage).InitailServerFunc();
                        break;
                    }
                    else if(curPageItem.GetType() == typeof(NavigationPage) && (curPageItem as NavigationPage).CurrentPage.GetType() == typeof(ZENDELORWebLoginPage))
                    {
                        ((curPageItem as NavigationPage).CurrentPage as ZENDELORWebLoginPage).InitailServerFunc();
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Shows the five message options with √ on the current one. The choice is matched with
        /// StartsWith on the base text, so the √ suffix does not break matching. Not receiving
        /// overrides the ringing flags; when receiving, sound plus vibrator is marked first, then
        /// sound, then vibrator, then mute when both flags are off.
        /// </summary>
        private async void EditNxPushMessageFun()
        {
            var sound_Bel_Vibrator_Str = "接收消息(响铃并震动)";
            var sound_Bel_Str = "接收消息(响铃)";
            var vibrator_Str = "接收消息(震动)";
            var noMsg_mute_Msg_Str = "接收消息(静音)";
            var not_recv_Msg_Str = "不接收消息";
            if(GlobleConfig.CurUserInfo.IsGetNxMessage == true){
                
                if (GlobleConfig.CurUserInfo.IsHasSound&&GlobleConfig.CurUserInfo.IsHasVibrator)
                {
                    sound_Bel_Vibrator_Str = "接收消息(响铃并震动)√";
                    sound_Bel_Str = "接收消息(响铃)";
                    vibrator_Str = "接收消息(震动)";
                    noMsg_mute_Msg_Str = "接收消息(静音)";
                    not_recv_Msg_Str = "不接收消息";
                }
                else if (GlobleConfig.CurUserInfo.IsHasSound)
                {
                    sound_Bel_Vibrator_Str = "接收消息(响铃并震动)";
                    sound_Bel_Str = "接收消息(响铃)√";
                    vibrator_Str = "接收消息(震动)";
                    noMsg_mute_Msg_Str = "接收消息(静音)";
                    not_recv_Msg_Str = "不接收消息";
                }
                else if (GlobleConfig.CurUserInfo.IsHasVibrator)
                {
                    sound_Bel_Vibrator_Str = "接收消息(响铃并震动)";
                    sound_Bel_Str = "接收消息(响铃)";
                    vibrator_Str = "接收消息(震动)√";
                    noMsg_mute_Msg_Str = "接收消息(静音)";
                    not_recv_Msg_Str = "不接收消息";
                }
                else
                {
                    sound_Bel_Vibrator_Str = "接收消息(响铃并震动)";
                    sound_Bel_Str = "接收消息(响铃)";
                    vibrator_Str = "接收消息(震动)";
                    noMsg_mute_Msg_Str = "接收消息(静音)√";
                    not_recv_Msg_Str = "不接收消息";
                }
            }
            else
            {
                sound_Bel_Vibrator_Str = "接收消息(响铃并震动)";
                sound_Bel_Str = "接收消息(响铃)";
                vibrator_Str = "接收消息(震动)";
                noMsg_mute_Msg_Str = "接收消息(静音)";
                not_recv_Msg_Str = "不接收消息√";
            }
          
            var responseStr = await DisplayActionSheet("消息接收（响铃、震动）设置", "取消", null, sound_Bel_Vibrator_Str, sound_Bel_Str, vibrator_Str, noMsg_mute_Msg_Str, not_recv_Msg_Str);
            if (responseStr == null)
            {
                return;
            }
            var isEdit = false;

            // Each choice that rings or vibrates plays a sample on the main thread as immediate
            // feedback, then the flags are stored in the shared user info.
            if (responseStr.StartsWith("接收消息(响铃并震动)"))
            {
                isEdit = true;
                GlobleConfig.CurUserInfo.IsGetNxMessage = true;
                GlobleConfig.CurUserInfo.IsHasSound = true;
                GlobleConfig.CurUserInfo.IsHasVibrator = true;

                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<ISaveAndLoad>().PlaySoundWithBell();
                    DependencyService.Get<ISaveAndLoad>().PlayVibrate();
                });
            }
            else if (responseStr.StartsWith("接收消息(响铃)"))
            {
                isEdit = true;
                GlobleConfig.CurUserInfo.IsGetNxMessage = true;
                GlobleConfig.CurUserInfo.IsHasSound = true;
                GlobleConfig.CurUserInfo.IsHasVibrator = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<ISaveAndLoad>().PlaySoundWithBell();
                });
            }
            else if (responseStr.StartsWith("接收消息(震动)"))
            {
                isEdit = true;
                GlobleConfig.CurUserInfo.IsGetNxMessage = true;
                GlobleConfig.CurUserInfo.IsHasSound = false;
                GlobleConfig.CurUserInfo.IsHasVibrator = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<ISaveAndLoad>().PlayVibrate();
                });
            }
            else if (responseStr.StartsWith("接收消息(静音)"))
            {
                isEdit = true;
                GlobleConfig.CurUserInfo.IsGetNxMessage = true;
                GlobleConfig.CurUserInfo.IsHasSound = false;
                GlobleConfig.CurUserInfo.IsHasVibrator = false;
            }
            else if (responseStr.StartsWith("不接收消息"))
            {
                isEdit = true;
                GlobleConfig.CurUserInfo.IsGetNxMessage = false;
                GlobleConfig.CurUserInfo.IsHasSound = false;
                GlobleConfig.CurUserInfo.IsHasVibrator = false;
            }

            // Saves all five settings as tag-wrapped text, with the same format as
            // EditNxTimerIntervalTimerFun. Example:
            // <nxtime>60000</nxtime><isrefrashnxweb>True</isrefrashnxweb>… Booleans come out as
            // True or False from bool.ToString. Cancelling writes nothing.
            if (isEdit)
            {
                var sb = new StringBuilder();
                sb.Append("<nxtime>" + GlobleConfig.CurUserInfo.IntervalTime.ToString() + "</nxtime>");
                sb.Append("<isrefrashnxweb>" + GlobleConfig.CurUserInfo.IsRefrashNxWeb.ToString() + "</isrefrashnxweb>");
                sb.Append("<isgetnxmessage>" + GlobleConfig.CurUserInfo.IsGetNxMessage.ToString() + "</isgetnxmessage>");
                sb.Append("<ishassound>" + GlobleConfig.CurUserInfo.IsHasSound.ToString() + "</ishassound>");
                sb.Append("<ishasvibrator>" + GlobleConfig.CurUserInfo.IsHasVibrator.ToString() + "</ishasvibrator>");
                DependencyService.Get<ISaveAndLoad>().SaveText(GlobleConfig.SettingConfigPath, sb.ToString());

            }
        }

        /// <summary>
        /// Lets the user pick the reload interval in milliseconds: 60000 for one minute, 300000 for
        /// five, 600000 for ten. The √ appears only when refreshing is on and IntervalTime equals
        /// one of these, so any other stored value shows no mark.
        /// </summary>
        private async void EditNxTimerIntervalTimerFun()
        {
            var intervalTimeStr1 = "";
            var intervalTimeStr2 = "";
            var intervalTimeStr3 = "";
            var intervalTimeStr4 = "";
            if (GlobleConfig.CurUserInfo.IsRefrashNxWeb)
            {
                intervalTimeStr1 = GlobleConfig.CurUserInfo.IntervalTime == 60000 ? "一分钟√" : "一分钟";
                intervalTimeStr2 = GlobleConfig.CurUserInfo.IntervalTime == 300000 ? "五分钟√" : "五分钟";
                intervalTimeStr3 = GlobleConfig.CurUserInfo.IntervalTime == 600000 ? "十分钟√" : "十分钟";
                intervalTimeStr4 = "不自动刷新";
            }
            else
            {
                intervalTimeStr1 = "一分钟";
                intervalTimeStr2 = "五分钟";
                intervalTimeStr3 = "十分钟";
                intervalTimeStr4 = "不自动刷新√";
            }
            var responseStr = await DisplayActionSheet("选择内线更新时间", "取消", null, intervalTimeStr1, intervalTimeStr2, intervalTimeStr3, intervalTimeStr4);
            if (responseStr == null)
            {
                return;
            }
            var isEdit = false;
            
            if (responseStr.StartsWith("一分钟"))
            {
                // The timer is stopped before its interval changes and restarted afterwards, so
                // the new period takes effect from now.
                zendelorNxWeb.StopTimerFun();
                isEdit = true;
                GlobleConfig.CurUserInfo.IsRefrashNxWeb = true;
                GlobleConfig.CurUserInfo.IntervalTime = 60000;
                zendelorNxWeb.SetTimerIntervalFun(GlobleConfig.CurUserInfo.IntervalTime);
                zendelorNxWeb.StartTimerFun();

            }
            else if (responseStr.StartsWith("五分钟"))
            {
                zendelorNxWeb.StopTimerFun();
                isEdit = true;
                GlobleConfig.CurUserInfo.IsRefrashNxWeb = true;
                // 60000 * 5 = 300000, the same value the √ check above compares against.
                GlobleConfig.CurUserInfo.IntervalTime = 60000 * 5;
                zendelorNxWeb.SetTimerIntervalFun(GlobleConfig.CurUserInfo.IntervalTime);
                zendelorNxWeb.StartTimerFun();
            }
            else if (responseStr.StartsWith("十分钟"))
            {
                zendelorNxWeb.StopTimerFun();
                isEdit = true;
                GlobleConfig.CurUserInfo.IsRefrashNxWeb = true;
                GlobleConfig.CurUserInfo.IntervalTime = 60000 * 10;
                zendelorNxWeb.SetTimerIntervalFun(GlobleConfig.CurUserInfo.IntervalTime);
                zendelorNxWeb.StartTimerFun();
            }
            else if (responseStr.StartsWith("不自动刷新"))
            {
                // Turning refresh off only clears the flag. The timer keeps running because its
                // ticks also poll messages, and IntervalTime keeps its last value for when
                // refreshing is turned back on.
                isEdit = true;
                GlobleConfig.CurUserInfo.IsRefrashNxWeb = false;
            }

            if (isEdit)
            {
                var sb = new StringBuilder();
                sb.Append("<nxtime>" + GlobleConfig.CurUserInfo.IntervalTime.ToString() + "</nxtime>");
                sb.Append("<isrefrashnxweb>" + GlobleConfig.CurUserInfo.IsRefrashNxWeb.ToString() + "</isrefrashnxweb>");
                sb.Append("<isgetnxmessage>" + GlobleConfig.CurUserInfo.IsGetNxMessage.ToString() + "</isgetnxmessage>");
                sb.Append("<ishassound>" + GlobleConfig.CurUserInfo.IsHasSound.ToString() + "</ishassound>");
                sb.Append("<ishasvibrator>" + GlobleConfig.CurUserInfo.IsHasVibrator.ToString() + "</ishasvibrator>");
                DependencyService.Get<ISaveAndLoad>().SaveText(GlobleConfig.SettingConfigPath, sb.ToString());

            }
        }

        /// <summary>
        /// Switches to the second view's tab. The history is walked from the end so that RemoveAt
        /// does not shift the entries still to be checked; any entry containing winform: is dropped
        /// so back navigation only reaches real pages.
        /// </summary>
        void zendelorNxGestrue_Tapped(object sender, EventArgs e)
        {
            zendelorCNBtn.BackgroundImg.Source = ImageSource.FromFile("blackBtn.png");
            zendelorNxImgBtn.BackgroundImg.Source = ImageSource.FromFile("grayBtn.png");
            CurViewState = CustomViewState.CFINX;
            for (var i = CFINXHistoryUrlList.Count - 1; i >= 0; i--)
            {
                if (CFINXHistoryUrlList[i].Contains("winform:"))
                {
                    CFINXHistoryUrlList.RemoveAt(i);
                }
            }
            
            ShowWebViewWithKey(WebType.CFINXWeb);
            CheckBackBtnState();
        }



        /// <summary>
        /// Tapping the portal tab while it is already active reloads the portal start page, which
        /// returns to the top; otherwise it only switches the view.
        /// </summary>
        void zendelorGesture_Tapped(object sender, EventArgs e)
        {
            zendelorCNBtn.BackgroundImg.Source = ImageSource.FromFile("grayBtn.png");
            zendelorNxImgBtn.BackgroundImg.Source = ImageSource.FromFile("blackBtn.png");
            if (CurViewState != CustomViewState.ZENDELOR)
            {
                CurViewState = CustomViewState.ZENDELOR;
                ShowWebViewWithKey(WebType.ZENDELORWeb);                
            }
            else
            {
                var loadUrl = "http://zendelor.cn/bcA0A4127A5531.html";
                if (GlobleConfig.CurDeviceType == CustomDeviceType.pc)
                {
                    loadUrl = "http://sj.zendelor.cn";
                }
                cficnWeb.myLoadUrl(loadUrl);
                ShowWebViewWithKey(WebType.ZENDELORWeb);
            }
            CheckBackBtnState();
        }

        void backGesture_Tapped(object sender, EventArgs e)
        {
            GoBackFunction();
        }

        /// <summary>
        /// Reloads the active tab. The portal uses the browser's reload. The second view reissues
        /// its last history entry with cookies and headers, adding tm= if missing. Example: last
        /// entry …/list.aspx becomes …/list.aspx?tm=&lt;timestamp&gt;, which differs from the last
        /// entry and is pushed; an entry that already had tm= is reloaded unchanged and not pushed
        /// again.
        /// </summary>
        private  void RefreshFunction()
        {
            if (CurViewState == CustomViewState.ZENDELOR)
            {
                ShowWebViewWithKey(WebType.ZENDELORWeb);
                cficnWeb.myReload();
            }
            else if (CurViewState == CustomViewState.CFINX)
            {
                ShowWebViewWithKey(WebType.CFINXWeb);
                var commandUrl = CFINXHistoryUrlList[CFINXHistoryUrlList.Count - 1];
                if (!commandUrl.Contains("tm="))
                {

                    if (commandUrl.Contains("?"))
                    {
                        commandUrl = commandUrl + "&tm=" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    }
                    else
                    {
                        commandUrl = commandUrl + "?tm=" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    }
                }
                zendelorNxWeb.SynWebviewCookieFun(commandUrl, GlobleConfig.CurUserInfo.NxLoginCookies);

                var curNxheaderData = new List<KeyValueDataItem>();
                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "netkey", MyValue = GlobleConfig.CurUserInfo.NetKey });
                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "secstring", MyValue = GlobleConfig.CurUserInfo.Secstring });
                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "softtype", MyValue = GlobleConfig.CurUserInfo.Softtype });
                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "version", MyValue = GlobleConfig.CurUserInfo.Version });
                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "clientype", MyValue = GlobleConfig.CurUserInfo.Clientype });
                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "softsn", MyValue = GlobleConfig.CurUserInfo.Softsn });
                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "app", MyValue = GlobleConfig.CurUserInfo.AppName });
                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "ostype", MyValue = GlobleConfig.OsType });
                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "dtype", MyValue = GlobleConfig.CurDeviceType.ToString() });

                zendelorNxWeb.MyLoadUrlWithHeaderFun(commandUrl, curNxheaderData);

                AddHistoryUrl(commandUrl, CustomViewState.CFINX);
            }
        }

        private void cficnWeb_MyLoadStartedEvent(object obj,string url)
        {
            hudView.Show("正在加载...");
        }

        private void zendelorNxWeb_MyLoadStartedEvent(object obj, string url)
        {
            hudView.Show("正在加载...");
        }

        /// <summary>
        /// A finished load changes cficnWeb.CurUrl, which decides whether the back button is
        /// active, so the button state is checked again here.
        /// </summary>
        private void cficnWeb_MyLoadFinishedEvent(object obj,string url)
        {
            hudView.Dismiss();
            CheckBackBtnState();
        }

        /// <summary>
        /// Asks the page for its body HTML, which comes back through GetJSValueCallBackEvent into
        /// DecryptNxHtml. The two webkit styles turn off text selection and the long-press callout.
        /// </summary>
        private void zendelorNxWeb_MyLoadFinishedEvent(object obj, string url)
        {
            zendelorNxWeb.GetDocumentBodyInnerHtmlFun();
            var evalStr = "document.documentElement.style.webkitUserSelect=\"none\";";
            zendelorNxWeb.myEvalJavaScript(evalStr);
            var evalStr1 = "document.documentElement.style.webkitUserCallout=\"none\";";
            zendelorNxWeb.myEvalJavaScript(evalStr1);
            hudView.Dismiss();
            CheckBackBtnState();

        }
        /// <summary>
        /// On any load error the view's content is replaced with outHTML, whose link offers a
        /// re-login.
        /// </summary>
        private void cficnWeb_MyLoadErrorEvent(object obj, string url, string strParam)
        {
            hudView.Dismiss();
            cficnWeb.myLoadHtml(outHTML);
        }

        private void zendelorNxWeb_MyLoadErrorEvent(object obj, string url, string strParam)
        {
            hudView.Dismiss();
            zendelorNxWeb.myLoadHtml(outHTML);
        }

        /// <summary>
        /// Decides whether cficnWeb may follow a link. winform: commands go to ProcessingCommand.
        /// Quote links are rewritten to the quote page with client set to the device type.
        /// Members-area links lead back to the portal start page when IsShowVipPage is false, and
        /// cfidata.aspx links turn into quote pages. Every other URL is allowed.
        /// </summary>
        private bool zendelorWeb_MyShouldStartLoadEvent(object obj,string urlParam)
        {

            var quoteZENDELORDomainUrlString = "http://quote.zendelor.cn/quote.aspx?";
            if (urlParam.Contains("winform:"))
            {
                ProcessingCommand(urlParam, cficnWeb);
                return false;
            }
            else
            {
                
                // Groups[1] is the text between quote_ and html. Example: a quote_ABC.html link is
                // reloaded as quote.aspx?stockcode=ABC&client=pc on a pc-type device.
                if (Regex.IsMatch(urlParam, "http://quote.zendelor.cn/quote_(?<param1>.*?).html"))
                {
                    var param1 = Regex.Match(urlParam, "http://quote.zendelor.cn/quote_(?<param1>.*?).html").Groups[1].Value;
                    cficnWeb.myLoadUrl("http://quote.zendelor.cn/quote.aspx?stockcode=" + param1 + "&client="+ GlobleConfig.CurDeviceType.ToString());
                    return false;
                }

                // Only quote URLs without a client parameter are rewritten. The rewritten URL has
                // one, so when it comes back through this handler it is allowed instead of being
                // rewritten again.
                if (urlParam.StartsWith(quoteZENDELORDomainUrlString))
                {
                    // Parameters are read from the lowercased URL. stockid wins over stockcode,
                    // and a quote URL with neither is allowed as it is.
                    if (string.IsNullOrEmpty(GlobleConfig.GetUrlHashParam(urlParam.ToLower(), "client")))
                    {
                        var param1 = GlobleConfig.GetUrlHashParam(urlParam.ToLower(), "stockid");
                        var param2 = GlobleConfig.GetUrlHashParam(urlParam.ToLower(), "stockcode");
                        if (!string.IsNullOrEmpty(param1))
                        {
                            cficnWeb.myLoadUrl("http://quote.zendelor.cn/quote.aspx?stockid=" + param1 + "&client=" + GlobleConfig.CurDeviceType.ToString());
                            return false;
                        }
                        else if (!string.IsNullOrEmpty(param2))
                        {
                            cficnWeb.myLoadUrl("http://quote.zendelor.cn/quote.aspx?stockcode=" + param2 + "&client=" + GlobleConfig.CurDeviceType.ToString());
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                else if (urlParam.ToLower().Contains("vip.zendelor.cn") || urlParam.ToLower().Contains("/vip.zendelor.cn/indexvip.aspx") || urlParam.ToLower().Contains("vip.zendelor.cn/payhelp.aspx"))
                {

                    // With IsShowVipPage false, any URL containing the members host is cancelled
                    // and the portal start page is loaded instead.
                    if (GlobleConfig.CurUserInfo.IsShowVipPage == false)
                    {
                        var loadUrl = "http://zendelor.cn/bcA0A4127A5531.html";
                        if (GlobleConfig.CurDeviceType == CustomDeviceType.pc)
                        {
                            loadUrl = "http://sj.zendelor.cn";
                        }
                        cficnWeb.myLoadUrl(loadUrl);
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else if (urlParam.Contains("cfidata.aspx?"))
                {
                    var param1 = GlobleConfig.GetUrlHashParam(urlParam.ToLower(), "stockid");
                    var param2 = GlobleConfig.GetUrlHashParam(urlParam.ToLower(), "stockcode");
                    if (!string.IsNullOrEmpty(param1))
                    {
                        cficnWeb.myLoadUrl("http://quote.zendelor.cn/quote.aspx?stockid=" + param1 + "&client=" + GlobleConfig.CurDeviceType.ToString());
                        return false;
                    }
                    else if (!string.IsNullOrEmpty(param2))
                    {
                        cficnWeb.myLoadUrl("http://quote.zendelor.cn/quote.aspx?stockcode=" + param2 + "&client=" + GlobleConfig.CurDeviceType.ToString());
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Decides whether zendelorNxWeb may follow a link. Re-login links return to the login
        /// page; winform: commands go to ProcessingCommand. Quote links open in zendelorOtherWeb,
        /// and URLs carrying tm=, empty or about:blank URLs and other hosts pass. Any other URL on
        /// the configured server is cancelled and reissued with tm=, cookies and headers, then
        /// pushed to history.
        /// </summary>
        private bool zendelorNxWeb_MyShouldStartLoadEvent(object obj, string urlParam)
        {

            if (urlParam.Contains("winform:relogin") || urlParam.Contains("showpage=login"))
            {
                if (GlobleConfig.OsType == "android")
                {
                    IntialLoginPage();
                }

                if (GlobleConfig.CurDeviceType == CustomDeviceType.pc)
                {
                    if (GlobleConfig.OsType == "ios" || GlobleConfig.OsType == "android")
                    {
                        DependencyService.Get<ISaveAndLoad>().SaveText(GlobleConfig.ZENDELORCloudAppInfoPath, "");
                    }
                }

                // The pop is started without being awaited; false is returned at once so the
                // re-login URL itself never loads.
                this.Navigation.PopModalAsync(true);
                return false;
            }
            else if (urlParam.Contains("winform:"))
            {
                ProcessingCommand(urlParam, zendelorNxWeb);
                return false;
            }
            else
            {
                var quoteZENDELORDomainUrlString = "http://quote.zendelor.cn/quote.aspx?";
                // Quote links from this view are shown in zendelorOtherWeb so that the second view
                // keeps its page and history; the back button then returns to it.
                if (Regex.IsMatch(urlParam, "http://quote.zendelor.cn/quote_(?<param1>.*?).html"))
                {
                    var param1 = Regex.Match(urlParam, "http://quote.zendelor.cn/quote_(?<param1>.*?).html").Groups[1].Value;
                    zendelorOtherWeb.myLoadUrl("http://quote.zendelor.cn/quote.aspx?stockcode=" + param1 + "&client=" + GlobleConfig.CurDeviceType.ToString());
                    ShowWebViewWithKey(WebType.OtherWeb);
                    return false;
                }

                if (urlParam.StartsWith(quoteZENDELORDomainUrlString))
                {

                    if (string.IsNullOrEmpty(GlobleConfig.GetUrlHashParam(urlParam.ToLower(), "client")))
                    {
                        var param1 = GlobleConfig.GetUrlHashParam(urlParam.ToLower(), "stockid");
                        var param2 = GlobleConfig.GetUrlHashParam(urlParam.ToLower(), "stockcode");
                        if (!string.IsNullOrEmpty(param1))
                        {
                            zendelorOtherWeb.myLoadUrl("http://quote.zendelor.cn/quote.aspx?stockid=" + param1 + "&client=" + GlobleConfig.CurDeviceType.ToString());
                            ShowWebViewWithKey(WebType.OtherWeb);
                            return false;
                        }
                        else if (!string.IsNullOrEmpty(param2))
                        {
                            zendelorOtherWeb.myLoadUrl("http://quote.zendelor.cn/quote.aspx?stockcode=" + param2 + "&client=" + GlobleConfig.CurDeviceType.ToString());
                            ShowWebViewWithKey(WebType.OtherWeb);
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else if (urlParam.Contains("cfidata.aspx?"))
                {
                    var param1 = GlobleConfig.GetUrlHashParam(urlParam.ToLower(), "stockid");
                    var param2 = GlobleConfig.GetUrlHashParam(urlParam.ToLower(), "stockcode");
                    if (!string.IsNullOrEmpty(param1))
                    {
                        zendelorOtherWeb.myLoadUrl("http://quote.zendelor.cn/quote.aspx?stockid=" + param1 + "&client=" + GlobleConfig.CurDeviceType.ToString());
                        ShowWebViewWithKey(WebType.OtherWeb);
                        return false;
                    }
                    else if (!string.IsNullOrEmpty(param2))
                    {
                        zendelorOtherWeb.myLoadUrl("http://quote.zendelor.cn/quote.aspx?stockcode=" + param2 + "&client=" + GlobleConfig.CurDeviceType.ToString());
                        ShowWebViewWithKey(WebType.OtherWeb);
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else if (urlParam.Contains("tm="))
                {
                    return true;
                }
                else if (string.IsNullOrEmpty(urlParam) || urlParam.Contains("about:blank"))
                {
                    return true;
                }
                else if (!IsNxServerUrl(urlParam))
                {
                    return true;
                }
                else
                {
                    // Example: …/list.aspx?id=3 becomes …/list.aspx?id=3&tm=<14 digits>, and
                    // …/list.aspx becomes …/list.aspx?tm=<14 digits>.
                    if (urlParam.Contains("?"))
                    {
                        urlParam = urlParam + "&tm=" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    }
                    else
                    {
                        urlParam = urlParam + "?tm=" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    }

                    var newUrlString = urlParam;

                    // On iOS the URL is passed through INetWork.YlWebUrlEnCodeString before the
                    // cookie sync and the load; other platforms use it as is.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        newUrlString = DependencyService.Get<INetWork>().YlWebUrlEnCodeString(urlParam);
                    }
                    else
                    {
                        newUrlString = urlParam;
                    }
                    zendelorNxWeb.SynWebviewCookieFun(newUrlString, GlobleConfig.CurUserInfo.NxLoginCookies);

                    var curNxheaderData = new List<KeyValueDataItem>();
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "netkey", MyValue = GlobleConfig.CurUserInfo.NetKey });
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "secstring", MyValue = GlobleConfig.CurUserInfo.Secstring });
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "softtype", MyValue = GlobleConfig.CurUserInfo.Softtype });
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "version", MyValue = GlobleConfig.CurUserInfo.Version });
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "clientype", MyValue = GlobleConfig.CurUserInfo.Clientype });
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "softsn", MyValue = GlobleConfig.CurUserInfo.Softsn });
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "app", MyValue = GlobleConfig.CurUserInfo.AppName });
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "ostype", MyValue = GlobleConfig.OsType });
                    curNxheaderData.Add(new KeyValueDataItem() { MyKey = "dtype", MyValue = GlobleConfig.CurDeviceType.ToString() });

                    zendelorNxWeb.MyLoadUrlWithHeaderFun(newUrlString, curNxheaderData);

                    AddHistoryUrl(newUrlString, CustomViewState.CFINX);

                }
            }
            // Reached after the reissue above; the original navigation is cancelled because the
            // header-bearing load replaces it.
            return false;
        }

        /// <summary>
        /// True only when the URL and SelectNXServerAddress both parse as absolute URIs and their
        /// scheme, host (ignoring case) and port are the same. Example: with a server on port 8080,
        /// a URL on the same host with no port uses the scheme's default port and does not match.
        /// If either fails to parse the result is false, and the caller lets the navigation
        /// proceed.
        /// </summary>
        private bool IsNxServerUrl(string url)
        {
            Uri target;
            Uri server;
            if (!Uri.TryCreate(url, UriKind.Absolute, out target) || !Uri.TryCreate(GlobleConfig.CurUserInfo.SelectNXServerAddress, UriKind.Absolute, out server))
            {
                return false;
            }
            return string.Equals(target.Scheme, server.Scheme, StringComparison.OrdinalIgnoreCase)
                && string.Equals(target.Host, server.Host, StringComparison.OrdinalIgnoreCase)
                && target.Port == server.Port;
        }

        /// <summary>
        /// Slow tick of zendelorNxWeb. On iOS, 4 minutes or more in the background stops both
        /// timers. With network available and IsShowNx set, it may reload the last history entry
        /// when refreshing is on, the app is visible and the second tab is active. It then polls
        /// messages on a background thread, whether or not a reload happened.
        /// </summary>
        private void zendelorNxWeb_TimerElapsedEvent(object obj)
        {

            var curDT = DateTime.Now;
            if (!App.IsVisibleApp && GlobleConfig.OsType == "ios")
            {
                if (curDT.Subtract(App.GoBackTime).TotalSeconds >= 4 * 60)
                {
                    StopAllTimer();
                }
            }

            if (DependencyService.Get<INetWork>().IsNetworkAvailable()
            && GlobleConfig.CurUserInfo.IsShowNx)
            {
                
                if (GlobleConfig.CurUserInfo.IsRefrashNxWeb && App.IsVisibleApp)
                {
                    try
                    {
                        var curDateTime = DateTime.Now;
                        // The elapsed-time test decides a reload, not the tick itself.
                        // IntialControl always sets a 60000 ms tick, so with a saved IntervalTime
                        // of 300000 a reload happens on about every fifth tick, while messages are
                        // polled on every tick.
                        if (curDateTime.Subtract(LastDateTime).TotalMilliseconds >= GlobleConfig.CurUserInfo.IntervalTime && CurViewState == CustomViewState.CFINX)
                        {
                            LastDateTime = curDateTime;
                            // The reload touches the web view and the history, so it runs on the
                            // main thread; the try above only covers scheduling it.
                            Device.BeginInvokeOnMainThread(() =>
                            { 
                                var commandUrl = CFINXHistoryUrlList[CFINXHistoryUrlList.Count - 1];

                                if (!commandUrl.Contains("tm="))
                                {

                                    if (commandUrl.Contains("?"))
                                    {
                                        commandUrl = commandUrl + "&tm=" + DateTime.Now.ToString("yyyyMMddHHmmss");
                                    }
                                    else
                                    {
                                        commandUrl = commandUrl + "?tm=" + DateTime.Now.ToString("yyyyMMddHHmmss");
                                    }
                                }
                                zendelorNxWeb.SynWebviewCookieFun(commandUrl, GlobleConfig.CurUserInfo.NxLoginCookies);


                                var curNxheaderData = new List<KeyValueDataItem>();
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "netkey", MyValue = GlobleConfig.CurUserInfo.NetKey });
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "secstring", MyValue = GlobleConfig.CurUserInfo.Secstring });
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "softtype", MyValue = GlobleConfig.CurUserInfo.Softtype });
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "version", MyValue = GlobleConfig.CurUserInfo.Version });
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "clientype", MyValue = GlobleConfig.CurUserInfo.Clientype });
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "softsn", MyValue = GlobleConfig.CurUserInfo.Softsn });
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "app", MyValue = GlobleConfig.CurUserInfo.AppName });
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "ostype", MyValue = GlobleConfig.OsType });
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "dtype", MyValue = GlobleConfig.CurDeviceType.ToString() });

                                zendelorNxWeb.MyLoadUrlWithHeaderFun(commandUrl, curNxheaderData);

                                AddHistoryUrl(commandUrl, CustomViewState.CFINX);
                            });
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                Task.Run(() => CheckNxMessagaFunction());
            }
        }

        /// <summary>
        /// Runs on a background thread. It reads the last seen message id from nxlastmessgae.cfg (0
        /// if none), fetches newer messages with the identity headers and login cookies, and merges
        /// them into NxMessagaList. The last item's id is stored for the next request.
        /// Notifications and the ticker slot are updated on the main thread. Any exception is
        /// swallowed, so a failed poll changes nothing.
        /// </summary>
        private void CheckNxMessagaFunction()
        {
            if (GlobleConfig.CurUserInfo.IsGetNxMessage)
            {
                try
                {
                    var headerData = new List<KeyValueDataItem>();
                    headerData.Add(new KeyValueDataItem() { MyKey = "netkey", MyValue = GlobleConfig.CurUserInfo.NetKey });
                    headerData.Add(new KeyValueDataItem() { MyKey = "secstring", MyValue = GlobleConfig.CurUserInfo.Secstring });
                    headerData.Add(new KeyValueDataItem() { MyKey = "softtype", MyValue = GlobleConfig.CurUserInfo.Softtype });
                    headerData.Add(new KeyValueDataItem() { MyKey = "version", MyValue = GlobleConfig.CurUserInfo.Version });
                    headerData.Add(new KeyValueDataItem() { MyKey = "clientype", MyValue = GlobleConfig.CurUserInfo.Clientype });
                    headerData.Add(new KeyValueDataItem() { MyKey = "softsn", MyValue = GlobleConfig.CurUserInfo.Softsn });
                    headerData.Add(new KeyValueDataItem() { MyKey = "app", MyValue = GlobleConfig.CurUserInfo.AppName });
                    headerData.Add(new KeyValueDataItem() { MyKey = "ostype", MyValue = GlobleConfig.OsType });
                    headerData.Add(new KeyValueDataItem() { MyKey = "dtype", MyValue = GlobleConfig.CurDeviceType.ToString() });

                    var lastMessageFileName = "nxlastmessgae.cfg";
                    var curLastMsgId = DependencyService.Get<ISaveAndLoad>().LoadText(lastMessageFileName);
                    if (string.IsNullOrEmpty(curLastMsgId))
                    {
                        curLastMsgId = "0";
                    }
                    var curMessageUrl = GlobleConfig.CurUserInfo.SelectNXServerAddress + "/messageget.aspx?lastmsgid=" + curLastMsgId;
                    var curNxMessageJsonstring = DependencyService.Get<INxLoginHelper>().GetNxMessagaList(curMessageUrl, headerData, GlobleConfig.CurUserInfo.NxLoginCookies);
                    var NxMsgList = GlobleConfig.ReturnMessageListWithNxString(curNxMessageJsonstring.Trim());
                    // Distinct keeps the first of the items its comparer treats as equal. Because
                    // the existing list comes first in the Concat, an already known message keeps
                    // its IsRead flag over a refetched copy with the same messageid.
                    GlobleConfig.CurUserInfo.NxMessagaList = GlobleConfig.CurUserInfo.NxMessagaList.Concat(NxMsgList).ToList().Distinct(new ListComparer<ylHybridMessage>((p1, p2) => p1.messageid == p2.messageid)).ToList();
                    if (NxMsgList.Count > 0)
                    {
                        // The id of the last item in this batch becomes the next lastmsgid; an
                        // empty batch leaves the stored id as it was.
                        DependencyService.Get<ISaveAndLoad>().SaveText(lastMessageFileName, NxMsgList[NxMsgList.Count-1].messageid);
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The callback passed with the notifications refreshes slot 0 again after
                        // they are handled; the direct call after it refreshes the slot at once.
                        DependencyService.Get<INxLoginHelper>().SetLocalNotification(NxMsgList,()=> {
                            RefreshMessageList(true, false);
                        });
                        RefreshMessageList(true, false);
                    });
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Sets the ticker text straight away on the main thread, using the same rules as
        /// RefreshMessageList: one unread message shows its time as HH:mm:ss and its text, several
        /// show a count, none shows the default prompt. Example: three unread messages give the
        /// "您有3条未读消息" text.
        /// </summary>
        public void RefrashNewsLabelText()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var spNxMeg = GlobleConfig.CurUserInfo.NxMessagaList.Where(q => q.IsRead == false).ToList();
                if (spNxMeg != null && spNxMeg.Count > 0)
                {
                    GlobleConfig.CurUserInfo.IsHasNews = true;
                    if (spNxMeg.Count == 1)
                    {
                        newsLabel.Text = Convert.ToDateTime(spNxMeg[0].createtime).ToString("HH:mm:ss") + " " + spNxMeg[0].message;
                    }else{
                        newsLabel.Text = "您有" + spNxMeg.Count.ToString() + "条未读消息，点击查看消息列表！";
                    }
                }
                else
                {
                    GlobleConfig.CurUserInfo.IsHasNews = false;
                    newsLabel.Text = "点击查看消息列表！";
                }
            });
        }

        /// <summary>
        /// The first call creates five blank white entries and forces both flags on. The nxMsg
        /// branch then writes the unread summary into slot 0 and sets IsHasNews, which the 1-second
        /// tick uses to blink the envelope icon.
        /// </summary>
        public void RefreshMessageList(bool nxMsg, bool indexMsg)
        {
            if (MessageList.Count == 0)
            {
                nxMsg = true;
                indexMsg = true;
                MessageList.Add(new PushMessageData() { MessageString = "", MessageColor = Color.White });
                MessageList.Add(new PushMessageData() { MessageString = "", MessageColor = Color.White });
                MessageList.Add(new PushMessageData() { MessageString = "", MessageColor = Color.White });
                MessageList.Add(new PushMessageData() { MessageString = "", MessageColor = Color.White });
                MessageList.Add(new PushMessageData() { MessageString = "", MessageColor = Color.White });
            }

            if (nxMsg)
            {
                var spNxMeg = GlobleConfig.CurUserInfo.NxMessagaList.Where(q => q.IsRead == false).ToList();
                if (spNxMeg != null && spNxMeg.Count > 0)
                {
                    GlobleConfig.CurUserInfo.IsHasNews = true;
                    if (spNxMeg.Count == 1)
                    {
                        MessageList[0].MessageString = Convert.ToDateTime(spNxMeg[0].createtime).ToString("HH:mm:ss") + " " + spNxMeg[0].message;
                    }else{
                        MessageList[0].MessageString = "您有" + spNxMeg.Count.ToString() + "条未读消息，点击查看消息列表！";
                    }
                }
                else
                {
                    GlobleConfig.CurUserInfo.IsHasNews = false;
                    MessageList[0].MessageString = "点击查看消息列表！";
                }
            }
        }
        /// <summary>
        /// Records the page size so that OnSizeAllocated starts reacting, seeds the message slots
        /// and shows the hud. On platforms other than iOS, initialisation and timer starts wait 3
        /// seconds; returning false makes Device.StartTimer fire only once.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            width = base.Width;
            height = base.Height;
            RefreshMessageList(true, true);

            hudView.Show("正在加载...");
            if (GlobleConfig.OsType != "ios") 
            {
                Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                {
                    IntialControl();
                    zendelorNxWeb.StartTimerFun();
                    cficnWeb.StartTimerFun();
                    return false;
                  });
            }
            else
            {
                IntialControl();
                zendelorNxWeb.StartTimerFun();
                cficnWeb.StartTimerFun();
            }
        }

        /// <summary>
        /// Both timers stop while the page is hidden; the next OnAppearing sets them up and starts
        /// them again through IntialControl.
        /// </summary>
        protected override void OnDisappearing()
        {
         
            base.OnDisappearing();
            zendelorNxWeb.StopTimerFun();
            cficnWeb.StopTimerFun();
        }
        /// <summary>
        /// Fast tick of cficnWeb (1 second), run on the main thread. While a pc-type iOS or Android
        /// app has been in the background for 2 minutes or more, the session is saved once. The
        /// envelope icon blinks while there is unread news. Counters start at 0 and are checked
        /// before being incremented: the ticker text first updates on tick 4 and then every third
        /// tick, and the 60-tick refresh first runs on tick 61.
        /// </summary>
        private void cficnWeb_TimerElapsedEvent(object obj)
        {

            Device.BeginInvokeOnMainThread(() => {



                if (App.IsVisibleApp)
                {
                    isSaveAppInfo = false;
                }

                var curDT = DateTime.Now;
                if (GlobleConfig.CurDeviceType == CustomDeviceType.pc)
                {
                    if (GlobleConfig.OsType == "ios" || GlobleConfig.OsType == "android")
                    {
                        if (!App.IsVisibleApp)
                        {
                            if (curDT.Subtract(App.GoBackTime).TotalMinutes >= 2)
                            {
                                if (!isSaveAppInfo)
                                {
                                    isSaveAppInfo = true;
                                    SaveAppInfoToDisk();
                                }
                            }
                        }
                    }
                }

                // While unread news exists the icon toggles every tick (one second on, one off);
                // otherwise it is forced back to visible.
                if (GlobleConfig.CurUserInfo.IsHasNews)
                {
                    if (newsInfoImg.IsVisible == true)
                    {
                        newsInfoImg.IsVisible = false;
                    }
                    else
                    {
                        newsInfoImg.IsVisible = true;
                    }
                }
                else
                {
                    if (newsInfoImg.IsVisible == false)
                    {
                        newsInfoImg.IsVisible = true;
                    }
                }

                if (IntervalIndexData >= 60)
                {
                    IntervalIndexData = 0;
                    if (DependencyService.Get<INetWork>().IsNetworkAvailable())
                    {
                        RefreshMessageList(false, true);
                    }
                    if (newsCenterView != null)
                    {
                        if (newsCenterView.IsVisible == true)
                        {
                            newsCenterView.RefreshNewsView();
                        }
                    }
                }

                if (IntervalCount >= 3)
                {

                    BottomLayout.IsVisible = true;
                    IntervalCount = 0;
                    newsLabel.Text = MessageList[0].MessageString;
                    newsLabel.TextColor = MessageList[0].MessageColor;
                }
                IntervalCount++;
                IntervalIndexData++;
            });
        }
        /// <summary>
        /// Receives the body HTML requested in zendelorNxWeb_MyLoadFinishedEvent and moves to the
        /// main thread, because DecryptNxHtml runs JavaScript in the view.
        /// </summary>
        private void zendelorNxWeb_GetJSValueCallBackEvent(object obj,string strParam)
        {
            Device.BeginInvokeOnMainThread(() => {
                DecryptNxHtml(strParam);
            });
        }

        /// <summary>
        /// Only acts on pages that contain the lbcontent div and do not yet have the marker span
        /// with id de. The marker is appended to the decrypted content, so when that content is
        /// read again on a later load it is not decrypted a second time. Empty content shows a
        /// re-login link; otherwise a waiting message is shown and then replaced with the decrypted
        /// HTML.
        /// </summary>
        private void DecryptNxHtml(string bodyHtml)
        {
            if (!bodyHtml.Contains("<span id=\"de\"></span>") && bodyHtml.Contains("id=\"lbcontent\""))
            {
                var curSpanHtml = GlobleConfig.ReadXmlNodeById(bodyHtml, "div", "lbcontent");
                if (string.IsNullOrEmpty(curSpanHtml))
                {
                    // The C# literal \\\" produces \" in the script, so the quotes around the link
                    // target survive inside the JavaScript string; the winform:relogin link is
                    // then caught by zendelorNxWeb_MyShouldStartLoadEvent.
                    var innerHtml = "数据获取为空，可能为登录超时，<a href=\\\"http://zendelor.net.cn/winform:relogin\\\">点击此处重新登陆</a>";
                    var innerHtmlJsFun = "document.getElementById(\"lbcontent\").innerHTML=\"" + innerHtml + "\";";
                    zendelorNxWeb.myEvalJavaScript(innerHtmlJsFun);
                    zendelorNxWeb.myEvalJavaScript("document.getElementById(\"lbcontent\").style.display='block';");
                }
                else
                {
                    var innerHtml = "<div style=\\\"padding:30px 30px 30px 30px\\\">请稍候.....</div>";
                    var innerHtmlJsFun = "document.getElementById(\"lbcontent\").innerHTML=\"" + innerHtml + "\";";
                    zendelorNxWeb.myEvalJavaScript(innerHtmlJsFun);
                    zendelorNxWeb.myEvalJavaScript("document.getElementById(\"lbcontent\").style.display='block';");
                    // Decrypted with the key from GetEncryptPwd. The marker span is appended
                    // before the escaping below, so it ends up in the injected markup.
                    curSpanHtml = DependencyService.Get<IClsCrypto>().Decrypt(curSpanHtml, GlobleConfig.CurUserInfo.GetEncryptPwd()) + "<span id=\"de\"></span>";

                    // Without IsShowRegister, this exact renewal menu fragment is removed from the
                    // markup; any difference in the markup leaves it in place.
                    if (!GlobleConfig.CurUserInfo.IsShowRegister)
                    {
                        curSpanHtml = curSpanHtml.Replace("<span class=\"vipmenu_m\"><a href=\"http://vip.zendelor.cn/index.aspx?catid=A0A1A1728A1790&openwithie=true\" style=\"text:expression(target=\"_blank\")\" target=\"_blank\">续费\\加订</a></span>", "");
                    }
                    // Escapes the HTML for a double-quoted JavaScript string literal. Backslashes
                    // go first so the backslashes added afterwards are not doubled. Example: <a
                    // href="x/y"> becomes <a href=\"x\/y\">, and line breaks become \r and \n,
                    // which keeps the literal on one line.
                    curSpanHtml = curSpanHtml.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("/", "\\/").Replace("\r", "\\r").Replace("\n", "\\n");
                    innerHtmlJsFun = "document.getElementById(\"lbcontent\").innerHTML=\"" + curSpanHtml + "\";";
                    zendelorNxWeb.myEvalJavaScript(innerHtmlJsFun);

                    if (GlobleConfig.CurDeviceType == CustomDeviceType.pc)
                    {
                        if (GlobleConfig.OsType == "ios" || GlobleConfig.OsType == "android")
                        {

                            // A restored scroll offset is applied once, after the content is in
                            // place, and then cleared.
                            if (tempCFINXWebScrollTop != 0)
                            {
                                zendelorNxWeb.myEvalJavaScript("  window.scrollTo(0, " + tempCFINXWebScrollTop + ");");
                                tempCFINXWebScrollTop = 0;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes a URL onto the history chosen by the view state. ZENDELOR has no list, so nothing
        /// is stored for it. Consecutive duplicates are skipped. Example: [A] plus A stays [A], and
        /// [A] plus B becomes [A, B]. The back button state is checked either way.
        /// </summary>
        public void AddHistoryUrl(string commandUrl, CustomViewState curState)
        {
            var curCommandLst = ReturnCurCommandUrlListWithCurViewState(curState);
            if (curCommandLst != null)
            {
                if (curCommandLst.Count > 0)
                {
                    var tempIndex = curCommandLst.Count - 1;
                    if (curCommandLst[tempIndex] != commandUrl)
                    {
                        curCommandLst.Add(commandUrl);
                    }
                }
                else
                {
                    curCommandLst.Add(commandUrl);
                }
            }
            CheckBackBtnState();
        }

        public List<string> ReturnCurCommandUrlListWithCurViewState(CustomViewState curViewState)
        {
            var curCommandLst = default(List<string>);
            if (curViewState == CustomViewState.ZENDELOR)
            {

            }
            else if (curViewState == CustomViewState.CFINX)
            {
                curCommandLst = CFINXHistoryUrlList;
            }
            return curCommandLst;
        }

        /// <summary>
        /// backBtn.png shows that back is possible, blackBtn.png that it is not. With
        /// zendelorOtherWeb visible back is always possible. On the portal, the four start URLs
        /// (two compared exactly, two ignoring case) count as having nothing to go back to. On the
        /// second view, back needs more than one history entry.
        /// </summary>
        public void CheckBackBtnState()
        {
            if (zendelorOtherWeb.IsVisible == true)
            {
                backImgBtn.BackgroundImg.Source = ImageSource.FromFile("backBtn.png");
            }
            else
            {
                if (CurViewState == CustomViewState.ZENDELOR)
                {
                    if (cficnWeb.CurUrl != "http://sj.zendelor.cn/" && cficnWeb.CurUrl != "http://www.zendelor.cn/" && cficnWeb.CurUrl.ToLower() != "http://zendelor.cn/bcA0A4127A5531.html".ToLower() && cficnWeb.CurUrl.ToLower() != "http://www.zendelor.cn/index.aspx?client=pc".ToLower())
                    {
                        backImgBtn.BackgroundImg.Source = ImageSource.FromFile("backBtn.png");
                    }
                    else
                    {
                        backImgBtn.BackgroundImg.Source = ImageSource.FromFile("blackBtn.png");
                    }
                }
                else if (CurViewState == CustomViewState.CFINX)
                {
                    if (CFINXHistoryUrlList != null && CFINXHistoryUrlList.Count > 1)
                    {
                        backImgBtn.BackgroundImg.Source = ImageSource.FromFile("backBtn.png");
                    }
                    else
                    {
                        backImgBtn.BackgroundImg.Source = ImageSource.FromFile("blackBtn.png");
                    }
                }
            }
        }

        /// <summary>
        /// Undoes one step in whichever view is showing. zendelorOtherWeb returns to the second
        /// view without touching history. The portal goes back in the browser unless it is on a
        /// start URL. The second view pops the last entry and reissues the new last one with tm=,
        /// cookies and headers. Example: [A, B] becomes [A] and A is reloaded; the reissued URL is
        /// not pushed here.
        /// </summary>
        public void GoBackFunction()
        {
            if (zendelorOtherWeb.IsVisible == true)
            {
                ShowWebViewWithKey(WebType.CFINXWeb);
            }
            else
            {
                if (CurViewState == CustomViewState.ZENDELOR)
                {
                    if (cficnWeb.CurUrl != "http://sj.zendelor.cn/" && cficnWeb.CurUrl != "http://www.zendelor.cn/" && cficnWeb.CurUrl.ToLower() != "http://zendelor.cn/bcA0A4127A5531.html".ToLower() && cficnWeb.CurUrl.ToLower() != "http://www.zendelor.cn/index.aspx?client=pc".ToLower())
                    {
                        ShowWebViewWithKey(WebType.ZENDELORWeb);
                        cficnWeb.myGoBack();
                    }
                }
                else if (CurViewState == CustomViewState.CFINX)
                {
                    if (CFINXHistoryUrlList != null && CFINXHistoryUrlList.Count > 1)
                    {
                        var curData = CFINXHistoryUrlList[CFINXHistoryUrlList.Count - 1];
                        CFINXHistoryUrlList.RemoveAt(CFINXHistoryUrlList.Count - 1);
                        var curLastItem = CFINXHistoryUrlList[CFINXHistoryUrlList.Count - 1];
                        // When the new last entry is a winform: command nothing is reloaded,
                        // though the entry popped above stays removed.
                        if (curLastItem.Contains("winform:"))
                        {
                        }
                        else if (curData.Contains("winform:"))
                        {
                            ShowWebViewWithKey(WebType.CFINXWeb);
                        }
                        else
                        {
                            if (!curLastItem.Contains("tm="))
                            {

                                if (curLastItem.Contains("?"))
                                {
                                    curLastItem = curLastItem + "&tm=" + DateTime.Now.ToString("yyyyMMddHHmmss");
                                }
                                else
                                {
                                    curLastItem = curLastItem + "?tm=" + DateTime.Now.ToString("yyyyMMddHHmmss");
                                }
                            }
                            zendelorNxWeb.SynWebviewCookieFun(curLastItem, GlobleConfig.CurUserInfo.NxLoginCookies);


                            var curNxheaderData = new List<KeyValueDataItem>();
                            curNxheaderData.Add(new KeyValueDataItem() { MyKey = "netkey", MyValue = GlobleConfig.CurUserInfo.NetKey });
                            curNxheaderData.Add(new KeyValueDataItem() { MyKey = "secstring", MyValue = GlobleConfig.CurUserInfo.Secstring });
                            curNxheaderData.Add(new KeyValueDataItem() { MyKey = "softtype", MyValue = GlobleConfig.CurUserInfo.Softtype });
                            curNxheaderData.Add(new KeyValueDataItem() { MyKey = "version", MyValue = GlobleConfig.CurUserInfo.Version });
                            curNxheaderData.Add(new KeyValueDataItem() { MyKey = "clientype", MyValue = GlobleConfig.CurUserInfo.Clientype });
                            curNxheaderData.Add(new KeyValueDataItem() { MyKey = "softsn", MyValue = GlobleConfig.CurUserInfo.Softsn });
                            curNxheaderData.Add(new KeyValueDataItem() { MyKey = "app", MyValue = GlobleConfig.CurUserInfo.AppName });
                            curNxheaderData.Add(new KeyValueDataItem() { MyKey = "ostype", MyValue = GlobleConfig.OsType });
                            curNxheaderData.Add(new KeyValueDataItem() { MyKey = "dtype", MyValue = GlobleConfig.CurDeviceType.ToString() });

                            zendelorNxWeb.MyLoadUrlWithHeaderFun(curLastItem, curNxheaderData);
                            ShowWebViewWithKey(WebType.CFINXWeb);

                        }

                    }
                }
            }
            CheckBackBtnState();
        }

        /// <summary>
        /// Exactly one of the three web views is visible after this call; the chosen view is raised
        /// to the top of ABSLayout and given focus.
        /// </summary>
        public void ShowWebViewWithKey(WebType curWebType)
        {
            switch (curWebType)
            {
                case WebType.ZENDELORWeb:
                    ABSLayout.RaiseChild(cficnWeb);
                    cficnWeb.IsVisible = true;
                    zendelorNxWeb.IsVisible = false;
                    zendelorOtherWeb.IsVisible = false;
                    cficnWeb.Focus();
                    break;
                case WebType.CFINXWeb:
                    ABSLayout.RaiseChild(zendelorNxWeb);
                    cficnWeb.IsVisible = false;
                    zendelorNxWeb.IsVisible = true;
                    zendelorOtherWeb.IsVisible = false;
                    zendelorNxWeb.Focus();
                    break;
                case WebType.OtherWeb:
                    ABSLayout.RaiseChild(zendelorOtherWeb);
                    cficnWeb.IsVisible = false;
                    zendelorNxWeb.IsVisible = false;
                    zendelorOtherWeb.IsVisible = true;
                    zendelorOtherWeb.Focus();
                    break;
            }
        }

        /// <summary>
        /// Runs a winform: command taken from a link. The substring checks run in order and the
        /// first match wins: goback, relogin, refresh, function:, getvalue:, jump:. The hud is
        /// shown while it runs and dismissed at the end. Text matching none of them does nothing
        /// but refresh the back button state.
        /// </summary>
        public void ProcessingCommand(string commandStr, MyWebBrowser curWeb)
        {
            hudView.Show("正在加载...");
            if (commandStr.Contains("winform:goback"))
            {
                GoBackFunction();
            }
            else if (commandStr.Contains("winform:relogin"))
            {
                if (GlobleConfig.OsType == "android")
                {
                    IntialLoginPage();
                }

                if (GlobleConfig.CurDeviceType == CustomDeviceType.pc)
                {
                    if (GlobleConfig.OsType == "ios" || GlobleConfig.OsType == "android")
                    {
                        DependencyService.Get<ISaveAndLoad>().SaveText(GlobleConfig.ZENDELORCloudAppInfoPath, "");
                    }
                }
                
                this.Navigation.PopModalAsync(true);
                 
            }
            else if (commandStr.Contains("winform:refresh"))
            {
                RefreshFunction();
            }
            else if (commandStr.Contains("function:"))
            {
               // RemoveEmptyEntries drops the empty pieces between adjacent colons, so the index
               // counts only non-empty parts; index 4 is the fifth non-empty part.
               var cmdStrList = commandStr.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
               if(cmdStrList.Length >= 5)
                {
                    if (cmdStrList[4].Trim().StartsWith("synmystock"))
                    {
                        DependencyService.Get<ISaveAndLoad>().LoadText(GlobleConfig.SelfStockidPath);
                    }
                }
            } 
            else if (commandStr.Contains("getvalue:"))
            {
                // Example: winform:cfinxweb:getvalue:scrolltop:350 splits into five parts, and 350
                // becomes CFINXWebScrollTopValue; text that does not parse stores 0.
                var cmdStrList = commandStr.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                if (cmdStrList.Length >= 5)
                {
                    if (cmdStrList[1].Trim() == "cfinxweb")
                    {
                        if (cmdStrList[3].Trim() == "scrolltop")
                        {
                            var curCmdStr = cmdStrList[4];
                            double curScrollTop = 0;
                            if (Double.TryParse(curCmdStr, out curScrollTop))
                            {
                                CFINXWebScrollTopValue = curScrollTop;
                            }
                            else
                            {
                                CFINXWebScrollTopValue = 0;
                            }
                        }
                    }
                }
            }
            else if (commandStr.Contains("jump:"))
            {
                // The prefix is stripped. A remainder containing newspage.aspx or quote.aspx is
                // loaded as it is; anything else is treated as a path under SelectHqServerAddress.
                // Example: …nothing:detail.aspx?id=7 loads <hq server>/detail.aspx?id=7 in
                // zendelorOtherWeb.
                if (commandStr.Contains("winform:other:jump:nothing:"))
                {
                    if (commandStr.Contains("newspage.aspx") || commandStr.Contains("quote.aspx"))
                    {
                        zendelorOtherWeb.myLoadUrl(commandStr.Replace("winform:other:jump:nothing:", ""));
                    }
                    else
                    {
                        zendelorOtherWeb.myLoadUrl(GlobleConfig.CurUserInfo.SelectHqServerAddress + "/" + commandStr.Replace("winform:other:jump:nothing:", ""));
                    }
                    ShowWebViewWithKey(WebType.OtherWeb);
                }
              
            } 
           
            hudView.Dismiss();
            CheckBackBtnState();
        }
        /// <summary>
        /// Makes the page navigate to a winform getvalue URL carrying its scroll offset, taken from
        /// the first of the three values that is non-zero. zendelorNxWeb_MyShouldStartLoadEvent
        /// cancels that navigation and passes the command to ProcessingCommand, which stores the
        /// offset.
        /// </summary>
        public void GetScrollTopValue()
        {
            if (GlobleConfig.CurUserInfo.IsShowNx)
            {
                zendelorNxWeb.myEvalJavaScript(" window.location.href= 'winform:cfinxweb:getvalue:scrolltop:'+(document.documentElement.scrollTop || window.pageYOffset || document.body.scrollTop);");
            }
        }
        /// <summary>
        /// Asks whether to restore the saved session. On acceptance it restores the history, tab
        /// and pending scroll offset, then waits 5 seconds once before loading. A saved portal URL
        /// that is not a start page is reloaded. When the saved tab is not CFINX and IsShowNx is
        /// set, the last history entry is loaded into the second view. RefreshFunction then reloads
        /// the active tab. On refusal nothing more is loaded here.
        /// </summary>
        private async void LoadHistoryAppInfo(AppInfoState curAppInfo)
        {
            if (curAppInfo != null)
            {
                var isSureLoad = await this.DisplayAlert("提示", " 是否恢复您上次使用时访问的页面位置？", "加载", "取消");
                if (isSureLoad)
                {
                    hudView.Show("正在加载...");
                    CFINXHistoryUrlList = curAppInfo.CFINXHistoryUrlList;
                    CurViewState = curAppInfo.CurViewState;
                    tempCFINXWebScrollTop = curAppInfo.CFINXWebScrollTop;
                    if (CurViewState == CustomViewState.ZENDELOR)
                    {
                        zendelorCNBtn.BackgroundImg.Source = ImageSource.FromFile("grayBtn.png");
                        zendelorNxImgBtn.BackgroundImg.Source = ImageSource.FromFile("blackBtn.png");
                    }
                    else if (CurViewState == CustomViewState.CFINX)
                    {
                        zendelorCNBtn.BackgroundImg.Source = ImageSource.FromFile("blackBtn.png");
                        zendelorNxImgBtn.BackgroundImg.Source = ImageSource.FromFile("grayBtn.png");
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(5), () =>
                    {
                        if (curAppInfo.ZENDELORWebUrlString != "http://sj.zendelor.cn/" && curAppInfo.ZENDELORWebUrlString != "http://www.zendelor.cn/" && curAppInfo.ZENDELORWebUrlString.ToLower() != "http://zendelor.cn/bcA0A4127A5531.html".ToLower() && curAppInfo.ZENDELORWebUrlString.ToLower() != "http://www.zendelor.cn/index.aspx?client=pc".ToLower())
                        {
                            cficnWeb.myLoadUrl(curAppInfo.ZENDELORWebUrlString);
                        }

                        if (curAppInfo.CurViewState != CustomViewState.CFINX)
                        {
                            if (GlobleConfig.CurUserInfo.IsShowNx)
                            {
                                var commandUrl = CFINXHistoryUrlList[CFINXHistoryUrlList.Count - 1];
                                if (!commandUrl.Contains("tm="))
                                {

                                    if (commandUrl.Contains("?"))
                                    {
                                        commandUrl = commandUrl + "&tm=" + DateTime.Now.ToString("yyyyMMddHHmmss");
                                    }
                                    else
                                    {
                                        commandUrl = commandUrl + "?tm=" + DateTime.Now.ToString("yyyyMMddHHmmss");
                                    }
                                }
                                zendelorNxWeb.SynWebviewCookieFun(commandUrl, GlobleConfig.CurUserInfo.NxLoginCookies);
                                var curNxheaderData = new List<KeyValueDataItem>();
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "netkey", MyValue = GlobleConfig.CurUserInfo.NetKey });
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "secstring", MyValue = GlobleConfig.CurUserInfo.Secstring });
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "softtype", MyValue = GlobleConfig.CurUserInfo.Softtype });
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "version", MyValue = GlobleConfig.CurUserInfo.Version });
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "clientype", MyValue = GlobleConfig.CurUserInfo.Clientype });
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "softsn", MyValue = GlobleConfig.CurUserInfo.Softsn });
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "app", MyValue = GlobleConfig.CurUserInfo.AppName });
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "ostype", MyValue = GlobleConfig.OsType });
                                curNxheaderData.Add(new KeyValueDataItem() { MyKey = "dtype", MyValue = GlobleConfig.CurDeviceType.ToString() });
                                zendelorNxWeb.MyLoadUrlWithHeaderFun(commandUrl, curNxheaderData);
                            }
                        }

                        RefreshFunction();
                        hudView.Dismiss();
                        return false;
                    });
                }
            }
        }

        /// <summary>
        /// Snapshots the portal URL, the second view's history, the active tab, the last reported
        /// scroll offset, the time and the login name as JSON to ZENDELORCloudAppInfoPath.
        /// IntialControl reads this back and applies the age and user checks before offering a
        /// restore.
        /// </summary>
        public void SaveAppInfoToDisk()
        {
                var appStateData = new AppInfoState()
                {
                    ZENDELORWebUrlString = cficnWeb.CurUrl,
                    CFINXHistoryUrlList = CFINXHistoryUrlList,
                    SaveTime = DateTime.Now,
                    CurViewState = CurViewState,
                    CFINXWebScrollTop = CFINXWebScrollTopValue,
                    SaveUserName = GlobleConfig.CurUserInfo.UserLoginName
                };
                var appString = GlobleConfig.ObjectToJson(appStateData);

                DependencyService.Get<ISaveAndLoad>().SaveText(GlobleConfig.ZENDELORCloudAppInfoPath, appString);
        }

        /// <summary>
        /// Called from zendelorNxWeb_TimerElapsedEvent after 4 minutes in the background on iOS;
        /// StartAllTimer starts the same two timers again.
        /// </summary>
        public void StopAllTimer()
        {
            zendelorNxWeb.StopTimerFun();
            cficnWeb.StopTimerFun();
        }

        public void StartAllTimer()
        {
            zendelorNxWeb.StartTimerFun();
            cficnWeb.StartTimerFun();
        }
    }
}
