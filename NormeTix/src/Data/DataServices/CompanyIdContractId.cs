namespace NormeTix.Data.DataServices
{
    /// <summary>
    /// Add this to a class to allow by Company-/ContractId restrictions
    /// </summary>
    public class CompanyIdContractId : IDeepClonable
    {
        /// <summary>
        /// Company ID
        /// </summary>
        public int CompanyId { get; set; } = 0;

        /// <summary>
        /// Contract ID
        /// </summary>
        public int ContractId { get; set; } = 0;

        /// <summary>
        /// Returns a copy
        /// </summary>
        /// <returns></returns>
        public IDeepClonable ShallowClone()
        {
            // Both properties are ints, so a memberwise copy has no shared references.
            return MemberwiseClone() as CompanyIdContractId;
        }

        /// <summary>
        /// Returns a deep copy
        /// </summary>
        /// <returns></returns>
        public IDeepClonable DeepClone()
        {
            // A shallow copy is already complete, since the class holds only value-type fields.
            return ShallowClone();
        }
    }
}
