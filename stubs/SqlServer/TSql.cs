// SQL Server stand-in: tokens and statements of the T-SQL it reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    public enum TokenKind { Word, Variable, String, Number, Symbol, Bracketed }

    public class Token
    {
        public TokenKind Kind;
        public string Text;

        public Token(TokenKind kind, string text) { Kind = kind; Text = text; }

        public bool Is(string word) { return (Kind == TokenKind.Word || Kind == TokenKind.Symbol) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
        public string Upper { get { return Kind == TokenKind.Word ? Text.ToUpperInvariant() : null; } }
        public string Name { get { return Kind == TokenKind.Word || Kind == TokenKind.Bracketed ? Text : null; } }

        public string Render()
        {
            switch (Kind)
            {
                case TokenKind.String: return "'" + Text.Replace("'", "''") + "'";
                case TokenKind.Bracketed: return "[" + Text + "]";
                default: return Text;
            }
        }

        public static List<Token> Tokenize(string sql)
        {
            var tokens = new List<Token>();
            var i = 0;
            while (i < sql.Length)
            {
                var c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-') { while (i < sql.Length && sql[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    var end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? sql.Length : end + 2;
                    continue;
                }
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    var text = new StringBuilder();
                    i++;
                    while (i < sql.Length)
                    {
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < sql.Length && sql[i + 1] == '\'') { text.Append('\''); i += 2; continue; }
                            break;
                        }
                        text.Append(sql[i++]);
                    }
                    i++;
                    tokens.Add(new Token(TokenKind.String, text.ToString()));
                    continue;
                }
                if (c == '[' || c == '"')
                {
                    var close = c == '[' ? ']' : '"';
                    // A quoted name ends at the first closing ] or " here. SQL Server reads a
                    // doubled ]] or "" inside it as one escaped character; this stub splits such a
                    // name into extra tokens.
                    var end = sql.IndexOf(close, i + 1);
                    if (end < 0) end = sql.Length;
                    tokens.Add(new Token(TokenKind.Bracketed, sql.Substring(i + 1, end - i - 1)));
                    i = end + 1;
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
                {
                    var start = i;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.')) i++;
                    tokens.Add(new Token(TokenKind.Number, sql.Substring(start, i - start)));
                    continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
                {
                    var start = i;
                    i++;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '$' || sql[i] == '@')) i++;
                    var text = sql.Substring(start, i - start);
                    tokens.Add(new Token(c == '@' ? TokenKind.Variable : TokenKind.Word, text));
                    continue;
                }
                var two = i + 1 < sql.Length ? sql.Substring(i, 2) : null;
                if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "||")
                {
                    tokens.Add(new Token(TokenKind.Symbol, two));
                    i += 2;
                    continue;
                }
                tokens.Add(new Token(TokenKind.Symbol, c.ToString()));
                i++;
            }
            return tokens;
        }
    }

    public abstract class Statement { }

    public class SimpleStatement : Statement
    {
        public string Keyword;
        public List<Token> Tokens;
    }

    public class BlockStatement : Statement { public List<Statement> Body = new List<Statement>(); }

    public class WhileStatement : Statement { public List<Token> Condition; public Statement Body; }

    public class IfStatement : Statement { public List<Token> Condition; public Statement Then; public Statement Else; }

    public class CreateProcedureStatement : Statement { public string Name; public string Definition; }

    /// <summary>
    /// Splits a batch into statements: T-SQL needs no separators, so a statement ends where the
    /// next one's keyword starts.
    /// </summary>
    public class Parser
    {
        private static readonly HashSet<string> StatementStarts = new HashSet<string>
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "EXEC", "EXECUTE", "WHILE", "IF", "BEGIN", "END",
            "RETURN", "CREATE", "DROP", "ALTER", "ELSE", "PRINT", "TRUNCATE", "COMMIT", "ROLLBACK"
        };

        private readonly List<Token> tokens;
        private int position;

        private Parser(List<Token> tokens) { this.tokens = tokens; }

        public static List<Statement> Parse(List<Token> tokens)
        {
            var parser = new Parser(tokens);
            var statements = new List<Statement>();
            while (parser.position < tokens.Count)
            {
                if (tokens[parser.position].Is(";")) { parser.position++; continue; }
                statements.Add(parser.Next());
            }
            return statements;
        }

        private bool WordAt(int index, string word) { return index < tokens.Count && tokens[index].Kind == TokenKind.Word && tokens[index].Is(word); }

        private Statement Next()
        {
            var first = tokens[position];
            if (first.Is("BEGIN") && !WordAt(position + 1, "TRAN") && !WordAt(position + 1, "TRANSACTION"))
            {
                position++;
                var block = new BlockStatement();
                while (position < tokens.Count && !WordAt(position, "END"))
                {
                    if (tokens[position].Is(";")) { position++; continue; }
                    block.Body.Add(Next());
                }
                position++;
                return block;
            }
            if (first.Is("WHILE"))
            {
                position++;
                var condition = Until(false);
                return new WhileStatement { Condition = condition, Body = Next() };
            }
            if (first.Is("IF"))
            {
                position++;
                var statement = new IfStatement { Condition = Until(false) };
                statement.Then = Next();
                while (position < tokens.Count && tokens[position].Is(";")) position++;
                if (WordAt(position, "ELSE")) { position++; statement.Else = Next(); }
                return statement;
            }
            if (first.Is("CREATE") && (WordAt(position + 1, "PROCEDURE") || WordAt(position + 1, "PROC")))
            {
                var nameParts = new List<string>();
                var i = position + 2;
                while (i < tokens.Count && !tokens[i].Is("AS") && (tokens[i].Name != null || tokens[i].Is(".")))
                {
                    if (tokens[i].Name != null) nameParts.Add(tokens[i].Name);
                    i++;
                }
                // The stored definition is rebuilt from the tokens joined by single spaces, which
                // drops comments, line breaks and the N prefix of strings. SQL Server keeps the
                // module text as written.
                var definition = string.Join(" ", tokens.Skip(position).Select(t => t.Render()));
                position = tokens.Count;
                // Only the last part of the name is kept, so dbo.Proc is recorded as Proc. SQL
                // Server records the procedure under its schema.
                return new CreateProcedureStatement { Name = nameParts.Last(), Definition = definition };
            }
            var keyword = first.Upper ?? string.Empty;
            position++;
            var rest = Until(true, keyword);
            rest.Insert(0, first);
            return new SimpleStatement { Keyword = keyword, Tokens = rest };
        }

        /// <summary>
        /// Tokens up to the next statement's keyword at the outer level.
        /// </summary>
        private List<Token> Until(bool inStatement, string keyword = null)
        {
            var result = new List<Token>();
            int depth = 0, caseDepth = 0;
            bool sawSet = false, sawValues = false;
            while (position < tokens.Count)
            {
                var token = tokens[position];
                if (token.Is("(")) depth++;
                else if (token.Is(")")) depth--;
                else if (depth == 0)
                {
                    if (token.Is(";")) break;
                    var word = token.Upper;
                    if (word == "CASE") caseDepth++;
                    else if (word == "END" && caseDepth > 0) caseDepth--;
                    else if (word == "VALUES") sawValues = true;
                    else if (word != null && caseDepth == 0 && StatementStarts.Contains(word))
                    {
                        var previous = result.Count > 0 ? result[result.Count - 1].Upper : null;
                        var continues = inStatement && (
                            (word == "SELECT" && (previous == "UNION" || previous == "ALL" || previous == "EXCEPT" || previous == "INTERSECT" || (keyword == "INSERT" && !sawValues))) ||
                            (word == "SET" && keyword == "UPDATE" && !sawSet));
                        if (!continues) break;
                        if (word == "SET") sawSet = true;
                    }
                }
                result.Add(token);
                position++;
            }
            return result;
        }
    }
}
