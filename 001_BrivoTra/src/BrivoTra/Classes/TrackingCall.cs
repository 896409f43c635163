/*
 * Builds one tracking event as a URL query string. Create stamps the event with the game key and
 * device id from StateService, two UTC timestamps and an MD5 hash over them, then adds a
 * hardware-id custom value. Callers add further custom values and finally call GetQuerystring,
 * which joins the fixed fields with the custom ones.
 */
using System;
using System.Collections.Generic;
using BrivoTra.Services;
using System.Globalization;
using System.Web;

namespace BrivoTra.Classes
{
    public class TrackingCall
    {
        internal string Event;
        internal string GameKey;
        internal string DUID;
        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated name, so each name can be added
        /// only once, and "hwid" is already taken by Create.
        /// </summary>
        Dictionary<string, string> CustomValues = new Dictionary<string, string>();
        public string EventTime;
        public string Now;
        public string Hash;


        public static TrackingCall Create(string eventname)
        {
            TrackingCall tc = new TrackingCall();
            tc.Event = eventname;
            tc.GameKey = StateService.GameKey;
            tc.DUID = StateService.RandDUID;
            tc.Now = tc.UTCNow();
            tc.EventTime = tc.UTCNow();
            // This must run after GameKey, DUID, EventTime and Now are set, because all four feed
            // the hash.
            tc.UpdateHash();
            tc.AddCustomValue("hwid", UtilService.GenerateHWID());
            return tc;
        }

        public void AddCustomValue(string name, bool value)
        {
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
        public void AddCustomValue(string name, Double value)
        {
            // Uses the invariant culture, so the decimal separator is a point on every machine.
            CustomValues.Add(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public static TrackingCall CreateFromLog(string log)
        {
            return new TrackingCall();
        }

        private void UpdateHash()
        {
            // The four fields and a constant string are joined with no separators before hashing.
            Hash = UtilService.MD5(GameKey + DUID + EventTime + Now + "HASH_SALT_PLACEHOLDER");
        }

        private string UTCNow()
        {
            // Gives fourteen digits, year through second, with no separators.
            return DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        private void UpdateNowTime()
        {
            Now = UTCNow();
        }

        internal string GetQuerystring()
        {
            return String.Format(@"event={0}&gk={1}&duid={2}&tutc={3}&tutcnow={4}&hash={5}{6}",Event,GameKey,DUID,EventTime,Now,Hash,CustomValuesQS());
        }

        private string CustomValuesQS()
        {
            if (CustomValues.Count == 0)
                return "";
            else
            {
                string toReturn = "";
                foreach (KeyValuePair<string, string> pair in CustomValues)
                {
                    if(pair.Value != null)
                    {
                        // Only values are URL-encoded; names are written as given, and a null
                        // value yields an empty "name=" pair.
                        toReturn += "&" + pair.Key + "=" + HttpUtility.UrlEncode(pair.Value);
                    }else
                    {
                        toReturn += "&" + pair.Key + "=";
                    }
                }
                return toReturn;
            }
        }


    }
}
