using System.Runtime.InteropServices;
using Antlr4.Runtime;

namespace Vellavia.Expressions.Parser
{
	/// <summary>
	/// A token source that reads from another one, which can be swapped while parsing (the query parser hands
	/// the text of an expression to the expression lexer, then goes back to its own lexer).
	/// </summary>
	[ComVisible(true)]
	public class LinkedListTokenSource : ITokenSource
	{
		/// <summary />
		public LinkedListTokenSource(ITokenSource source)
		{
			Delegate = source;
		}

		/// <summary>
		/// The token source the tokens are read from.
		/// </summary>
		public ITokenSource Delegate { get; set; }

		/// <summary />
		public IToken NextToken()
		{
			// Every member forwards to whatever Delegate holds at the moment of the call, so
			// swapping it affects the very next token; a null Delegate makes each member throw.
			return Delegate.NextToken();
		}

		/// <summary />
		public int Line
		{
			get { return Delegate.Line; }
		}

		/// <summary />
		public int Column
		{
			get { return Delegate.Column; }
		}

		/// <summary />
		public ICharStream InputStream
		{
			get { return Delegate.InputStream; }
		}

		/// <summary />
		public string SourceName
		{
			get { return Delegate.SourceName; }
		}

		/// <summary />
		public ITokenFactory TokenFactory
		{
			get { return Delegate.TokenFactory; }
			// Only the current delegate receives the factory; a source swapped in later keeps its
			// own.
			set { Delegate.TokenFactory = value; }
		}
	}
}
