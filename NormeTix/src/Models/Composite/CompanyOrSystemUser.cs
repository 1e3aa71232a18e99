/*
 * Holds a company or a system user for display, with an optional name that overrides both.
 */
using System;
using NormeTix.Extensions;

namespace NormeTix.Models.Composite
{
    public class CompanyOrSystemUser
    {
        public Company Company { get; set; }
        public SystemUser SystemUser { get; set; }
        public bool SystemUserVisibleToCurrentUser { get; set; }
        public String NameOverride { get; set; }

        /// <summary>
        /// Order is override, then the user's names when Company is null, else the company name;
        /// with neither set the result is a single space.
        /// </summary>
        public override string ToString()
        {
            if (!NameOverride.IsNullOrEmpty())
                return NameOverride;

            if (Company == null)
                return SystemUser?.Firstname + " " + SystemUser?.Lastname;

            return Company.Name;
        }
    }
}
