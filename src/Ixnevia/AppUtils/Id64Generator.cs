namespace IxneVia.AppUtils
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// An endless sequence of 64-bit ids, unique in the process: 41 bits of milliseconds since
    /// 2020, 5 bits of each of the two given numbers and a 12-bit count within the millisecond.
    /// </summary>
    public class Id64Generator : IEnumerable<long>
    {
        private const int kNumberBits = 5;
        private const int kSequenceBits = 12;
        private const long kSequenceMask = (1L << kSequenceBits) - 1;
        private static readonly DateTime kEpoch = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // Shared by all generators, so two of them never hand out the same id.
        private static readonly object _lock = new object();
        private static long _lastMilliseconds = -1;
        private static long _sequence;

        private readonly long _numberBits;

        public Id64Generator(int datacenterId, int workerId)
        {
            var mask = (1L << kNumberBits) - 1;
            _numberBits = (((datacenterId & mask) << kNumberBits) | (workerId & mask)) << kSequenceBits;
        }

        public IEnumerator<long> GetEnumerator()
        {
            while (true)
            {
                yield return NextId();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private long NextId()
        {
            lock (_lock)
            {
                var milliseconds = (long)(DateTime.UtcNow - kEpoch).TotalMilliseconds;
                if (milliseconds > _lastMilliseconds)
                {
                    _lastMilliseconds = milliseconds;
                    _sequence = 0;
                }
                else if (++_sequence > kSequenceMask)
                {
                    // The count of this millisecond is used up (or the clock went back): take the
                    // next millisecond.
                    _lastMilliseconds++;
                    _sequence = 0;
                }

                return (_lastMilliseconds << (2 * kNumberBits + kSequenceBits)) | _numberBits | _sequence;
            }
        }
    }
}
