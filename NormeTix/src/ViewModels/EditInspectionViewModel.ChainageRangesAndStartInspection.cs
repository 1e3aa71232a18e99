/*
 * Works out which chainage ranges apply to the selected asset and starts or resumes an inspection.
 * EstablishApplicableChainageRanges fills the contract ranges from the selected asset, then the
 * council ranges from matching council roads. StartInspection reloads, moves the status to
 * Recommenced and may raise ShowOnMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data;
using NormeTix.Data.Repository;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels;

public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
{
    public async Task EstablishApplicableChainageRanges()
    {
        // Both lists are replaced before the check, so an early return leaves them empty rather
        // than stale.
        ApplicableCouncilChainageRanges = new List<ChainageRange>();
        ApplicableContractChainageRanges = new List<ChainageRange>();
        if (SelectedContract != null && SelectedAsset?.ContractRoadID != null)
        {
            // The loop runs over a one-item list, so at most one contract range is added.
            var assetsWithContractRoads = new List<AssetWithContractRoad> { SelectedAsset };
            foreach (var awcr in assetsWithContractRoads)
            {
                var range = ChainageRange.CreateFromChainage(Direction, awcr.ChainageFromForward, awcr.ChainageToForward, awcr.ChainageFromReverse, awcr.ChainageToReverse);
                ApplicableContractChainageRanges.Add(range);
            }
        }
        else
        {
            return;
        }
        AllowedCouncilIds = (await UserValues.CouncilIds(_systemUserRepository, _councilService, _userCouncilRepository, _companyContractService.Repository, _userContractRepository, true)).ToList();
        // A council road adds a range only if it is active, is on the asset's road and belongs to
        // a council in AllowedCouncilIds.
        foreach (var cr in await _councilRoadRepository.WhereAsync(cr => AllowedCouncilIds.Contains(cr.CouncilID) && SelectedAsset.RoadID == (int?)cr.RoadID && cr.Status == (int)DatabaseValue.Status.Active))
        {
            var range = ChainageRange.CreateFromChainage(Direction, cr.ChainageFromForward, cr.ChainageToForward, cr.ChainageFromReverse, cr.ChainageToReverse);
            ApplicableCouncilChainageRanges.Add(range);
        }
    }
    
    public async Task StartInspection(bool showMapIfApplicable)
    {
        // Captured before the reload so ChangeStatus gets the status from before
        // StartInspectionReload ran.
        var status = CurrentInspectionStatus;
        await StartInspectionReload();
        
        // A null AssetType passes the spatial-type check, since null is not equal to -1.
        bool showMap = showMapIfApplicable && MapButtonApplies && _showMapOnStart && (AssetType?.SpatialType != -1);
        // The third argument is false only when the map will be shown and IsRouteRoad is true.
        await ChangeStatus(status, DatabaseValue.InspectionStatus.Recommenced, !showMap || !IsRouteRoad);
        if (showMap)
        {
            ShowOnMap?.Invoke(this, new EventArgs());
        }
    }
    
}
