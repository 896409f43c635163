/*
 * Builds one tracking request. Create takes the game key and DUID from StateService, stamps both
 * time fields with the current UTC time, computes a hash over those fields and adds a "hwid"
 * custom value. Callers may then add more custom values, which are all stored as strings.
 * GetQuerystring joins the fixed fields and the custom values into a single query string.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Management;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using BrivoTra.Services;

namespace BrivoTra.Classes
{
    public class TrackingCall
    {
        internal string Event;
        internal string GameKey;
        internal string DUID;
        public string EventTime;
        public string Now;
        public string Hash;

        /// <summary>
        /// Creates a new UTC default Tracking Call
        /// </summary>
        /// <param name="eventname">Name of the Event</param>
        public static TrackingCall Create(string eventname)
        {
            // The order matters: UpdateHash reads GameKey, DUID, EventTime and Now, so all four
            // must be set before it runs.
            TrackingCall c = new TrackingCall();
            c.Event = eventname;
            c.GameKey = StateService.GameKey;
            c.DUID = StateService.RandDUID;
            // Now and EventTime come from separate clock reads, so they can differ by a second
            // when the second changes between the calls.
            c.Now = c.UTCNow();
            c.EventTime = c.UTCNow();

            // The hash covers only these four fields. It does not cover Event or any custom value,
            // including those added after this point.
            c.UpdateHash();
            c.AddCustomValue("hwid", UtilService.GenerateHWID());
            return c;
        }

        /// <summary>
        /// Keys must be unique because Dictionary.Add throws ArgumentException on a repeated name.
        /// Since Create already adds "hwid", adding "hwid" again throws.
        /// </summary>
        private Dictionary<string, string> CustomValues = new Dictionary<string, string>();
        public void AddCustomValue(string name, bool value)
        {
            // A bool is sent as the digit "1" for true or "0" for false.
            CustomValues.Add(name, value ? "1" : "0");
        }

        public void AddCustomValue(string name, string value)
        {
            CustomValues.Add(name, value);
        }

        public void AddCustomValue(string name, int value)
        {
            CustomValues.Add(name, value.ToString());
        }

        public void AddCustomValue(string name, double value)
        {
            // The invariant culture sends a point as the decimal separator on every system.
            CustomValues.Add(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static TrackingCall CreateFromLog(string log)
        {
            return new TrackingCall();
        }

        private void UpdateHash()
        {
            // The parts are joined with no separator. With a fixed GameKey and DUID, two 14-digit
            // times plus the salt give one MD5 input.
            Hash = UtilService.MD5(GameKey + DUID + EventTime + Now + "TRACKING_SALT_PLACEHOLDER");
        }

        private string UTCNow()
        {
            // The timestamp has 14 digits running from year down to second, with no separators, in
            // 24-hour time.
            return DateTime.UtcNow.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
        }

        private void UpdateNowTime()
        {
            this.Now = this.UTCNow();
        }

        internal string GetQuerystring()
        {
            // Only the custom values are URL-encoded. The fixed fields are inserted exactly as
            // stored.
            return "event=" + this.Event + "&gk=" + this.GameKey + "&duid=" + this.DUID + "&tutc=" + this.EventTime + "&tutcnow=" + this.Now + "&hash=" + this.Hash + this.CustomValuesQS();
        }

        private string CustomValuesQS()
        {
            // With no custom values the query string ends at the hash parameter.
            if (this.CustomValues.Count == 0)
            {
                return "";
            }
            else
            {
                string tmp = "";
                foreach (KeyValuePair<string, string> t in this.CustomValues)
                {

                    // A null value still emits the key as "&name=" with an empty value. Keys are
                    // never encoded.
                    if (t.Value != null)
                        tmp += "&" + t.Key + "=" + System.Web.HttpUtility.UrlEncode(t.Value);
                    else
                        tmp += "&" + t.Key + "=";
                }
                return tmp;
            }

        }
    }


}
