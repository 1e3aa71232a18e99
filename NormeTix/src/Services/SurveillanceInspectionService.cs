/*
 * Offers to create a surveillance inspection for a job, either after the job is saved or before it
 * is created. On acceptance it picks a contract and inspection type and hands off to the caller's
 * `navigate` callback. The id-list overload loads `AssetType` records and defers to the main
 * overload. The main overload gathers contract, asset, inspection types and permission, and shows
 * the confirm prompt. `SelectContract` asks for a contract when several qualify.
 * `AddSurveillanceInspection` filters types by permission, picks one, builds the arguments, lets
 * the caller adjust them, navigates and normalizes the result. A null return means nothing was
 * offered, the prompt was declined or nothing was allowed. A result with `Cancelled` set means a
 * selection or the inspection screen was abandoned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.ViewModels;

namespace NormeTix.Services;

public class SurveillanceInspectionService(IAssetService assetService, IAssetTypeService assetTypeService,
    IContractService contractService, IInspectionTypeService inspectionTypeService, IPermissionsService permissionsService,
    ITerminologyService terminologyService, IUserDialogs userDialogsService)
    : ISurveillanceInspectionService
{
    /// <summary>
    /// Label of the cancel entry in the contract action sheet.
    /// </summary>
    private const string ActionSheetCancel = "Cancel";

    public async Task<EditInspectionTabViewModelResult> PromptToAddSurveillanceToJob(int? contractId, int? assetId,
        DatabaseValue.SurveillanceOption? whenToCreateSurveillance, bool subsequentSurveillanceInspections,
        Action<EditInspectionTabViewModelArguments> inspectionArgumentsModifier,
        Func<EditInspectionTabViewModelArguments, Task<EditInspectionTabViewModelResult>> navigate, List<int> assetTypeIds)
    {
        // A null or empty id list passes null asset types on to the main overload.
        var assetTypes = assetTypeIds?.Any() == true
            ? await assetTypeService.Repository.WhereAsync(at => assetTypeIds.Contains(at._id))
            : null;

        return await PromptToAddSurveillanceToJob(contractId, assetId, whenToCreateSurveillance, subsequentSurveillanceInspections,
			inspectionArgumentsModifier, navigate, assetTypes);
    }

    public async Task<EditInspectionTabViewModelResult> PromptToAddSurveillanceToJob(int? contractId, int? assetId,
		DatabaseValue.SurveillanceOption? whenToCreateSurveillance, bool subsequentSurveillanceInspections,
        Action<EditInspectionTabViewModelArguments> inspectionArgumentsModifier,
        Func<EditInspectionTabViewModelArguments, Task<EditInspectionTabViewModelResult>> navigate, List<AssetType> assetTypes)
    {
        // Only `BeforeJob` selects the before-creation path. Null or any other option uses the
        // after-save wording and rules.
        var creatingBefore = whenToCreateSurveillance == DatabaseValue.SurveillanceOption.BeforeJob;
        var createSurveillanceTerminology = terminologyService.GetTerminology(TerminologyKey.InspectJob);

        List<InspectionTypeAndContract> inspectionTypes = null;
        Contract contract = null;

        // With a known contract, inspection types are loaded for that single contract and the
        // contract itself is fetched. Otherwise both stay null unless the before-job path fills
        // them.
        if (contractId != null)
		{
			var contractIdSolid = contractId.GetValueOrDefault();

			inspectionTypes = await inspectionTypeService.GetSurveillanceInspectionTypesWithContract([contractIdSolid]);
			contract = await contractService.WithID(contractIdSolid);
		}

        AssetCore asset = null;

		if (assetId != null)
		{
			var assetIdSolid = assetId.GetValueOrDefault();

			asset = await assetService.FindAssetCore(assetIdSolid);
		}

		AssetType assetType = null;

		// The asset type is used only to supply the company id for the permission check. It falls
		// back to `App.CompanyID` when there is no asset or type, or the type has no company.
		if (asset != null)
		{
			assetType = await assetTypeService.Repository.FindAsync(asset.AssetTypeID);
		}

		var createSurveillanceAllowed = false;

		// Stops at the first inspection type the user may create under this contract. The check is
		// "Device - Create" on resource "InspectionType" with that type's id.
		if (!inspectionTypes.IsNullOrEmpty())
		{
			foreach (var it in inspectionTypes)
			{
				createSurveillanceAllowed = createSurveillanceAllowed ||
					await permissionsService.IsCompanyAndUserAllowed(assetType?.CompanyID ?? App.CompanyID,
						contractId, null, "Device - Create", true, false, "InspectionType", it._id);

				if (createSurveillanceAllowed)
				{
					break;
				}
			}
		}

		// With `subsequentSurveillanceInspections` true, the title becomes "Create Another?", the
		// button "Create Another" and the prompt ends in " again?".
		var additionText = subsequentSurveillanceInspections ? " again" : string.Empty;
		var createSurveillanceTitle = subsequentSurveillanceInspections ? "Create Another" : createSurveillanceTerminology;
		var createButton = subsequentSurveillanceInspections ? "Create Another" : "Create";

		List<Contract> contracts = null;

		var promptText = "Your job has been saved, would you like to " + createSurveillanceTerminology.ToLower() + additionText + "?";

		// The before-job path replaces any earlier inspection types. It loads the preferred
		// contracts for the current company and user, limited to the given asset and asset types,
		// and fetches their surveillance inspection types. It then keeps only contracts that have
		// at least one such type. The permission result above is not needed on this path.
		if (creatingBefore)
        {
            promptText = "Before creating this job, would you like to " + createSurveillanceTerminology.ToLower() + additionText + "?";

            contracts = await contractService.GetContracts(new ContractFilter
            {
                CompanyId = App.CompanyID,
                UserId = App.UserID,
                FilterOutNotPreferred = true,
                AssetIdsInContract = assetId != null ? [assetId.GetValueOrDefault()] : null,
                AssetTypeIdsInContract = assetTypes?.Select(at => at._id).ToList(),
                AssetTypeCompanyIds = assetTypes?.Where(at => at.CompanyID != null).Select(at => at.CompanyID.Value).Distinct().ToList()
			});

			inspectionTypes = await inspectionTypeService.GetSurveillanceInspectionTypesWithContract(contracts.Select(c => c._id).ToList());

			contracts = contracts.Where(c => inspectionTypes.Select(it => it.ContractID).Contains(c._id)).ToList();
		}

		// The prompt appears in two cases. After saving, it needs permission plus at least one
		// type. Before a job, it needs both types and qualifying contracts. Short-circuiting keeps
		// null lists from being read when permission is false.
		if ((createSurveillanceAllowed && inspectionTypes.Count > 0) || (creatingBefore && !inspectionTypes.IsNullOrEmpty() && !contracts.IsNullOrEmpty()))
        {
			if (await userDialogsService.ConfirmAsync(promptText, createSurveillanceTitle + "?", createButton, "No Thanks"))
			{
				// A contract given by id is used as is. Otherwise the user picks one from the
				// before-job list.
				if (contract == null)
				{
					contract = await SelectContract(contracts);
				}

				// An unchosen contract yields a `Cancelled` result rather than null, so callers
				// can tell a cancelled choice from a declined prompt.
				if (contract == null)
				{
					return new EditInspectionTabViewModelResult
					{
						Cancelled = true
					};
				}

				// Narrows the types to those belonging to the chosen contract.
				inspectionTypes = inspectionTypes.Where(it => it.ContractID == contract?._id).ToList();
				
				if (inspectionTypes.Count > 0)
				{
					return await AddSurveillanceInspection(inspectionTypes, contract?._id, inspectionArgumentsModifier, navigate);
				}
			}
        }

		return null;
    }

	/// <summary>
	/// With several contracts, an action sheet is shown and the method awaits a
	/// `TaskCompletionSource` that the tapped option completes. Cancel completes it with null. A
	/// single contract is returned without asking, and an empty list gives null. `TrySetResult`
	/// keeps a second callback from throwing.
	/// </summary>
	private async Task<Contract> SelectContract(List<Contract> contracts)
	{
		Contract contract = null;

		if (contracts.Count > 1)
		{
			var taskCompletionSource = new TaskCompletionSource<Contract>();

			var contractOptions = contracts.Select(contract => new ActionSheetOption(contract.Name, () => {
				taskCompletionSource.TrySetResult(contract);
			})).ToList();

			var cancelOption = new ActionSheetOption(ActionSheetCancel, () =>
			{
				taskCompletionSource.TrySetResult(null);
			});

			userDialogsService.ActionSheet(new ActionSheetConfig
			{
				Cancel = cancelOption,
				Options = contractOptions
			});

			contract = await taskCompletionSource.Task;
		}
		else if (contracts.Count > 0)
		{
			contract = contracts[0];
		}

		return contract;
	}

    public async Task<EditInspectionTabViewModelResult> AddSurveillanceInspection(List<InspectionTypeAndContract> inspectionTypes,
        int? contractId, Action<EditInspectionTabViewModelArguments> inspectionArgumentsModifier,
        Func<EditInspectionTabViewModelArguments, Task<EditInspectionTabViewModelResult>> navigate)
    {
        // A null `contractId` becomes 0 for the contract lookup.
        return await AddSurveillanceInspection(inspectionTypes, await contractService.WithID(contractId.GetValueOrDefault()), inspectionArgumentsModifier, navigate);
    }

    private async Task<EditInspectionTabViewModelResult> AddSurveillanceInspection(List<InspectionTypeAndContract> inspectionTypes,
        Contract contract, Action<EditInspectionTabViewModelArguments> inspectionArgumentsModifier,
        Func<EditInspectionTabViewModelArguments, Task<EditInspectionTabViewModelResult>> navigate)
    {
        var allowedInspectionTypes = new List<InspectionTypeAndContract>();

        // Grouping by `_id` collapses a type listed more than once, for example under several
        // contracts. Only the first entry of each group is permission-checked and kept, and a
        // missing company id is checked as 0.
        foreach (var inspectionTypeGroup in inspectionTypes.GroupBy(it => it._id))
        {
            var firstInspectionType = inspectionTypeGroup.FirstOrDefault();

            if (await permissionsService.IsCompanyAndUserAllowed(firstInspectionType?.CompanyID ?? 0, contract?._id ?? 0, null, "Device - Create", true,
                false, "InspectionType", firstInspectionType._id))
            {
                allowedInspectionTypes.Add(firstInspectionType);
            }
        }

        if (!allowedInspectionTypes.Any())
        {
            return null;
        }

        InspectionType inspectionType;

        // A single allowed type is used without asking. Otherwise an action sheet offers the
        // allowed types plus a sentinel "Cancel" entry with `_id` -1, and choosing that entry
        // returns null.
        if (allowedInspectionTypes.Count == 1)
        {
            _ = allowedInspectionTypes.First()._id;
            inspectionType = allowedInspectionTypes.First();
        }
        else
        {
            var result = await userDialogsService.ActionSheetAsync("Select an inspection type",
                new InspectionTypeAndContract { _id = -1, Name = "Cancel" }, null, null, [.. allowedInspectionTypes]);
            if (result?._id == -1)
            {
                return null;
            }

            inspectionType = result;
            _ = inspectionType._id;
        }

        // The arguments carry the contract, its region, the chosen type and the Surveillance
        // category. The caller's modifier may change them before navigation.
        var vm = new EditInspectionTabViewModelArguments
        {
            ContractID = contract._id,
            RegionID = contract?.RegionID,
            InspectionType = inspectionType,
            InspectionTypeCategory = DatabaseValue.InspectionTypeCategory.Surveillance
        };

        inspectionArgumentsModifier?.Invoke(vm);

        var result2 = await navigate(vm);

        // The result always gets the contract id. If the inspection screen reports no change, the
        // inspection ids are cleared and the result is marked `Cancelled`.
        result2.ContractID = contract._id;

        if (!result2.Changed)
        {
            result2.InspectionUniqueID = null;
            result2.InspectionID = null;
            result2.Cancelled = true;
        }

        return result2;
    }
}
