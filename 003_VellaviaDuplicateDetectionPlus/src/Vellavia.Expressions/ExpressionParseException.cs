/*
 * Wraps parser failures in an exception whose message comes from the innermost cause, keeping the
 * given exception as the inner exception. ANTLR no-viable-alternative and input-mismatch errors
 * become "Unexpected token" with the quoted text. Any other cause keeps its own message.
 */
using System;
using System.Runtime.InteropServices;
using Antlr4.Runtime;

namespace Vellavia.Expressions
{
    [ComVisible(true)]
    public class ExpressionParseException : Exception
    {
        internal ExpressionParseException(Exception ex)
            : base(GetMessage(ex), ex)
        { }

        private static string GetMessage(Exception ex)
        {
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            if (ex is NoViableAltException viableAltException)
            {
                var inputStream = (ITokenStream)viableAltException.Recognizer.InputStream;
                // Quotes the text running from the start token to the offending token, or <EOF>
                // when parsing stopped at the end of input.
                var source = inputStream == null ? "<unknown input>" : viableAltException.StartToken.Type == TokenConstants.Eof ? "<EOF>" : inputStream.GetText(viableAltException.StartToken, viableAltException.OffendingToken);

                return $"Unexpected token {EscapeWSAndQuote(source)}";
            }
            
            if (ex is InputMismatchException mismatchException)
            {
                return $"Unexpected token {EscapeWSAndQuote(mismatchException.OffendingToken.Text)}";
            }

            return ex.Message;
        }

        private static string EscapeWSAndQuote(string s)
        {
            // Escapes line breaks and tabs so the message stays on one line; for example, a
            // newline becomes a backslash followed by n.
            s = s.Replace("\n", "\\n");
            s = s.Replace("\r", "\\r");
            s = s.Replace("\t", "\\t");
            return "'" + s + "'";
        }
    }
}
