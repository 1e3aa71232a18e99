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
        /// Labels come from Description attributes, or the enum name for a field without one.
        /// </summary>
        public static List<EnumerationModel> GetObjectsFromEnumeration(Type enumerationType)
        {
            var result = new List<EnumerationModel>();
            // One label per enum value, in the same order as the enum values: the Description
            // attribute when present, otherwise the member name.
            var names = (from object v in Enum.GetValues(enumerationType)
                         let f = enumerationType.GetField(Enum.GetName(enumerationType, v))
                         let a = (DescriptionAttribute)f.GetCustomAttribute(typeof(DescriptionAttribute))
                         select a != null ? a.Description : f.Name).ToList();
            // Falls back to the enum names when no label was produced.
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
