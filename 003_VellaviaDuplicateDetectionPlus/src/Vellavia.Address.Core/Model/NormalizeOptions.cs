/*
 * Flags for normalising text; PafAddressScorer passes RemoveJunkWords, RemoveAddressOnlyJunkWords
 * and RemovePunctuation when abbreviating address elements.
 */
using System;
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Model
{
	[Flags]
	[ComVisible(true)]
	public enum NormalizeOptions
	{
		None = 0,
		RemoveJunkWords = 0x1,
		RemoveAddressOnlyJunkWords = 0x2,
		IgnoreWordBoundaries = 0x4,
		RemoveSpaces = 0x8,
		RemovePunctuation = 0x10,
		RemoveNonASCIIChars = 0x20
	}
}
