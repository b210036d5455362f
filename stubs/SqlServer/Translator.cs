// stubs/SqlServer: turns a T-SQL batch into PostgreSQL statements. It covers the constructs the
// suite's SQL uses and no more: [names], catalog..table and catalog.dbo.table names, with (nolock),
// DECLARE/SET of variables, TOP, CONVERT, CAST to SQL Server types, EXEC of procedures (which are
// PostgreSQL functions), UPDATE ... FROM ... JOIN, ALTER VIEW and the DDL of CREATE/ALTER TABLE.
// Everything else (ISNULL, GETDATE, DATEADD, CHARINDEX, string +, ...) is left to the functions of
// the tsql schema (db/tsql.sql).
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Turns a T-SQL batch into a list of PostgreSQL statements. Translate tokenizes the text, and
/// Split cuts the tokens into statements at top-level semicolons or at keywords that begin a new
/// statement. TranslateStatement then rewrites each statement through RemoveHints, Names, Ddl,
/// UpdateFrom, Functions and Top, and Render writes the SQL text. Variables from DECLARE and SET
/// are kept in _vars for the life of the Translator, and each use is inlined as a cast of the
/// stored expression. Names listed in paramNames become $1, $2 and so on in order of first use, and
/// Params records which parameter index each placeholder refers to.
/// </summary>
public sealed class PgStatement
{
    public string Sql;
    public List<int> Params = new();
    public bool DiscardResult;
    public ushort Command = 0xE0;
    public Dictionary<string, string> Spellings = new(StringComparer.OrdinalIgnoreCase);
}

public sealed class Translator
{
    enum K { Str, QIdent, Ident, Num, Op }

    sealed class Tok
    {
        public K Kind;
        public string Text;
        public Tok(K kind, string text) { Kind = kind; Text = text; }
        public bool Is(string word) => (Kind == K.Ident || Kind == K.Op) && Text.Equals(word, StringComparison.OrdinalIgnoreCase);
        public bool IsWord => Kind == K.Ident || Kind == K.QIdent;
        public override string ToString() => Text;
    }

    readonly List<string> _paramNames;
    readonly Func<string, ProcInfo> _resolveProc;
    readonly Dictionary<string, (string Type, List<Tok> Value)> _vars = new(StringComparer.OrdinalIgnoreCase);

    public Translator(List<string> paramNames, Func<string, ProcInfo> resolveProc)
    {
        _paramNames = paramNames;
        _resolveProc = resolveProc;
    }

    public List<PgStatement> Translate(string batch)
    {
        var result = new List<PgStatement>();
        foreach (var statement in Split(Tokenize(batch)))
        {
            var st = TranslateStatement(statement);
            if (st != null) result.Add(st);
        }
        return result;
    }

    // -------------------------------------------------------------------------------------------
    // tokens

