/*
 * Carries a list of contract references and an optional classification ID, with no behaviour.
 */
using System.Collections.Generic;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.Inspections
{
    public class SaveInspectionPreload
    {
        public List<ContractReference> ContractReferences { get; set; }
        public int? ClassificationId { get; set; }
    }
}
