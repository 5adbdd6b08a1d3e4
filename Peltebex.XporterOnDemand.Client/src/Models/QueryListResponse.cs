/*
 * Lists the available endpoints and queries, and decides whether a set of session scopes satisfies
 * a query's Scope expression. A Scope string is read as comma-separated alternatives, and each
 * alternative is a set of required scopes joined by ampersands. CanRunQuery grants access when any
 * one alternative is fully held. ScopesUsedList flattens the same expression into its distinct
 * scope names, and the instance CanRunQuery applies the static rule to the query's own Scope.
 */
using System.Collections.Generic;
using System.Linq;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class QueryListResponse : ApiResponseBase
    {
        public List<ApiEndpoint> Endpoints { get; set; }
        public List<QueryInfo> Queries { get; set; }
    }

    public class QueryInfo
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Documentation { get; set; }
        public string Scope { get; set; }
        public string ResultSetNames { get; set; }
        public string Options { get; set; }
        public string Parameters { get; set; }

        public bool CanRunQuery(IEnumerable<string> sessionscopes)
        {
            return CanRunQuery(sessionscopes, this.Scope);
        }


        public static bool CanRunQuery(IEnumerable<string> sessionscopes, string Scope)
        {
            // A null or empty Scope denies access before any wildcard is checked, so even a
            // session holding "*" cannot run such a query.
            if (string.IsNullOrEmpty(Scope))
            {
                return false;
            }

            if (sessionscopes == null)
            {
                return false;
            }

            // A session holding "*" passes any non-empty Scope. Otherwise matching is exact and
            // case-sensitive, and session entries are not trimmed.
            if (sessionscopes.Contains("*"))
            {
                return true;
            }

            if (Scope == "*")
            {
                return true;
            }

            foreach (var alternative in Scope.Split(','))
            {
                // An alternative that is "*" after trimming grants access even inside a list, as
                // in "a, *".
                if (alternative.Trim() == "*")
                {
                    return true;
                }

                var terms = alternative.Split('&');
                // lastTermHeld stays false until a non-empty term is found held, so an alternative
                // made only of blanks, such as the middle of "a,,b", never grants access.
                var lastTermHeld = false;
                var allTermsHeld = true;

                foreach (var term in terms)
                {
                    var trimmedTerm = term.Trim();
                    if (trimmedTerm != "")
                    {
                        if (sessionscopes.Contains(trimmedTerm))
                        {
                            lastTermHeld = true;
                        }
                        else
                        {
                            lastTermHeld = false;
                            allTermsHeld = false;
                        }
                    }
                }

                // Example: Scope "a&b, c" with session {"c"} fails "a&b" on a, then " c" finds c
                // held and returns true. With session {"a"}, both alternatives fail and the method
                // returns false.
                if (lastTermHeld && allTermsHeld)
                {
                    return true;
                }
            }

            return false;
        }


        public static List<string> ScopesUsedList(string Scope)
        {
            var scopes = new List<string>();

            // A null, empty or exactly "*" Scope gives an empty list. A padded " * " also yields
            // nothing, because trimmed "*" terms are dropped.
            if (!string.IsNullOrEmpty(Scope) && Scope != "*")
            {
                foreach (var alternative in Scope.Split(','))
                {
                    foreach (var term in alternative.Split('&'))
                    {
                        var scope = term.Trim();
                        if (scope != "" && scope != "*")
                        {
                            scopes.Add(scope);
                        }
                    }
                }
            }

            // Duplicates are removed, so "a&b, b, *" gives a and b.
            return scopes.Distinct().ToList();
        }
    }
}