    static List<Tok> Tokenize(string s)
    {
        var list = new List<Tok>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
            {
                int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? s.Length : end + 2;
                continue;
            }
            // An N'...' literal gives the same string token as '...', so the nvarchar/varchar
            // distinction that SQL Server makes is lost.
            if ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\'') { i++; c = '\''; }
            if (c == '\'' || c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : c;
                var sb = new StringBuilder();
                i++;
                while (i < s.Length)
                {
                    if (s[i] == close)
                    {
                        if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                        break;
                    }
                    sb.Append(s[i++]);
                }
                i++;
                list.Add(new Tok(c == '\'' ? K.Str : K.QIdent, sb.ToString()));
                continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
            {
                int start = i;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                list.Add(new Tok(K.Ident, s.Substring(start, i - start)));
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                int start = i;
                if (c == '0' && i + 1 < s.Length && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    i += 2;
                    while (i < s.Length && Uri.IsHexDigit(s[i])) i++;
                    // A 0x... binary literal becomes a string token holding \x and the hex digits,
                    // whereas in SQL Server it is a varbinary constant.
                    list.Add(new Tok(K.Str, "\\x" + s.Substring(start + 2, i - start - 2)));
                    continue;
                }
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                {
                    i += 2;
                    while (i < s.Length && char.IsDigit(s[i])) i++;
                }
                list.Add(new Tok(K.Num, s.Substring(start, i - start)));
                continue;
            }
            string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
            if (two is "<>" or "!=" or ">=" or "<=" or "!<" or "!>" or "::" or "||")
            {
                list.Add(new Tok(K.Op, two == "!<" ? ">=" : two == "!>" ? "<=" : two));
                i += 2;
                continue;
            }
            list.Add(new Tok(K.Op, c.ToString()));
            i++;
        }
        return list;
    }

    static readonly HashSet<string> AlwaysStarts = new(StringComparer.OrdinalIgnoreCase)
        { "declare", "exec", "execute", "truncate", "alter", "create", "drop", "print", "use", "begin", "commit", "rollback" };
    static readonly HashSet<string> QueryStarts = new(StringComparer.OrdinalIgnoreCase)
        { "select", "insert", "update", "delete", "with", "set" };
    static readonly HashSet<string> Prefixes = new(StringComparer.OrdinalIgnoreCase)
        { "declare", "set", "truncate", "exec", "execute", "print", "use", "drop" };

    static List<List<Tok>> Split(List<Tok> tokens)
    {
        var statements = new List<List<Tok>>();
        var current = new List<Tok>();
        int depth = 0;
        foreach (var t in tokens)
        {
            if (t.Kind == K.Op && t.Text == "(") depth++;
            if (t.Kind == K.Op && t.Text == ")") depth--;
            if (depth == 0 && t.Kind == K.Op && t.Text == ";")
            {
                if (current.Count > 0) statements.Add(current);
                current = new List<Tok>();
                continue;
            }
            if (depth == 0 && current.Count > 0 && t.Kind == K.Ident)
            {
                bool split = AlwaysStarts.Contains(t.Text) && !(current[0].Is("alter") && t.Is("drop"))
                    || QueryStarts.Contains(t.Text) && Prefixes.Contains(current[0].Text);
                if (split)
                {
                    statements.Add(current);
                    current = new List<Tok>();
                }
            }
            current.Add(t);
        }
        if (current.Count > 0) statements.Add(current);
        return statements;
    }

    // -------------------------------------------------------------------------------------------
    // statements

    PgStatement TranslateStatement(List<Tok> t)
    {
        var first = t[0];
        // DECLARE sends nothing to the server. Its expression is copied into every later use, so
        // an initializer such as GETDATE() is evaluated again at each reference rather than once
        // as in SQL Server.
        if (first.Is("declare")) { Declare(t); return null; }
        if (first.Is("set"))
        {
            if (t.Count > 1 && t[1].Text.StartsWith("@") && !t[1].Text.StartsWith("@@"))
            {
                int eq = t.FindIndex(x => x.Is("="));
                if (!_vars.TryGetValue(t[1].Text, out var v))
                    throw new TdsException(137, $"Must declare the scalar variable \"{t[1].Text}\".");
                _vars[t[1].Text] = (v.Type, Names(RemoveHints(t.Skip(eq + 1).ToList())));
            }
            // Any other SET option is dropped without effect, while SQL Server applies it to the
            // session.
            return null; // SET NOCOUNT, SET ANSI_NULLS, SET TRANSACTION ISOLATION LEVEL ...
        }
        // PRINT sends no message and USE does not change the database, unlike SQL Server.
        if (first.Is("print") || first.Is("use")) return null;
        // Transaction statements in the text raise error 50000 here, whereas SQL Server would run
        // them.
        if (first.Is("begin") || first.Is("commit") || first.Is("rollback"))
            throw new TdsException(50000, "transactions in T-SQL text are not supported by the stand-in; use SqlTransaction");

        var spellings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var x in t) if (x.IsWord && !spellings.ContainsKey(x.Text)) spellings[x.Text] = x.Text;
        t = Names(RemoveHints(t));
        // ALTER TABLE ... CHECK or NOCHECK CONSTRAINT without ADD is dropped, so the constraint is
        // neither enabled nor disabled as it would be in SQL Server.
        if (first.Is("alter") && t.Count > 2 && t[1].Is("table") && t.Skip(2).Any(x => x.Is("check") || x.Is("nocheck")) && t.Any(x => x.Is("constraint")) && !t.Any(x => x.Is("add")))
            return null;
        if (first.Is("exec") || first.Is("execute")) return Exec(t);

        var st = new PgStatement
        {
            Spellings = spellings,
            Command = first.Is("select") || first.Is("with") ? (ushort)0xC1 : first.Is("insert") ? (ushort)0xC3
                : first.Is("delete") ? (ushort)0xC4 : first.Is("update") ? (ushort)0xC5 : (ushort)0xE0,
        };
        if (first.Is("alter") && t.Count > 1 && t[1].Is("view"))
            t = new[] { new Tok(K.Ident, "create"), new Tok(K.Ident, "or"), new Tok(K.Ident, "replace") }.Concat(t.Skip(1)).ToList();
        if (first.Is("create") || first.Is("alter")) t = Ddl(t);
        if (first.Is("update")) t = UpdateFrom(t);
        t = Top(Functions(t));
        st.Sql = Render(t, st.Params);
        return st;
    }

    void Declare(List<Tok> t)
    {
        // DECLARE @a type [= expr] [, @b type [= expr]]
        int i = 1;
        while (i < t.Count)
        {
            string name = t[i++].Text;
            int typeStart = i;
            i = SkipType(t, i);
            string type = MapType(t.GetRange(typeStart, i - typeStart));
            var value = new List<Tok>();
            if (i < t.Count && t[i].Is("="))
            {
                i++;
                int depth = 0;
                while (i < t.Count && !(depth == 0 && t[i].Is(",")))
                {
                    if (t[i].Is("(")) depth++;
                    if (t[i].Is(")")) depth--;
                    value.Add(t[i++]);
                }
            }
            _vars[name] = (type, value.Count > 0 ? Names(RemoveHints(value)) : new List<Tok> { new(K.Ident, "null") });
            if (i < t.Count && t[i].Is(",")) i++;
        }
    }

    PgStatement Exec(List<Tok> t)
    {
        int i = 1;
        // In EXEC @r = proc, the @r = part is skipped and the procedure's return status is never
        // stored in @r, unlike SQL Server.
        if (t.Count > 3 && t[1].Text.StartsWith("@") && t[2].Is("=")) i = 3;
        string name = t[i++].Text;
        for (; i + 1 < t.Count && t[i].Is("."); i += 2) name = name + ".." + t[i + 1].Text;
        var proc = _resolveProc(name);
        var args = new List<Tok>();
        foreach (var arg in SplitArgs(t, i, t.Count))
        {
            if (args.Count > 0) args.Add(new Tok(K.Op, ","));
            if (arg.Count > 2 && arg[0].Text.StartsWith("@") && arg[1].Is("="))
            {
                args.Add(new Tok(K.Ident, arg[0].Text.TrimStart('@').ToLowerInvariant()));
                args.Add(new Tok(K.Op, "=>"));
                arg.RemoveRange(0, 2);
            }
            args.AddRange(arg);
        }
        var call = new List<Tok> { new(K.Ident, proc.QualifiedName), new(K.Op, "(") };
        call.AddRange(Functions(args));
        call.Add(new Tok(K.Op, ")"));
        var st = new PgStatement { DiscardResult = proc.ReturnsVoid };
        st.Sql = (proc.ReturnsVoid ? "select " : "select * from ") + Render(call, st.Params);
        return st;
    }

    static List<List<Tok>> SplitArgs(List<Tok> t, int from, int to)
    {
        var args = new List<List<Tok>>();
        var cur = new List<Tok>();
        int depth = 0;
        for (int i = from; i < to; i++)
        {
            if (t[i].Is("(")) depth++;
            if (t[i].Is(")")) depth--;
            if (depth == 0 && t[i].Is(",")) { args.Add(cur); cur = new List<Tok>(); continue; }
            cur.Add(t[i]);
        }
        if (cur.Count > 0) args.Add(cur);
        return args;
    }

    static int Close(List<Tok> t, int open)
    {
        int depth = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].Is("(")) depth++;
            if (t[i].Is(")") && --depth == 0) return i;
        }
        return t.Count - 1;
    }

    // WITH (NOLOCK), (NOLOCK) and the like after a table name
    static List<Tok> RemoveHints(List<Tok> t)
    {
        var r = new List<Tok>();
        for (int i = 0; i < t.Count; i++)
        {
            int j = t[i].Is("with") && i + 1 < t.Count && t[i + 1].Is("(") ? i + 1 : t[i].Is("(") ? i : -1;
            if (j >= 0 && j + 2 < t.Count && (t[j + 1].Is("nolock") || t[j + 1].Is("rowlock") || t[j + 1].Is("readpast") || t[j + 1].Is("updlock")))
            {
                i = Close(t, j);
                continue;
            }
            r.Add(t[i]);
        }
        return r;
    }

    // catalog..name, catalog.dbo.name, dbo.name and [names]
    static List<Tok> Names(List<Tok> t)
    {
        var r = new List<Tok>();
        for (int i = 0; i < t.Count; i++)
        {
            if (t[i].IsWord && i + 3 < t.Count && t[i + 1].Is(".") && t[i + 2].Is(".") && t[i + 3].IsWord)
            {
                r.Add(new Tok(K.QIdent, t[i].Text.ToLowerInvariant()));
                r.Add(new Tok(K.Op, "."));
                i += 2;
                continue;
            }
            if (t[i].IsWord && i + 4 < t.Count && t[i + 1].Is(".") && t[i + 2].IsWord && t[i + 2].Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && t[i + 3].Is(".") && t[i + 4].IsWord)
            {
                r.Add(new Tok(K.QIdent, t[i].Text.ToLowerInvariant()));
                r.Add(new Tok(K.Op, "."));
                i += 3;
                continue;
            }
            if (t[i].IsWord && t[i].Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 2 < t.Count && t[i + 1].Is(".") && t[i + 2].IsWord && (i == 0 || !t[i - 1].Is(".")))
            {
                i += 1;
                continue;
            }
            r.Add(t[i]);
        }
        return r;
    }

    static int SkipType(List<Tok> t, int i)
    {
        i++;
        if (i < t.Count && (t[i].Is("precision") || t[i].Is("varying"))) i++;
        if (i < t.Count && t[i].Is("(")) i = Close(t, i) + 1;
        return i;
    }

    static string MapType(List<Tok> type)
    {
        string name = type[0].Text.ToLowerInvariant();
        string args = type.Count > 1 && type[1].Is("(") ? "(" + string.Join("", type.Skip(2).Take(type.Count - 3).Select(x => x.Text)) + ")" : "";
        bool max = args.Equals("(max)", StringComparison.OrdinalIgnoreCase);
        return name switch
        {
            "nvarchar" or "varchar" => max ? "text" : "varchar" + args,
            "nchar" or "char" => "char" + args,
            "ntext" or "text" or "sysname" or "xml" => "text",
            "datetime" => "timestamp(3)",
            "smalldatetime" => "timestamp(0)",
            "datetime2" => "timestamp" + args,
            "datetimeoffset" => "timestamptz",
            "bit" => "tsql.bit",
            "tinyint" => "tsql.tinyint",
            "money" => "numeric(19,4)",
            "smallmoney" => "numeric(10,4)",
            "uniqueidentifier" => "uuid",
            "float" => "double precision",
            "image" or "varbinary" or "binary" or "timestamp" or "rowversion" => "bytea",
            "int" or "integer" => "integer",
            _ => name + args,
        };
    }

    static List<Tok> TypeTokens(List<Tok> type) => new() { new Tok(K.Ident, MapType(type)) };

    // CONVERT, CAST and the date functions whose first argument is a keyword
    List<Tok> Functions(List<Tok> t)
    {
        var r = new List<Tok>();
        for (int i = 0; i < t.Count; i++)
        {
            bool call = i + 1 < t.Count && t[i].Kind == K.Ident && t[i + 1].Is("(");
            if (call && t[i].Is("convert"))
            {
                int close = Close(t, i + 1);
                var args = SplitArgs(t, i + 2, close);
                var type = args[0];
                var expr = Functions(args[1]);
                string style = args.Count > 2 ? args[2][0].Text : null;
                // Only style 120 changes the output. Any other CONVERT style becomes a plain cast,
                // while SQL Server formats the value by that style.
                string format = style == "120" ? "YYYY-MM-DD HH24:MI:SS" : null;
                if (format != null)
                {
                    r.Add(new Tok(K.Ident, "to_char"));
                    r.Add(new Tok(K.Op, "("));
                    r.AddRange(expr);
                    r.Add(new Tok(K.Op, ","));
                    r.Add(new Tok(K.Str, format));
                    r.Add(new Tok(K.Op, ")"));
                }
                else
                {
                    r.Add(new Tok(K.Ident, "cast"));
                    r.Add(new Tok(K.Op, "("));
                    r.AddRange(expr);
                    r.Add(new Tok(K.Ident, "as"));
                    r.AddRange(TypeTokens(type));
                    r.Add(new Tok(K.Op, ")"));
                }
                i = close;
                continue;
            }
            if (call && t[i].Is("cast"))
            {
                int close = Close(t, i + 1);
                int depth = 0, asAt = -1;
                for (int j = i + 1; j < close; j++)
                {
                    if (t[j].Is("(")) depth++;
                    if (t[j].Is(")")) depth--;
                    if (depth == 1 && t[j].Is("as")) asAt = j;
                }
                r.Add(t[i]);
                r.Add(t[i + 1]);
                r.AddRange(Functions(t.GetRange(i + 2, asAt - i - 2)));
                r.Add(t[asAt]);
                r.AddRange(TypeTokens(t.GetRange(asAt + 1, close - asAt - 1)));
                r.Add(t[close]);
                i = close;
                continue;
            }
            if (call && (t[i].Is("dateadd") || t[i].Is("datediff") || t[i].Is("datepart") || t[i].Is("datename")) && i + 2 < t.Count && t[i + 2].Kind == K.Ident)
            {
                r.Add(t[i]);
                r.Add(t[i + 1]);
                r.Add(new Tok(K.Str, t[i + 2].Text.ToLowerInvariant()));
                i += 2;
                continue;
            }
            // @@IDENTITY becomes lastval(), which gives the value last taken from any sequence in
            // the session, not the last identity value inserted as in SQL Server.
            if (t[i].Is("@@identity")) { r.Add(new Tok(K.Ident, "lastval()")); continue; }
            r.Add(t[i]);
        }
        return r;
    }

    // SELECT [DISTINCT] TOP (n) ... becomes SELECT ... LIMIT n at the end of that query level
    static List<Tok> Top(List<Tok> t)
    {
        for (int i = 0; i < t.Count; i++)
        {
            if (!t[i].Is("top") || i == 0) continue;
            int sel = t[i - 1].Is("distinct") ? i - 2 : i - 1;
            if (sel < 0 || !t[sel].Is("select")) continue;
            int end = i + 1;
            List<Tok> n;
            if (t[end].Is("(")) { int close = Close(t, end); n = t.GetRange(end + 1, close - end - 1); end = close + 1; }
            else { n = new List<Tok> { t[end] }; end++; }
            int depth = 0, stop = t.Count;
            for (int j = end; j < t.Count; j++)
            {
                if (t[j].Is("(")) depth++;
                if (t[j].Is(")") && --depth < 0) { stop = j; break; }
            }
            var limit = new List<Tok> { new(K.Ident, "limit"), new(K.Op, "(") };
            limit.AddRange(n);
            limit.Add(new Tok(K.Op, ")"));
            t.InsertRange(stop, limit);
            t.RemoveRange(i, end - i);
        }
        return t;
    }

    // UPDATE t SET t.c = ... FROM t JOIN x ON cond [JOIN ...] WHERE w
    //   becomes UPDATE t SET c = ... FROM x [JOIN ...] WHERE cond AND (w)
    static List<Tok> UpdateFrom(List<Tok> t)
    {
        int setAt = t.FindIndex(x => x.Is("set"));
        int fromAt = -1, whereAt = -1, depth = 0;
        for (int i = setAt; i < t.Count; i++)
        {
            if (t[i].Is("(")) depth++;
            if (t[i].Is(")")) depth--;
            if (depth == 0 && fromAt < 0 && t[i].Is("from")) fromAt = i;
            if (depth == 0 && fromAt >= 0 && t[i].Is("where")) { whereAt = i; break; }
        }
        var target = t.GetRange(1, setAt - 1);
        string targetName = target[^1].Text;
        var r = new List<Tok>();
        r.Add(t[0]);
        // SET list: drop the target's qualifier on the assigned columns
        var sets = new List<Tok>();
        int setEnd = fromAt >= 0 ? fromAt : whereAt >= 0 ? whereAt : t.Count;
        depth = 0;
        for (int i = setAt; i < setEnd; i++)
        {
            if (t[i].Is("(")) depth++;
            if (t[i].Is(")")) depth--;
            bool lhs = depth == 0 && (t[i - 1].Is("set") || t[i - 1].Is(","));
            if (lhs && i + 2 < setEnd && t[i + 1].Is(".") && t[i + 2].IsWord) { i++; continue; }
            sets.Add(t[i]);
        }
        if (fromAt < 0)
        {
            r.AddRange(target);
            r.AddRange(sets);
            r.AddRange(t.Skip(setEnd));
            return r;
        }
        int fromEnd = whereAt >= 0 ? whereAt : t.Count;
        // the FROM list: table [alias] followed by [INNER] JOIN table [alias] ON cond
        var items = new List<(List<Tok> Table, List<Tok> On)>();
        var cur = new List<Tok>();
        List<Tok> on = null;
        depth = 0;
        for (int i = fromAt + 1; i < fromEnd; i++)
        {
            if (t[i].Is("(")) depth++;
            if (t[i].Is(")")) depth--;
            if (depth == 0 && (t[i].Is("inner") || t[i].Is("join") || t[i].Is(",")))
            {
                if (t[i].Is("inner")) i++;
                if (cur.Count > 0) items.Add((cur, on));
                cur = new List<Tok>();
                on = null;
                continue;
            }
            if (depth == 0 && t[i].Is("on") && on == null) { on = new List<Tok>(); continue; }
            (on ?? cur).Add(t[i]);
        }
        if (cur.Count > 0) items.Add((cur, on));
        int targetItem = items.FindIndex(x => x.Table[^1].Text.Equals(targetName, StringComparison.OrdinalIgnoreCase));
        var conditions = new List<List<Tok>>();
        if (targetItem >= 0)
        {
            r.AddRange(items[targetItem].Table);
            if (items[targetItem].On != null) conditions.Add(items[targetItem].On);
            items.RemoveAt(targetItem);
        }
        else r.AddRange(target);
        r.AddRange(sets);
        for (int k = 0; k < items.Count; k++)
        {
            r.Add(new Tok(K.Ident, k == 0 ? "from" : "join"));
            r.AddRange(items[k].Table);
            if (items[k].On == null) continue;
            if (k == 0) conditions.Add(items[k].On);
            else { r.Add(new Tok(K.Ident, "on")); r.AddRange(items[k].On); }
        }
        if (whereAt >= 0) conditions.Add(t.GetRange(whereAt + 1, t.Count - whereAt - 1));
        for (int k = 0; k < conditions.Count; k++)
        {
            r.Add(new Tok(K.Ident, k == 0 ? "where" : "and"));
            r.Add(new Tok(K.Op, "("));
            r.AddRange(conditions[k]);
            r.Add(new Tok(K.Op, ")"));
        }
        return r;
    }

    // CREATE TABLE / ALTER TABLE options of SQL Server
    static List<Tok> Ddl(List<Tok> t)
    {
        var r = new List<Tok>();
        bool createTable = t.Count > 1 && t[1].Is("table") && t[0].Is("create");
        int depth = 0;
        for (int i = 0; i < t.Count; i++)
        {
            var x = t[i];
            // CLUSTERED and NONCLUSTERED are dropped, so no clustered index is created as SQL
            // Server would do.
            if (x.Is("clustered") || x.Is("nonclustered")) continue;
            if ((x.Is("asc") || x.Is("desc")) && depth >= 1) continue;
            if (x.Is("with") && i + 1 < t.Count && (t[i + 1].Is("check") || t[i + 1].Is("nocheck"))) { i++; continue; }
            if (x.Is("with") && i + 1 < t.Count && t[i + 1].Is("(")) { i = Close(t, i + 1); continue; }
            if ((x.Is("on") || x.Is("textimage_on")) && i + 1 < t.Count && t[i + 1].Text.Equals("primary", StringComparison.OrdinalIgnoreCase)) { i++; continue; }
            if (x.Is("identity"))
            {
                // The seed and increment of IDENTITY(seed, increment) are discarded, so the column
                // starts and steps by PostgreSQL's identity defaults instead of the given values.
                if (i + 1 < t.Count && t[i + 1].Is("(")) i = Close(t, i + 1);
                r.AddRange(new[] { "generated", "by", "default", "as", "identity" }.Select(w => new Tok(K.Ident, w)));
                continue;
            }
            if (x.Is("(")) depth++;
            if (x.Is(")")) depth--;
            // a column definition of CREATE TABLE: name type ...
            if (createTable && depth == 1 && x.IsWord && (t[i - 1].Is("(") || t[i - 1].Is(",")) && i + 1 < t.Count && t[i + 1].IsWord
                && !x.Is("constraint") && !x.Is("primary") && !x.Is("unique") && !x.Is("foreign") && !x.Is("check"))
            {
                r.Add(x);
                int end = SkipType(t, i + 1);
                r.AddRange(TypeTokens(t.GetRange(i + 1, end - i - 1)));
                i = end - 1;
                continue;
            }
            r.Add(x);
        }
        return r;
    }

    // -------------------------------------------------------------------------------------------
    // output

    static readonly HashSet<string> Reserved = new(StringComparer.OrdinalIgnoreCase)
    {
        "all", "analyse", "analyze", "and", "any", "array", "as", "asc", "both", "case", "cast", "check", "collate", "column",
        "constraint", "create", "current_date", "current_time", "current_user", "default", "deferrable", "desc", "distinct",
        "do", "else", "end", "except", "false", "fetch", "for", "foreign", "from", "grant", "group", "having", "in",
        "initially", "intersect", "into", "lateral", "leading", "limit", "not", "null", "offset", "on", "only", "or",
        "order", "placing", "primary", "references", "returning", "select", "session_user", "some", "symmetric", "table",
        "then", "to", "trailing", "true", "union", "unique", "user", "using", "variadic", "when", "where", "window", "with",
    };

    string Render(List<Tok> t, List<int> parameters)
    {
        var sb = new StringBuilder();
        Render(t, parameters, sb);
        return sb.ToString();
    }

    void Render(List<Tok> t, List<int> parameters, StringBuilder sb)
    {
        for (int i = 0; i < t.Count; i++)
        {
            var x = t[i];
            bool tight = i > 0 && (x.Is(".") || t[i - 1].Is("."));
            if (sb.Length > 0 && !tight) sb.Append(' ');
            switch (x.Kind)
            {
                case K.Str:
                    sb.Append('\'').Append(x.Text.Replace("'", "''")).Append('\'');
                    break;
                case K.QIdent:
                {
                    string name = x.Text.ToLowerInvariant();
                    bool plain = name.Length > 0 && (char.IsLetter(name[0]) || name[0] == '_') && name.All(ch => char.IsLetterOrDigit(ch) || ch == '_') && !Reserved.Contains(name);
                    sb.Append(plain ? name : "\"" + name.Replace("\"", "\"\"") + "\"");
                    break;
                }
                case K.Ident when x.Text.StartsWith("@") && !x.Text.StartsWith("@@"):
                {
                    if (_vars.TryGetValue(x.Text, out var v))
                    {
                        sb.Append("cast((");
                        Render(Functions(v.Value.ToList()), parameters, sb);
                        sb.Append(") as ").Append(v.Type).Append(')');
                        break;
                    }
                    int index = _paramNames.FindIndex(p => p.Equals(x.Text, StringComparison.OrdinalIgnoreCase));
                    if (index < 0) throw new TdsException(137, $"Must declare the scalar variable \"{x.Text}\".");
                    int position = parameters.IndexOf(index);
                    if (position < 0) { parameters.Add(index); position = parameters.Count - 1; }
                    sb.Append('$').Append(position + 1);
                    break;
                }
                default:
                    sb.Append(x.Text);
                    break;
            }
        }
    }
}
