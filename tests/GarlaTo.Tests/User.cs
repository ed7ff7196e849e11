using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GarlaTo.Tests
{
    // Each test starts the phone as the README does, with SITE at a site of its own, up or down, that answers
    // with an empty page, held while Open is reset; types gestures and reads what the phone prints.
    public abstract class User : IDisposable
    {
        protected const string Home = "https://www.norberel.example";
        protected readonly ManualResetEventSlim Open = new ManualResetEventSlim(true);
        readonly HttpListener site = new HttpListener();
        readonly Process phone;

        protected User(bool up = true)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            site.Prefixes.Add(address + "/");
            if (up)
            {
                site.Start();
                Task.Run(() =>
                {
                    while (true)
                    {
                        var context = site.GetContext();
                        Task.Run(() =>
                        {
                            Open.Wait();
                            context.Response.Close();
                        });
                    }
                });
            }
            var phoneDll = Path.Combine(AppContext.BaseDirectory, "Phone.dll");
            var start = new ProcessStartInfo("dotnet", phoneDll) { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.Environment["SITE"] = address;
            phone = Process.Start(start);
            Expect("page NavigationPage", "page SplashPage", "image norberellogo found");
        }

        protected void Type(string gesture)
        {
            phone.StandardInput.WriteLine(gesture);
        }

        // The next lines that the phone prints are these.
        protected void Expect(params string[] lines)
        {
            foreach (var line in lines)
            {
                var read = phone.StandardOutput.ReadLineAsync();
                Assert.True(read.Wait(20000), "no " + line);
                Assert.Equal(line, read.Result);
            }
        }

        protected void Loads(string address, string result = "Success", string shown = "eval 487 chars")
        {
            Expect("navigating " + address, $"navigated {address} {result}", shown);
        }

        // MainPage after the splash: its first load, then the refresh it starts on appearing.
        protected void OnHome()
        {
            Expect("page MainPage");
            Loads(Home);
            Loads(Home);
        }

        public void Dispose()
        {
            Open.Set();
            phone.Kill();
            site.Close();
        }
    }
}
