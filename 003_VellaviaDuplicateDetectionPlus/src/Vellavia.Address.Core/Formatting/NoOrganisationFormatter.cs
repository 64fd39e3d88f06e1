/*
 * Copies the address into a new PafAddress, sets Organisation and Department to null on that copy,
 * and returns DefaultFormatter's lines for the copy.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using Vellavia.Address.Core.Model;
using Vellavia.Address.Core.Model;
namespace Vellavia.Address.Core.Formatting
{
    /// <summary>
    /// Provides formatting of address data without the organisation and department.
    /// </summary>
    [Description("NoOrganisationFormatter"), ComVisible(true)]
    public class NoOrganisationFormatter : DefaultFormatter
    {
       public override  string[] Format(IPafAddress address)
        {
            PafAddress newaddress = new PafAddress(address);
            newaddress.Organisation = null;
            newaddress.Department = null;
            return base.Format(newaddress);
        }
    }
}
