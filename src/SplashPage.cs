/*
 * Shows a centered logo on a solid background and pulses it. It then swaps the application's main
 * page for `MainPage`.
 */
using System;

using Xamarin.Forms;

namespace GarlaTo
{
    public class SplashPage : ContentPage
    {
        Image splashImage;
        public SplashPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            var layout = new AbsoluteLayout();
            splashImage = new Image
            {
                Source = "norberellogo",
                WidthRequest = 100,
                HeightRequest = 100,
            };

            AbsoluteLayout.SetLayoutFlags(splashImage, AbsoluteLayoutFlags.PositionProportional);
            // Proportional position 0.5, 0.5 centers the image at its own size.
            AbsoluteLayout.SetLayoutBounds(splashImage, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            layout.Children.Add(splashImage);
            this.BackgroundColor = Color.FromHex("#004abd");
            Content = layout;
            
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Built before the animation, so its constructor starts loading the site during the
            // pulse.
            var mp = new MainPage();
            // Scale starts at 1, so this first step holds still for 2 s. The five steps total 8.2
            // s before the swap.
            await splashImage.ScaleTo(1, 2000);
            await splashImage.ScaleTo(0.9, 1500, Easing.Linear);
            await splashImage.ScaleTo(1, 2000);
            await splashImage.ScaleTo(0.9, 1500, Easing.Linear);
            await splashImage.ScaleTo(1, 1200, Easing.Linear);
            Xamarin.Forms.Application.Current.MainPage = mp;
        }
    }
}
