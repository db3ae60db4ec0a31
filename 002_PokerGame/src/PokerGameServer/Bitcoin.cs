/*
 * Supplies the USD price of bitcoin, fetched as text from a public web endpoint and cached in two
 * static fields. A successful fetch is reused for five minutes. If a later fetch fails, the last
 * value is still served for up to a day.
 */
using System;
using System.Net;

namespace PokerGameServer
{
    public static class Bitcoin
    {
        private static DateTime _dateExchangeRateUsd = DateTime.MinValue;
        private static decimal? _lastExchangeRateUsd;
        public static decimal ExchangeRateUsd
        {
            get
            {
                // Cache hit: the value is under five minutes old. On the first call the date is
                // DateTime.MinValue, so this test fails and a fetch runs.
                if (_dateExchangeRateUsd.AddMinutes(5) > DateTime.Now)
                    return _lastExchangeRateUsd.Value;

                try
                {
                    decimal r;
                    using (var wb = new WebClient())
                    {
                        // The response body is parsed with Utility.StrToDouble and then converted
                        // to decimal.
                        r = (decimal)Utility.StrToDouble(wb.DownloadString(@"https://blockchain.info/q/24hrprice"));
                    }

                    // A zero rate counts as a failure; the throw sends it into the catch below
                    // like any download error.
                    if (r != 0)
                    {
                        _lastExchangeRateUsd = r;
                        _dateExchangeRateUsd = DateTime.Now;
                        return r;
                    }
                    else
                        throw new Exception("value returned is 0");
                }
                catch (Exception)
                {
                    // Fallback: a cached rate less than one day old is returned. With no rate yet,
                    // or an older one, the original exception is rethrown to the caller.
                    if (_lastExchangeRateUsd != null && _dateExchangeRateUsd.AddDays(1) > DateTime.Now)
                        return _lastExchangeRateUsd.Value;
                    else
                        throw;
                }
            }
        }
    }
}
