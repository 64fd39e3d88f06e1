using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Formatting
{
    [Description("IE-NoOrganisationFormatter")]
    [ComVisible(true)]
    public class EircodeNoOrganisationFormatter : EircodeDefaultFormatter
    {
        /// <summary>
        /// Output follows EircodeDefaultFormatter's line layout, but organisation and department
        /// are nulled on the wrapper before base formatting sees them.
        /// </summary>
        public override string[] Format(Model.IPafAddress address)
        {
            // Wrap in an object which does not give the organisation and department
            PafAddress wrappedAddress = new PafAddress(address);
            wrappedAddress.Organisation = null;
            wrappedAddress.Department = null;

            return base.Format(wrappedAddress);
        }
    }
}
