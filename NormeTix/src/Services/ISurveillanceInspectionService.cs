/*
 * Surveillance inspection contract. The two PromptToAddSurveillanceToJob overloads differ only in
 * the last argument: asset types given as ids or as AssetType objects. AddSurveillanceInspection
 * starts from inspection types paired with contracts. Every method takes a modifier that receives
 * the argument object, and a navigate function that turns the arguments into the result. Callers
 * therefore control both how the arguments are adjusted and how navigation happens.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.ViewModels;
using static NormeTix.DatabaseValue;

namespace NormeTix.Services
{
    public interface ISurveillanceInspectionService
    {
        /// <summary>
        /// Contract, asset and surveillance timing are all nullable, so callers may leave any of
        /// them out.
        /// </summary>
        Task<EditInspectionTabViewModelResult> PromptToAddSurveillanceToJob(
            int? contractId,
            int? assetId,
            SurveillanceOption? whenToCreateSurveillance,
            bool subsequentSurveillanceInspections,
            Action<EditInspectionTabViewModelArguments> inspectionArgumentsModifier,
            Func<EditInspectionTabViewModelArguments, Task<EditInspectionTabViewModelResult>> navigate,
            List<int> assetTypeIds);

        Task<EditInspectionTabViewModelResult> PromptToAddSurveillanceToJob(
            int? contractId,
            int? assetId,
            SurveillanceOption? whenToCreateSurveillance,
            bool subsequentSurveillanceInspections,
            Action<EditInspectionTabViewModelArguments> inspectionArgumentsModifier,
            Func<EditInspectionTabViewModelArguments, Task<EditInspectionTabViewModelResult>> navigate,
            List<AssetType> assetTypes);

        Task<EditInspectionTabViewModelResult> AddSurveillanceInspection(
            List<InspectionTypeAndContract> inspectionTypes,
            int? contractId,
            Action<EditInspectionTabViewModelArguments> inspectionArgumentsModifier,
            Func<EditInspectionTabViewModelArguments, Task<EditInspectionTabViewModelResult>> navigate);
    }
}
