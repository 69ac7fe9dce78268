/*
 * Starts portal.py with python3 from the test output folder, on a free loopback port, and passes
 * it Version so tests can compare the version it reports. It then makes the script the default web
 * proxy and waits until the port accepts connections. Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Core.Tests
{
    /// <summary>
    /// Запускает заглушку портала тем на свободном порту и направляет к ней запросы как к прокси
    /// </summary>
    public sealed class PortalFixture : IDisposable
    {
        public const double Version = 2.5;

        private readonly Process _portal;

        public PortalFixture()
        {
            // Port 0 lets the OS choose a free port, which is read back; the listener is stopped
            // at once so the script can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            this._portal = Process.Start(new ProcessStartInfo("python3", "portal.py " + port + " " + Version)
            {
                UseShellExecute = false,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            // Requests that use WebRequest.DefaultWebProxy are sent to the script, so the portal's
            // host name needs no real server.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);

            // Polls the port up to 100 times at 100 ms intervals, roughly 10 s in all. On the
            // 101st failure the filter no longer matches, so the SocketException escapes and the
            // fixture fails.
            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            this._portal.Kill();
        }
    }
}
