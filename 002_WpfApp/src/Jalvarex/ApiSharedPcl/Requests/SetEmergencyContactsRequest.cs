/*
 * Request body carrying the full list of emergency contacts.
 */
using System.Collections.Generic;
using Jalvarex.ApiModels.Entities;

namespace Jalvarex.ApiSharedPcl.Requests
{
    public class SetEmergencyContactsRequest
    {
        public List<Contact> Contacts { get; set; }
    }
}
