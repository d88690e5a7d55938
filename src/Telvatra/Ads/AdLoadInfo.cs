/*
 * Optional targeting data for an ad request.
 */
using System;
using System.Collections.Generic;

namespace Telvatra.Ads
{
	public class AdLoadInfo
	{
        /// <summary>
        /// Keywords and Extras start out empty rather than null, so callers can add to them
        /// directly. Birthday, Gender and ChildDirectedTreatmentTag stay null until set.
        /// </summary>
        public AdLoadInfo()
        {
            Keywords = new HashSet<string>();
            Extras = new Dictionary<string, string>();
            RequestTestAd = false;
        }

        public bool RequestTestAd;

        public HashSet<string> Keywords { get; set; }

        public DateTime? Birthday { get; set; }

        public Gender? Gender { get; set; }

        public bool? ChildDirectedTreatmentTag { get; set; }

        public Dictionary<string, string> Extras { get; set; }

    }
}
