/*
 * Estimates combined network throughput by summing the IPv4 byte counters of all adapters twice
 * around a short pause and scaling the difference to a per-second rate. The adapter list is
 * captured once in the constructor and shared by both rate properties. Each read of either
 * property blocks for the pause.
 */
using System;
using System.Net.NetworkInformation;
using CYRORIO.Root;

namespace CYRORIO.Plugins.Extensions.NetworkMon
{
    public class NetworkMonitor : Common
    {
        /// <summary>
        /// Snapshot taken at construction, so adapters that appear later are not sampled.
        /// </summary>
        private NetworkInterface[] NetworkInterfaces { get; set; }

        public NetworkMonitor(Common root) : base(root)
        {
            NetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
        }

        /// <summary>
        /// Kontrola aktuální rychlosti stahování všemi adaptéry dohromady.
        /// </summary>
        /// <returns>Počet Bytů za vteřinu</returns>
        public long TotalBytesReceivedPerSec
        {
            get
            {
                // Stays 0 unless both sampling loops finish, so any exception passed to Error
                // yields a rate of 0.
                long Return = 0;
                try
                {
                    long BytesBeforeDownload = 0;
                    long BytesAfterDownload = 0;

                    foreach (var i in NetworkInterfaces)
                    {
                        BytesBeforeDownload += i.GetIPv4Statistics().BytesReceived;
                    }

                    // The pause between the two sums sets the sampling window; 50 × 20 = 1000, so
                    // with a millisecond Sleep the delta is scaled to one second, e.g. 3000 bytes
                    // in the window gives 60000.
                    Sleep(50);

                    foreach (var i in NetworkInterfaces)
                    {
                        BytesAfterDownload += i.GetIPv4Statistics().BytesReceived;
                    }

                    Return = (BytesAfterDownload - BytesBeforeDownload) * 20;
                }
                catch (Exception ex)
                {
                    Error(ex);
                }

                return Return;
            }
        }

        /// <summary>
        /// Kontrola aktuální rychlosti odesílání všemi adaptéry dohromady.
        /// </summary>
        /// <returns>Počet Bytů za vteřinu</returns>
        public double TotalBytesSentPerSec
        {
            get
            {
                // Computed as a long and widened to double on return; yields 0 on failure, as the
                // received rate does.
                long Return = 0;
                try
                {
                    long BytesBeforeDownload = 0;
                    long BytesAfterDownload = 0;

                    foreach (var i in NetworkInterfaces)
                    {
                        BytesBeforeDownload += i.GetIPv4Statistics().BytesSent;
                    }

                    Sleep(50);

                    foreach (var i in NetworkInterfaces)
                    {
                        BytesAfterDownload += i.GetIPv4Statistics().BytesSent;
                    }

                    Return = (BytesAfterDownload - BytesBeforeDownload) * 20;
                }
                catch (Exception ex)
                {
                    Error(ex);
                }

                return Return;
            }
        }
    }
}
