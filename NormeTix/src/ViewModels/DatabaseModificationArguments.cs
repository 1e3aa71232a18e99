/*
 * Holds a DatabaseModification together with an Action to run once a rebuild completes.
 */
using System;

namespace NormeTix.ViewModels
{
    public class DatabaseModificationArguments
    {
        public DatabaseModification Modification { get; set; }

        public Action RunWhenRebuildComplete { get; set; }
    }
}
