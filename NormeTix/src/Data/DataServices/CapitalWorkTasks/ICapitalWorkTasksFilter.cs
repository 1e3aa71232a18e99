/*
 * Filters capital work tasks by assigned user or company, excluded company-contract pairs and
 * container inspection, with join and where string methods.
 */
namespace NormeTix.Data.DataServices.CapitalWorkTasks
{
    public interface ICapitalWorkTasksFilter
    {
        int? AssignedToUserId { get; set; }
        int? AssignedToCompanyId { get; set; }

        System.Collections.Generic.List<CompanyIdContractId> NotCompanyIdContractIds { get; set; }

        int? ContainerInspectionID { get; set; }

        string Joins();

        string Where();
    }
}
