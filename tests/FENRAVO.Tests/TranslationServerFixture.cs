/*
 * Finds a free loopback port, starts the server assembly named in the test assembly's metadata
 * under dotnet on that port, and blocks until its formats endpoint answers. The constructor
 * retries every 200 ms while the process is alive, up to 150 retries (about 30 seconds). If the
 * process exits or the retries run out, it disposes itself and rethrows. Dispose kills a
 * still-running server and waits for it before releasing the handle.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace FENRAVO.Tests
{
    /// <summary>
    /// Runs stubs/TranslationServer (built with the solution) on a free loopback port for the tests
    /// that share it, and stops it when they are done.
    /// </summary>
    public sealed class TranslationServerFixture : IDisposable
    {
        private readonly Process mProcess;

        public string Url { get; }

        public TranslationServerFixture()
        {
            // Binding to port 0 lets the operating system choose a free port; the listener is
            // stopped at once so the server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}/";

            // Single throws unless exactly one metadata entry has the key TranslationServer, so
            // the test project must declare the server dll path once.
            var dll = typeof(TranslationServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Single(a => a.Key == "TranslationServer").Value;
            var startInfo = new ProcessStartInfo("dotnet") { UseShellExecute = false };
            startInfo.ArgumentList.Add(dll);
            startInfo.ArgumentList.Add("--urls");
            startInfo.ArgumentList.Add(Url.TrimEnd('/'));
            mProcess = Process.Start(startInfo);

            using (var client = new HttpClient())
            {
                for (var attempt = 0; ; attempt++)
                {
                    try
                    {
                        client.GetAsync(Url + "api/formats").Result.EnsureSuccessStatusCode();
                        return;
                    }
                    catch (Exception) when (attempt < 150 && !mProcess.HasExited)
                    {
                        Thread.Sleep(200);
                    }
                    catch (Exception)
                    {
                        // A throwing constructor leaves no instance for xUnit to dispose, so the
                        // process is killed here or it would keep running.
                        Dispose();
                        throw;
                    }
                }
            }
        }

        public void Dispose()
        {
            if (!mProcess.HasExited)
            {
                mProcess.Kill();
                // Waiting makes sure the process has ended before its handle is disposed.
                mProcess.WaitForExit();
            }
            mProcess.Dispose();
        }
    }
}
