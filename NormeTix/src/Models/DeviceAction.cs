/*
 * A model for an action for a device, with created and executed times.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class DeviceAction : ITable
    {
        /// <summary>
        /// Returns a literal; unlike the other models here there is no TableNameConst.
        /// </summary>
        public string TableName { get { return "DeviceAction"; } }

        public int _id { get; set; }
        public string DeviceID;
        public int ActionType;
        public string Action;
        public int WhenToExecute;
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public DateTime Created;
        public DateTime? Executed;
    }
}
