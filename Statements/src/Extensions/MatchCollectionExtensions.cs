/*
 * Copies each Match from a MatchCollection, in order, into a new List<Match>, so callers can use
 * list operations on regex results.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Statements.Extensions
{
    public static class MatchCollectionExtensions
    {
        public static List<Match> ToList(this MatchCollection matchCollection)
        {
            var returnedMatches = new List<Match>();

            // The explicit Match type casts each item, since MatchCollection's non-generic
            // enumerator yields object.
            foreach (Match match in matchCollection)
            {
                returnedMatches.Add(match);
            }

            return returnedMatches;
        }
    }
}
