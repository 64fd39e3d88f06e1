/*
 * Turns an encrypted authentication string stored on a configuration record into an expiry time
 * and feature flags. The constructor parses the stored value first. Only when that gives no future
 * expiry does it ask the validation service for the organisation's string, write a changed string
 * back to the record and parse it again. SetPublishAllRequired is separate and writes one flag to
 * the global configuration record.
 */
using System;
using Vellavia.DuplicateDetectionPlus.Helpers;
using Vellavia.DuplicateDetectionPlus.ValidateCrmConnectionWS;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.DuplicateDetectionPlus.Models
{
	public class AuthenticationObject
	{
		public AuthenticationObject(IPluginExecutionContext context, IOrganizationService org, Entity config)
		{
			String authentication = config.GetAttributeValue<string>("vellavia_authentication");

			ParseAuthString(authentication);

			if (!Authorised)
			{
				// it may have changed since this was last stored - validate
				ValidateCrmConnection vs = new ValidateCrmConnection();
				AuthenticationResult ar = vs.AuthenticateCrmConnection(context.OrganizationId.ToString());
				// When the call fails or returns the string already stored, nothing is written and
				// the first parse stands.
				if (ar.Status.Success && ar.AuthenticationString != config.GetAttributeValue<string>("vellavia_authentication"))
				{
					config["vellavia_authentication"] = ar.AuthenticationString;
					org.Update(config);
					ParseAuthString(ar.AuthenticationString);
				}
			}
		}

		/// <summary>
		/// Computed on each read, so an object that is held on to turns unauthorised once the
		/// expiry passes.
		/// </summary>
		public bool Authorised => this.AuthorisedUntil > DateTime.Now;
        public bool BatchAuthorised { get; private set; }
        public bool MergeAuthorised { get; private set; }
        public bool RealTimeAuthorised { get; private set; }
        public bool MergeCustomAuthorised { get; private set; }
        public bool StandardizationAuthorised { get; private set; }
        public bool GlobalSearchAuthorised { get; private set; }
        public DateTime AuthorisedUntil { get; private set; }
        public bool OLMAuthorised { get; private set; }

		private void ParseAuthString(string authString)
		{
			try
			{
				authString = Encryption.DecryptString(authString, "");
				// At least eight pipe-separated parts are needed: an expiry in seconds since 1970,
				// then seven boolean flags; any extra parts are ignored.
				string[] parts = authString.Split('|');
				if (parts.Length < 8)
				{
					this.AuthorisedUntil = DateTime.MinValue;
					return;
				}

				long dateepoch = Convert.ToInt64(parts[0]);
				this.AuthorisedUntil = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(dateepoch);
				// Each flag is ANDed with Authorised, so a past expiry makes every flag false
				// whatever the string says.
				this.BatchAuthorised = this.Authorised && Convert.ToBoolean(parts[1]);
				this.MergeAuthorised = this.Authorised && Convert.ToBoolean(parts[2]);
				this.RealTimeAuthorised = this.Authorised && Convert.ToBoolean(parts[3]);
				this.MergeCustomAuthorised = this.Authorised && Convert.ToBoolean(parts[4]);
				this.StandardizationAuthorised = this.Authorised && Convert.ToBoolean(parts[5]);
				this.GlobalSearchAuthorised = this.Authorised && Convert.ToBoolean(parts[6]);
				this.OLMAuthorised = this.Authorised && Convert.ToBoolean(parts[7]);
            }
			catch
			{
				// Any decryption or conversion failure ends here with Authorised false.
				this.AuthorisedUntil = DateTime.MinValue;
			}
		}

        public static void SetPublishAllRequired(IOrganizationService org, bool required)
        {
            Entity config = org.GetGlobalConfig();
            if (config == null)
            {
                config = new Entity("vellavia_globaldedupeconfiguration");
                config.Id = org.Create(config);
            }
            config["vellavia_publishallrequired"] = required;
            org.Update(config);
        }
    }
}
