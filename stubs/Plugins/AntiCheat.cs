/*
 * Stand-in for the Anti-Cheat Toolkit (CodeStage.AntiCheat): ObscuredInt keeps its value xor-ed with a key chosen at
 * start (as a string for serializers, through its TypeConverter); TimeCheatingDetector asks an NTP server for the time
 * (UDP, 48 bytes) on a worker thread and hands the answer (ms since 1900, or -1) to the main thread in Update.
 * With GAME_SERVERS set, every query goes to that host and port instead of the server named.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [TypeConverter(typeof(ObscuredIntConverter))]
    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        static readonly int cryptoKey = new System.Random().Next();

        readonly int hiddenValue;

        ObscuredInt(int _value)
        {
            hiddenValue = _value ^ cryptoKey;
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value.hiddenValue ^ cryptoKey;
        }

        public bool Equals(ObscuredInt other)
        {
            return hiddenValue == other.hiddenValue;
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredInt && Equals((ObscuredInt)obj);
        }

        public override int GetHashCode()
        {
            return ((int)this).GetHashCode();
        }

        public override string ToString()
        {
            return ((int)this).ToString();
        }
    }

    public class ObscuredIntConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return typeof(IConvertible).IsAssignableFrom(sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return (ObscuredInt)Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return ((int)(ObscuredInt)value).ToString(CultureInfo.InvariantCulture);
        }
    }
}

namespace CodeStage.AntiCheat.Storage
{
    /// <summary>
    /// Empty in this stub, whereas the toolkit's ObscuredPrefs has Set and Get methods that keep
    /// values in PlayerPrefs in encrypted form.
    /// </summary>
    public static class ObscuredPrefs
    {
    }
}

namespace CodeStage.AntiCheat.Detectors
{
    public class TimeCheatingDetector : MonoBehaviour
    {
        const int TimeoutMs = 2000;

        readonly ConcurrentQueue<Action> answers = new ConcurrentQueue<Action>();

        bool onlyNTPRequests;

        public void SetOnlyNTPRequestsMode()
        {
            onlyNTPRequests = true;
        }

        public void GetOnlineTimeAsync(string _server, Action<double> _callback)
        {
            string host = _server;
            int port = 123;
            // When GAME_SERVERS is set, its host and port replace the server named for every
            // query; the toolkit itself reads no such variable.
            string servers = Environment.GetEnvironmentVariable("GAME_SERVERS");
            if (!string.IsNullOrEmpty(servers))
            {
                var uri = new Uri(servers);
                host = uri.Host;
                port = uri.Port;
            }
            Task.Run(() =>
            {
                double ms = -1;
                try
                {
                    var query = QueryNtp(host, port);
                    if (query.Wait(TimeoutMs))
                    {
                        ms = query.Result;
                    }
                }
                catch (Exception)
                {
                }
                answers.Enqueue(() => _callback(ms));
            });
        }

        void Update()
        {
            Action answer;
            int count = answers.Count;
            while (count-- > 0 && answers.TryDequeue(out answer))
            {
                answer();
            }
        }

        static async Task<double> QueryNtp(string _host, int _port)
        {
            using (var cancel = new CancellationTokenSource(TimeoutMs))
            {
                IPAddress[] addresses = await Dns.GetHostAddressesAsync(_host, cancel.Token);
                IPAddress address = addresses.FirstOrDefault(_a => _a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
                using (var udp = new UdpClient(address.AddressFamily))
                {
                    var request = new byte[48];
                    request[0] = 0x1B;
                    // Connected, so that a closed port's refusal comes back as an error at once.
                    udp.Connect(new IPEndPoint(address, _port));
                    await udp.SendAsync(request, cancel.Token);
                    byte[] reply = (await udp.ReceiveAsync(cancel.Token)).Buffer;
                    if (reply.Length < 48)
                    {
                        return -1;
                    }
                    ulong seconds = (ulong)reply[40] << 24 | (ulong)reply[41] << 16 | (ulong)reply[42] << 8 | reply[43];
                    ulong fraction = (ulong)reply[44] << 24 | (ulong)reply[45] << 16 | (ulong)reply[46] << 8 | reply[47];
                    return seconds * 1000.0 + fraction * 1000.0 / 0x100000000L;
                }
            }
        }
    }
}
