/*
 * Declares AutoMapper profiles that turn objects from the SynchronisationWS service namespace into
 * the NormeTix.Models types of the same name. Each profile derives from BaseFromWsProfile, with
 * the service type as source and the model type as destination. Most add nothing of their own. The
 * rest override Setup, call base.Setup first and chain ForMember rules onto the expression it
 * returns. Those rules either pass a service value through the ToLong extension before storing it,
 * or mark a destination member as ignored so AutoMapper never writes it. The aliases below point
 * every unqualified type name at NormeTix.Models, because both namespaces are imported and share
 * these names; service types are always written with the SynchronisationWS prefix.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using NormeTix.Models;
using AutoMapper;
using SQLite;
using AssetClass = NormeTix.Models.AssetClass;
using AssetCondition = NormeTix.Models.AssetCondition;
using AssetCriticality = NormeTix.Models.AssetCriticality;
using AssetDefinition = NormeTix.Models.AssetDefinition;
using AssetDocument = NormeTix.Models.AssetDocument;
using AssetHierarchy = NormeTix.Models.AssetHierarchy;
using ContractAssetHierarchy = NormeTix.Models.ContractAssetHierarchy;
using AssetHierarchyItem = NormeTix.Models.AssetHierarchyItem;
using AssetHierarchyItemAsset = NormeTix.Models.AssetHierarchyItemAsset;
using AssetHierarchyLevel = NormeTix.Models.AssetHierarchyLevel;
using AssetLocation = NormeTix.Models.AssetLocation;
using AssetReferenceItem = NormeTix.Models.AssetReferenceItem;
using AssetRisk = NormeTix.Models.AssetRisk;
using AssetType = NormeTix.Models.AssetType;
using AssetTypeParent = NormeTix.Models.AssetTypeParent;
using CapitalWork = NormeTix.Models.CapitalWork;
using CapitalWorkDocument = NormeTix.Models.CapitalWorkDocument;
using CapitalWorkTask = NormeTix.Models.CapitalWorkTask;
using CapitalWorkFieldLog = NormeTix.Models.CapitalWorkFieldLog;
using CapitalWorkAction = NormeTix.Models.CapitalWorkAction;
using CapitalWorkActionReferenceItem = NormeTix.Models.CapitalWorkActionReferenceItem;
using CapitalWorkTaskFieldLog = NormeTix.Models.CapitalWorkTaskFieldLog;
using CapitalWorkTaskAction = NormeTix.Models.CapitalWorkTaskAction;
using CapitalWorkTaskActionReferenceItem = NormeTix.Models.CapitalWorkTaskActionReferenceItem;
using AssetConditionalStyling = NormeTix.Models.AssetConditionalStyling;

namespace NormeTix.Droid.Mapping
{
	#region FromWSMappingProfile
	/// <summary>
	/// Adds no rules of its own, so converting an AssetClass relies entirely on what
	/// BaseFromWsProfile configures for this pair of types; the same holds for every profile here
	/// that has only an empty constructor.
	/// </summary>
	public class AssetClassFromWsProfile : BaseFromWsProfile<SynchronisationWS.AssetClass, AssetClass>
	{
		public AssetClassFromWsProfile()
		{
		}
	}

	/// <summary>
	/// Unlike its neighbours, this profile's name lacks the FromWs suffix, but it maps in the same
	/// direction: the service type is the source and the model type is the destination.
	/// </summary>
	public class AssetConditionalStylingProfile : BaseFromWsProfile<SynchronisationWS.AssetConditionalStyling, AssetConditionalStyling>
	{
		public AssetConditionalStylingProfile()
		{
		}
	}

	public class AssetConditionFromWsProfile : BaseFromWsProfile<SynchronisationWS.AssetCondition, AssetCondition>
	{
		public AssetConditionFromWsProfile()
		{
		}
	}

	public class AssetCriticalityFromWsProfile : BaseFromWsProfile<SynchronisationWS.AssetCriticality, AssetCriticality>
	{
		public AssetCriticalityFromWsProfile()
		{
		}
	}

	public class AssetDefinitionFromWsProfile : BaseFromWsProfile<SynchronisationWS.AssetDefinition, AssetDefinition>
	{
		public AssetDefinitionFromWsProfile()
		{
		}
	}

	public class AssetDocumentFromWsProfile : BaseFromWsProfile<SynchronisationWS.AssetDocument, AssetDocument>
	{
		public AssetDocumentFromWsProfile()
		{
		}
	}

	public class AssetHierarchyFromWsProfile : BaseFromWsProfile<SynchronisationWS.AssetHierarchy, AssetHierarchy>
	{
		public AssetHierarchyFromWsProfile()
		{
		}
	}

	public class ContractAssetHierarchyFromWsProfile : BaseFromWsProfile<SynchronisationWS.ContractAssetHierarchy, ContractAssetHierarchy>
	{
		public ContractAssetHierarchyFromWsProfile()
		{
		}
	}

	public class AssetHierarchyLevelFromWsProfile : BaseFromWsProfile<SynchronisationWS.AssetHierarchyLevel, AssetHierarchyLevel>
	{
		public AssetHierarchyLevelFromWsProfile()
		{
		}
	}

	public class AssetHierarchyItemFromWsProfile : BaseFromWsProfile<SynchronisationWS.AssetHierarchyItem, AssetHierarchyItem>
	{
		public AssetHierarchyItemFromWsProfile()
		{
		}
	}

	public class AssetHierarchyItemAssetFromWsProfile : BaseFromWsProfile<SynchronisationWS.AssetHierarchyItemAsset, AssetHierarchyItemAsset>
	{
		public AssetHierarchyItemAssetFromWsProfile()
		{
		}
	}

	/// <summary>
	/// Location is the only member this profile changes; every other member is left to the base
	/// mapping.
	/// </summary>
	public class AssetLocationFromWsProfile : BaseFromWsProfile<SynchronisationWS.AssetLocation, AssetLocation>
	{
		/// <summary>
		/// Ignoring Location means a mapped AssetLocation keeps whatever value the destination
		/// already held, or the type's default on a freshly created object, instead of anything
		/// from the service object. It also stops AutoMapper configuration validation from
		/// reporting Location as unmapped.
		/// </summary>
		protected override IMappingExpression<SynchronisationWS.AssetLocation, AssetLocation> Setup()
		{
			// Calling base.Setup first keeps whatever the base profile configures. The ForMember
			// calls only add rules to the expression it returns, so dropping that call would
			// discard the base rules for this pair.
			return base.Setup()
				.ForMember(destination => destination.Location, options => options.Ignore());
		}

		public AssetLocationFromWsProfile()
		{
		}
	}

	public class AssetReferenceItemFromWsProfile : BaseFromWsProfile<SynchronisationWS.AssetReferenceItem, AssetReferenceItem>
	{
		public AssetReferenceItemFromWsProfile()
		{
		}
	}

	public class AssetRiskFromWsProfile : BaseFromWsProfile<SynchronisationWS.AssetRisk, AssetRisk>
	{
		public AssetRiskFromWsProfile()
		{
		}
	}

	public class AssetTypeFromWsProfile : BaseFromWsProfile<SynchronisationWS.AssetType, AssetType>
	{
		public AssetTypeFromWsProfile()
		{
		}
	}

	public class AssetTypeParentFromWsProfile : BaseFromWsProfile<SynchronisationWS.AssetTypeParent, AssetTypeParent>
	{
		public AssetTypeParentFromWsProfile()
		{
		}
	}

	public class CapitalWorkFromWsProfile : BaseFromWsProfile<SynchronisationWS.CapitalWork, CapitalWork>
	{
		/// <summary>
		/// Changes five members of the base mapping: four schedule dates and Location.
		/// </summary>
		protected override IMappingExpression<SynchronisationWS.CapitalWork, CapitalWork> Setup()
		{
			// Each of the four schedule dates is stored as the result of ToLong on the matching
			// service member, rather than copied straight across. Location is ignored, as in the
			// AssetLocation profile, so it is never filled from the service object.
			return base.Setup()
				.ForMember(destination => destination.Location, options => options.Ignore())
				.ForMember(destination => destination.PlannedStart, options => options.MapFrom(source => source.PlannedStart.ToLong()))
				.ForMember(destination => destination.PlannedFinish, options => options.MapFrom(source => source.PlannedFinish.ToLong()))
				.ForMember(destination => destination.ActualStart, options => options.MapFrom(source => source.ActualStart.ToLong()))
				.ForMember(destination => destination.ActualFinish, options => options.MapFrom(source => source.ActualFinish.ToLong()));
		}

		public CapitalWorkFromWsProfile()
		{
		}
	}

	public class CapitalWorkDocumentFromWsProfile : BaseFromWsProfile<SynchronisationWS.CapitalWorkDocument, CapitalWorkDocument>
	{
		public CapitalWorkDocumentFromWsProfile()
		{
		}
	}

	public class CapitalWorkTaskFromWsProfile : BaseFromWsProfile<SynchronisationWS.CapitalWorkTask, CapitalWorkTask>
	{
		/// <summary>
		/// Follows the same rules as the CapitalWork profile, for the task type.
		/// </summary>
		protected override IMappingExpression<SynchronisationWS.CapitalWorkTask, CapitalWorkTask> Setup()
		{
			// The order of the ForMember calls does not matter, because each one configures a
			// different destination member. Here Location comes last, while the CapitalWork
			// profile puts it first, and the result is the same.
			return base.Setup()
				.ForMember(destination => destination.PlannedStart, options => options.MapFrom(source => source.PlannedStart.ToLong()))
				.ForMember(destination => destination.PlannedFinish, options => options.MapFrom(source => source.PlannedFinish.ToLong()))
				.ForMember(destination => destination.ActualStart, options => options.MapFrom(source => source.ActualStart.ToLong()))
				.ForMember(destination => destination.ActualFinish, options => options.MapFrom(source => source.ActualFinish.ToLong()))
				.ForMember(destination => destination.Location, options => options.Ignore());
		}

		public CapitalWorkTaskFromWsProfile()
		{
		}
	}

	public class CapitalWorkFieldLogFromWsProfile : BaseFromWsProfile<SynchronisationWS.CapitalWorkFieldLog, CapitalWorkFieldLog>
	{
		/// <summary>
		/// Leaves TaskID out of the mapping and keeps the base rules for everything else.
		/// </summary>
		protected override IMappingExpression<SynchronisationWS.CapitalWorkFieldLog, CapitalWorkFieldLog> Setup()
		{
			// The lambda's parameter is named source, but ForMember's first argument selects a
			// destination member. So this ignores CapitalWorkFieldLog.TaskID, which is left at
			// whatever the destination object already holds.
			return base.Setup()
				.ForMember(source => source.TaskID, options => options.Ignore());
		}

		public CapitalWorkFieldLogFromWsProfile()
		{

		}
	}

	public class CapitalWorkActionFromWsProfile : BaseFromWsProfile<SynchronisationWS.CapitalWorkAction, CapitalWorkAction>
	{
		/// <summary>
		/// Converts three date members with ToLong and keeps four members out of the mapping.
		/// </summary>
		protected override IMappingExpression<SynchronisationWS.CapitalWorkAction, CapitalWorkAction> Setup()
		{
			// CapitalWorkDate, ActualModified and CustomDate are stored as the result of ToLong.
			// TaskID, OwnerID, CreatedDate and ActionJobID are ignored, so no value the service
			// object carries under those names reaches the model.
			return base.Setup()
				.ForMember(destination => destination.CapitalWorkDate, options => options.MapFrom(source => source.CapitalWorkDate.ToLong()))
				.ForMember(destination => destination.ActualModified, options => options.MapFrom(source => source.ActualModified.ToLong()))
				.ForMember(destination => destination.CustomDate, options => options.MapFrom(source => source.CustomDate.ToLong()))
				.ForMember(destination => destination.TaskID, options => options.Ignore())
				.ForMember(destination => destination.OwnerID, options => options.Ignore())
				.ForMember(destination => destination.CreatedDate, options => options.Ignore())
				.ForMember(destination => destination.ActionJobID, options => options.Ignore());
		}

		public CapitalWorkActionFromWsProfile()
		{

		}
	}

	public class CapitalWorkActionReferenceItemFromWsProfile : BaseFromWsProfile<SynchronisationWS.CapitalWorkActionReferenceItem, CapitalWorkActionReferenceItem>
	{
		/// <summary>
		/// Converts ActualModified with ToLong and keeps ActionID out of the mapping.
		/// </summary>
		protected override IMappingExpression<SynchronisationWS.CapitalWorkActionReferenceItem, CapitalWorkActionReferenceItem> Setup()
		{
			// ActionID is ignored, so the mapped reference item keeps the ActionID the destination
			// already had rather than one taken from the service object.
			return base.Setup()
				.ForMember(destination => destination.ActualModified, options => options.MapFrom(source => source.ActualModified.ToLong()))
				.ForMember(destination => destination.ActionID, options => options.Ignore());
		}

		public CapitalWorkActionReferenceItemFromWsProfile()
		{

		}
	}

	public class CapitalWorkTaskFieldLogFromWsProfile : BaseFromWsProfile<SynchronisationWS.CapitalWorkTaskFieldLog, CapitalWorkTaskFieldLog>
	{
		/// <summary>
		/// Same rule as the CapitalWorkFieldLog profile, applied to the task field log type.
		/// </summary>
		protected override IMappingExpression<SynchronisationWS.CapitalWorkTaskFieldLog, CapitalWorkTaskFieldLog> Setup()
		{
			// As in the CapitalWorkFieldLog profile, the lambda named source selects the
			// destination's TaskID, which is therefore never written by this mapping.
			return base.Setup()
				.ForMember(source => source.TaskID, options => options.Ignore());
		}

		public CapitalWorkTaskFieldLogFromWsProfile()
		{
		}
	}

	public class CapitalWorkTaskActionFromWsProfile : BaseFromWsProfile<SynchronisationWS.CapitalWorkTaskAction, CapitalWorkTaskAction>
	{
		/// <summary>
		/// Mirrors the CapitalWorkAction profile, with CapitalWorkTaskDate in place of
		/// CapitalWorkDate.
		/// </summary>
		protected override IMappingExpression<SynchronisationWS.CapitalWorkTaskAction, CapitalWorkTaskAction> Setup()
		{
			// The three date members go through ToLong. The same four members as in the
			// CapitalWorkAction profile (TaskID, OwnerID, CreatedDate and ActionJobID) are
			// ignored, so both action types leave those members unset by mapping.
			return base.Setup()
				.ForMember(destination => destination.CapitalWorkTaskDate, options => options.MapFrom(source => source.CapitalWorkTaskDate.ToLong()))
				.ForMember(destination => destination.ActualModified, options => options.MapFrom(source => source.ActualModified.ToLong()))
				.ForMember(destination => destination.CustomDate, options => options.MapFrom(source => source.CustomDate.ToLong()))
				.ForMember(destination => destination.TaskID, options => options.Ignore())
				.ForMember(destination => destination.OwnerID, options => options.Ignore())
				.ForMember(destination => destination.CreatedDate, options => options.Ignore())
				.ForMember(destination => destination.ActionJobID, options => options.Ignore());
		}

		public CapitalWorkTaskActionFromWsProfile()
		{
		}
	}

	public class CapitalWorkTaskActionReferenceItemFromWsProfile : BaseFromWsProfile<SynchronisationWS.CapitalWorkTaskActionReferenceItem, CapitalWorkTaskActionReferenceItem>
	{
		/// <summary>
		/// Mirrors the CapitalWorkActionReferenceItem profile for the task-level reference item.
		/// </summary>
		protected override IMappingExpression<SynchronisationWS.CapitalWorkTaskActionReferenceItem, CapitalWorkTaskActionReferenceItem> Setup()
		{
			// ActualModified is stored as the ToLong result and ActionID is ignored, exactly as in
			// the action-level reference item profile.
			return base.Setup()
				.ForMember(destination => destination.ActualModified, options => options.MapFrom(source => source.ActualModified.ToLong()))
				.ForMember(destination => destination.ActionID, options => options.Ignore());
		}

		public CapitalWorkTaskActionReferenceItemFromWsProfile()
		{
		}
	}
	#endregion
}
