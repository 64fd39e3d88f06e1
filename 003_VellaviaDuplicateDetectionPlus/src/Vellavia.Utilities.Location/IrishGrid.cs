/*
 * Turns a point's X and Y into a grid reference made of one square letter plus easting and
 * northing digits within that square, using only the shared Instance. Each square is 100000 units,
 * and only a 5 by 5 block of squares starting at the origin is accepted.
 */
namespace Vellavia.Utilities.Location
{
    using System;

    /// <summary>
    /// Converts points on the Irish grid to grid reference strings.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class IrishGrid : GridSystem
    {
        /// <summary>
        /// The constructor is private, so this instance is the only one.
        /// </summary>
        public static readonly IrishGrid Instance = new IrishGrid();

        private IrishGrid()
        {
        }

        public override string ToGridReference(Point pt, int digits)
        {
            var easting500 = (int)(pt.X / 100000);
            var northing500 = (int)(pt.Y / 100000);

            // A point outside the 500000 by 500000 block gets an empty string rather than a
            // reference.
            if (easting500 < 0 || easting500 > 4 || northing500 < 0 || northing500 > 4)
            {
                return "";
            }

            var index = (19 - northing500) * 5 % 25 + easting500 % 5;
            if (index > 7) index++;
            var gridLetter = (char)('A' + index);

            var str = gridLetter.ToString();
            // Each ordinate gets digits / 2 figures, and an odd count rounds down. With digits 6
            // and X 316421, the remainder 16421 divided by 100 gives 164.
            var east = (int)(pt.X % 100000) / (int)(Math.Pow(10, (5 - digits / 2)));
            var north = (int)(pt.Y % 100000) / (int)(Math.Pow(10, (5 - digits / 2)));
            return str + " " + (east.ToString().PadLeft(digits / 2, '0')) + " " + (north.ToString().PadLeft(digits / 2, '0'));
        }
    }
}
