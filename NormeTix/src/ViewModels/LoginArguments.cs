/*
 * Two plain data holders with only settable properties and no logic, one passing login options in
 * and one passing a changed flag back.
 */
using NormeTix.Models;
using System.Collections.Generic;

namespace NormeTix.ViewModels
{
    public class LoginArguments
    {
        public bool SwitchUserMode { get; set; }
        public bool Locked { get; set; }

        public HomeViewModel HomeViewModel { get; set; }

        public List<SystemUser> PreviousUsers { get; set; }

    }

    public class LoginResult
    {
        public bool Changed { get; set; }
    }
}
