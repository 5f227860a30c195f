namespace Belronor.WiFiOwl.Alerts
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using Belronor.WiFiOwl.Model;

    /// <summary>
    /// Syntax and type check of rule conditions and alert templates.
    /// A condition is the XML the rule pages build: &lt;rule&gt; holding a row of tokens
    /// member (Class.Member), constant, comparing (= == &lt;&gt; != &lt; &gt; &lt;= &gt;= in between),
    /// logical (or, and, not), arithmetical (+ - * /) and grouping ("(" or ")"), bound in
    /// that order from loosest to tightest. The whole condition must be logical. Positions count
    /// characters in the tokens joined by single spaces, as the rule page shows them.
    /// </summary>
    public partial class Checker
    {
        // Value kinds; a constant may be of several.
        private const int tBool = 1, tNum = 2, tStr = 4, tDate = 8;
        private static readonly string[] s_comparing = { "=", "==", "<>", "!=", "<", ">", "<=", ">=", "in", "between" };

        private ModelProduct m_model;
        private string m_errMsg;
        private XmlNodeList m_tokens;
        private int[] m_pos;
        private int m_i = 0;

        /// <summary>
        /// Throws an ApplicationException (errMsg + the fault and its position) if the condition
        /// is wrong.
        /// </summary>
        public Checker(string expression, string errMsg, ModelProduct model)
        {
            m_model = model;
            m_errMsg = errMsg;
            XmlDocument doc = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            doc.Load(XmlReader.Create(new StringReader(expression), settings));
            m_tokens = doc.DocumentElement.ChildNodes;
            m_pos = new int[m_tokens.Count + 1];
            for (int k = 0; k < m_tokens.Count; k++)
            {
                m_pos[k + 1] = m_pos[k] + m_tokens[k].InnerText.Length + 1;
            }

            if (0 == m_tokens.Count)
            {
                fail(0, "the condition is empty");
            }
            int t = parse(1);
            if (m_i < m_tokens.Count)
            {
                fail(m_i, "\"" + text(m_i) + "\" is unexpected");
            }
            need(t, tBool, 0, "a logical expression");
        }

        /// <summary>
        /// An alert template is text with variables written %Name% or %Class.Member%; %% stands
        /// for one %. Throws ParseException with the position where the template goes wrong.
        /// </summary>
        public static void checkAlertTemplate(string template)
        {
            for (int i = 0; i < template.Length; i++)
            {
                if ('%' != template[i])
                {
                    continue;
                }
                int start = ++i;
                while (i < template.Length && '%' != template[i])
                {
                    char c = template[i];
                    if (!(Char.IsLetter(c) || '_' == c || (i > start && (Char.IsDigit(c) || '.' == c))))
                    {
                        throw new ParseException("Unexpected character in an alert template variable.", i);
                    }
                    i++;
                }
                if (i == template.Length)
                {
                    throw new ParseException("An alert template variable is not closed with %.", i);
                }
            }
        }

        /// <summary>
        /// Parses the tokens from m_i whose operators bind at least as tight as minLevel (1 or,
        /// 2 and, 3 comparing, 4 + -, 5 * /) and returns the kinds of the value they give.
        /// </summary>
        private int parse(int minLevel)
        {
            int start = m_i;
            int t = parseOperand();
            int lvl;
            while ((lvl = level(m_i)) >= minLevel)
            {
                string op = text(m_i++).ToLowerInvariant();
                if ("in" == op || "between" == op)
                {
                    if (m_i >= m_tokens.Count || "constant" != m_tokens[m_i].Name)
                    {
                        fail(m_i, "a list of constants is expected after \"" + op + "\"");
                    }
                    if ("between" == op && 2 != listLength(text(m_i)))
                    {
                        fail(m_i, "\"between\" needs two constants");
                    }
                    m_i++;
                    t = tBool;
                    continue;
                }
                int right = m_i;
                int r = parse(lvl + 1);
                if (lvl < 3)
                {
                    need(t, tBool, start, "a logical operand");
                    need(r, tBool, right, "a logical operand");
                    t = tBool;
                }
                else if (3 == lvl)
                {
                    need(r, t, right, "an operand of the same type");
                    t = tBool;
                }
                else
                {
                    need(t, tNum, start, "a number");
                    need(r, tNum, right, "a number");
                    t = tNum;
                }
            }
            return t;
        }

        private int parseOperand()
        {
            if (m_i >= m_tokens.Count)
            {
                fail(m_i, "unexpected end of the expression");
            }
            string kind = m_tokens[m_i].Name;
            string s = text(m_i++);
            if ("grouping" == kind && "(" == s)
            {
                int t = parse(1);
                if (m_i >= m_tokens.Count || "grouping" != m_tokens[m_i].Name || ")" != text(m_i))
                {
                    fail(m_i, "\")\" is expected");
                }
                m_i++;
                return t;
            }
            if ("logical" == kind && "not" == s.ToLowerInvariant())
            {
                int start = m_i;
                need(parse(3), tBool, start, "a logical operand");
                return tBool;
            }
            if ("member" == kind)
            {
                return memberKind(s, m_i - 1);
            }
            if ("constant" == kind)
            {
                return constantKinds(s);
            }
            fail(m_i - 1, "\"" + s + "\" is unexpected");
            return 0;
        }

        private int memberKind(string name, int k)
        {
            int dot = name.IndexOf('.');
            ModelClass cls = dot < 0 ? null : m_model.ModelClasses[name.Substring(0, dot)];
            ModelMember mem = null == cls ? null : cls.AllMembersEx[name.Substring(dot + 1)];
            if (null == mem)
            {
                fail(k, "there is no such a variable - \"" + name + "\"");
            }
            switch (mem.MemberType)
            {
                case Model.Type.dtBoolean:
                    return tBool;
                case Model.Type.dtInt:
                case Model.Type.dtTinyInt:
                case Model.Type.dtSmallInt:
                case Model.Type.dtBigInt:
                case Model.Type.dtDouble:
                    return tNum;
                case Model.Type.dtString:
                case Model.Type.dtIp:
                case Model.Type.dtMac:
                    return tStr;
                case Model.Type.dtDateTime:
                    return tDate;
            }
            fail(k, "\"" + name + "\" is not a value");
            return 0;
        }

        /// <summary>
        /// NULL and ERROR fit every kind; 0, 1, true and false are logical; any constant is a string.
        /// </summary>
        private static int constantKinds(string s)
        {
            string u = s.ToUpperInvariant();
            if ("NULL" == u || "ERROR" == u)
            {
                return tBool | tNum | tStr | tDate;
            }
            int t = tStr;
            double d;
            DateTime dt;
            if ("0" == s || "1" == s || "TRUE" == u || "FALSE" == u)
            {
                t |= tBool;
            }
            if (Double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                t |= tNum;
            }
            if (DateTime.TryParse(s.Trim('"'), CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            {
                t |= tDate;
            }
            return t;
        }

        private static int listLength(string list)
        {
            int n = 1;
            bool quoted = false;
            foreach (char c in list)
            {
                if ('"' == c)
                {
                    quoted = !quoted;
                }
                else if (',' == c && !quoted)
                {
                    n++;
                }
            }
            return n;
        }

        /// <summary>
        /// How tight the operator at token k binds, or -1 if it is not a binary operator.
        /// </summary>
        private int level(int k)
        {
            if (k >= m_tokens.Count)
            {
                return -1;
            }
            string s = text(k).ToLowerInvariant();
            switch (m_tokens[k].Name)
            {
                case "logical":
                    return "or" == s ? 1 : "and" == s ? 2 : -1;
                case "comparing":
                    return Array.IndexOf(s_comparing, s) >= 0 ? 3 : -1;
                case "arithmetical":
                    return "+" == s || "-" == s ? 4 : "*" == s || "/" == s ? 5 : -1;
            }
            return -1;
        }

        private string text(int k)
        {
            return m_tokens[k].InnerText.Trim();
        }

        private void need(int kinds, int wanted, int k, string what)
        {
            if (0 == (kinds & wanted))
            {
                fail(k, what + " is expected");
            }
        }

        private void fail(int k, string what)
        {
            int pos = k < m_tokens.Count ? m_pos[k] : Math.Max(0, m_pos[m_tokens.Count] - 1);
            throw new ApplicationException(String.Format("{0}{1} at position {2}.", m_errMsg, what, pos));
        }
    }
}
