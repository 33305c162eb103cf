// Stand-in for DevExpress Data (not served by any registry here): turns criteria text ([Prop] = 'x' And [N] > 5,
// In, Between, Is Null, Like, Contains/StartsWith/EndsWith, Not, Or) into a LINQ where-expression.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Data.Filtering;

namespace DevExpress.Data.Utils
{
    public static class CriteriaOperatorToExpressionConverter
    {
        public static Expression<Func<T, bool>> GetGenericWhere<T>(CriteriaOperator criteria) => Build<T>(criteria);
        public static Expression<Func<T, bool>> GetLinqToObjectsWhere<T>(CriteriaOperator criteria) => Build<T>(criteria);

        static Expression<Func<T, bool>> Build<T>(CriteriaOperator criteria)
        {
            var parameter = Expression.Parameter(typeof(T), "x");
            if (ReferenceEquals(criteria, null) || string.IsNullOrWhiteSpace(criteria.ToString()))
                return Expression.Lambda<Func<T, bool>>(Expression.Constant(true), parameter);
            var body = new Parser(criteria.ToString(), parameter, criteria.IgnoreCase).ParseAll();
            return Expression.Lambda<Func<T, bool>>(ToBool(body), parameter);
        }

        static Expression ToBool(Expression e) => e.Type == typeof(bool) ? e : Expression.Equal(Expression.Convert(e, typeof(bool?)), Expression.Constant(true, typeof(bool?)));

        sealed class Parser
        {
            readonly List<string> tokens = new List<string>();
            readonly ParameterExpression parameter;
            readonly bool ignoreCase;
            int pos;

            public Parser(string text, ParameterExpression parameter, bool ignoreCase)
            {
                this.parameter = parameter;
                this.ignoreCase = ignoreCase;
                Tokenize(text);
            }

            void Tokenize(string s)
            {
                int i = 0;
                while (i < s.Length)
                {
                    char c = s[i];
                    if (char.IsWhiteSpace(c)) { i++; continue; }
                    if (c == '[') { int j = s.IndexOf(']', i); tokens.Add(s.Substring(i, j - i + 1)); i = j + 1; continue; }
                    if (c == '#') { int j = s.IndexOf('#', i + 1); tokens.Add(s.Substring(i, j - i + 1)); i = j + 1; continue; }
                    if (c == '\'')
                    {
                        int j = i + 1;
                        while (j < s.Length && !(s[j] == '\'' && (j + 1 >= s.Length || s[j + 1] != '\''))) j += s[j] == '\'' ? 2 : 1;
                        tokens.Add(s.Substring(i, j - i + 1)); i = j + 1; continue;
                    }
                    if ("(),".IndexOf(c) >= 0) { tokens.Add(c.ToString()); i++; continue; }
                    if ("<>=!".IndexOf(c) >= 0)
                    {
                        string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                        if (two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "==") { tokens.Add(two); i += 2; } else { tokens.Add(c.ToString()); i++; }
                        continue;
                    }
                    int k = i;
                    while (k < s.Length && (char.IsLetterOrDigit(s[k]) || s[k] == '.' || s[k] == '_' || s[k] == '-' && k == i)) k++;
                    if (k == i) throw new FormatException("Unexpected character '" + c + "' in criteria: " + s);
                    tokens.Add(s.Substring(i, k - i)); i = k;
                }
            }

            string Peek => pos < tokens.Count ? tokens[pos] : null;
            bool IsWord(string w) => string.Equals(Peek, w, StringComparison.OrdinalIgnoreCase);
            string Next() => tokens[pos++];
            void Expect(string t) { if (Next() != t) throw new FormatException("'" + t + "' expected in criteria."); }

            public Expression ParseAll()
            {
                var e = ParseOr();
                if (pos != tokens.Count) throw new FormatException("Unexpected '" + Peek + "' in criteria.");
                return e;
            }

            Expression ParseOr()
            {
                var left = ParseAnd();
                while (IsWord("Or") || Peek == "||") { pos++; left = Expression.OrElse(ToBool(left), ToBool(ParseAnd())); }
                return left;
            }

            Expression ParseAnd()
            {
                var left = ParseNot();
                while (IsWord("And") || Peek == "&&") { pos++; left = Expression.AndAlso(ToBool(left), ToBool(ParseNot())); }
                return left;
            }

            Expression ParseNot()
            {
                if (IsWord("Not") || Peek == "!") { pos++; return Expression.Not(ToBool(ParseNot())); }
                return ParseComparison();
            }

