/*
 * Builds a button-like view from an image and a centred label that both fill an AbsoluteLayout,
 * with the label drawn over the image; callers set the picture and text through the public
 * BackgroundImg and TextLabel properties.
 */
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ValtaZo
{
    public class CustomButton : ContentView
    {
        public Image BackgroundImg { get; set; }
        public Label TextLabel { get; set; }
        private StackLayout lableLay { get; set; }
        public CustomButton()
        {
            BackgroundImg = new Image()
            {
                Aspect = Aspect.AspectFit,
            };
            // Proportional bounds (0,0,1,1) with the All flags stretch the image over the whole
            // layout, and AspectFit keeps its ratio inside that area.
            AbsoluteLayout.SetLayoutBounds(BackgroundImg, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(BackgroundImg, AbsoluteLayoutFlags.All);

            TextLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                MinimumHeightRequest = 40,
                MinimumWidthRequest = 80,
                FontSize = 20
            };

            lableLay = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(lableLay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(lableLay, AbsoluteLayoutFlags.All);
            lableLay.Children.Add(TextLabel);

            AbsoluteLayout mainLayout = new AbsoluteLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand, //垂直填充
                HorizontalOptions = LayoutOptions.FillAndExpand, //水平方向填充
            };
            // Children added later draw on top, so the label stack has to follow the image to stay
            // visible.
            mainLayout.Children.Add(BackgroundImg);
            mainLayout.Children.Add(lableLay);
            this.Content = mainLayout;
        }
    }
}
