using System.Runtime.InteropServices;

namespace Vellavia.Query.Engine.Model
{
	/// <summary />
	[ComVisible(true)]
	public enum JoinMethod
	{
		/// <summary />
		Inner,

		/// <summary />
		LeftOuter,

		/// <summary />
		RightOuter
	}
}
