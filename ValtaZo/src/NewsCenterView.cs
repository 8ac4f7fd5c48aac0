/*
 * Shows a black framed panel with a title, a list of the current user's messages and a close
 * button, arranged in a three-row grid. CaculateListData rebuilds the rows from
 * GlobleConfig.CurUserInfo.NxMessagaList, newest messageid first. ShowNewsView first stores the
 * list width in the static NewsListCellWidth, so the cells created by the new ItemsSource can
 * measure their height from it. It then brings the panel to the front, rebuilds the data and
 * scrolls to the top. RefreshNewsView rebuilds only while the panel is visible, and
 * DismissNewsView simply hides it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ValtaZo
{
    /// <summary>
    /// 消息中心界面
    /// </summary>
    public class NewsCenterView : Frame
    {
        Grid mainGrid;

        public ListView NewsListView { get; set; }

        public List<NewsCenterSourceRow> SourceDataList { get; set; }

        public CustomButton CloseBtn { get; set; }

        Label TitleLabel { get; set; }

        /// <summary>
        /// This property is static, so every NewsCenterView instance and every item cell share one
        /// value; the last call to ShowNewsView sets it.
        /// </summary>
        public static double NewsListCellWidth { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public NewsCenterView()
        {
            this.BackgroundColor = Color.Black;

            // DataTemplate(typeof(...)) makes the list create a new NewsCenterItemCell for each
            // row.
            NewsListView = new ListView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(NewsCenterItemCell))
            };

            TitleLabel = new Label()
            {
                TextColor = Color.White,
                Text = "消息中心",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            CloseBtn = new CustomButton()
            {
                BackgroundImg = { Aspect = Aspect.Fill },
                TextLabel = {
                    Text = "关闭",
                    TextColor = Color.White},
                Padding = new Thickness(0, 2, 0, 0),
            };

            CloseBtn.BackgroundImg.Source = ImageSource.FromFile("blackBtn.png");

            // The rows are a fixed 35-unit title, a list taking all remaining height, and a fixed
            // 35-unit button row.
            mainGrid = new Grid()
            {
                Padding = new Thickness(0),
                ColumnSpacing = 0,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(35, GridUnitType.Absolute)},
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition{ Height = new GridLength(35, GridUnitType.Absolute)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)}
                }
            };

            // Children.Add takes column then row, placing the title, list and button in rows 0, 1
            // and 2.
            this.mainGrid.Children.Add(TitleLabel, 0, 0);
            this.mainGrid.Children.Add(NewsListView, 0, 1);
            this.mainGrid.Children.Add(CloseBtn, 0, 2);

            //第一次生成SourceDataList 
            this.CaculateListData();

            // List<T> raises no change notifications, so each rebuild must assign the new list for
            // the ListView to show it.
            this.NewsListView.ItemsSource = this.SourceDataList;
            // Without uneven rows the list would ignore the Height each cell sets on iOS.
            NewsListView.HasUnevenRows = true;

            this.BorderColor = Color.Silver;
            this.Content = this.mainGrid;
        }

        /// <summary>
        /// 显示消息中心
        /// </summary>
        public void ShowNewsView()
        {
            // If the view has not been laid out yet, this stores -1, and the cells fall back to a
            // 200-unit width.
            NewsListCellWidth = this.NewsListView.Width;

            if (Parent != null)
            {
                try
                {
                    ((AbsoluteLayout)Parent).RaiseChild(this);
                }
                catch (System.Exception ex)
                {

                }
            }

            this.IsVisible = true;
            this.ForceLayout();

            this.CaculateListData();

            this.NewsListView.ItemsSource = this.SourceDataList;

            // ScrollTo needs an item that exists in the list. The first item is the newest message
            // because of the descending sort.
            if (this.SourceDataList.Count > 0)
            {
                NewsListView.ScrollTo(SourceDataList[0], ScrollToPosition.MakeVisible, false);
            }
        }

        public void RefreshNewsView()
        {
            // A hidden panel is skipped, since ShowNewsView rebuilds the data anyway when it next
            // shows.
            if (this.IsVisible)
            {
                this.CaculateListData();

                this.NewsListView.ItemsSource = this.SourceDataList;
            }
        }

        public void CaculateListData()
        {
            this.SourceDataList = new List<NewsCenterSourceRow>();

            // Example: messageids 3, 7 and 5 produce rows in the order 7, 5, 3. ToList takes a
            // snapshot, so later changes to the source list need another rebuild.
            var localMessageData = GlobleConfig.CurUserInfo.NxMessagaList
                .OrderByDescending(q => q.messageid).ToList();

            for (int i = 0; i < localMessageData.Count; i++)
            {
                var curitem = localMessageData[i];

                var curRowdata = new NewsCenterSourceRow();
                curRowdata.CellType = "news";
                curRowdata.Text = curitem.message;
                curRowdata.TextColor = Color.Black;

                // Unread messages show in blue; read ones stay black.
                if (!curitem.IsRead)
                {
                    curRowdata.TextColor = Color.Blue;
                }

                curRowdata.DetailText = curitem.createtime;
                curRowdata.DetailTextColor = Color.Black;
                curRowdata.CellBackgroundColor = Color.White;

                curRowdata.NewsMessageRowData = curitem;

                this.SourceDataList.Add(curRowdata);
            }

        }

        public void DismissNewsView()
        {
            // Hiding keeps SourceDataList as it is; the next ShowNewsView rebuilds it.
            this.IsVisible = false;
        }

     
    }

}
