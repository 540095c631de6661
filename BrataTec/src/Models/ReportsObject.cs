/*
 * A user report. The constructor stamps when with the current UTC time as whole Unix seconds in
 * decimal text, so each new report carries its creation time.
 */
using System;
using Xamarin.Forms;
using BrataTec.Helpers;


namespace BrataTec.Models
{
    public class ReportsObject
    {
        public string reporterId;

        public string when;

        public string reportedId;

        public string why;

        public ReportsObject()
        {
            // automatically get time 
            long unixTimestamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
            when = unixTimestamp.ToString();
        }
    }
}
