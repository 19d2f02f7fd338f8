/*
 * Builds IDs of "SC" plus the digits of a random non-negative int, cut to nine characters:
 * 123456789 gives "SC1234567", while 42 gives "SC42" unchanged.
 */
using System;
using System.Globalization;

namespace DalveDex.Tracking
{
    public class AteClientIdFactory : IClientIdFactory
    {
        private readonly Random _random = new Random();

        public string Create()
        {
            var value = "SC" + _random.Next().ToString(CultureInfo.InvariantCulture);

            if (value.Length > 9) {
                return value.Substring(0, 9);
            }

            return value;
        }
    }
}
