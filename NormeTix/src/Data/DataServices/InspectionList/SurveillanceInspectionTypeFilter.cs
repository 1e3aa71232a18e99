/*
 * Plain data holder for an inspection type's id and name, three flags for scheduled, open and
 * complete, and a company name, with no behaviour.
 */
using System.Linq.Expressions;

namespace NormeTix.Data.DataServices.InspectionList
{
    public class SurveillanceInspectionTypeFilter
    {
        public int InspectionTypeID { get; set; }
        public string InspectionTypeName { get; set; }
        public bool Scheduled { get; set; }
        public bool Open { get; set; }
        public bool Complete { get; set; }
        public string CompanyName { get; set; }
    }
}
