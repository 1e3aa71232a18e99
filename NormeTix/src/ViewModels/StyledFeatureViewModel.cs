/*
 * Builds a map-item view model for one feature of a custom map layer, and colours it with the
 * layer's conditional styling rules. At construction, MatchStyling flattens the feature's
 * attribute tree and tests each attribute against the rules that have the same field name. It
 * keeps the matches in Styling, sorted by priority, and then picks the main colour from them.
 * LoadDetails walks the same attribute tree later and turns it into StyledString sections,
 * colouring values from Styling. Styling and _lineBreakAfterProperties are shared state, so the
 * details rely on the constructor having run MatchStyling first.
 */
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.ViewLogic.Enumerations;
using NormeTix.ViewModels;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public class StyledFeatureViewModel : MvxViewModel, IMapItemViewModel
    {
        /// <summary>
        /// Attribute key left out of the details text, together with "Name".
        /// </summary>
        private const string StylingProperty = "FeatureStyling";
        private readonly IFeature _feature;
        private readonly string _stylingObjectName;
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Switches separators from a leading space to a trailing line break. Flattening sets it
        /// during construction whenever any attribute is a list or nested table, and
        /// LoadDetails(true) sets it too; no shown path resets it to false.
        /// </summary>
        private bool _lineBreakAfterProperties = false;
        private string _featureName;
        private string _layerName;
        private List<StyledString> _detailsSections;
        private StyledString _mainDetailsSection;
        private Color? _stylingColour;
        private bool _showStyling;

        /// <summary>
        /// Flattened attribute used only for rule matching. PreferredForStyling marks values from a
        /// nested table whose key equals _stylingObjectName.
        /// </summary>
        private class Attribute
        {
            public string Key { get; set; }
            public object Value { get; set; }
            public bool PreferredForStyling { get; set; }
        }

        #region Properties
        public string MapUniqueId
        {
            // Uses the display name, so it falls back to the layer name exactly as Name does.
            get { return Name; }
        }
        public int? MapId { get; set; }
        public bool ShowMarkerOnMap { get; set; }
        public string Name
        {
            get
            {
                // A blank or whitespace-only label shows the layer name instead.
                if (string.IsNullOrWhiteSpace(FeatureName))
                {
                    return LayerName;
                }

                return FeatureName;
            }
        }
        public string FeatureName { get { return _featureName; } set { SetProperty(ref _featureName, value); } }
        public string LayerName { get { return _layerName; } set { SetProperty(ref _layerName, value); } }
        public List<StyledString> DetailsSections { get { return _detailsSections; } set { SetProperty(ref _detailsSections, value); } }
        public StyledString MainDetailsSection { get { return _mainDetailsSection; } set { SetProperty(ref _mainDetailsSection, value); } }
        public List<StylingWithMatchingProperty> Styling { get; }
        public Color? MainStylingColour { get { return _stylingColour; } set { SetProperty(ref _stylingColour, value); } }
        public bool ShowStyling { get { return _showStyling; } set { SetProperty(ref _showStyling, value); } }
        public List<MapLocation> Locations { get; set; }
        public Geometry LocationGeometry { get; set; }
        public bool TappableOnMap { get; set; }
        public bool Draggable { get; set; }
        public MapMarkerType MarkerType { get; set; }
        public float ZIndex { get; set; }
        public bool Hidden { get; set; }
        public DateTime? Date => null;
        public Func<Task> TapActionAsync { get; set; }
        #endregion

        /// <summary>
        /// A rule that matched, paired with the attribute value that satisfied it.
        /// ProcessAttributeForDetails later compares that value to pick label colours.
        /// </summary>
        public class StylingWithMatchingProperty
        {
            public StylingWithMatchingProperty(CustomMapLayerConditionalStyling customMapLayerConditionalStyling, object value, bool preferredForStyling)
            {
                CustomMapLayerConditionalStyling = customMapLayerConditionalStyling;
                Value = value;
                PreferredForStyling = preferredForStyling;
            }

            public CustomMapLayerConditionalStyling CustomMapLayerConditionalStyling { get; set; }
            public object Value { get; set; }
            public bool PreferredForStyling { get; set; }
        }

        /// <summary>
        /// One feature of a custom map layer. It is labelled by the layer's label field (or its
        /// "Name"), styled by the layer's rules, and opens its details when tapped.
        /// </summary>
        public StyledFeatureViewModel(IFeature feature, CustomMapLayer layer, List<CustomMapLayerConditionalStyling> possibleStyling, Color? defaultMainColour, IMvxNavigationService navigationService)
        {
            _feature = feature;
            _navigationService = navigationService;
            Styling = new List<StylingWithMatchingProperty>();
            LayerName = layer.Name;
            // The label field defaults to "Name" when the layer has none. A null attribute table
            // gives a null FeatureName, which makes Name fall back to LayerName.
            FeatureName = feature.Attributes?.GetOptionalValue(layer.LabelFieldName ?? "Name")?.ToString();
            LocationGeometry = feature.Geometry;
            ShowMarkerOnMap = true;
            TappableOnMap = true;
            // Tapping opens the feature detail page and passes this view model itself as the
            // feature.
            TapActionAsync = () => _navigationService.Navigate<CustomMapLayerFeatureViewModel, CustomMapLayerFeatureViewModelArguments, CustomMapLayerFeatureViewModelResult>(new CustomMapLayerFeatureViewModelArguments { Feature = this });
            // Runs last so that Styling, MainStylingColour and the line-break flag are ready
            // before any LoadDetails call.
            MatchStyling(possibleStyling, defaultMainColour);
        }

        #region Methods

        /// <summary>
        /// Because Styling is sorted preferred-first and then by ascending SortOrder, the first
        /// colourful rule that applies to the feature wins. For example, two non-preferred matches
        /// with SortOrder 3 (red) and 1 (blue) give blue. With no such rule the default is used,
        /// and ShowStyling is false only when both are null.
        /// </summary>
        private void LoadMainStyling(Color? defaultMainColour)
        {
            var highestPriorityListFormattingWithColour = Styling?.Where(styling => styling.CustomMapLayerConditionalStyling.Colour != null && styling.CustomMapLayerConditionalStyling.AppliesToFeature).FirstOrDefault();
            if (highestPriorityListFormattingWithColour != null)
            {
                if (highestPriorityListFormattingWithColour.CustomMapLayerConditionalStyling?.Colour != null)
                {
                    MainStylingColour = ColorConverters.FromHex(highestPriorityListFormattingWithColour.CustomMapLayerConditionalStyling.Colour);
                }
            }

            if (MainStylingColour == null)
            {
                MainStylingColour = defaultMainColour;
            }

            ShowStyling = MainStylingColour != null;
        }

        /// <summary>
        /// Passing false keeps any line-break mode that was set earlier; it does not switch it off.
        /// </summary>
        public void LoadDetails(bool lineBreaksBetweenProperties = false)
        {
            if (lineBreaksBetweenProperties)
            {
                _lineBreakAfterProperties = true;
            }

            // Cleared first so that a nested styling table met during the walk can claim the main
            // section.
            MainDetailsSection = null;

            // The top level is not flattened, so each nested table becomes its own section.
            DetailsSections = DetailsFromAttributesTable(_feature.Attributes, false, new List<string> { "Name", StylingProperty });

            if (MainDetailsSection == null)
            {
                // If nothing claimed it, the first section becomes the main one. An empty result
                // leaves it null.
                var first = !DetailsSections.IsNullOrEmpty() ? DetailsSections[0] : null;
                MainDetailsSection = first;
            }
        }

        /// <summary>
        /// Collects scalar attributes into one string with coloured value ranges, and gathers
        /// nested-table output as separate sections. Skipped keys and blank values do not advance
        /// index, so the first property written gets no leading space.
        /// </summary>
        private List<StyledString> DetailsFromAttributesTable(IAttributesTable table, bool flattenChildren, List<string> skipProperties = null)
        {
            var details = new StringBuilder();
            var colours = new List<StyledString.ColouredRange>();
            var styledDetails = new List<StyledString>();

            var index = 0;
            foreach (var key in table.GetNames())
            {
                if (skipProperties?.Contains(key) == true)
                {
                    continue;
                }

                var value = table[key];
                if (string.IsNullOrWhiteSpace(value?.ToString()))
                {
                    continue;
                }

                var prefixSpace = index > 0 && !_lineBreakAfterProperties;
                // table.Count counts every key, including skipped ones, while index counts only
                // written properties.
                var appendLineBreak = _lineBreakAfterProperties && index < table.Count - 1;

                switch (value)
                {
                    case List<object> list:
                        // List entries are written into the same builder and use this key's
                        // spacing flags for every entry.
                        ProcessListAttributeForDetails(list, details, colours, styledDetails, prefixSpace, appendLineBreak, flattenChildren, skipProperties);
                        break;

                    case IAttributesTable childTable:
                        ProcessChildAttributeTableForDetails(childTable, details, colours, styledDetails, flattenChildren, skipProperties, key == _stylingObjectName);
                        break;

                    default:
                        ProcessAttributeForDetails(key, table[key], details, colours, prefixSpace, appendLineBreak);
                        break;
                }

                index++;
            }

            // A section for the scalar text is added only if some non-blank text was written. A
            // table holding only nested tables yields just their sections.
            if (!string.IsNullOrWhiteSpace(details.ToString()))
            {
                if (styledDetails.Count == 0)
                {
                    styledDetails.Add(new StyledString());
                }
                else
                {
                    // Inserted at index 0 so that the scalar text always comes before the
                    // nested-table sections.
                    styledDetails.Insert(0, new StyledString());
                }

                styledDetails[0].String = details.ToString();
                styledDetails[0].ColouredRanges = colours;
            }

            return styledDetails;
        }

        /// <summary>
        /// Recurses into nested lists. Items that are not a list, a table or a KeyValuePair are
        /// dropped.
        /// </summary>
        private void ProcessListAttributeForDetails(List<object> list, StringBuilder details, List<StyledString.ColouredRange> colours, List<StyledString> styledDetails, bool prefixSpace, bool appendLineBreak, bool flattenChildren, List<string> skipProperties)
        {
            foreach (var obj in list)
            {
                switch (obj)
                {
                    case List<object> childList:
                        ProcessListAttributeForDetails(childList, details, colours, styledDetails, prefixSpace, appendLineBreak, flattenChildren, skipProperties);
                        break;

                    case IAttributesTable childTable:
                        ProcessChildAttributeTableForDetails(childTable, details, colours, styledDetails, flattenChildren, skipProperties, false);
                        break;

                    case KeyValuePair<string, object> kvp:
                        ProcessAttributeForDetails(kvp.Key, kvp.Value, details, colours, prefixSpace, appendLineBreak);
                        break;
                }
            }
        }

        /// <summary>
        /// Child tables are always built with flattening on, so anything below them collapses into
        /// a single string per child. With flattenChildren set, the child's text is appended
        /// inline. Its ranges are shifted by the builder length plus one: with 10 characters
        /// written, a child range of 4–7 becomes 15–18.
        /// </summary>
        private void ProcessChildAttributeTableForDetails(IAttributesTable table, StringBuilder details, List<StyledString.ColouredRange> colours, List<StyledString> styledDetails, bool flattenChildren, List<string> skipProperties, bool isMain)
        {
            var childDetails = DetailsFromAttributesTable(table, true, skipProperties);
            if (flattenChildren)
            {
                foreach (var childDetail in childDetails)
                {
                    childDetail.ColouredRanges.ForEach(range =>
                    {
                        range.StartIndex += 1 + details.Length;
                        range.EndIndex += 1 + details.Length;
                    });
                    details.Append(childDetail.String ?? "");
                    colours.AddRange(childDetail.ColouredRanges);
                }
            }
            else
            {
                // Without flattening, the child sections are kept whole. The first one from the
                // styling table becomes the main section, which stops LoadDetails from falling
                // back to section 0.
                styledDetails.AddRange(childDetails);
                if (isMain && childDetails.Count > 0)
                {
                    MainDetailsSection = childDetails[0];
                }
            }
        }

        /// <summary>
        /// Writes "key: value" followed by ";" or a line break, and colours only the value text.
        /// From an empty builder, key "Type" with value "Oak" writes "Type: " (start 6), then "Oak"
        /// (end 9), adds range 6–9 and gives "Type: Oak;".
        /// </summary>
        private void ProcessAttributeForDetails(string key, object value, StringBuilder details, List<StyledString.ColouredRange> colours, bool prefixSpace, bool appendLineBreak)
        {
            char lineBreak = '\n';
            details.Append((prefixSpace ? " " : "") + key + ": ");
            var startIndex = details.Length;
            details.Append(value);
            var endIndex = details.Length;
            // A value whose text is empty adds no coloured range.
            if (startIndex != endIndex)
            {
                // Takes the first rule in sorted order that has the same field name and applies to
                // labels. The value check is object ==, a reference comparison, so it matches the
                // value object MatchStyling recorded from the attribute tree. With no rule, the
                // text stays black.
                var colourToWriteTextAs = Styling?.FirstOrDefault(style => style.CustomMapLayerConditionalStyling.FieldName == key && style.Value == value  && style.CustomMapLayerConditionalStyling.AppliesToLabel)?.CustomMapLayerConditionalStyling?.Colour;
                var colour = Colour.Black;
                if (colourToWriteTextAs != null)
                {
                    colour = ColorConverters.FromHex(colourToWriteTextAs);
                }
                colours.Add(new StyledString.ColouredRange { StartIndex = startIndex, EndIndex = endIndex, Colour = colour });
            }

            if (appendLineBreak)
            {
                details.Append(lineBreak);
            }
            else
            {
                details.Append(";");
            }
        }

        /// <summary>
        /// Each rule is tried against every flattened attribute with the same key, so one attribute
        /// can match several rules. FieldType chooses the parser: 2 uses text, 1 number, 8 date and
        /// 4 bit. Any other FieldType never matches.
        /// </summary>
        private void MatchStyling(List<CustomMapLayerConditionalStyling> possibleStyling, Color? defaultMainColour)
        {
            Styling.Clear();

            if (_feature != null)
            {
                // Flattening runs even when there are no rules, so its side effect on
                // _lineBreakAfterProperties always happens when a feature is present.
                var attributes = FlattenTableAttributes(_feature.Attributes, false).OrderByDescending(attribute => attribute.PreferredForStyling);
                if (!attributes.IsNullOrEmpty() && !possibleStyling.IsNullOrEmpty())
                {
                    foreach (var attribute in attributes)
                    {
                        // Field names are compared exactly, so case must match.
                        var stylingForAttribute = possibleStyling.Where(styling => styling.FieldName == attribute.Key).ToList();
                        foreach (var singleStyling in stylingForAttribute)
                        {
                            var matched = false;
                            switch (singleStyling.FieldType)
                            {
                                case 2:
                                    matched = TextConditionCheck(attribute.Value, singleStyling.Operator, singleStyling.Value1);
                                    break;
                                case 1:
                                    matched = NumberConditionCheck(attribute.Value, singleStyling.Operator, singleStyling.Value1, singleStyling.Value2);
                                    break;
                                case 8:
                                    matched = DateConditionCheck(attribute.Value, singleStyling.Operator, singleStyling.Value1, singleStyling.Value2);
                                    break;
                                case 4:
                                    matched = BitConditionCheck(attribute.Value, singleStyling.Operator, singleStyling.Value1);
                                    break;
                            }

                            if (matched)
                            {
                                Styling.Add(new StylingWithMatchingProperty(singleStyling, attribute.Value, attribute.PreferredForStyling));
                            }
                        }
                    }
                }
            }

            // Preferred matches come first (note the reversed comparison), then ascending
            // SortOrder. List.Sort is not stable, so ties in SortOrder can come out in any order.
            Styling.Sort((styling0, styling1) =>
            {
                var compareTo = styling1.PreferredForStyling.CompareTo(styling0.PreferredForStyling);
                if (compareTo == 0)
                {
                    compareTo = styling0.CustomMapLayerConditionalStyling.SortOrder.CompareTo(styling1.CustomMapLayerConditionalStyling.SortOrder);
                }

                return compareTo;
            });

            // Computed after the sort so that the priority order decides the main colour.
            LoadMainStyling(defaultMainColour);
        }

        /// <summary>
        /// Returns every scalar value under the table, depth first. Any list or nested table
        /// switches details to line-break mode.
        /// </summary>
        private List<Attribute> FlattenTableAttributes(IAttributesTable table, bool preferredForStyling)
        {
            var attributes = new List<Attribute>();

            foreach (var key in table.GetNames())
            {
                var value = table[key];
                switch (value)
                {
                    case List<object> list:
                        _lineBreakAfterProperties = true;
                        attributes.AddRange(FlattenListAttribute(list, preferredForStyling));
                        break;

                    case IAttributesTable childTable:
                        _lineBreakAfterProperties = true;
                        // A nested table's preferred flag is set by its own key matching
                        // _stylingObjectName, not inherited from the parent.
                        attributes.AddRange(FlattenTableAttributes(childTable, _stylingObjectName == key));
                        break;

                    default:
                        attributes.Add(new Attribute { Key = key, Value = table[key], PreferredForStyling = preferredForStyling });
                        break;
                }
            }

            return attributes;
        }

        private List<Attribute> FlattenListAttribute(List<object> list, bool preferredForStyling)
        {
            var attributes = new List<Attribute>();

            foreach (var obj in list)
            {
                switch (obj)
                {
                    case List<object> childList:
                        attributes.AddRange(FlattenListAttribute(childList, preferredForStyling));
                        break;

                    case IAttributesTable childTable:
                        // Tables inside lists inherit the list's flag, unlike tables directly
                        // under a table.
                        attributes.AddRange(FlattenTableAttributes(childTable, preferredForStyling));
                        break;

                    case KeyValuePair<string, object> kvp:
                        // Key-value entries in lists always get PreferredForStyling false.
                        attributes.Add(new Attribute { Key = kvp.Key, Value = kvp.Value });
                        break;
                }
            }

            return attributes;
        }

        /// <summary>
        /// Maps DatabaseValue's true and false strings to "true" and "false" before bool.TryParse.
        /// An unparseable or null value becomes null, so only "Is null" or "Is not equal to" can
        /// match it.
        /// </summary>
        private bool BitConditionCheck(object value, string op, string value1)
        {
            bool? bit = null;
            if (value != null)
            {
                if (bool.TryParse(value.ToString().Replace(DatabaseValue.TrueString, "true").Replace(DatabaseValue.FalseString, "false"), out var parse))
                {
                    bit = parse;
                }
            }

            bool? value1asbool = null;
            // A null rule value makes TryParse fail and leaves value1asbool null.
            if (bool.TryParse(value1?.Replace(DatabaseValue.TrueString, "true")?.Replace(DatabaseValue.FalseString, "false"), out var parse1))
            {
                value1asbool = parse1;
            }

            return IsConditionMet(bit, op, value1asbool);
        }

        /// <summary>
        /// Both the attribute and the rule bounds are parsed with DateTime.TryParse in the current
        /// culture. Unparseable text becomes null rather than failing.
        /// </summary>
        private bool DateConditionCheck(object value, string op, string value1, string value2)
        {
            DateTime? date = null;
            if (value != null)
            {
                if (DateTime.TryParse(value.ToString(), out var parse))
                {
                    date = parse;
                }
            }

            DateTime? value1asdate = null;
            DateTime? value2asdate = null;
            if (DateTime.TryParse(value1, out var parse1))
            {
                value1asdate = parse1;
            }

            if (DateTime.TryParse(value2, out var parse2))
            {
                value2asdate = parse2;
            }

            return IsConditionMet(date, op, value1asdate, value2asdate);
        }

        /// <summary>
        /// Parses with decimal.TryParse in the current culture. For example, "12.5" with "Between",
        /// "10" and "20" gives 12.5 &gt;= 10 and 12.5 &lt;= 20, which matches.
        /// </summary>
        private bool NumberConditionCheck(object value, string op, string value1, string value2)
        {
            decimal? dec = null;
            if (value != null)
            {
                if (decimal.TryParse(value.ToString(), out var parse))
                {
                    dec = parse;
                }
            }

            decimal? value1asdec = null;
            decimal? value2asdec = null;
            if (decimal.TryParse(value1, out var parse1))
            {
                value1asdec = parse1;
            }

            if (decimal.TryParse(value2, out var parse2))
            {
                value2asdec = parse2;
            }

            return IsConditionMet(dec, op, value1asdec, value2asdec);
        }

        /// <summary>
        /// Text rules compare the value's ToString output, so numbers and dates are matched as text
        /// here.
        /// </summary>
        private bool TextConditionCheck(object value, string op, string value1)
        {
            return IsConditionMet(value?.ToString(), op, value1);
        }

        /// <summary>
        /// Nullable equality treats two nulls as equal, so "Is equal to" matches when both sides
        /// fail to parse. Unknown operators return false.
        /// </summary>
        private bool IsConditionMet(bool? bit, string op, bool? value1)
        {
            return op switch
            {
                "Is equal to" => bit == value1,
                "Is not equal to" => bit != value1,
                "Is not null" => bit != null,
                "Is null" => bit == null,
                _ => false,
            };
        }

        /// <summary>
        /// The lifted comparisons return false when either side is null, so "Between" with a
        /// missing second bound never matches. "Is not equal to" is true against a null bound.
        /// </summary>
        private bool IsConditionMet(DateTime? date, string op, DateTime? value1, DateTime? value2)
        {
            return op switch
            {
                "Is equal to" => date == value1,
                "Is not equal to" => date != value1,
                "Is greater than" => date > value1,
                "Is less than" => date < value1,
                "Is greater than or equal to" => date >= value1,
                "Is less than or equal to" => date <= value1,
                "Is not null" => date != null,
                "Is null" => date == null,
                "Between" => date >= value1 && date <= value2,
                _ => false,
            };
        }

        /// <summary>
        /// Same operator set and null rules as the date overload. For example, "Is less than or
        /// equal to" with 5 against 5 matches.
        /// </summary>
        private bool IsConditionMet(decimal? dec, string op, decimal? value1, decimal? value2)
        {
            return op switch
            {
                "Is equal to" => dec == value1,
                "Is not equal to" => dec != value1,
                "Is greater than" => dec > value1,
                "Is less than" => dec < value1,
                "Is less than or equal to" => dec <= value1,
                "Is greater than or equal to" => dec >= value1,
                "Is null" => dec == null,
                "Is not null" => dec != null,
                "Between" => dec >= value1 && dec <= value2,
                _ => false,
            };
        }

        /// <summary>
        /// Comparisons are case-insensitive through ToLower. A null text gives false for "Starts
        /// with", "Ends with", "Contains" and also "Does not contain", because null == false is
        /// false.
        /// </summary>
        private bool IsConditionMet(string text, string op, string value1)
        {
            return op switch
            {
                "Is equal to" => text?.ToLower() == value1?.ToLower(),
                "Is not equal to" => text?.ToLower() != value1?.ToLower(),
                "Is null" => text == null,
                "Is not null" => text != null,
                "Starts with" => text?.ToLower()?.StartsWith(value1?.ToLower()) == true,
                "Ends with" => text?.ToLower()?.EndsWith(value1?.ToLower()) == true,
                "Contains" => text?.ToLower()?.Contains(value1?.ToLower()) == true,
                "Does not contain" => text?.ToLower()?.Contains(value1?.ToLower()) == false,
                _ => false,
            };
        }

        /// <summary>
        /// Returns the display name, the layer name when the label is blank.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        #endregion
    }
}
