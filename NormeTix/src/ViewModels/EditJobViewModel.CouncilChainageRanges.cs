using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        /// <summary>
        /// Rebuilds both chainage range lists from the selected asset's road and carriageway. On
        /// any failure it logs and alerts the user instead of throwing, which can leave the lists
        /// partly filled.
        /// </summary>
        private async Task PopulateCouncilChainageRanges()
        {
            List<CouncilRoad> councilRoads = null;
            try
            {
                // Both lists are reset first, so a missing contract, asset road or council id list
                // leaves them empty rather than holding values from an earlier selection.
                _allowedChainageRanges = new List<ChainageRange>();
                _applicableCouncilChainageRanges = new List<ChainageRange>();

                if (this.SelectedContract != null && this.SelectedAsset?.ContractRoadID != null)
                {
                    List<int> councilIds;
                    if (this.SelectedCouncil != null)
                    {
                        councilIds = new List<int> { this.SelectedCouncil._id };
                    }
                    else
                    {
                        // With no council selected, every council id the user can reach is used.
                        councilIds = (await UserValues.CouncilIds(_systemUserRepository, _councilService, _userCouncilRepository, _companyContractService.Repository, _userContractRepository)).ToList();
                    }
                    if (councilIds != null)
                    {
                        // get the active council roads on the asset's road for the selected councils
                        councilRoads = await _councilRoadRepository.WhereAsync(cr => councilIds.Contains(cr.CouncilID) && this.SelectedAsset.RoadID == cr.RoadID && cr.Status == (int)DatabaseValue.Status.Active);

                        // because the council roads are bounded in various ways, we need to collate all of them to get the chainage range
                        // we could have one council road that includes 0-1000 and another that covers 1000-1500
                        // we will use the default carriageway so if its forward, take 0-1500 and if its reverse take 1500-0 as the max and min

                        ChainageRange range = null;

                        // start by populating all areas where we are contained within the limits of what we can choose 
                        // from council roads
                        var ascendingRoads = (from cr in councilRoads
                                              where cr.ChainageFromForward.HasValue
                                              orderby cr.ChainageFromForward
                                              select cr);
                        var descendingRoads = (from cr in councilRoads
                                               where cr.ChainageToReverse.HasValue
                                               orderby cr.ChainageToReverse
                                               select cr);

                        foreach (var cr in ascendingRoads)
                        {
                            // The sweep relies on the ascending sort. A road that starts past the
                            // current range's max starts a new, separate range. With 0-1000 and
                            // 1000-1500, the second start is not greater than 1000, so the range
                            // grows to 0-1500.
                            if (range == null || cr.ChainageFromForward > range.MaxChainage)
                            {
                                range = ChainageRange.CreateFromChainage(SelectedCarriageway, cr.ChainageFromForward, cr.ChainageToForward, cr.ChainageFromReverse, cr.ChainageToReverse);
                                _applicableCouncilChainageRanges.Add(range);
                            }

                            // if we overlap and the new end chainage is beyond the current range end, update it
                            else if (cr.ChainageToForward > range.MaxChainage)
                            {
                                range.MaxChainage = cr.ChainageToForward;
                            }
                        }

                        // Reset so the reverse pass does not extend the last forward range.
                        range = null;
                        foreach (var cr in descendingRoads)
                        {
                            // Reverse roads are sorted on ChainageToReverse and merged by
                            // extending MaxChainage to ChainageFromReverse, the reverse end of
                            // each road.
                            if (range == null || cr.ChainageToReverse > range.MaxChainage)
                            {
                                // Ranges from both passes go into the same list, so forward and
                                // reverse ranges can overlap there.
                                range = ChainageRange.CreateFromChainage(SelectedCarriageway, cr.ChainageFromForward, cr.ChainageToForward, cr.ChainageFromReverse, cr.ChainageToReverse);
                                _applicableCouncilChainageRanges.Add(range);
                            }
                            // if we overlap and the new end chainage is beyond the current range end, update it
                            else if (cr.ChainageFromReverse > range.MaxChainage)
                            {
                                range.MaxChainage = cr.ChainageFromReverse;
                            }
                        }

                        ChainageRange maxSelectedRange = null;
                        // The asset's own extent caps what can be chosen. On reverse, To is the
                        // lower chainage, so it becomes the minimum.
                        if (SelectedCarriageway == DatabaseValue.Carriageway.Reverse)
                        {
                            maxSelectedRange = new ChainageRange { Carriageway = this.SelectedCarriageway, MinChainage = this.SelectedAsset.ChainageToReverse, MaxChainage = this.SelectedAsset.ChainageFromReverse };
                        }
                        else
                        {
                            maxSelectedRange = new ChainageRange { Carriageway = this.SelectedCarriageway, MinChainage = this.SelectedAsset.ChainageFromForward, MaxChainage = this.SelectedAsset.ChainageToForward };
                        }
                        var selectableRanges = new List<ChainageRange> { maxSelectedRange };

                        // Only the parts of the council ranges that fall inside the asset's extent
                        // become allowed.
                        _allowedChainageRanges.AddRange(selectableRanges.GetIntersectingChainageRanges(_applicableCouncilChainageRanges));
                    }

                }
            }
            catch (Exception ex)
            {
                // Ids are joined only when the query returned roads, so the log reads empty when
                // the failure came before or during the query.
                var councilRoadIds = councilRoads?.IsNullOrEmpty() == false ? string.Join(", ", councilRoads.Select(cr => cr._id)) : null;

                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobViewModel), $"{nameof(PopulateCouncilChainageRanges)} failed, job {Job._id} / {Job.UniqueID} on asset {SelectedAsset?.AssetID} with contract road {SelectedAsset?.ContractRoadID}. Council roads {councilRoadIds}.", ex, Mvx.IoCProvider.Resolve<IFullSyncService>().LastUsedHost);

                await this._userDialogService.AlertAsync("We weren't able to determine the appropriate boundaries for that location, please report this issue if you are unable to continue with your job details.", "Unable to determine boundaries");
            }
        }
    }
}
