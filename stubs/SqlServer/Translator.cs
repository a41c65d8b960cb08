// Stand-in for SQL Server (stubs/SqlServer): translates the T-SQL that the library writes into
// PostgreSQL's dialect. Identifiers ([Name], "Name" or bare) are lower-cased and quoted; the
// functions and operators that PostgreSQL can take by itself (YEAR, LEN, GETDATE, text + text,
// datetime + datetime...) are created by setup.sql; the rest is rewritten here: TOP n, ISNULL,
// IIF, CONVERT/CAST types, DATEADD/DATEDIFF date parts, N'..' strings and "0AND" tokens.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public static class Translator
{
    enum Kind { Space, Text, Ident, Word, Number, Param, Punct }

    sealed record Token(Kind Kind, string Value);

    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "select", "from", "where", "and", "or", "not", "as", "on", "join", "inner", "left", "right", "outer", "full",
        "cross", "union", "all", "distinct", "order", "by", "group", "having", "asc", "desc", "case", "when", "then",
        "else", "end", "in", "is", "null", "like", "between", "exists", "insert", "into", "values", "update", "set",
        "delete", "top", "with", "limit", "offset", "create", "table", "drop", "except", "intersect", "escape"
    };

    static readonly Dictionary<string, string> DateParts = new(StringComparer.OrdinalIgnoreCase)
    {
        ["year"] = "year", ["yy"] = "year", ["yyyy"] = "year", ["quarter"] = "quarter", ["qq"] = "quarter", ["q"] = "quarter",
        ["month"] = "month", ["mm"] = "month", ["m"] = "month", ["week"] = "week", ["wk"] = "week", ["ww"] = "week",
        ["day"] = "day", ["dd"] = "day", ["d"] = "day", ["dayofyear"] = "day", ["dy"] = "day", ["y"] = "day",
        ["hour"] = "hour", ["hh"] = "hour", ["minute"] = "minute", ["mi"] = "minute", ["n"] = "minute",
        ["second"] = "second", ["ss"] = "second", ["s"] = "second"
    };

    /// <summary>
    /// Returns the PostgreSQL text and, for the result's column names, each lower-cased
    /// identifier with the spelling the T-SQL gave it.
    /// </summary>
    public static (string Sql, IReadOnlyDictionary<string, string> Names) Translate(string tsql)
    {
        var names = new Dictionary<string, string>();
        var tokens = Tokenize(tsql, names);
        return (Emit(tokens), names);
    }

    static List<Token> Tokenize(string s, Dictionary<string, string> names)
    {
        var list = new List<Token>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            int start = i;
            if (char.IsWhiteSpace(c))
            {
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                list.Add(new Token(Kind.Space, " "));
            }
            else if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
            {
                while (i < s.Length && s[i] != '\n') i++;
                list.Add(new Token(Kind.Space, " "));
            }
            else if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
            {
                int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = e < 0 ? s.Length : e + 2;
                list.Add(new Token(Kind.Space, " "));
            }
            else if (c == '\'')
            {
                i++;
                while (i < s.Length && !(s[i] == '\'' && (i + 1 >= s.Length || s[i + 1] != '\''))) i += s[i] == '\'' ? 2 : 1;
                i++;
                // N'..' is a plain string here.
                if (list.Count > 0 && list[^1].Kind == Kind.Word && list[^1].Value is "N" or "n") list.RemoveAt(list.Count - 1);
                list.Add(new Token(Kind.Text, s.Substring(start, Math.Min(i, s.Length) - start)));
            }
            else if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                int e = s.IndexOf(close, i + 1);
                string name = s.Substring(i + 1, e - i - 1);
                i = e + 1;
                list.Add(new Token(Kind.Ident, name));
                names[name.ToLowerInvariant()] = name;
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                list.Add(new Token(Kind.Number, s.Substring(start, i - start)));
                // "0AND": a number glued to a word is two tokens.
                if (i < s.Length && (char.IsLetter(s[i]) || s[i] == '_')) list.Add(new Token(Kind.Space, " "));
            }
            else if (c == '@')
            {
                i++;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@')) i++;
                list.Add(new Token(Kind.Param, s.Substring(start, i - start)));
            }
            else if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '$' || s[i] == '#')) i++;
                string word = s.Substring(start, i - start);
                list.Add(new Token(Kind.Word, word));
                if (!Keywords.Contains(word)) names.TryAdd(word.ToLowerInvariant(), word);
            }
            else
            {
                string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                if (two is "<>" or "<=" or ">=" or "!=" or "!<" or "!>" or "||") { list.Add(new Token(Kind.Punct, two)); i += 2; }
                else { list.Add(new Token(Kind.Punct, c.ToString())); i++; }
            }
        }
        return list;
    }

    static string Emit(List<Token> tokens)
    {
        var sb = new StringBuilder();
        int? top = null;
        for (int i = 0; i < tokens.Count; i++)
        {
            Token t = tokens[i];
            if (t.Kind == Kind.Word)
            {
                string w = t.Value.ToLowerInvariant();
                int open = NextNonSpace(tokens, i + 1);
                bool call = open < tokens.Count && tokens[open].Value == "(";
                // Only the first TOP of each Emit call is taken, and it always becomes a LIMIT
                // appended after the whole text; a TOP n PERCENT keeps n as a row count and leaves
                // PERCENT as a quoted name, and TOP (@p) fails in int.Parse, whereas SQL Server
                // takes a percentage of the rows and accepts a parameter there.
                if (w == "top" && top == null)
                {
                    int n = NextNonSpace(tokens, i + 1);
                    if (tokens[n].Value == "(")
                    {
                        int close = Matching(tokens, n);
                        top = int.Parse(Emit(tokens.GetRange(n + 1, close - n - 1)).Trim());
                        i = close;
                    }
                    else
                    {
                        top = int.Parse(tokens[n].Value);
                        i = n;
                    }
                    continue;
                }
                if (call && w is "isnull" or "iif" or "convert" or "cast" or "dateadd" or "datediff" or "datepart")
                {
                    int close = Matching(tokens, open);
                    var args = SplitArgs(tokens.GetRange(open + 1, close - open - 1));
                    sb.Append(Function(w, args));
                    i = close;
                    continue;
                }
                if (call && !Keywords.Contains(w))
                {
                    sb.Append(w);
                    continue;
                }
                sb.Append(Keywords.Contains(w) ? w : Quote(t.Value));
                continue;
            }
            if (t.Value == "(" && t.Kind == Kind.Punct)
            {
                int close = Matching(tokens, i);
                sb.Append('(').Append(Emit(tokens.GetRange(i + 1, close - i - 1))).Append(')');
                i = close;
                continue;
            }
            switch (t.Kind)
            {
                case Kind.Ident: sb.Append(Quote(t.Value)); break;
                case Kind.Param: sb.Append(t.Value); break;
                default: sb.Append(t.Value); break;
            }
        }
        if (top != null) sb.Append(" LIMIT ").Append(top);
        return sb.ToString();
    }

    /// <summary>
    /// The type that PostgreSQL found a NULL of a UNION branch, typed text, to meet; null when the
    /// error is another.
    /// </summary>
    public static string TypeForUntypedNulls(Npgsql.PostgresException error)
    {
        // SQL Server gives a bare NULL in a UNION the type of the other branches; PostgreSQL can
        // type it text and fail with SQLSTATE 42804, and the type named in that message is what
        // TypeNulls then casts the NULLs to.
        var m = Regex.Match(error.MessageText, "^UNION types (.+) and text cannot be matched$");
        return error.SqlState == "42804" && m.Success ? m.Groups[1].Value : null;
    }

    /// <summary>Gives the selected NULLs ("null as name") of a translated query that type.</summary>
    public static string TypeNulls(string sql, string type) => Regex.Replace(sql, @"\bnull(?=\s+as\s)", "CAST(NULL AS " + type + ")");

    static string Quote(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

    static string Function(string name, List<List<Token>> args)
    {
        switch (name)
        {
            case "isnull":
                return "COALESCE(" + string.Join(",", args.Select(Emit)) + ")";
            case "iif":
                return "(CASE WHEN " + Emit(args[0]) + " THEN " + Emit(args[1]) + " ELSE " + Emit(args[2]) + " END)";
            case "convert":
                // A third CONVERT argument, the style that SQL Server uses to format dates and
                // numbers, is dropped here, so converted values take PostgreSQL's own text format.
                return "CAST(" + Emit(args[1]) + " AS " + SqlType(args[0]) + ")";
            case "cast":
                {
                    var arg = args[0];
                    int asAt = arg.FindLastIndex(t => t.Kind == Kind.Word && t.Value.Equals("as", StringComparison.OrdinalIgnoreCase));
                    return "CAST(" + Emit(arg.GetRange(0, asAt)) + " AS " + SqlType(arg.GetRange(asAt + 1, arg.Count - asAt - 1)) + ")";
                }
            default:
                // dateadd, datediff, datepart: the date part becomes a string argument.
                string part = string.Concat(args[0].Select(t => t.Value)).Trim();
                return name + "('" + DateParts.GetValueOrDefault(part, part.ToLowerInvariant()) + "'," + string.Join(",", args.Skip(1).Select(Emit)) + ")";
        }
    }

    static string SqlType(List<Token> type)
    {
        string t = Regex.Replace(string.Concat(type.Select(x => x.Kind == Kind.Ident ? x.Value : x.Value)).Trim().ToLowerInvariant(), @"\s+", "");
        var m = Regex.Match(t, @"^(\w+)(\((.*)\))?$");
        string baseType = m.Groups[1].Value;
        string size = m.Groups[3].Value;
        switch (baseType)
        {
            case "datetime":
            case "datetime2":
            case "smalldatetime": return "timestamp";
            case "date": return "date";
            case "time": return "time";
            case "varchar":
            case "nvarchar":
            // char and nchar become varchar, so values are not padded with spaces to their length
            // as SQL Server's fixed-length char is.
            case "char":
            case "nchar": return size == "" || size == "max" ? "varchar" : "varchar(" + size + ")";
            case "text":
            case "ntext": return "text";
            case "int": return "integer";
            case "tinyint":
            case "bit": return "smallint";
            case "bigint": return "bigint";
            case "smallint": return "smallint";
            case "decimal":
            case "numeric": return size == "" ? "numeric" : "numeric(" + size + ")";
            case "float":
            case "real": return "double precision";
            case "money": return "numeric(19,4)";
            case "uniqueidentifier": return "uuid";
            case "varbinary":
            case "image": return "bytea";
            default: return t;
        }
    }

    static int NextNonSpace(List<Token> tokens, int i)
    {
        while (i < tokens.Count && tokens[i].Kind == Kind.Space) i++;
        return i;
    }

    static int Matching(List<Token> tokens, int open)
    {
        int depth = 0;
        for (int i = open; i < tokens.Count; i++)
        {
            if (tokens[i].Kind != Kind.Punct) continue;
            if (tokens[i].Value == "(") depth++;
            else if (tokens[i].Value == ")" && --depth == 0) return i;
        }
        throw new FormatException("unbalanced parentheses");
    }

    static List<List<Token>> SplitArgs(List<Token> tokens)
    {
        var args = new List<List<Token>> { new List<Token>() };
        int depth = 0;
        foreach (var t in tokens)
        {
            if (t.Kind == Kind.Punct && t.Value == "(") depth++;
            if (t.Kind == Kind.Punct && t.Value == ")") depth--;
            if (depth == 0 && t.Kind == Kind.Punct && t.Value == ",") args.Add(new List<Token>());
            else args[^1].Add(t);
        }
        return args;
    }
}