            Expression ParseComparison()
            {
                var left = ParsePrimary();
                if (IsWord("Is"))
                {
                    pos++;
                    bool not = IsWord("Not"); if (not) pos++;
                    if (!IsWord("Null")) throw new FormatException("'Null' expected in criteria.");
                    pos++;
                    return not ? NotNull(left) : IsNull(left);
                }
                bool negate = false;
                if (IsWord("Not") && pos + 1 < tokens.Count && (string.Equals(tokens[pos + 1], "In", StringComparison.OrdinalIgnoreCase) || string.Equals(tokens[pos + 1], "Like", StringComparison.OrdinalIgnoreCase) || string.Equals(tokens[pos + 1], "Between", StringComparison.OrdinalIgnoreCase))) { pos++; negate = true; }
                Expression result = null;
                if (IsWord("In"))
                {
                    pos++; Expect("(");
                    var items = new List<Expression>();
                    while (Peek != ")") { items.Add(ParsePrimary()); if (Peek == ",") pos++; }
                    Expect(")");
                    result = items.Count == 0 ? (Expression)Expression.Constant(false) : items.Select(i => Compare("=", left, i)).Aggregate(Expression.OrElse);
                }
                else if (IsWord("Between"))
                {
                    pos++; Expect("(");
                    var low = ParsePrimary(); Expect(",");
                    var high = ParsePrimary(); Expect(")");
                    result = Expression.AndAlso(Compare(">=", left, low), Compare("<=", left, high));
                }
                else if (IsWord("Like"))
                {
                    pos++;
                    var pattern = ParsePrimary() as ConstantExpression;
                    var p = Convert.ToString(pattern?.Value) ?? string.Empty;
                    // Only a % at either end is honoured, and no other wildcard is recognised. For
                    // example, 'ab%' becomes StartsWith("ab"), '%ab%' becomes Contains("ab"), and
                    // 'a%b' becomes Equals("a%b"), so the middle % is matched literally.
                    // DevExpress Like treats % and _ as wildcards anywhere in the pattern.
                    bool starts = p.EndsWith("%"), ends = p.StartsWith("%");
                    var core = Expression.Constant(p.Trim('%'));
                    result = StringCall(starts && ends ? "Contains" : starts ? "StartsWith" : ends ? "EndsWith" : "Equals", left, core);
                }
                else if (Peek == "=" || Peek == "==" || Peek == "<>" || Peek == "!=" || Peek == "<" || Peek == ">" || Peek == "<=" || Peek == ">=")
                {
                    var op = Next();
                    result = Compare(op, left, ParsePrimary());
                }
                if (result == null) return left;
                return negate ? Expression.Not(result) : result;
            }

