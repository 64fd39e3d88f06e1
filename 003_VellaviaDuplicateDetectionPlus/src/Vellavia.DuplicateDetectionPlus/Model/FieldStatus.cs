namespace Vellavia.DuplicateDetectionPlus.Model
{
    /// <summary>The statuscode of an active phone number field configuration.</summary>
    public enum PhoneNumberFieldStatus
    {
        Active = 1
    }

    /// <summary>The statuscode of an active company name field configuration.</summary>
    public enum CompanyNameFieldStatus
    {
        Active = 1
    }

    /// <summary>The statuscode of an active address field configuration.</summary>
    public enum AddressFieldStatus
    {
        Active = 1
    }

    /// <summary>The statuscode of an active domain field configuration.</summary>
    public enum DomainFieldStatus
    {
        /// <summary>
        /// Compared with the statuscode option value in DomainField.Active.
        /// </summary>
        Active = 1
    }
}
