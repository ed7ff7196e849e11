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
            Assert.InRange(clock.Elapsed.TotalSeconds, 6, 15);
        }
    }
}
