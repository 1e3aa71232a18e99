/*
 * A sqlite-net row holding one named string setting for a contract, with cloning through
 * IDeepClonable.
 */
using SQLite;

namespace NormeTix.Models
{
    public class ContractSetting : ITable, IDeepClonable
    {
        public const string TableNameConst = "ContractSetting";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int ContractID { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }

        public IDeepClonable ShallowClone()
        {
            // MemberwiseClone copies each field; all are ints, a nullable long or immutable
            // strings, so this shallow copy already serves as a deep one.
            return MemberwiseClone() as ContractSetting;
        }

        public IDeepClonable DeepClone()
        {
            return ShallowClone();
        }
    }
}
