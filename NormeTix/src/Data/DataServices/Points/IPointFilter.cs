/*
 * Declares the criteria for selecting points. These cover road, carriageway, chainage bounds,
 * council and contract ranges, a point type code, preferred point type settings, forward and
 * reverse null checks, and first-only and reverse-order switches.
 */
using System.Collections.Generic;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.Points
{
    public interface IPointFilter
    {
        int? RoadId { get; set; }
        DatabaseValue.Carriageway? Carriageway { get; set; }
        int? ChainageFrom { get; set; }
        int? ChainageTo { get; set; }
        List<ChainageRange> CouncilRanges { get; set; }
        List<ChainageRange> ContractRanges { get; set; }
        string PointTypeCode { get; set; }
        int? PreferredPointTypeSettingContractID { get; set; }
        List<int> PreferredPointTypeIds { get; set; }
        /// <summary>
        /// Four plain bools, so each always holds a value and can't be left unset the way the
        /// nullable criteria can.
        /// </summary>
        bool ForwardIsNull { get; set; }
        bool ReverseIsNull { get; set; }
        bool ForwardNotNull { get; set; }
        bool ReverseNotNull { get; set; }
        /// <summary>
        /// SelectFirst and ReverseSortOrder are plain bools as well.
        /// </summary>
        bool SelectFirst { get; set; }
        bool ReverseSortOrder { get; set; }
    }
}
