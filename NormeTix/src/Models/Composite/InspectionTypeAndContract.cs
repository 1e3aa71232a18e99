/*
 * InspectionType with an added ContractID column.
 */
namespace NormeTix.Models.Composite
{
    public class InspectionTypeAndContract : InspectionType
    {
        public int ContractID { get; set; }
    }
}
