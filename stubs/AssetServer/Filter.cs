// Stand-in for the asset service's search: parses a filter expression, such as GqlHelper builds, and
// tests resources against it. Grammar (keywords ignore case):
//   expr   := term ("or" term)*          term := factor ("and" factor)*
//   factor := "(" expr ")" | field op value | field ("in" | "nin") "(" value ("," value)* ")"
//   value  := '...' ('' is a quote) | a bare word or number
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace AssetServer
{
    internal class Filter
    {
        private static readonly string[] WordFields = { "global_title", "global_description", "global_keywords", "global_label" };

        private readonly List<string> _tokens = new List<string>();
        private int _next;
        private readonly Func<JObject, bool> _test;

        /// <summary>
        /// The values of the match clauses: the words that were searched for.
        /// </summary>
        public readonly List<string> Words = new List<string>();

        private Filter(string text)
        {
            Tokenize(text ?? "");
            if (_tokens.Count == 0)
            {
                _test = resource => true;
                return;
            }
            _test = ParseOr();
            if (_next < _tokens.Count) throw Error("unexpected " + _tokens[_next]);
        }

        /// <summary>
        /// An empty text matches every resource. Throws JsonReaderException (sent as 400) when it can't be read.
        /// </summary>
        public static Filter Parse(string text) => new Filter(text);

        public bool Matches(JObject resource) => _test(resource);

        #region parsing

        private void Tokenize(string text)
        {
            var i = 0;
            while (i < text.Length)
            {
                var c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '(' || c == ')' || c == ',')
                {
                    _tokens.Add(c.ToString());
                    i++;
                }
                else if (c == '\'')
                {
                    // A quoted value keeps its leading quote, so it is never read as a keyword.
                    var value = new StringBuilder("'");
                    for (i++; ; i++)
                    {
                        if (i >= text.Length) throw Error("unclosed quote");
                        if (text[i] != '\'') value.Append(text[i]);
                        else if (i + 1 < text.Length && text[i + 1] == '\'') value.Append(text[++i]);
                        else break;
                    }
                    _tokens.Add(value.ToString());
                    i++;
                }
                else
                {
                    var start = i;
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && "(),'".IndexOf(text[i]) < 0) i++;
                    _tokens.Add(text.Substring(start, i - start));
                }
            }
        }

        private Func<JObject, bool> ParseOr()
        {
            var left = ParseAnd();
            while (Accept("or"))
            {
                var a = left;
                var b = ParseAnd();
                left = resource => a(resource) || b(resource);
            }
            return left;
        }

        private Func<JObject, bool> ParseAnd()
        {
            var left = ParseFactor();
            while (Accept("and"))
            {
                var a = left;
                var b = ParseFactor();
                left = resource => a(resource) && b(resource);
            }
            return left;
        }

        private Func<JObject, bool> ParseFactor()
        {
            if (Accept("("))
            {
                var inner = ParseOr();
                Expect(")");
                return inner;
            }
            var field = Take();
            var op = Take().ToLowerInvariant();
            if (op == "in" || op == "nin")
            {
                Expect("(");
                var values = new HashSet<string> { Value() };
                while (Accept(",")) values.Add(Value());
                Expect(")");
                var negate = op == "nin";
                return resource => ValuesOf(resource, field).Any(values.Contains) != negate;
            }
            var value = Value();
            switch (op)
            {
                case "eq": return resource => ValuesOf(resource, field).Any(v => v == value);
                case "ne": return resource => ValuesOf(resource, field).All(v => v != value);
                case "like":
                    var like = new Regex("^" + Regex.Escape(value.Contains('%') ? value : "%" + value + "%").Replace("%", ".*") + "$",
                        RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    return resource => ValuesOf(resource, field).Any(like.IsMatch);
                case "match":
                    Words.Add(value);
                    var terms = value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    return resource => ValuesOf(resource, field)
                        .Any(v => terms.Any(term => v.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0));
                case "lt": return resource => ValuesOf(resource, field).Any(v => Compare(v, value) < 0);
                case "le": return resource => ValuesOf(resource, field).Any(v => Compare(v, value) <= 0);
                case "gt": return resource => ValuesOf(resource, field).Any(v => Compare(v, value) > 0);
                case "ge": return resource => ValuesOf(resource, field).Any(v => Compare(v, value) >= 0);
                default: throw Error("unknown operator " + op);
            }
        }

        private bool Accept(string token)
        {
            if (_next >= _tokens.Count || !string.Equals(_tokens[_next], token, StringComparison.OrdinalIgnoreCase))
                return false;
            _next++;
            return true;
        }

        private void Expect(string token)
        {
            if (!Accept(token)) throw Error("expected " + token);
        }

        private string Take()
        {
            if (_next >= _tokens.Count) throw Error("unexpected end");
            return _tokens[_next++];
        }

        private string Value()
        {
            var token = Take();
            if (token == "(" || token == ")" || token == ",") throw Error("expected a value, not " + token);
            return token.StartsWith("'") ? token.Substring(1) : token;
        }

        private static Exception Error(string message) =>
            new Newtonsoft.Json.JsonReaderException("filter: " + message);

        #endregion

        /// <summary>
        /// resource.name and resource_container.name read the resource's field name (a dotted path goes
        /// deeper); resource.words reads the title, description, keywords and labels.
        /// </summary>
        private static IEnumerable<string> ValuesOf(JObject resource, string field)
        {
            var name = field.Substring(field.IndexOf('.') + 1);
            if (name == "words") return WordFields.SelectMany(f => Store.Texts(resource[f]));
            return Store.Texts(resource.SelectToken(name));
        }

        /// <summary>
        /// Numbers as numbers, dates as dates, anything else as text.
        /// </summary>
        private static int Compare(string a, string b)
        {
            if (decimal.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var na) &&
                decimal.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out var nb))
                return na.CompareTo(nb);
            const DateTimeStyles utc = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
            if (DateTime.TryParse(a, CultureInfo.InvariantCulture, utc, out var da) &&
                DateTime.TryParse(b, CultureInfo.InvariantCulture, utc, out var db))
                return da.CompareTo(db);
            return string.CompareOrdinal(a, b);
        }
    }
}
