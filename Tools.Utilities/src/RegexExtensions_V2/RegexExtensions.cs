/*
 * Reads regex matches lazily, one match at a time through NextMatch, either as sequences of group
 * values or as dictionaries keyed by group name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Tools.Utilities.StringDictionary_V2;

namespace Tools.Utilities.RegexExtensions_V2
{
    public static class RegexExtensions
    {
        public static IEnumerable<IEnumerable<string>> GetGroups(this Regex regex, string input)
        {
            Match result = regex.Match(input);

            while (result.Success)
            {
                // Group 0, the whole match, comes first. Groups that did not take part in the
                // match give an empty string.
                yield return result.Groups.Cast<Group>().Select(g => g.Value);

                result = result.NextMatch();
            }
        }

        public static IEnumerable<string> GetValues(this Regex regex, string input)
        {
            // Returns the first match's groups, or null when nothing matches.
            return regex.GetGroups(input).FirstOrDefault();
        }

        public static IEnumerable<StringDictionary<string>> GetDictionaries(this Regex regex, string input, bool ignoreCase = false)
        {
            Match result = regex.Match(input);

            while (result.Success)
            {
                var dictionary = new StringDictionary<string>(ignoreCase);
                GroupCollection groups = result.Groups;

                for (var i = 0; i < groups.Count; i++)
                {
                    // Only groups that took part are stored. Unnamed groups are keyed by their
                    // number, such as "0" for the whole match.
                    if (groups[i].Success)
                        dictionary[regex.GroupNameFromNumber(i)] = groups[i].Value;
                }

                yield return dictionary;

                result = result.NextMatch();
            }
        }

        public static StringDictionary<string> GetDictionary(this Regex regex, string input, bool ignoreCase = false)
        {
            // Returns null when the input has no match.
            return regex.GetDictionaries(input, ignoreCase).FirstOrDefault();
        }
    }
}
