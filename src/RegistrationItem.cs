/*
 * Plain data holders: an email with its registration code, and a set of such items with paging
 * options.
 */
using System.Collections.Generic;

namespace QuariDex
{
    public class RegistrationItem
    {
        public string Email { get; set; }
        public string RegistrationCode { get; set; }
    }

    public class RegistrationsList
    {
        public IEnumerable<RegistrationItem> Registrations { get; set; }
        public PageOptions PageOptions { get; set; }
    }
}
