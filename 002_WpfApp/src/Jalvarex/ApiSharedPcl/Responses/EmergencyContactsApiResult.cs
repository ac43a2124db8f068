/*
 * API result returning a list of emergency contacts.
 */
using System.Collections.Generic;
using Jalvarex.ApiModels.Entities;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.ApiSharedPcl.Responses
{
    public class EmergencyContactsApiResult : ApiResult
    {
        public List<Contact> Contacts { get; set; }
    }
}
