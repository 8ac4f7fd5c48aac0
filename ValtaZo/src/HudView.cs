/*
 * Shows a translucent black frame with a spinner and a line of text as a busy indicator. Show and
 * Dismiss both wait 500 ms and then apply their change on the main thread. A shared call counter
 * lets only the latest of these calls take effect, so a Dismiss that arrives before a Show's delay
 * has passed keeps the indicator from appearing at all.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ValtaZo
{
    public class HudView : Frame
    {
        private Label textLabel;
        private ActivityIndicator Indicator;
        private StackLayout mainLayout;
        /// <summary>
        /// Incremented by every Show and Dismiss; a delayed callback acts only if its own number is
        /// still the latest.
        /// </summary>
        private int lastCall;
        public HudView()
        {            
            this.BackgroundColor = Color.Black;
            this.Opacity = 0.7;  
            textLabel = new Label();
            textLabel.TextColor = Color.White;
            textLabel.FontSize = 18;            
            textLabel.WidthRequest = 200;
            textLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            textLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            Indicator = new ActivityIndicator();
            Indicator.HeightRequest = 60;
            Indicator.Color = Color.White;
            Indicator.VerticalOptions = LayoutOptions.CenterAndExpand;
            Indicator.HorizontalOptions = LayoutOptions.CenterAndExpand;
            this.BorderColor = Color.Silver;
            mainLayout = new StackLayout()
            {
                Spacing = 10.0,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            mainLayout.Children.Add(Indicator);
            mainLayout.Children.Add(textLabel);
            this.Content = mainLayout;
        }
         
        public void Show(string text)
        {
            int call = Interlocked.Increment(ref lastCall);
            Task.Delay(500).ContinueWith(t =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Example: Show at 0 ms, then Dismiss at 200 ms. Show's callback at 500 ms
                    // sees 2 against its own 1 and returns, and Dismiss's callback at 700 ms hides
                    // the view.
                    if (call != lastCall) return;
                    if (this.Parent != null)
                    {
                        // RaiseChild moves the view to the top of its parent's children so it
                        // draws above them; if the parent is not an AbsoluteLayout, the cast gives
                        // null and the resulting exception is swallowed.
                        try
                        {
                            (this.Parent as AbsoluteLayout).RaiseChild(this);
                        }
                        catch (Exception ex)
                        {
                        }                        
                    }
                    IsVisible = true;
                    mainLayout.IsVisible = true;
                    Indicator.IsRunning = true;
                    textLabel.Text = text;
                });
               
            });
        }

        public void Dismiss()
        {
            // Uses the same 500 ms delay as Show; whichever of the two was called last takes effect.
            int call = Interlocked.Increment(ref lastCall);
            Task.Delay(500).ContinueWith(t =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (call != lastCall) return;
                   
                    IsVisible = false;
                    mainLayout.IsVisible = false;
                    Indicator.IsRunning = false;
                    textLabel.Text = "";
                });

            });
        }
    }
}
