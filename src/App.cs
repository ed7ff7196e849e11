/*
 * Starts the app on a SplashPage inside a navigation stack.
 */
using Xamarin.Forms;

namespace GarlaTo
{
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new SplashPage());
        }
    }
}
