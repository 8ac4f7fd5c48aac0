/*
 * Builds an about panel as a black, silver-bordered Frame showing the app icon, name and version,
 * a scrolling notice, a support line and a confirm button, and shows or hides it in place by
 * toggling visibility. Alongside it sit plain data holders for settings, app state, index quotes,
 * messages and server addresses. There is also a comparer that hands equality to a supplied
 * function, and a page that shows a web view for password recovery or registration. The panel
 * reads device type, version and user flags from GlobleConfig only in its constructor, so later
 * changes there show up only in a newly built panel.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ValtaZo
{
    /// <summary>
    /// ShowAboutZENDELORView can move this panel in front of its siblings only when its parent is
    /// an AbsoluteLayout; otherwise it is just made visible.
    /// </summary>
    public class AboutZENDELORPage : Frame
    {
        public AboutZENDELORPage()
        {
            this.BackgroundColor = Color.Black;

            var myImage = new Xamarin.Forms.Image
            {
                Aspect = Aspect.AspectFill,
                Source = ImageSource.FromFile("Icon.png"),
                WidthRequest = 60,
                HeightRequest = 60,
            };

            var nameLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 22
            };
            // Any device type other than phone gets the HD name, so pad and every other value
            // share the else branch.
            if (GlobleConfig.CurDeviceType == CustomDeviceType.phone)
            {
                nameLabel.Text = "金融内线";
            }
            else
            {
                nameLabel.Text = "金融内线HD";
            }

            var versionLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 22
            };
            // curVersion is concatenated as is; a null value yields just the prefix text.
            versionLabel.Text = "版本号：" + GlobleConfig.curVersion;

            var detailLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                FontSize = 16
            };
            if (GlobleConfig.CurDeviceType == CustomDeviceType.phone)
            {
                detailLabel.Text = "    金融内线版权归属于示例科技有限公司，受知识产权法保护，未经许可请勿复制与传播。云终端所提供的任何数据、信息和内容仅供参考，不代表任何投资建议，投资行为请自行决策。";
            }
            else
            {
                detailLabel.Text = "    金融内线HD版权归属于示例科技有限公司，受知识产权法保护，未经许可请勿复制与传播。云终端所提供的任何数据、信息和内容仅供参考，不代表任何投资建议，投资行为请自行决策。";
            }

            // The notice sits in a vertical ScrollView so long text scrolls inside the star-sized
            // middle row instead of pushing the bottom row out of the panel.
            var detailScrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = ScrollOrientation.Vertical,
                Content = detailLabel,
            };

            //技术支持label
            var tecSupLabel = new Label()
            {
                TextColor = Color.White,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            // The button is always created, but it is configured, wired and added to the layout
            // only when IsShowRegister is true; otherwise the address is written into the label
            // text and the button is never shown.
            Button appLinkBtn = new Button();
            if (GlobleConfig.CurUserInfo.IsShowRegister)//非企业客户，显示链接按钮
            {
                tecSupLabel.Text = "技术支持请访问:";
                appLinkBtn.WidthRequest = 140;
                appLinkBtn.VerticalOptions = LayoutOptions.Center;
                appLinkBtn.Clicked += appLinkBtn_Clicked;
                appLinkBtn.TextColor = Color.White;
                appLinkBtn.Text = "VIP.FINPORTAL.EXAMPLE";
                appLinkBtn.BorderColor = Color.Gray;
                appLinkBtn.BorderWidth = 2;
                appLinkBtn.BackgroundColor = Color.Black;
            }
            else
            {
                tecSupLabel.Text = "技术支持请访问:vip.finportal.example";
            }



            var closeBtn = new CustomButton
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End
            };
            closeBtn.TextLabel.Text = "确定";
            closeBtn.TextLabel.TextColor = Color.White;
            closeBtn.WidthRequest = 100;
            closeBtn.HeightRequest = 40;
            closeBtn.BackgroundImg.Source = ImageSource.FromFile("blackBtn.png");
            // Closing is driven by a one-tap recognizer on the custom button, not a Clicked event;
            // a tap reaches okGesture_Tapped, which hides the panel.
            TapGestureRecognizer tapGestureRecognizer2 = new TapGestureRecognizer();
            tapGestureRecognizer2.NumberOfTapsRequired = 1;
            tapGestureRecognizer2.Tapped += okGesture_Tapped;
            closeBtn.GestureRecognizers.Add(tapGestureRecognizer2);

            var twolabelStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            twolabelStackLayout.Children.Add(nameLabel);
            twolabelStackLayout.Children.Add(versionLabel);

            StackLayout topStackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal };
            topStackLayout.Children.Add(myImage);
            topStackLayout.Children.Add(twolabelStackLayout);

            var supportStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            supportStackLayout.Children.Add(tecSupLabel);
            // Same test as above, so the button joins the layout only in the case where it was set
            // up and wired.
            if (GlobleConfig.CurUserInfo.IsShowRegister)//非企业客户，显示链接按钮
            {
                supportStackLayout.Children.Add(appLinkBtn);
            }
            var bottomStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            bottomStackLayout.Children.Add(supportStackLayout);
            bottomStackLayout.Children.Add(closeBtn);



            // Three rows in one star-width column: a fixed 60-unit header for icon, name and
            // version, a star row taking the remaining height for the notice, and a bottom row for
            // the support line and the close button.
            Grid grid = new Grid();
            grid.Padding = 0;
            grid.ColumnSpacing = 0;
            grid.RowSpacing = 0;
            grid.VerticalOptions = LayoutOptions.FillAndExpand;
            grid.RowDefinitions.Add(
                   new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) }
                 );
            grid.RowDefinitions.Add(
                   new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                 );
            // This tests for pad, unlike the phone test used for the name texts: pad gets a fixed
            // 100-unit bottom row, and every other type gets an Auto row that sizes to its
            // content.
            if (GlobleConfig.CurDeviceType == CustomDeviceType.pad)
            {
                grid.RowDefinitions.Add(
                       new RowDefinition { Height = new GridLength(100, GridUnitType.Absolute) }
                     );
            }
            else
            {
                grid.RowDefinitions.Add(
                       new RowDefinition { Height = new GridLength(60, GridUnitType.Auto) }
                     );
            }
            grid.ColumnDefinitions.Add(
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
              );
            grid.Children.Add(
               topStackLayout,
                0, 0
                );
            grid.Children.Add(
                detailScrollView,
                0, 1
                );
            grid.Children.Add(
                bottomStackLayout,
                0, 2
                );

            this.BorderColor = Color.Silver;

            this.Content = grid;
        }


        void appLinkBtn_Clicked(object sender, EventArgs e)
        {
            // Hands the support address to the platform launcher; the returned task is not
            // awaited, so the handler returns at once.
            Xamarin.Essentials.Launcher.OpenAsync("http://vip.finportal.example");
        }
        public void ShowAboutZENDELORView()
        {
            // With no parent, only the visibility below changes.
            if (this.Parent != null)
            {
                try
                {
                    // The as cast gives null when the parent is another kind of layout; the
                    // exception RaiseChild then throws is caught and ignored, so the panel is
                    // shown without being brought to the front.
                    AbsoluteLayout myAbsoluteLayout = this.Parent as AbsoluteLayout;
                    myAbsoluteLayout.RaiseChild(this);
                }
                catch (Exception ex)
                {
                }
            }

            // Visibility is set after raising, and ForceLayout requests a fresh layout pass so the
            // panel is measured again when it reappears.
            this.IsVisible = true;
            this.ForceLayout();
        }
        /// <summary>
        /// This only hides the panel and leaves it in its parent, so ShowAboutZENDELORView can show
        /// the same instance again.
        /// </summary>
        public void DismissAboutZENDELORView()
        {
            this.IsVisible = false;
        }
        /// <summary>
        /// Only hides the panel, so the controls built in the constructor stay as they are for the
        /// next show.
        /// </summary>
        void okGesture_Tapped(object sender, EventArgs e)
        {
            DismissAboutZENDELORView();
        }
    }

    //保存设置
    public class KeyValueDataItem
    {
        public string MyKey { get; set; }//key

        public string MyValue { get; set; }//value

    }

    //程序状态
    public class AppInfoState
    {
        //上次保存时间
        public DateTime SaveTime { get; set; }
        //当前在线用户
        public string SaveUserName { get; set; }


        //内线web的地址
        public string ZENDELORWebUrlString { get; set; }
        //内线web的上次scroll位置
        public double CFINXWebScrollTop { get; set; }
        //历史url集合
        public List<string> CFINXHistoryUrlList { get; set; }

        //视图当前状态
        public CustomViewState CurViewState { get; set; }
    }

    /// <summary>
    /// One quote for a market index: code and name, a time value, five price fields, volume and
    /// amount, with units given by the trailing comments.
    /// </summary>
    public class IndexData
    {
        public int Stockid { get; set; }//2是沪指1是深指指数  3排除1   和2
        public string StockCode { get; set; }
        public string StockName { get; set; }
        public long Ptime { get; set; }
        public float Pclose { get; set; }//当前收-close
        public float Plast { get; set; }//前日收-last
        public float Phigh { get; set; }//今最高-high
        public float Plow { get; set; }//今最低-low
        public float Popen { get; set; }//今开-open
        public float Pvolumn { get; set; }//总手-volume-个单位-手
        public float Pamount { get; set; }//总金额-amount-个单位-万
    }
    /// <summary>
    /// Message record whose fields, id and creation time included, are all strings; IsRead is the
    /// only non-string field.
    /// </summary>
    public class ylHybridMessage
    {
        public string messageid { get; set; }
        public string message { get; set; }
        public string showtype { get; set; }
        public string showpara { get; set; }
        public string createtime { get; set; }
        public string prdcatid { get; set; }
        public bool IsRead { get; set; }
    }

    //PushMessageData 推送消息
    public class PushMessageData
    {
        //消息字符串
        public string MessageString { get; set; }
        //消息颜色
        public Xamarin.Forms.Color MessageColor { get; set; }
    }

    //自定义比较器
    public class ListComparer<T> : IEqualityComparer<T>
    {
        /// <summary>
        /// Public and writable, so the equality rule can be replaced after construction.
        /// </summary>
        public EqualsComparer<T> equalsComparer;
        public ListComparer(EqualsComparer<T> equalsComparer)
        {
            this.equalsComparer = equalsComparer;
        }
        /// <summary>
        /// Nested generic delegate, used as ListComparer&lt;T&gt;.EqualsComparer&lt;T&gt;; it takes
        /// two values and returns whether they count as equal.
        /// </summary>
        public delegate Boolean EqualsComparer<F>(F x, F y);
        /// <summary>
        /// With no delegate set, every pair is unequal, even an object compared with itself.
        /// </summary>
        public bool Equals(T x, T y)
        {
            if (equalsComparer != null)
            {
                return equalsComparer(x, y);
            }
            return false;
        }

        /// <summary>
        /// The hash comes from ToString, so items the delegate calls equal must also give equal
        /// strings, or hash-based users such as Distinct or a HashSet may never compare them and
        /// will keep both. For example, types that keep the default ToString return their type
        /// name, so all items of one type hash alike and the delegate alone decides. Elements must
        /// not be null, since ToString is called on them.
        /// </summary>
        public int GetHashCode(T obj)
        {
            return obj.ToString().GetHashCode();
        }
    }

    /// <summary>
    /// The page type picks the title and the starting address; only "forgetpwd" and "registered"
    /// are handled, and any other value leaves the title unset and loads nothing.
    /// </summary>
    public class ZENDELORWebLoginConfigPage : ContentPage
    {
        private string PageType { get; set; }
        private MyWebBrowser contentWebView { get; set; }

        public ZENDELORWebLoginConfigPage(string pageType)
        {
            this.PageType = pageType;
            this.contentWebView = new MyWebBrowser();
            this.contentWebView.VerticalOptions = LayoutOptions.FillAndExpand;
            this.contentWebView.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.contentWebView.MyTimerOut = 10;

            if (this.PageType == "forgetpwd")
            {
                this.Title = "找回密码";
                this.contentWebView.myLoadUrl("https://dx.finportal.example/loginpage_sms.aspx");
            }
            else if (this.PageType == "registered")
            {
                this.Title = "用户注册";
                this.contentWebView.myLoadUrl("https://vip.finportal.example/register.aspx?backpage=basket.aspx?pageid=login");
            }

            var contentStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            contentStackLayout.Children.Add(contentWebView);

            this.Content = contentStackLayout;
        }

        /// <summary>
        /// Each time the page appears it calls MySetSupportZoomFun(true) and then requests the same
        /// starting address again, even though the constructor already loaded it, so coming back to
        /// the page asks for that address afresh.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.contentWebView.MySetSupportZoomFun(true);
            if (this.PageType == "forgetpwd")
            {
                this.contentWebView.myLoadUrl("https://dx.finportal.example/loginpage_sms.aspx");
            }
            else if (this.PageType == "registered")
            {
                this.contentWebView.myLoadUrl("https://vip.finportal.example/register.aspx?backpage=basket.aspx?pageid=login");
            }

        }

    }

    /// <summary>
    /// Pairs a display name with a server address, both plain strings with no checks.
    /// </summary>
    public class ServerAddressItem
    {
        public string ServerName { get; set; }
        public string ServerAddress { get; set; }
    }

}
