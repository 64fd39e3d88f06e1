/*
 * Adds two tracing helpers for plug-in logs. One prefixes a message with the UTC time of day. The
 * other writes an entity's logical name and id, then one indented line per attribute, sorted by
 * name so that two dumps of a record line up. Describe reduces SDK value types to their bare
 * values for those lines.
 */
using Microsoft.Xrm.Sdk;
using System;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus.OLM
{
    public static class TracingExtensions
    {
        public static void TraceWithTimestamp(this ITracingService tracingService, string message)
        {
            // The format gives, for example, "14:03:07.052 message": UTC, to the millisecond, with
            // no date.
            tracingService.Trace("{0:HH:mm:ss.fff} {1}", DateTime.UtcNow, message);
        }

        public static void Trace(this ITracingService tracingService, Entity entity)
        {
            tracingService.Trace("{0} {1}", entity.LogicalName, entity.Id);
            foreach (var attr in entity.Attributes.OrderBy(a => a.Key))
            {
                tracingService.Trace("  {0} = {1}", attr.Key, Describe(attr.Value));
            }
        }

        private static string Describe(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case EntityReference reference:
                    return $"{reference.LogicalName} {reference.Id}";
                case OptionSetValue option:
                    return option.Value.ToString();
                case OptionSetValueCollection options:
                    // The values stay in stored order, unlike GetSortedIds, so equal selections
                    // can print differently.
                    return string.Join(",", options.Select(o => o.Value));
                case Money money:
                    return money.Value.ToString();
                default:
                    return value.ToString();
            }
        }
    }
}
