/*
 * For director records marked with vellavia_createcontact, on create or update, adds a contact
 * under each account linked to the director's company, copying name, address, job title and,
 * optionally, birth date. It proceeds only when exactly one accountCompanyNameField configuration
 * row exists. On Update the director is read again, because the Target holds only the changed
 * fields. GetJobTitle and AddContact are internal static, so other code in the assembly can call
 * them with an already loaded director.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Vellavia.Crm.CompanyInformation.Helpers;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;

namespace Vellavia.Crm.CompanyInformation
{
    public class CreateContactsPlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            // Extract the tracing service for use in debugging sandboxed plug-ins.
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var tracingService = (ITracingService)serviceProvider.GetService(typeof(ITracingService));

            var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var org = factory.CreateOrganizationService(context.UserId);

            try
            {
                if (context.MessageName == "Create" || context.MessageName == "Update")
                {
                    if (context.InputParameters.Contains("Target") &&
                        context.InputParameters["Target"] is Entity)
                    {
                        var director = (Entity)context.InputParameters["Target"];
                        // The flag is read from the Target, so on Update it must be part of that
                        // update. When it is missing it reads as false and the plugin stops.
                        if (!director.GetAttributeValue<bool>("vellavia_createcontact"))
                        {
                            return;
                        }

                        var query = new QueryByAttribute("vellavia_companyinformationconfiguration")
                        {
                            ColumnSet = new ColumnSet("vellavia_name", "vellavia_value"),
                        };
                        query.AddAttributeValue("vellavia_name", "accountCompanyNameField");

                        // Only the number of rows is checked, not their value: zero rows, or two
                        // or more, stop the plugin.
                        if (org.RetrieveMultiple(query).Entities.Count != 1)
                        {
                            // Ony create a contact if we can map it back to an account, there can only be one account association
                            return;
                        }

                        query = new QueryByAttribute("vellavia_companyinformationconfiguration")
                        {
                            ColumnSet = new ColumnSet("vellavia_name", "vellavia_value"),
                        };
                        query.AddAttributeValue("vellavia_name", "IncludeDirectorBirthday");

                        var directorBirthdayConfig = org.RetrieveMultiple(query).Entities.FirstOrDefault();
                        // A missing row defaults to including birthdays; an existing row includes
                        // them only when its value is exactly "true", so "True" or "1" exclude
                        // them.
                        var includeBirthday = directorBirthdayConfig == null || directorBirthdayConfig.GetAttributeValue<string>("vellavia_value") == "true";

                        // On Create the Target already holds the submitted fields; on Update these
                        // columns are fetched because they are the ones GetJobTitle, AddContact
                        // and the company lookup read.
                        if (context.MessageName == "Update")
                        {
                            // Retrieve the updated fields
                            director = org.Retrieve(
                                director.LogicalName,
                                director.Id,
                                new ColumnSet(
                                    "vellavia_salutation",
                                    "vellavia_firstname",
                                    "vellavia_middlename",
                                    "vellavia_lastname",
                                    "vellavia_address1_street1",
                                    "vellavia_address1_street2",
                                    "vellavia_address1_street3",
                                    "vellavia_address1_city",
                                    "vellavia_address1_stateorprovince",
                                    "vellavia_address1_postalcode",
                                    "vellavia_birthdate",
                                    "vellavia_companyid")
                                );
                        }

                        // Throws NullReferenceException if the director has no company lookup.
                        var company = org.Retrieve("vellavia_company", director.GetAttributeValue<EntityReference>("vellavia_companyid").Id, new ColumnSet("vellavia_name"));
                        var jobTitle = GetJobTitle(org, director, company);

                        var accountQuery = new QueryByAttribute("account");
                        // Every account whose vellavia_companyid matches gets its own contact;
                        // with no matching account nothing is created.
                        accountQuery.AddAttributeValue("vellavia_companyid", company.Id);

                        foreach (var account in org.RetrieveMultiple(accountQuery).Entities)
                        {
                            AddContact(org, account, director, jobTitle, includeBirthday);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                tracingService.Trace(ex.ToString());

                throw;
            }
        }

        /// <summary>
        /// Looks up the directorship by director id and by the company's name text, not its id, and
        /// uses the first match. With no match the title is "Director"; a match with an empty
        /// function gives null.
        /// </summary>
        internal static string GetJobTitle(IOrganizationService org, Entity director, Entity company)
        {
            var query = new QueryByAttribute("vellavia_directorship")
            {
                ColumnSet = new ColumnSet("vellavia_function"),
            };
            query.AddAttributeValue("vellavia_directorid", director.Id);
            query.AddAttributeValue("vellavia_companyname", company.GetAttributeValue<string>("vellavia_name"));
            var directorship = org.RetrieveMultiple(query).Entities.FirstOrDefault();

            if(directorship == null)
            {
                return "Director";
            }

            return directorship.GetAttributeValue<string>("vellavia_function");
        }

        /// <summary>
        /// A contact under the same account with the same first and last name counts as a
        /// duplicate. In that case nothing is created or updated, so later changes to the director
        /// are not copied to an existing contact.
        /// </summary>
        internal static void AddContact(IOrganizationService org, Entity account, Entity director, string jobTitle, bool includeBirthday)
        {
            // First, check for an existing record with this foreign key
            var firstname = director.GetAttributeValue<string>("vellavia_firstname");
            var lastname = director.GetAttributeValue<string>("vellavia_lastname");

            var duplicateQuery = new QueryByAttribute("contact")
            {
                ColumnSet = new ColumnSet("firstname", "lastname")
            };
            duplicateQuery.AddAttributeValue("parentcustomerid", account.Id);
            duplicateQuery.AddAttributeValue("firstname", firstname);
            duplicateQuery.AddAttributeValue("lastname", lastname);

            var existingContact = org.RetrieveMultiple(duplicateQuery);

            if (existingContact.Entities.Count == 0)
            {
                Entity contact = new Entity("contact");
                contact.Attributes["parentcustomerid"] = account.ToEntityReference();
                contact.Attributes["salutation"] = director.GetAttributeValue<string>("vellavia_salutation");
                contact.Attributes["firstname"] = director.GetAttributeValue<string>("vellavia_firstname");
                contact.Attributes["middlename"] = director.GetAttributeValue<string>("vellavia_middlename");
                contact.Attributes["lastname"] = director.GetAttributeValue<string>("vellavia_lastname");
                contact.Attributes["address1_line1"] = director.GetAttributeValue<string>("vellavia_address1_street1");
                contact.Attributes["address1_line2"] = director.GetAttributeValue<string>("vellavia_address1_street2");
                contact.Attributes["address1_line3"] = director.GetAttributeValue<string>("vellavia_address1_street3");
                contact.Attributes["address1_city"] = director.GetAttributeValue<string>("vellavia_address1_city");
                contact.Attributes["address1_stateorprovince"] = director.GetAttributeValue<string>("vellavia_address1_stateorprovince");
                contact.Attributes["address1_postalcode"] = director.GetAttributeValue<string>("vellavia_address1_postalcode");

                contact.Attributes["jobtitle"] = jobTitle;

                // When birthdays are excluded the attribute is left off the contact entirely
                // rather than set to null.
                if (includeBirthday)
                {
                    contact.Attributes["birthdate"] = director.GetAttributeValue<DateTime?>("vellavia_birthdate");
                }

                // Marks the contact as created from a director record.
                contact.Attributes["vellavia_createdfromdirector"] = true;

                org.Create(contact);
            }
        }
    }
}
