using System.Runtime.InteropServices;
using Antlr4.Runtime;
using Antlr4.Runtime.Misc;

namespace Vellavia.Expressions.Parser
{
	/// <summary>
	/// Reports a syntax error to the parser's error listeners, then stops the parse with a
	/// <see cref="ParseCanceledException"/> holding the <see cref="RecognitionException"/>, instead of recovering.
	/// </summary>
	[ComVisible(true)]
	public class ErrorStrategy : DefaultErrorStrategy
	{
		/// <summary />
		public override void Recover(Antlr4.Runtime.Parser recognizer, RecognitionException e)
		{
			// The rule's catch already reported this error, so only abort.
			throw new ParseCanceledException(e);
		}

		/// <summary />
		public override IToken RecoverInline(Antlr4.Runtime.Parser recognizer)
		{
			var e = new InputMismatchException(recognizer);
			// Report here because the thrown exception skips the rule's RecognitionException catch
			// that would report it.
			ReportError(recognizer, e);
			throw new ParseCanceledException(e);
		}

		/// <summary />
		public override void Sync(Antlr4.Runtime.Parser recognizer)
		{
		}
	}
}
