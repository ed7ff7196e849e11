/*
 * Each test class starts the phone, types gestures and checks, line by line, what the app prints:
 * how long the splash lasts, the error page on failed loads, links handed to the launcher or
 * dialer, pull to refresh and the Back key. Test parallelization is off for the assembly, so only
 * one phone process runs at a time.
 */
using System.Diagnostics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarlaTo.Tests
{
    // The jobs of shared/JOBS.md, a class a job.
    public class Start : User
    {
        [Fact]
        public void SplashThenMainPageAsksForHome()
        {
            var clock = Stopwatch.StartNew();
            Expect("page MainPage", "navigating " + Home);
            // The splash must hold for at least 6 and at most 15 seconds before MainPage asks for
            // the home address.
            Assert.InRange(clock.Elapsed.TotalSeconds, 6, 15);
        }
    }

    public class PageLoads : User
    {
        /// <summary>
        /// Passing false leaves the site unstarted, so every fetch is refused and every load ends
        /// in Failure.
        /// </summary>
        public PageLoads() : base(false)
        {
        }

        [Fact]
        public void FailedLoadShowsErrorPageAndPullRetriesIt()
        {
            var sorry = "html <html><body ><center style='margin-top:150px'><h1>Something Wrong!</h1><p>Please Check your Connection.</p></center></body></html>";
            Expect("page MainPage");
            // The first load and the refresh started on appearing both fail, and each shows the
            // error HTML.
            Loads(Home, "Failure", sorry);
            Loads(Home, "Failure", sorry);
            Type("pull");
            // The navigating line comes before the refreshing line because the reload starts while
            // IsRefreshing is still being set.
            Expect("navigating " + Home, "refreshing True", "navigated " + Home + " Failure");
        }
    }

    public class Links : User
    {
        [Fact]
        public void NewWindowLinkGoesToLauncher()
        {
            OnHome();
            Type("tap " + Home + "/a?target=blank");
            // The target parameter is removed before launch: "?target=blank" leaves Home/a and,
            // below, "?x=1&target=blank" leaves "?x=1".
            Expect("navigating " + Home + "/a?target=blank", "launcher " + Home + "/a", "cancelled");
        }

        [Fact]
        public void OtherLinksLeaveTheApp()
        {
            OnHome();
            Type("tap " + Home + "/a?x=1&target=blank");
            Expect("navigating " + Home + "/a?x=1&target=blank", "launcher " + Home + "/a?x=1", "cancelled");
            Type("tap https://play.google.com/x");
            Expect("navigating https://play.google.com/x", "launcher https://play.google.com/x", "cancelled");
            Type("tap tel:+44 123");
            Expect("navigating tel:+44 123", "dialer +44 123", "cancelled");
            Type("tap tel:");
            // A tel: address with no number reaches neither dialer nor launcher and is only
            // cancelled.
            Expect("navigating tel:", "cancelled");
        }
    }

    public class PullToRefresh : User
    {
        [Fact]
        public void PullReloadsCurrentAddress()
        {
            OnHome();
            Type("pull");
            Expect("navigating " + Home, "refreshing True", "navigated " + Home + " Success", "eval 487 chars");
        }

        [Fact]
        public void PullBeforeALoadReloadsAndStopsSpinner()
        {
            // Resetting Open holds every site response, so the first load never completes and the
            // pull ends with the spinner off.
            Open.Reset();
            Expect("page MainPage", "navigating " + Home);
            Type("pull");
            Expect("navigating " + Home, "refreshing False");
        }

        [Fact]
        public void PullIsRefusedOnProductForms()
        {
            OnHome();
            Type("tap " + Home + "/Dealer/NewProduct");
            Loads(Home + "/Dealer/NewProduct");
            Type("pull");
            // On the new and edit product forms a pull starts no navigation and the spinner is
            // switched off at once.
            Expect("refreshing False");
            Type("tap " + Home + "/Dealer/EditProduct");
            Loads(Home + "/Dealer/EditProduct");
            Type("pull");
            Expect("refreshing False");
            Type("tap " + Home + "/Product");
            Loads(Home + "/Product");
            Type("pull");
            Expect("navigating " + Home + "/Product", "refreshing True");
        }
    }

    public class BackKey : User
    {
        [Fact]
        public void BackGoesToProductThenReloadsThenCloses()
        {
            OnHome();
            Type("back");
            // From home, Back opens the product page; on it, Back reloads it; a third Back closes
            // the app.
            Loads(Home + "/Product");
            Type("back");
            Loads(Home + "/Product");
            Type("back");
            Expect("exit");
        }

        [Fact]
        public void TwoBacksBeforeProductLoadsStayOpen()
        {
            OnHome();
            Open.Reset();
            Type("back");
            Type("back");
            // With loads held, each Back navigates to the product page again and neither closes
            // the app.
            Expect("navigating " + Home + "/Product", "navigating " + Home + "/Product");
        }
    }
}
