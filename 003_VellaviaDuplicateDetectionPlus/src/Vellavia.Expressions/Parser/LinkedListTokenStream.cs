using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Antlr4.Runtime;
using Antlr4.Runtime.Misc;

namespace Vellavia.Expressions.Parser
{
	/// <summary>
	/// A token stream that reads the tokens of the default channel from its token source only as the parser looks
	/// ahead, so that the source can be changed and the tokens already read past the current one dropped (Scrub).
	/// </summary>
	[ComVisible(true)]
	public class LinkedListTokenStream : ITokenStream
	{
		private readonly List<IToken> _tokens = new List<IToken>();
		private int _index;

		/// <summary />
		public LinkedListTokenStream(ITokenSource tokenSource)
		{
			TokenSource = tokenSource;
		}

		/// <summary>
		/// The token source the next tokens are read from.
		/// </summary>
		public ITokenSource TokenSource { get; set; }

		/// <summary>
		/// Drops the tokens read from LT(<paramref name="lookahead"/>) on; they are read again from the token source.
		/// </summary>
		public void Scrub(int lookahead)
		{
			// LT(k) sits at _tokens[_index + k - 1], so Scrub(1) drops the current token and
			// everything after it, e.g. _index 3 gives from 3. The clamp keeps a negative
			// lookahead from starting before the buffer.
			var from = Math.Max(_index + lookahead - 1, 0);

			if (from < _tokens.Count)
				_tokens.RemoveRange(from, _tokens.Count - from);
		}

		private void Fetch(int index)
		{
			while (_tokens.Count <= index)
			{
				// Once EOF is buffered the source is never asked again, so the buffer can stay
				// shorter than index + 1.
				if (_tokens.Count > 0 && _tokens[_tokens.Count - 1].Type == TokenConstants.Eof)
					return;

				var token = TokenSource.NextToken();

				// Off-channel tokens are skipped, but EOF is kept whatever its channel, so the
				// buffer always ends in it.
				if (token.Type != TokenConstants.Eof && token.Channel != TokenConstants.DefaultChannel)
					continue;

				// TokenIndex is renumbered to the buffer position, so it stays valid for GetText
				// after Scrub re-reads.
				var writable = token as IWritableToken;
				if (writable != null)
					writable.TokenIndex = _tokens.Count;

				_tokens.Add(token);
			}
		}

		/// <summary />
		public IToken Lt(int k)
		{
			if (k == 0)
				return null;

			if (k < 0)
				return _index + k < 0 ? null : Get(_index + k);

			Fetch(_index + k - 1);
			// Past EOF the last buffered token, EOF, is returned again for any larger k.
			return _tokens[Math.Min(_index + k - 1, _tokens.Count - 1)];
		}

		/// <summary />
		public IToken Get(int i)
		{
			Fetch(i);

			if (i < 0 || i >= _tokens.Count)
				throw new ArgumentOutOfRangeException("i");

			return _tokens[i];
		}

		/// <summary />
		public int La(int i)
		{
			var token = Lt(i);
			return token == null ? TokenConstants.InvalidType : token.Type;
		}

		/// <summary />
		public void Consume()
		{
			if (La(1) == TokenConstants.Eof)
				throw new InvalidOperationException("cannot consume EOF");

			_index++;
		}

		/// <summary />
		public int Mark()
		{
			// Nothing is ever discarded from the buffer except by Scrub, so markers are not needed
			// and Seek accepts any earlier index.
			return 0;
		}

		/// <summary />
		public void Release(int marker)
		{
		}

		/// <summary />
		public void Seek(int index)
		{
			_index = index;
		}

		/// <summary />
		public int Index
		{
			get { return _index; }
		}

		/// <summary />
		public int Size
		{
			get { return _tokens.Count; }
		}

		/// <summary />
		public string SourceName
		{
			get { return TokenSource.SourceName; }
		}

		/// <summary />
		public string GetText(Interval interval)
		{
			var builder = new StringBuilder();

			for (var i = Math.Max(interval.a, 0); i <= interval.b; i++)
			{
				var token = Get(i);

				// Stopping at EOF keeps Get from throwing for an end such as int.MaxValue.
				if (token.Type == TokenConstants.Eof)
					break;

				builder.Append(token.Text);
			}

			return builder.ToString();
		}

		/// <summary />
		public string GetText()
		{
			return GetText(Interval.Of(0, int.MaxValue));
		}

		/// <summary />
		public string GetText(RuleContext ctx)
		{
			return GetText(ctx.SourceInterval);
		}

		/// <summary />
		public string GetText(IToken start, IToken stop)
		{
			if (start == null || stop == null)
				return string.Empty;

			return GetText(Interval.Of(start.TokenIndex, stop.TokenIndex));
		}
	}
}
