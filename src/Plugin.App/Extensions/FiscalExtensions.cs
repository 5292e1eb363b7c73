using System;
using Clients.Bellissimo.Models;

namespace Plugin.App.Extensions
{
    public static class FiscalExtensions
    {
        /// <summary>A sum in sums to tiins.</summary>
        public static long toTiins(this decimal sum)
            => (long)Math.Round(sum * 100, MidpointRounding.AwayFromZero);

        /// <summary>0 when the value does not fit.</summary>
        public static uint TryToUInt32Parse(this decimal value)
            => value >= uint.MinValue && value <= uint.MaxValue ? (uint)Math.Round(value, MidpointRounding.AwayFromZero) : 0;

        /// <summary>The VAT inside a sum at the given percent.</summary>
        public static long GetVatSum(this decimal sum, decimal percent)
            => (long)Math.Round(sum * percent / (100 + percent), MidpointRounding.AwayFromZero);

        /// <summary>Whether now's time of day is inside the daily window.</summary>
        public static bool AcceptFiscalChequeToday(this FiscalTimes fiscalTimes)
        {
            var now = DateTime.Now.TimeOfDay;
            return fiscalTimes.From <= now && now <= fiscalTimes.To;
        }
    }
}
