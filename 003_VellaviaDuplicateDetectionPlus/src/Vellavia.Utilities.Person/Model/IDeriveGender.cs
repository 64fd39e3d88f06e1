/*
 * A COM-visible contract whose one method gives a PossibleGender for an IName.
 */
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Person.Model
{
    [ComVisible(true)]
    public interface IDeriveGender
    {
        PossibleGender DeriveGender(IName name);
    }
}
