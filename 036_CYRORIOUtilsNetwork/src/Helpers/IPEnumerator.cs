/*
 * Walks an address range by holding the current and end addresses as long values, which
 * IPEnumeration converts from strings, and turns the current value back into an IPAddress on each
 * read. Reset converts the stored start string again, so the start is parsed anew each time rather
 * than cached.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;

namespace CYRORIO.Utils.Network.Helpers
{
    /// <summary>
    /// A very small class to help provide IP addresses in a range.
    /// </summary>
    public class IPEnumerator : IEnumerator
    {
        private readonly string _startAddress;
        private readonly long _endIP;
        private long _currentIP;

        public IPEnumerator(string startAddress, string endAddress)
        {
            _startAddress = startAddress;
            _currentIP = IPEnumeration.AddressToInt(startAddress);
            _endIP = IPEnumeration.AddressToInt(endAddress);
        }

        public bool MoveNext()
        {
            _currentIP++;
            // The end bound is inclusive: enumeration stops only once the counter exceeds the end
            // value.
            return _currentIP <= _endIP;
        }

        public void Reset()
        {
            _currentIP = IPEnumeration.AddressToInt(_startAddress);
        }

        public IPAddress Current
        {
            get
            {
                try
                {
                    return IPEnumeration.IntToAddress(_currentIP);
                }
                catch (IndexOutOfRangeException)
                {
                    // An index failure during conversion is reported as InvalidOperationException,
                    // which is the exception IEnumerator callers expect from an invalid Current.
                    throw new InvalidOperationException();
                }
            }
        }

        object IEnumerator.Current => Current;
    }
}
