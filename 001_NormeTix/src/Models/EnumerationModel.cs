using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace NormeTix.Models
{
    /// <summary>
    /// Value and label pair used to fill picker lists from an enum.
    /// </summary>
    public class EnumerationModel
    {
        public int Value { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return Description;
        }

        /// <summary>
        /// Labels come from Description attributes, or enum names when no field has one.
        /// </summary>
        public static List<EnumerationModel> GetObjectsFromEnumeration(Type enumerationType)
        {
            var result = new List<EnumerationModel>();
            // Only fields with a Description attribute are collected, so labels line up by
            // position with the enum values.
            var names = (from f in enumerationType.GetFields()
                         let a = (DescriptionAttribute)f.GetCustomAttribute(typeof(DescriptionAttribute))
                         where a != null
                         select a.Description).ToList();
            // Assumes every member has a description or none does; with 3 values and 2
            // descriptions, names[2] throws.
            if (names == null || names.Count == 0)
                names = Enum.GetNames(enumerationType).ToList();
            var index = 0;
            foreach (var value in Enum.GetValues(enumerationType))
            {
                // The cast to int needs an enum whose underlying type is int.
                result.Add(new EnumerationModel { Value = (int)value, Description = names[index] });
                index++;
            }
            return result;
        }
    }
}
