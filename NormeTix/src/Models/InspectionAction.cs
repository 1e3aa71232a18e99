/*
 * Stores one answer to an inspection task against an inspection, with typed custom value columns,
 * and presents it through IAction under generic names. The Ignore-marked properties are aliases
 * over stored columns or fixed values, so they add no columns to the table, and writing one
 * changes the column it forwards to. CopyInstance produces a separate copy through AutoMapper.
 */
namespace NormeTix.Models
{
    using AutoMapper;
    using SQLite;

    public class InspectionAction : IAction, ITableUploadable, ITable
    {
        public const string TableNameConst = "InspectionAction";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
        public string Name { get; set; }
        public int InspectionID { get; set; }
        public int InspectionTaskID { get; set; }
        public long InspectionDate { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public bool SpecialistWorkRequired { get; set; }
        public int? JobID { get; set; }
        public long ActualModified { get; set; }
        public string UniqueID { get; set; }
        public string CustomText { get; set; }
        public bool? CustomBit { get; set; }
        public decimal? CustomNumber { get; set; }
        public long? CustomDate { get; set; }
        public int? CustomReferenceItemID { get; set; }
        public long? LastSync { get; set; }
        public string InspectionUniqueID { get; set; }

        /// <summary>
        /// Always reports 0 and discards any value written, so there is no stored column to keep in
        /// step.
        /// </summary>
        [Ignore] public int SortOrder
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// TaskID, OwnerID, CreatedDate and ActionJobID forward to InspectionTaskID, InspectionID,
        /// InspectionDate and JobID; setting TaskID to 7 stores 7 in InspectionTaskID.
        /// </summary>
        [Ignore] public int TaskID
        {
            get { return InspectionTaskID; }
            set { InspectionTaskID = value; }
        }

        [Ignore] public int OwnerID
        {
            get { return InspectionID; }
            set { InspectionID = value; }
        }

        [Ignore] public long CreatedDate
        {
            get { return InspectionDate; }
            set { InspectionDate = value; }
        }

        [Ignore] public int? ActionJobID 
        { 
            get 
            {
                return JobID;
            }
            set
            {
                JobID = value;
            }
        }

        /// <summary>
        /// Builds a fresh AutoMapper configuration on every call, maps this instance onto a new
        /// InspectionAction and returns it as IAction. The copy carries the same _id and UniqueID
        /// as this one.
        /// </summary>
        public IAction CopyInstance()
        {
            MapperConfiguration mc = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<InspectionAction, InspectionAction>();
            });
            IMapper mapper = mc.CreateMapper();
            IAction copy = new InspectionAction();
            mapper.Map<InspectionAction, IAction>(this, copy);
            return copy;
        }
    }
}
