namespace Vellavia.DuplicateDetectionPlus
{
	/// <summary>The configuration whose ribbon buttons SolutionHelper.ConfigRibbonDiffXml adds or removes</summary>
	public enum RibbonDiffSource
	{
		/// <summary>An entity merge configuration (vellavia_entitymergeconfiguration): the RibbonDiffXml template</summary>
		MergePlus,

		/// <summary>A dedupe configuration with global search (vellavia_dedupeplusconfiguration): the RibbonDiffXmlSearch template</summary>
		DeduplicationPlus
	}
}