            Expression ParsePrimary()
            {
                var t = Next();
                if (t == "(") { var e = ParseOr(); Expect(")"); return e; }
                if (t.StartsWith("[")) return Member(t.Substring(1, t.Length - 2));
                if (t.StartsWith("'")) return Expression.Constant(t.Substring(1, t.Length - 2).Replace("''", "'"));
                if (t.StartsWith("#")) return Expression.Constant(DateTime.Parse(t.Trim('#'), CultureInfo.InvariantCulture));
                if (string.Equals(t, "True", StringComparison.OrdinalIgnoreCase)) return Expression.Constant(true);
                if (string.Equals(t, "False", StringComparison.OrdinalIgnoreCase)) return Expression.Constant(false);
                if (string.Equals(t, "Null", StringComparison.OrdinalIgnoreCase)) return Expression.Constant(null);
                if (t.Length > 0 && (char.IsDigit(t[0]) || t[0] == '-'))
                {
                    var n = t.TrimEnd('m', 'M', 'L', 'l', 'f', 'F', 'd', 'D');
                    if (long.TryParse(n, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return Expression.Constant(l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l);
                    return Expression.Constant(decimal.Parse(n, NumberStyles.Float, CultureInfo.InvariantCulture));
                }
                if (Peek == "(")
                {
                    pos++;
                    var args = new List<Expression>();
                    while (Peek != ")") { args.Add(ParseOr()); if (Peek == ",") pos++; }
                    Expect(")");
                    switch (t.ToLowerInvariant())
                    {
                        case "contains": return StringCall("Contains", args[0], args[1]);
                        case "startswith": return StringCall("StartsWith", args[0], args[1]);
                        case "endswith": return StringCall("EndsWith", args[0], args[1]);
                        case "isnull": return args.Count == 1 ? IsNull(args[0]) : Expression.Coalesce(args[0], Expression.Convert(args[1], args[0].Type));
                        case "isnullorempty": return Expression.Call(typeof(string).GetMethod(nameof(string.IsNullOrEmpty)), Expression.Convert(args[0], typeof(string)));
                        case "lower": case "tolower": return Expression.Call(Expression.Convert(args[0], typeof(string)), typeof(string).GetMethod(nameof(string.ToLower), Type.EmptyTypes));
                        case "upper": case "toupper": return Expression.Call(Expression.Convert(args[0], typeof(string)), typeof(string).GetMethod(nameof(string.ToUpper), Type.EmptyTypes));
                    }
                    // Only the functions listed above are translated. Any other criteria function,
                    // such as Len or Iif, throws NotSupportedException here, although the
                    // DevExpress criteria language supports them.
                    throw new NotSupportedException("Criteria function '" + t + "' is not supported.");
                }
                return Member(t);
            }

            Expression Member(string path)
            {
                Expression e = parameter;
                foreach (var part in path.Split('.')) e = Expression.PropertyOrField(e, part);
                return e;
            }

            static Expression IsNull(Expression e) => e.Type.IsValueType && Nullable.GetUnderlyingType(e.Type) == null ? (Expression)Expression.Constant(false) : Expression.Equal(e, Expression.Constant(null, e.Type));
            static Expression NotNull(Expression e) => Expression.Not(IsNull(e));

            Expression Lowered(Expression e) => ignoreCase && e.Type == typeof(string) ? Expression.Call(e, typeof(string).GetMethod(nameof(string.ToLower), Type.EmptyTypes)) : e;

            Expression StringCall(string method, Expression target, Expression argument)
            {
                var t = Lowered(target.Type == typeof(string) ? target : Expression.Call(target, typeof(object).GetMethod(nameof(ToString))));
                var a = Lowered(argument.Type == typeof(string) ? argument : Expression.Convert(argument, typeof(string)));
                var call = Expression.Call(t, typeof(string).GetMethod(method, new[] { typeof(string) }), a);
                return target.Type.IsValueType ? (Expression)call : Expression.AndAlso(Expression.NotEqual(target, Expression.Constant(null, target.Type)), call);
            }

            Expression Compare(string op, Expression left, Expression right)
            {
                if (right is ConstantExpression rc && rc.Value == null && (op == "=" || op == "==")) return IsNull(left);
                if (right is ConstantExpression rn && rn.Value == null && (op == "<>" || op == "!=")) return NotNull(left);
                Unify(ref left, ref right);
                if (left.Type == typeof(string))
                {
                    left = Lowered(left); right = Lowered(right);
                    if (op != "=" && op != "==" && op != "<>" && op != "!=")
                    {
                        var cmp = Expression.Call(typeof(string).GetMethod(nameof(string.Compare), new[] { typeof(string), typeof(string) }), left, right);
                        left = cmp; right = Expression.Constant(0);
                    }
                }
                switch (op)
                {
                    case "=": case "==": return Expression.Equal(left, right);
                    case "<>": case "!=": return Expression.NotEqual(left, right);
                    case "<": return Expression.LessThan(left, right);
                    case ">": return Expression.GreaterThan(left, right);
                    case "<=": return Expression.LessThanOrEqual(left, right);
                    default: return Expression.GreaterThanOrEqual(left, right);
                }
            }

            static void Unify(ref Expression left, ref Expression right)
            {
                if (left.Type == right.Type) return;
                if (right is ConstantExpression c) { right = ConvertConstant(c.Value, left.Type); return; }
                if (left is ConstantExpression lc) { left = ConvertConstant(lc.Value, right.Type); return; }
                var target = Nullable.GetUnderlyingType(left.Type) != null ? left.Type : Nullable.GetUnderlyingType(right.Type) != null ? right.Type : left.Type;
                if (left.Type != target) left = Expression.Convert(left, target);
                if (right.Type != target) right = Expression.Convert(right, target);
            }

            static Expression ConvertConstant(object value, Type type)
            {
                if (value == null) return Expression.Constant(null, type);
                var underlying = Nullable.GetUnderlyingType(type) ?? type;
                object converted = underlying.IsEnum ? Enum.ToObject(underlying, value) : Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
                return Expression.Constant(converted, type);
            }
        }
    }
}
