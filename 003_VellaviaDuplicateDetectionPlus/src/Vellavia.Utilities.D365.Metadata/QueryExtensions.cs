/*
 * Adds extension methods to the Dataverse organization service. One fetches a single record from a
 * reference and two stream every matching record of a query by paging through it; a further helper
 * reorders a stream of entities. Both RetrieveAll overloads are lazy iterators: no request is sent
 * until enumeration begins, and the next page is requested only after the caller has consumed the
 * previous one, carrying the paging cookie forward. OrderByEntityReference uses the private
 * comparison to sort runs of entities that share a lookup name.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Vellavia.Utilities.D365.Metadata
{
    public static class QueryExtensions
    {
        /// <summary>
        /// Splits the reference into logical name and id; a null reference throws before any
        /// service call is made.
        /// </summary>
        public static Entity Retrieve(this IOrganizationService org, EntityReference entityRef, ColumnSet columns)
        {
            return org.Retrieve(entityRef.LogicalName, entityRef.Id, columns);
        }

        //using Paging to handle large resultsets and save memory, by looping one page at a time
        public static IEnumerable<Entity> RetrieveAll(this IOrganizationService org, QueryExpression qry)
        {
            // Replaces any paging the caller set, so the caller's QueryExpression is changed and
            // is left on the last page read; this runs only when enumeration starts.
            qry.PageInfo = new PagingInfo()
            {
                Count = 250,
                PageNumber = 1,
                ReturnTotalRecordCount = false
            };

            // The loop ends only when the service reports no more records; both the next page
            // number and this page's cookie must be set before the next request.
            while (true)
            {
                // Retrieve the page.
                EntityCollection results = org.RetrieveMultiple(qry);
                foreach (var entity in results.Entities)
                    yield return entity;


                // Check for more records, if it returns true.
                if (results.MoreRecords)
                {
                    // Increment the page number to retrieve the next page.
                    qry.PageInfo.PageNumber++;

                    // Set the paging cookie to the paging cookie returned from current results.
                    qry.PageInfo.PagingCookie = results.PagingCookie;
                }
                else
                {
                    // If no more records are in the result nodes, exit the loop.
                    break;
                }
            }
        }

        /// <summary>
        /// Pages a FetchXML query by editing the count, page and paging-cookie attributes on a
        /// parsed copy, so the caller's string is not changed. The root must be a fetch element;
        /// otherwise the node lookup returns null and the first attribute check throws.
        /// </summary>
        public static IEnumerable<Entity> RetrieveAll(this IOrganizationService org, string fetchXml)
        {
            var doc = new XmlDocument();
            // Stops the parser from resolving external resources such as DTDs referenced by the
            // query text.
            doc.XmlResolver = null;
            doc.LoadXml(fetchXml);
            var node = doc.SelectSingleNode("/fetch");
            // A query without a count gets a page size of 500; an existing count is kept, so
            // count="50" gives pages of 50 rows.
            if (node.Attributes["count"] == null)
            {
                var attr = node.OwnerDocument.CreateAttribute("count");
                attr.InnerText = "500";
                node.Attributes.Append(attr);
            }
            // An empty page attribute is added so the loop can always set it by XPath.
            if (node.Attributes["page"] == null)
            {
                var attr = node.OwnerDocument.CreateAttribute("page");
                node.Attributes.Append(attr);
            }
            // The count must parse as an integer, or FormatException is thrown on first
            // enumeration.
            var pageSize = int.Parse(doc.SelectSingleNode("/fetch/@count").InnerText);
            var pageIdx = 0;
            string pageCookie = null;
            while (true)
            {
                // Pre-increment makes the first request page 1, the next page 2, and so on.
                doc.SelectSingleNode("/fetch/@page").InnerText = (++pageIdx).ToString();

                // Check for existing page cookie.
                if (pageCookie != null)
                {
                    // Page 1 is sent without a cookie; each later page writes the previous
                    // result's cookie over the one sent before.
                    var element = (XmlElement)doc.SelectSingleNode("/fetch");
                    element.SetAttribute("paging-cookie", pageCookie);
                }

                // Execute query
                var fex = new FetchExpression(doc.OuterXml);
                var result = org.RetrieveMultiple(fex);
                foreach (var item in result.Entities)
                    yield return item;

                // Check for more records.
                if (result.MoreRecords)
                {
                    // Set the paging cookie to the paging cookie returned from current results.
                    pageCookie = result.PagingCookie;

                }
                else
                {
                    // If no more records are in the result nodes, exit the loop.
                    break;
                }
            }
        }

        /// <summary>
        /// Groups consecutive entities whose lookup has the same name, ignoring case and accents,
        /// and yields each group sorted by the referenced id; groups keep input order and are not
        /// sorted against each other. A missing lookup or unnamed reference counts as a null name.
        /// Example: Acme, ACME, Beta yields {Acme, ACME} sorted by id, then {Beta}.
        /// </summary>
        public static IEnumerable<Entity> OrderByEntityReference(this IEnumerable<Entity> list, string attributeName)
        {
            string lastName = null;
            var current = new List<Entity>();
            foreach (var entity in list)
            {
                var name = entity.GetAttributeValue<EntityReference>(attributeName)?.Name;
                // A null name matches only a null previous name, so the first named entity starts
                // a new group and flushes the still empty list.
                if (name == null && lastName == null || name != null && lastName != null && String.Compare(name, lastName, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.CompareOptions.IgnoreCase | System.Globalization.CompareOptions.IgnoreNonSpace) == 0)
                    current.Add(entity);
                else
                {
                    current.Sort(EntityReferenceComparison(attributeName));
                    foreach (var curr in current)
                        yield return curr;
                    current.Clear();
                    current.Add(entity);
                    lastName = name;
                }
            }
            // Flushes the final group, which holds the last entity unless the input was empty.
            current.Sort(EntityReferenceComparison(attributeName));
            foreach (var curr in current)
                yield return curr;
        }

        /// <summary>
        /// Orders by referenced id with missing lookups first; List.Sort is not stable, so entities
        /// with equal ids may come out in any order.
        /// </summary>
        private static Comparison<Entity> EntityReferenceComparison(string attributeName)
        {
            return new Comparison<Entity>((x, y) =>
            {
                var xRef = x.GetAttributeValue<EntityReference>(attributeName);
                var yRef = y.GetAttributeValue<EntityReference>(attributeName);
                if (xRef == null && yRef == null)
                    return 0;
                if (xRef == null)
                    return -1;
                if (yRef == null)
                    return 1;
                return xRef.Id.CompareTo(yRef.Id);
            });
        }
    }
}
