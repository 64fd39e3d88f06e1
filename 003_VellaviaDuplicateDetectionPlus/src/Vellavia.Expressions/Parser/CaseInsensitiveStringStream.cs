using System.Runtime.InteropServices;
using Antlr4.Runtime;

namespace Vellavia.Expressions.Parser
{
	/// <summary>
	/// A string input for the lexers that shows them the text in lower case, so keywords match in any case;
	/// token texts keep the case of the input.
	/// </summary>
	[ComVisible(true)]
	public class CaseInsensitiveStringStream : AntlrInputStream
	{
		/// <summary />
		public CaseInsensitiveStringStream(string input)
			: base(input)
		{
		}

		/// <summary />
		public override int La(int i)
		{
			var c = base.La(i);

			// EOF (-1) passes through unchanged, because casting it to char would make it a real
			// character.
			if (c <= 0)
				return c;

			return char.ToLowerInvariant((char)c);
		}
	}
}
