// Part of a stand-in for SQL Server (a TDS front end over SQLite), used where SQL Server can't be had.
// Turns the T-SQL the project uses into SQLite SQL.
using System.Text;
using System.Text.RegularExpressions;

static class Translate
{
    const RegexOptions I = RegexOptions.IgnoreCase;
    static readonly Regex Pre = new(@"'(?:[^']|'')*'|\bwith\s*\(\s*nolock\s*\)|\b0x([0-9a-f]*)\b|\buniqueidentifier\b", I);
    static readonly Regex Top = new(@"\Gselect\s+top\s*(\(\s*\d+\s*\)|\d+)", I);
    static readonly Regex Convert = new(@"\Gconvert\s*\(", I);

    public static string Sql(string s)
    {
        bool create = Regex.IsMatch(s, @"\bcreate\s+table\b", I);
        s = Pre.Replace(s, m =>
            m.Value[0] == '\'' ? m.Value
            : m.Groups[1].Success ? "X'" + (m.Groups[1].Length % 2 == 1 ? "0" : "") + m.Groups[1].Value + "'"
            : char.ToLower(m.Value[0]) == 'u' ? (create ? m.Value + " collate nocase" : m.Value)
            : "");
        int i = 0;
        var o = new StringBuilder();
        while (i < s.Length)
        {
            o.Append(Scan(s, ref i, false));
            if (i < s.Length) o.Append(s[i++]); // an unmatched ')'
        }
        return o.ToString();
    }

    static bool Word(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#';

    // Translates s from i up to the ')' that closes the enclosing parenthesis (or a ',' at this level
    // when comma is set, or the end); i is left on that character.
    static string Scan(string s, ref int i, bool comma)
    {
        var o = new StringBuilder();
        string limit = null;
        while (i < s.Length)
        {
            char c = s[i];
            if (c == ')' || (comma && c == ',')) break;
            if (c == '\'') // a string literal, copied as it is ('' is a quote inside it)
            {
                int j = i + 1;
                while (j < s.Length && (s[j] != '\'' || (j + 1 < s.Length && s[j + 1] == '\''))) j += s[j] == '\'' ? 2 : 1;
                j = Math.Min(j + 1, s.Length);
                o.Append(s, i, j - i);
                i = j;
            }
            else if (c == ';')
            {
                if (limit != null) o.Append(" limit " + limit);
                limit = null;
                o.Append(c);
                i++;
            }
            else if (c == '(')
            {
                i++;
                o.Append('(').Append(Scan(s, ref i, false));
                if (i < s.Length) o.Append(s[i++]);
            }
            else if (Word(c))
            {
                Match m;
                if ((m = Top.Match(s, i)).Success)
                {
                    limit = m.Groups[1].Value.Trim('(', ')', ' ');
                    o.Append("select");
                    i += m.Length;
                }
                else if ((m = Convert.Match(s, i)).Success)
                {
                    i += m.Length;
                    string type = Scan(s, ref i, true).Trim();
                    if (i < s.Length) i++;
                    string expr = Scan(s, ref i, true);
                    if (i < s.Length && s[i] == ',') { i++; Scan(s, ref i, true); } // style is dropped
                    if (i < s.Length) i++;
                    o.Append("cast(" + expr + " as " + type + ")");
                }
                else
                {
                    int j = i;
                    while (j < s.Length && Word(s[j])) j++;
                    o.Append(s, i, j - i);
                    i = j;
                }
            }
            else
            {
                o.Append(c);
                i++;
            }
        }
        if (limit != null) o.Append(" limit " + limit);
        return o.ToString();
    }
}
