/*
 * Uses DefaultFormatter's layout, shrinking, casing and abbreviation as they are, but builds the
 * element dictionary with EircodeStandardFormatter, passing FixBuilding through.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Formatting
{
    [Description("IE-DefaultFormatter")]
    [ComVisible(true)]
    public class EircodeDefaultFormatter : DefaultFormatter
    {
        protected override IDictionary<Vellavia.Address.Core.Model.PAFAddressElements, string> GetAddressLines(Model.IPafAddress address)
        {
            return EircodeStandardFormatter.FormatAddressLines(address, this.FixBuilding);
        }
    }
}
