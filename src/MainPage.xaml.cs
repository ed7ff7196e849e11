/*
 * Hosts a site in a WebView inside a pull-to-refresh view and adapts its navigation for the app.
 * After each page loads, injected script tags `target='_blank'` links with a `target=blank` query
 * marker. The Navigating handler then sends those links, store links and `tel:` links outside the
 * WebView. The `currentUrl` and `backCount` fields are shared by the handlers, refresh and
 * back-button logic. Back presses lead to the `/Product` page, and a second press there goes to
 * the platform's default handling.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace GarlaTo
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Reaches 1 only when `/Product` has loaded while already current, meaning a back press
        /// reloaded it; `OnBackButtonPressed` then passes the next press to the base handling.
        /// </summary>
        int backCount = 0;
        public MainPage()
        {
            InitializeComponent();
            RefreshCommand = new Command(OnRefresh);
            rfView.Command = RefreshCommand;
            webview.Navigating += Webview_Navigating;
            webview.Navigated += Webview_Navigated;
            OnLoad();

        }

        /// <summary>
        /// Pull-to-refresh is disabled on the product create and edit pages.
        /// </summary>
        private void Webview_Navigated(object sender, WebNavigatedEventArgs e)
        {
            rfView.IsEnabled = true;
            if (e.Url == NorbeRelDomain + "/Dealer/NewProduct" || e.Url == NorbeRelDomain + "/Dealer/EditProduct")
            {
                rfView.IsEnabled = false;
            }
            // Compared before `currentUrl` is overwritten, so this matches a reload of `/Product`.
            if(e.Url == NorbeRelDomain + "/Product" && e.Url == currentUrl)
            {
                backCount = 1;
            }
            else
            {
                backCount = 0;
            }
            currentUrl = e.Url;
            if (e.Result != WebNavigationResult.Success)
            {
                // A failed load replaces the page with inline HTML, but `currentUrl` still holds
                // the failed address for a later refresh.
                HtmlWebViewSource htmlSource = new HtmlWebViewSource();
                htmlSource.Html = @"<html><body ><center style='margin-top:150px'><h1>Something Wrong!</h1><p>Please Check your Connection.</p></center></body></html>";
                webview.Source = htmlSource;
            }
            else
            {
                // Removes `target` from new-window links and appends a marker to their query
                // string, so `Webview_Navigating` can catch them; store links only lose their
                // `target`.
                var js = @"var d = document.getElementsByTagName('a'); 
for (var i = 0; i < d.length; i++) { 
    if (d[i].getAttribute('target') == '_blank' && !d[i].href.includes('play.google.com')) {
        d[i].removeAttribute('target');
        if(d[i].href.includes('?')) {
            d[i].href = d[i].href + '&target=blank';
        } else {
            d[i].href = d[i].href + '?target=blank';
        }
    }
    if(d[i].href.includes('play.google.com')){
        d[i].removeAttribute('target');
    }
}";

                webview.Eval(js);
            }
        }

        private void Webview_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.ToLower().Contains("target=blank"))
            {
                var url = e.Url.Replace("target=blank", "");
                url = (url.EndsWith("?") || url.EndsWith("&")) ? url.Remove(url.Length - 1) : url;
                Xamarin.Essentials.Launcher.OpenAsync(url);
                e.Cancel = true;
            }
            else if(e.Url.ToLower().Contains("play.google.com"))
            {
                Xamarin.Essentials.Launcher.OpenAsync(e.Url);
                e.Cancel = true;
            }
            else if (e.Url.ToLower().Contains("tel:"))
            {
                e.Cancel = true;
                try
                {
                    // The number is passed lower-cased with the "tel:" prefix removed. The
                    // navigation is cancelled even if the dialer fails to open.
                    Xamarin.Essentials.PhoneDialer.Open(e.Url.ToLower().Replace("tel:", ""));
                }
                catch (ArgumentNullException anEx)
                {
                    // Number was null or white space
                }
                catch (Xamarin.Essentials.FeatureNotSupportedException ex)
                {
                    // Phone Dialer is not supported on this device.
                }
                catch (Exception ex)
                {
                    // Other error has occurred.
                }
            }
            else
            {
                // Any other URL loads inside the WebView.
                e.Cancel = false;
            }            
        }

        string NorbeRelDomain = "https://www.norberel.example";
        public Command RefreshCommand { get; }
        string currentUrl = "";
        private void OnLoad()
        {            
            webview.Source = NorbeRelDomain;                      
        }
        /// <summary>
        /// Setting `Source` to the stored URL reloads it, and the next Navigated event stores the
        /// URL again. With no stored URL, the page is reloaded and the indicator is stopped here
        /// directly.
        /// </summary>
        private void OnRefresh()
        {
            if (!String.IsNullOrEmpty(currentUrl))
            {
                webview.Source = currentUrl;
                currentUrl = "";
            }
            else
            {
                webview.Reload();
                rfView.IsRefreshing = false;
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Animates the progress bar to 90% over 900 ms, then turns the refresh indicator on.
            await progress.ProgressTo(0.9, 900, Easing.SpringIn);
            rfView.IsRefreshing = true;


        }
        protected void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            progress.IsVisible = true;
        }

        /// <summary>
        /// Hides the progress bar and stops the refresh indicator once a load finishes.
        /// </summary>
        protected void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            progress.IsVisible = false;
            rfView.IsRefreshing = false;
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning false hands the press to the platform instead of consuming it.
            if (backCount == 1)
            {
                base.OnBackButtonPressed();
                return false;
            }
            else
            {
                // On `/Product`, a reload makes `Webview_Navigated` set `backCount` to 1. On any
                // other page, the press goes to `/Product` and is consumed.
                if (currentUrl == (NorbeRelDomain + "/Product"))
                {
                    webview.Reload();
                    backCount++;
                }
                else
                {
                    webview.Source = NorbeRelDomain + "/Product";
                    backCount = 0;
                }

                return true;
            }


        }
    }
}
