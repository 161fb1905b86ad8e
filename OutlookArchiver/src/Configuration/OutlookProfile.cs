/*
 * Extends the shared office profile with Outlook-specific settings that are stored as raw strings
 * and parsed only when asked for. Clone builds the base copy, then copies these fields onto it.
 */
using PluginArchiver.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace OutlookArchiver.Configuration
{
    public class OutlookProfile : OfficeProfile
    {
        public string ExcludeFilter { get; set; }
        public string SizeThresholds { get; set; }
        public string SubjectType { get; set; }
        public string EntryID { get; set; }
        public string Subject { get; set; }
        public DateTime? ArchiveDate { get; set; }
        public int State { get; set; }

        /// <summary>
        /// The exclude filter.
        /// </summary>
        public Regex GetExcludeFilter()
        {
            // A blank or whitespace pattern yields null rather than a regex, so callers must treat
            // null as having no exclusion.
            if (!string.IsNullOrWhiteSpace(ExcludeFilter))
            {
                return new Regex(ExcludeFilter, RegexOptions.IgnoreCase);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Pairs of file extensions and size thresholds.
        /// </summary>
        public Dictionary<string, int> GetSizeThresholds()
        {
            if (string.IsNullOrWhiteSpace(SizeThresholds))
            {
                return null;
            }

            // Both lambdas share this variable, and the query runs lazily, so each segment's
            // number is set before its extensions are paired with it. For example,
            // "100:pdf:doc|50:txt" gives pdf=100, doc=100, txt=50. A non-numeric size throws
            // FormatException, and a repeated extension makes ToDictionary throw.
            int sizeThreshold = 0;

            return SizeThresholds.Split('|')
                .SelectMany(s =>
                {
                    var parts = s.Split(':');
                    sizeThreshold = int.Parse(parts[0]);
                    return parts.Skip(1);
                })
                .Select(s => new KeyValuePair<string, int>(s, sizeThreshold))
                .ToDictionary(k => k.Key, k => k.Value, StringComparer.OrdinalIgnoreCase);
        }

        public T Clone<T>() where T : OutlookProfile, new()
        {
            var profile = base.Clone<T>();

            profile.ExcludeFilter = ExcludeFilter;
            profile.SizeThresholds = SizeThresholds;
            profile.SubjectType = SubjectType;
            profile.EntryID = EntryID;
            profile.Subject = Subject;
            profile.ArchiveDate = ArchiveDate;
            profile.State = State;

            return profile;
        }

        /// <summary>
        /// Hides the base Clone so that calling it on this type returns an OutlookProfile with
        /// every field copied.
        /// </summary>
        public new OutlookProfile Clone()
        {
            return Clone<OutlookProfile>();
        }
    }
}
