/*
 * Data shapes for a customer account and what hangs off it: addresses, vendor link, roles,
 * attribute choices and states. They carry no behaviour; a Customer nests Address, Vendor,
 * ProductItemAttribute and JsonImage values, while CustomerRole, CustomerAttribute and State stand
 * alone.
 */
using System;
using System.Collections.Generic;

namespace Solritra
{
    public class Customer
    {
        /// <summary>
        /// Text, unlike the integer ids of Vendor, CustomerRole and State.
        /// </summary>
        public string id { get; set; }
        public string username { get; set; }
        public string email { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string password { get; set; }
        /// <summary>
        /// Role ids as plain integers rather than CustomerRole objects.
        /// </summary>
        public List<int> role_ids { get; set; }
        public List<Address> addresses { get; set; }
        public Address billing_address { get; set; }
        public List<ProductItemAttribute> custom_attributes { get; set; }
        public JsonImage image { get; set; }
        public Vendor vendor { get; set; }
        /// <summary>
        /// Nullable, so a customer with no vendor id differs from one whose id is 0.
        /// </summary>
        public int? vendor_id { get; set; }
    }

    /// <summary>
    /// An address; an empty Id is a new one. State is the state's name, for display.
    /// </summary>
    public class Address
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public string PhoneNumber { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string ZipPostalCode { get; set; }
        public string City { get; set; }
        /// <summary>
        /// Nullable like CountryId, so an unset state stays distinct from id 0.
        /// </summary>
        public int? StateProvinceId { get; set; }
        public string State { get; set; }
        public int? CountryId { get; set; }
        public DateTime? CreatedOnUtc { get; set; }
    }

    public class Vendor
    {
        public int Id { get; set; }
        public bool IsReseller { get; set; }
    }

    public class CustomerRole
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    public class CustomerAttribute
    {
        public string Name { get; set; }
        public List<CustomerAttributeValue> CustomerAttributeValues { get; set; }
    }

    public class CustomerAttributeValue
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class State
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
