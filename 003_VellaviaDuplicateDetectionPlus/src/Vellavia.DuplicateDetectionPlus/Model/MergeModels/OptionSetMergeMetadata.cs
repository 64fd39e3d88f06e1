/*
 * One option value with its label, plus a nullable ParentValue and its ParentLabel.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.MergeModels
{
    public class OptionSetMergeMetadata
    {
        public int Value { get; set; }

        public string Label { get; set; }

        public int? ParentValue { get; set; }

        public string ParentLabel { get; set; }
    }
}
