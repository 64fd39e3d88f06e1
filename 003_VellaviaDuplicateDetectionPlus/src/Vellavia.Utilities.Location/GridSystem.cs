using System;
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Location
{
    /// <summary>
    /// Abstract base class for formatting a <see cref="Point"/> as a grid reference
    /// </summary>
    [ComVisible(true)]
    public abstract class GridSystem
    {
        /// <summary>
        /// Formats the supplied <see cref="Point"/> as a grid reference for the system
        /// </summary>
        public abstract string ToGridReference(Point pt, int digits);

        /// <summary>
        /// Prevents derived instances being created from outside of the class
        /// </summary>
        protected GridSystem() {}
    }

    /// <summary>
    /// Provides support for generating Ordnance Suvey National Grid References for points in eastings and northings
    /// </summary>
    [ComVisible(true)]
    public class NationalGrid : GridSystem
    {
        /// <summary>
        /// A singleton instance of the grid system to avoid repeated instantiation
        /// </summary>
        public static readonly NationalGrid Instance = new NationalGrid();

        /// <summary>
        /// Prevents creation of <see cref="NationalGrid"/> instances
        /// </summary>
        private NationalGrid()
        {
        }

        /// <summary>
        /// Formats the supplied <see cref="Point"/> as a grid reference for the system
        /// </summary>
        public override string ToGridReference(Point pt, int digits)
        {
            // Index of the 100 km square. Eastings 0 to 6 and northings 0 to 12 are accepted;
            // anything else returns "".
            var e = (int)(pt.X / 100000);
            var n = (int)(pt.Y / 100000);

            if (e < 0 || e > 6 || n < 0 || n > 12)
                return "";

            // Worked example: E 530000, N 180000 gives e=5 and n=1. Then ltr1 = 18 - 3 + 3 = 18
            // and ltr2 = 90 % 25 + 0 = 15. After skipping 'I' these become 19 and 16, giving "TQ".
            var ltr1 = (19 - n) - (19 - n) % 5 + (e + 10) / 5;
            var ltr2 = (19 - n) * 5 % 25 + e % 5;

            if (ltr1 > 7) ltr1++; // Skip 'I'
            if (ltr2 > 7) ltr2++;

            var gridReference = ((char)(65 + ltr1)).ToString() + (char)(65 + ltr2);

            // Half the digits go to each axis. With digits 6, 530123 becomes 30123 / 100 = 301. An
            // odd digit count rounds each half down.
            var ew = ((int)(pt.X % 100000)) / (int)Math.Pow(10, 5 - digits / 2);
            var ns = ((int)(pt.Y % 100000)) / (int)Math.Pow(10, 5 - digits / 2);

            // Padding restores leading zeros, so 5 becomes "005" for 6 digits.
            gridReference += ew.ToString().PadLeft(digits / 2, '0') + ns.ToString().PadLeft(digits / 2, '0');

            return gridReference;
        }
    }
}
