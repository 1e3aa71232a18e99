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
        // Both lists are reset first, so with no contract or contract road they stay empty and
        // council ranges are never looked up.
        ApplicableCouncilChainageRanges = new List<ChainageRange>();
        ApplicableContractChainageRanges = new List<ChainageRange>();
        if (SelectedContract != null && SelectedAsset?.ContractRoadID != null)
        {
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
        // Only council roads on the asset's road, in an allowed council, with status 0 are
        // counted.
        foreach (var cr in await _councilRoadRepository.WhereAsync(cr => AllowedCouncilIds.Contains(cr._id) && SelectedAsset.RoadID == (int?)cr.RoadID && cr.Status == 0))
        {
            var range = ChainageRange.CreateFromChainage(Direction, cr.ChainageFromForward, cr.ChainageToForward, cr.ChainageFromReverse, cr.ChainageToReverse);
            ApplicableCouncilChainageRanges.Add(range);
        }
    }
    
    public async Task StartInspection(bool showMapIfApplicable)
    {
        // The status is captured before the reload, so the change is recorded from the status the
        // inspection had beforehand.
        var status = CurrentInspectionStatus;
        await StartInspectionReload();
        
        bool showMap = showMapIfApplicable && MapButtonApplies && _showMapOnStart && (AssetType?.SpatialType != -1);
        // The last argument is false only when the map will show on a route road.
        await ChangeStatus(status, DatabaseValue.InspectionStatus.Recommenced, !showMap || !IsRouteRoad);
        if (showMap)
        {
            ShowOnMap?.Invoke(this, new EventArgs());
        }
    }
    
    public async Task<int?> CreateLinearModules(Inspection inspection)
    {
        SystemUser user = await UserValues.SystemUser(_systemUserRepository);
        Job job = await JobValues.Job(_jobRepository);
        // The inspection is reloaded from the repository so the counts reflect the stored points,
        // not the passed-in copy.
        Inspection i = await _inspectionRepository.FindByIDAsync(inspection._id);
        // One module per element: Key is the element ID (null becomes "0") and Value is how many
        // points or chainages it has, so three entries for element 5 give Key "5", Value "3".
        var linearModules = i.PointsAndChainages.GroupBy(ch => ch.ElementID)
            .Select((g, indx) => new Module {
                ID = NormeTix.Data.Module.GenerateID(), Key = (g.Key??0).ToString(), Value = g.Count().ToString(),
                Section = 0, Index = indx,
                CreatedBy = user?.Name ?? null, CreatedUser = user?.Login ?? null, CreatedBySystemUserID = user?._id ?? null, CreatedAt = DateTime.Now,
                UpdatedBy = user?.Name ?? null, UpdatedUser = user?.Login ?? null, UpdatedBySystemUserID = user?._id ?? null, UpdatedAt = DateTime.Now,
            })
            .ToList();
        var parent = new CustomModuleParent
        {
            InspectionID = inspection.Token, Index = 0, Name = "LinearParent",
            CreatedBy = user?.Name ?? null, CreatedUser = user?.Login ?? null, CreatedBySystemUserID = user?._id ?? null, CreatedAt = DateTime.Now,
            UpdatedBy = user?.Name ?? null, UpdatedUser = user?.Login ?? null, UpdatedBySystemUserID = user?._id ?? null, UpdatedAt = DateTime.Now,
            Children = linearModules.ToList(),
        };
        // Children must carry the parent's ID before either insert, because each child row is
        // written with whatever ParentID it holds at that moment.
        foreach(var m in parent.Children)
            m.ParentID = parent.ID;
        // The parent is inserted first and its result returned; children follow one at a time, so
        // a failure partway leaves the parent with only some children stored.
        var parentId = await _customModuleParentRepository.InsertAsync(parent);
        foreach(var cm in parent.Children)
            await _customModuleRepository.InsertAsync(cm);
        return parentId;
    }
}
