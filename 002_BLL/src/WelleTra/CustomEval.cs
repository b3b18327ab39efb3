/*
 * Evaluates formula text with a small recursive-descent interpreter. eval splits the text into
 * tokens with one regex, and Parser then walks them with one method per precedence level from ||
 * down to unary, while Stmt handles statements. Values are only double, bool or string, and Num,
 * Bool and Str convert between them loosely. An if branch that is not taken is still parsed with
 * its result dropped, so the token position stays right.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace BLL.WelleTra
{
    /// <summary>
    /// 计算 cyJYGS 生成的公式文本:语句为 if (..) .. else ..、{ }、表达式(可以 ; 结尾);表达式为数字、'文本'、true/false,
    /// 运算 ( ) ! - * / % + - &lt; &gt; &lt;= &gt;= == != &amp;&amp; ||(两边都是文本时按文本比较)。
    /// 返回最后执行的表达式语句的值(数字为 double),没有则返回 null;公式有误时抛出异常
    /// </summary>
    public static class CustomEval
    {
        public static object eval(string code)
        {
            Parser ps = new Parser();
            // Whitespace is skipped, so "a>=10" yields the tokens "a", ">=" and "10"; "===" and
            // "!==" come out as single tokens.
            foreach (Match m in Regex.Matches(code, @"\s*(\d+(?:\.\d+)?|'[^']*'|""[^""]*""|\w+|&&|\|\||[=!]==?|[<>]=?|\S)"))
            {
                ps.t.Add(m.Groups[1].Value);
            }
            while (ps.Peek != null) ps.Stmt(true);
            return ps.last;
        }

        private class Parser
        {
            public List<string> t = new List<string>();
            public object last;
            /// <summary>
            /// Index of the next token; Peek gives null past the end, and every check uses that
            /// null to detect the end of input.
            /// </summary>
            int p;

            public string Peek { get { return p < t.Count ? t[p] : null; } }
            bool Eat(string s) { if (Peek != s) return false; p++; return true; }
            void Need(string s) { if (!Eat(s)) throw new FormatException("公式缺少 " + s); }

            public void Stmt(bool run)
            {
                if (Eat(";")) return;
                if (Eat("{"))
                {
                    // At the end of input Need("}") throws FormatException, so an unclosed brace
                    // cannot loop forever.
                    while (!Eat("}")) { if (Peek == null) Need("}"); Stmt(run); }
                    return;
                }
                if (Eat("if"))
                {
                    Need("(");
                    bool c = Bool(Expr());
                    Need(")");
                    // For "if (1>2) 5 else 7", c is false: 5 is parsed but not stored, 7 is
                    // stored, and the result is 7.0.
                    Stmt(run && c);
                    if (Eat("else")) Stmt(run && !c);
                    return;
                }
                object v = Expr();
                Eat(";");
                if (run) last = v;
            }

            object Expr()
            {
                object a = And();
                // The operand itself is returned, not a bool, and both sides are always evaluated:
                // 0 || 'x' gives 'x', and 3 || 4 gives 3.
                while (Eat("||")) { object b = And(); a = Bool(a) ? a : b; }
                return a;
            }

            object And()
            {
                object a = Eq();
                // 2 && 5 gives 5 and 0 && 5 gives 0.
                while (Eat("&&")) { object b = Eq(); a = Bool(a) ? b : a; }
                return a;
            }

            object Eq()
            {
                object a = Rel();
                while (true)
                {
                    // == and === are the same loose equality: '5' == 5 compares 5 with 5 and is
                    // true, while '5' === '5.0' compares two strings and is false.
                    if (Eat("==") || Eat("===")) a = Equal(a, Rel());
                    else if (Eat("!=") || Eat("!==")) a = !Equal(a, Rel());
                    else return a;
                }
            }

            object Rel()
            {
                object a = Add();
                while (Peek == "<" || Peek == ">" || Peek == "<=" || Peek == ">=")
                {
                    string op = t[p++];
                    object b = Add();
                    // Two strings compare ordinally, so 'b' < 'a' is false; otherwise numbers
                    // compare, and CompareTo orders NaN below every number, so 'abc' < 1 is true.
                    int c = a is string && b is string ? string.CompareOrdinal((string)a, (string)b) : Num(a).CompareTo(Num(b));
                    a = op == "<" ? c < 0 : op == ">" ? c > 0 : op == "<=" ? c <= 0 : c >= 0;
                }
                return a;
            }

            object Add()
            {
                object a = Mul();
                while (true)
                {
                    // A string on either side concatenates, so 'a'+1 gives "a1"; otherwise the
                    // values add as numbers, so true+1 gives 2.0.
                    if (Eat("+")) { object b = Mul(); a = a is string || b is string ? (object)(Str(a) + Str(b)) : Num(a) + Num(b); }
                    else if (Eat("-")) a = Num(a) - Num(Mul());
                    else return a;
                }
            }

            object Mul()
            {
                object a = Unary();
                while (true)
                {
                    if (Eat("*")) a = Num(a) * Num(Unary());
                    else if (Eat("/")) a = Num(a) / Num(Unary());
                    else if (Eat("%")) a = Num(a) % Num(Unary());
                    else return a;
                }
            }

            object Unary()
            {
                if (Eat("!")) return !Bool(Unary());
                if (Eat("-")) return -Num(Unary());
                if (Eat("+")) return Num(Unary());
                string s = Peek;
                p++;
                if (s == "(") { object v = Expr(); Need(")"); return v; }
                if (s == "true" || s == "false") return s == "true";
                // Quotes are removed, so 'abc' gives abc; the length check keeps a lone quote
                // character from reaching Substring.
                if (s != null && s.Length > 1 && (s[0] == '\'' || s[0] == '"')) return s.Substring(1, s.Length - 2);
                double d;
                // Invariant culture makes "3.5" parse as 3.5 on any machine; any other word, such
                // as a name, reaches the throw below.
                if (s != null && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
                throw new FormatException("公式无法识别 " + s);
            }

            static double Num(object v)
            {
                if (v is double) return (double)v;
                if (v is bool) return (bool)v ? 1 : 0;
                double d;
                string s = ((string)v).Trim();
                // "" or "  " gives 0, " 12 " gives 12, and "abc" gives NaN.
                return s == "" ? 0 : double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : double.NaN;
            }

            static bool Bool(object v)
            {
                if (v is bool) return (bool)v;
                if (v is string) return (string)v != "";
                // NaN counts as false, like 0.
                return (double)v != 0 && !double.IsNaN((double)v);
            }

            static string Str(object v)
            {
                // 2.5 gives "2.5" regardless of the machine culture, and true gives "true".
                return v is bool ? ((bool)v ? "true" : "false") : v is double ? ((double)v).ToString(CultureInfo.InvariantCulture) : (string)v;
            }

            static bool Equal(object a, object b)
            {
                return a is string && b is string ? (string)a == (string)b : Num(a) == Num(b);
            }
        }
    }
}
