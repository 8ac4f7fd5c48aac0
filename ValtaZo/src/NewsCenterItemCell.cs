/*
 * Displays one message-center row: the message text above its time line. Each label property is
 * bound by name to a NewsCenterSourceRow. On iOS only, the cell sets its own Height whenever its
 * binding context changes. It does this by measuring both strings through
 * ISaveAndLoad.GetFontDisplayHeight against the width that NewsCenterView.ShowNewsView stored in
 * NewsListCellWidth. On other platforms the cell leaves Height untouched and relies on the list's
 * uneven-row layout.
 */
using System;
using Xamarin.Forms;

namespace ValtaZo
{
    public class NewsCenterItemCell : ViewCell
    {
        Label messageLabel { get; set; }

        Label timeLabel { get; set; }

        public NewsCenterItemCell()
        {
            messageLabel = new Label
            {
                LineBreakMode = LineBreakMode.CharacterWrap,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            };

            // The bindings use property-name strings, so renaming Text or TextColor on
            // NewsCenterSourceRow would leave the label blank without any compile error.
            messageLabel.SetBinding(Label.TextProperty, "Text");
            messageLabel.SetBinding(Label.TextColorProperty, "TextColor");

            timeLabel = new Label
            {
                HeightRequest = 15,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.End
            };
            timeLabel.FontSize = Device.GetNamedSize(NamedSize.Small, timeLabel);

            // DetailText holds the row's creation time, as set in NewsCenterView.CaculateListData.
            timeLabel.SetBinding(Label.TextProperty, "DetailText");
            timeLabel.SetBinding(Label.TextColorProperty, "DetailTextColor");

            StackLayout childCell = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(5, 5, 5, 5),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {messageLabel, timeLabel}
            };

            this.View = childCell;
            // Binding the background on the StackLayout lets each row choose its own colour.
            // CaculateListData sets it to white.
            this.View.SetBinding(VisualElement.BackgroundColorProperty, "CellBackgroundColor");

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnBindingContextChanged()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                try
                {
                    if (this.BindingContext != null)
                    {
                        // A context of any other type makes rowdata null. The property access
                        // below then throws, and the catch leaves the height unchanged.
                        var rowdata = this.BindingContext as NewsCenterSourceRow;

                        double curRowHeight = 10;
                        // Subtracts the 5-unit left and right padding of the StackLayout.
                        double contentWidth = NewsCenterView.NewsListCellWidth - 5 - 5;

                        // ListView.Width is -1 before layout and the static property starts at 0,
                        // giving -11 or -10 here. Either value falls back to a 200-unit width.
                        if (contentWidth <= 10)
                        {
                            contentWidth = 200;
                        }

                        var timeLabelHeight = DependencyService.Get<ISaveAndLoad>().GetFontDisplayHeight(rowdata.DetailText, 15, contentWidth);
                        var textLabelHeight = DependencyService.Get<ISaveAndLoad>().GetFontDisplayHeight(rowdata.Text, 16, contentWidth);

                        // The starting 10 covers the 5 top and 5 bottom padding.
                        curRowHeight = curRowHeight + timeLabelHeight + textLabelHeight;

                        // Example: a time height of 18 and a text height of 40 give 10 + 18 + 40 =
                        // 68, so Height becomes 72.
                        this.Height = curRowHeight + 4;
                    }
                }
                catch (Exception ex)
                {

                }
            }

            // The base call runs after Height is set and runs on every platform.
            base.OnBindingContextChanged();
        }
    }
}
