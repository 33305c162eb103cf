// Stand-in for DevExpress Data filtering (not served by any registry here): a criteria object that keeps the
// criteria text (with its parameters substituted) and combines criteria with And/Or.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DevExpress.Data.Filtering
{
    public enum GroupOperatorType { And, Or }

    [Serializable]
    public class CriteriaOperator
    {
        readonly string text;

        protected CriteriaOperator() { }
        CriteriaOperator(string text) { this.text = text; }
        CriteriaOperator(string text, bool ignoreCase) { this.text = text; IgnoreCase = ignoreCase; }

        /// <summary>Set on a copy made to compare strings without case.</summary>
        internal bool IgnoreCase { get; private set; }
        internal CriteriaOperator CloneIgnoringCase() => new CriteriaOperator(ToString(), true);

        /// <summary>Parses criteria text; each ? takes the next parameter (a list becomes the items of an IN).</summary>
        public static CriteriaOperator Parse(string criteria, params object[] parameters)
        {
            // No syntax is checked here, so malformed text is kept as it is. DevExpress parses the
            // text into an operator tree and throws on a syntax error. Here the error appears only
            // when CriteriaOperatorToExpressionConverter tokenizes the text.
            if (string.IsNullOrWhiteSpace(criteria)) return null;
            var sb = new StringBuilder();
            int p = 0;
            bool inString = false;
            foreach (var c in criteria)
            {
                if (c == '\'') inString = !inString;
                if (c == '?' && !inString && parameters != null && p < parameters.Length) sb.Append(FormatValue(parameters[p++]));
                else sb.Append(c);
            }
            return new CriteriaOperator(sb.ToString());
        }

        internal static string FormatValue(object value)
        {
            switch (value)
            {
                case null: return "null";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case DateTime d: return "#" + d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "#";
                case bool b: return b ? "True" : "False";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                case IEnumerable e: return string.Join(", ", e.Cast<object>().Select(FormatValue));
                default: return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }

        public static CriteriaOperator And(params CriteriaOperator[] operands) => Combine(GroupOperatorType.And, operands);
        public static CriteriaOperator And(IEnumerable<CriteriaOperator> operands) => Combine(GroupOperatorType.And, operands);
        public static CriteriaOperator Or(params CriteriaOperator[] operands) => Combine(GroupOperatorType.Or, operands);
        public static CriteriaOperator Or(IEnumerable<CriteriaOperator> operands) => Combine(GroupOperatorType.Or, operands);

        static CriteriaOperator Combine(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            var parts = (operands ?? Enumerable.Empty<CriteriaOperator>()).Where(o => !ReferenceEquals(o, null)).ToList();
            if (parts.Count == 0) return null;
            if (parts.Count == 1) return parts[0];
            return new CriteriaOperator(string.Join(type == GroupOperatorType.And ? " And " : " Or ", parts.Select(o => "(" + o + ")")));
        }

        public static bool CriterionEquals(CriteriaOperator a, CriteriaOperator b) => string.Equals(a?.ToString(), b?.ToString(), StringComparison.Ordinal);
        public static string ToString(CriteriaOperator criteria) => criteria?.ToString() ?? string.Empty;
        public static object TryParse(string criteria, params object[] parameters) => Parse(criteria, parameters);

        public override string ToString() => text ?? string.Empty;
        /// <summary>
        /// Equality here is an ordinal comparison of the stored text. For example, "[A]=1" and "[A]
        /// = 1" are unequal, although DevExpress compares the parsed operator trees and would treat
        /// them as equal.
        /// </summary>
        public override bool Equals(object obj) => obj is CriteriaOperator o && CriterionEquals(this, o);
        public override int GetHashCode() => ToString().GetHashCode();
    }
}

namespace DevExpress.Data.Filtering.Helpers
{
    public enum ClauseType
    {
        Equals, Between, Contains, DoesNotContain,
        BeginsWith, EndsWith, Like, IsNullOrEmpty
    }
}

namespace DevExpress.Data.Helpers
{
    using DevExpress.Data.Filtering;

    public static class StringsTolowerCloningHelper
    {
        /// <summary>A copy of the criteria whose string comparisons ignore case.</summary>
        public static CriteriaOperator Process(CriteriaOperator criteria) => ReferenceEquals(criteria, null) ? null : criteria.CloneIgnoringCase();
    }
}
