/*
 * Describes a form task with field type, parent, sort order and flags for required, photo and
 * read-only state, each with an optional expression string; TaskID and Display have no setter.
 */
namespace NormeTix.Models
{
    public interface ITask : ITable
    {
        int TaskID { get; }
        int? ReferenceID { get; set; }
        int FieldType { get; set; }
        string Name { get; set; }
        int? ParentID { get; set; }
        int SortOrder { get; set; }
        bool Required { get; set; }
        bool Display { get;  }
        bool Photo { get; set; }
        int? AssetDefinitionID { get; set; }
        int FilterTypeSortOrder { get; }
        int? ReadOnly { get; set; }
        string RequiredExpression { get; set; }
        string DisplayExpression { get; set; }
        string ReadOnlyExpression { get; set; }
        string CalculationExpression { get; set; }
        int? DecimalPlaces { get; set; }
    }
}
