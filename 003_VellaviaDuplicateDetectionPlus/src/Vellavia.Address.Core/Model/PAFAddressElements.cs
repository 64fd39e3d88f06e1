/*
 * Names the PAF address elements, each tagged with its cleansed-node type name; PafAddressScorer
 * normalises every member declared before Country and skips Country and the three Pnr members
 * after it.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Model
{
	/// <summary>
	/// The elements of a PAF address; the description is the element type name of a cleansed address node.
	/// </summary>
	[ComVisible(true)]
	public enum PAFAddressElements
	{
		[Description("OrganisationName")]
		OrganisationName,
		[Description("DepartmentName")]
		DepartmentName,
		[Description("POBox")]
		POBox,
		[Description("SubBuildingName")]
		SubBuildingName,
		[Description("BuildingName")]
		BuildingName,
		[Description("BuildingNumber")]
		BuildingNumber,
		[Description("DependentThoroughfare")]
		DependentThoroughfare,
		[Description("Thoroughfare")]
		Thoroughfare,
		[Description("DoubleDependentLocality")]
		DblDepLocality,
		[Description("DependentLocality")]
		DepLocality,
		[Description("PostTown")]
		Town,
		[Description("County")]
		County,
		[Description("Postcode")]
		Postcode,
		/// <summary>
		/// Order matters here: the scorer's TakeWhile stops at Country, so moving a member above or
		/// below it adds it to or drops it from normalisation.
		/// </summary>
		[Description("Country")]
		Country,
		[Description("PnrDependentThoroughfare")]
		PnrDependentThoroughfare,
		[Description("PnrThoroughfare")]
		PnrThoroughfare,
		[Description("PnrLocality")]
		PnrLocality
	}
}
