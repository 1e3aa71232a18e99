/*
 * Fetches changed rows from the synchronisation service, one table at a time. CreateSyncModel
 * turns one entry of TableModifiedParameters into a CompanySync request: it groups every entry
 * with the same SyncId and chooses between an include list and a skip list. Each GetModified
 * method finds its table's entry by name, builds that request inside a delegate, and hands the
 * delegate to ProcessModifiedTableData together with a row counter. CapitalWork, CapitalWorkTask
 * and Company also pass a per-row callback. TableModifiedParameters is shared state and must hold
 * each table's entry before that table's method runs. ProcessModifiedTables separately starts a
 * background job-length recalculation for JobLog changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mvx = MvvmCross.Mvx;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross.Plugin.Messenger;
using System.Diagnostics;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using NormeTix.LocalModels;

using System.Net.NetworkInformation;
using System.Security.Authentication;
using Android.Graphics;
using Acr.UserDialogs;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;

namespace NormeTix.Droid.Services
{
	public partial class FullSyncService : IFullSyncService
	{		
		/// <summary>
		/// Builds the sync request for one table entry. It carries the entry's sync id, company,
		/// site and user, plus every entry in TableModifiedParameters that shares the same SyncId.
		/// A null p throws here, because p.SyncId is read before anything checks it.
		/// </summary>
		CompanySync CreateSyncModel(IModifiedParametersWithInfo p)
		{
			// ModifiedParametersWithInfo holds only the entries whose SyncId equals p.SyncId. If
			// no entry matches, the array is empty, and every GetModified method checks for that
			// before it calls the service.
			var companySync = new CompanySync()
            {
                _syncid = p.SyncId,
                Company = p.Company,
                Site = p.Site,
                User = p.GetUserInfo(),
                UserId = LoginHelper.UserID,
                ModifiedParametersWithInfo = TableModifiedParameters.Where(x => x.SyncId == p.SyncId).Select(
                    x => new NormeTix.Droid.SynchronisationWS.ModifiedParameters()
                    {
                        ModifiedSince = x.ModifiedSince,
                        NeedBlobs = x.NeedsBlob,
                        NeedDocumentBlobs = x.NeedsDocumentBlob,
                        NeedImageBlobs = x.NeedsImageBlob,
                        SafeLevelBlob = (NormeTix.Droid.SynchronisationWS.SafeLevelBlob)x.SafeLevelBlob,
                        SkipFormCreation = x.SkipFormCreation,
                        OnlineOnlyFormCreation = x.OnlineOnlyFormCreation,
                        SkipTriggers = x.SkipTriggers, 
                        TableName = x.TableName.ToLower()
                    }).ToArray()
            };
			
			// The two branches fill different fields. Only one of SpecificTables or TablesToSkip
			// is set on a given request, and Scope tells the service which one to read.
			if (p.IncludeModifiedTables)
			{
				//only load specific tables, if it is requested
				companySync.Scope = SyncScope.IncludeSpecified;
				// SpecificTables lists every entry in TableModifiedParameters, not only those with
				// p.SyncId. Each table keeps its own ModifiedSince as LastSync, so the service can
				// tell per table where to resume.
				companySync.SpecificTables = TableModifiedParameters.Select(x => new NormeTix.Droid.SynchronisationWS.TableSync()
				{
					Name = x.TableName,					
					LastSync = x.ModifiedSince
				}).ToArray();
			}
			else
			{
				//otherwise load a list of tables which shouldn't be loaded
				companySync.Scope = SyncScope.Full;
				// In a full scope, only tables flagged IsTableOut are sent, and they are sent by
				// name. An empty array means no table is skipped.
				companySync.TablesToSkip = TableModifiedParameters.Where(x => x.IsTableOut).Select(x => x.TableName).ToArray();
			}
			
			// The caller keeps this object in its own messageModel, and nothing here stores it on
			// the service. Each call therefore builds a fresh request from TableModifiedParameters
			// as it stands at that moment.
			return companySync;
		}
		
		/// <summary>
		/// Recalculates job lengths for changed JobLog rows on a thread-pool task. The caller does
		/// not wait for it and does not see its exceptions.
		/// </summary>
		private static void ProcessModifiedTables(SynchronisationWS.ModifiedTable[] modifiedTables)
		{
			// Task.Run keeps the recalculation off the caller's thread, so the sync pass can carry
			// on while lengths are rebuilt.
			Task.Run(() =>
			{
				// The set only holds names from entries that are exactly "JobLog", lower-cased. If
				// there are no such entries, the set is empty.
				var changedJobLogs = GetChangedPrimaryKeyIDs(
					modifiedTables.Where(t => t.Name == "JobLog")
					.Select(x => x.Name.ToLower()).ToHashSet()
				);
				
				// cascade: false limits the recalculation to the listed jobs. The job service is
				// resolved inside the task, so it must be registered by the time the task runs.
				Mvx.IoCProvider.Resolve<IJobService>().RecalculateJobLength(changedJobLogs.ToList(), cascade: false);
			});
		}

		/// <summary>
		/// Pattern shared by every GetModified method below. Look up the table's entry by exact,
		/// case-sensitive name. Build the request from it, and skip the call when no parameters
		/// share its sync id. Otherwise fetch the changed rows and count them as a non-master sync.
		/// The returned sequence is whatever ProcessModifiedTableData reports as Modified.
		/// </summary>
		public IEnumerable<NormeTix.Models.ACLGroup> GetModifiedACLGroup()
		{
			// Declared outside the lambda so the request built inside stays reachable after
			// ProcessModifiedTableData returns.
			CompanySync messageModel = null;

			// The value named count is the result object from ProcessModifiedTableData, not a
			// number. Its Modified member is what this method hands back.
			var count = ProcessModifiedTableData(() =>
			{
				// FirstOrDefault returns null when no entry has this exact table name.
				// CreateSyncModel then throws on p.SyncId, so the table must be present in
				// TableModifiedParameters.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ACLGroup").FirstOrDefault());

				// Returning null means nothing was requested for this table.
				// ProcessModifiedTableData receives null in place of a response.
				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					// In this branch nothing is sent for ACLGroup, although messageModel still
					// holds the request that was built.
					return null;
				}

				// The two selectors tell the generic request which response member holds the rows
				// and which holds the credentials.
				GetModifiedResponseOfACLGroup response = RequestModifiedTableDataGeneric<GetModifiedResponseOfACLGroup>(messageModel, x => x.Modified, x => x.Credentials);

				// getTotals is typed over this response, so the total it yields is the number of
				// entries in the response's Modified member.
				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			// Assumes ProcessModifiedTableData returns a non-null result even when the lambda
			// returned null.
			return count.Modified;
		}

		/// <summary>
		/// Returns changed ACLGroupMembership rows by the same steps as GetModifiedACLGroup. Only
		/// the table name and the response type differ.
		/// </summary>
		public IEnumerable<NormeTix.Models.ACLGroupMembership> GetModifiedACLGroupMembership()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Example: if ACLGroupMembership and ACLGroup both have SyncId 4, this one request
				// carries two parameter sets, named aclgroupmembership and aclgroup. Each keeps
				// its own ModifiedSince and blob flags.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ACLGroupMembership").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					// The service is not contacted for this table when its sync id group is empty.
					return null;
				}

				GetModifiedResponseOfACLGroupMembership response = RequestModifiedTableDataGeneric<GetModifiedResponseOfACLGroupMembership>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ACLItem rows. The lookup string must equal TableName exactly, so an
		/// entry stored as aclitem would not be found and CreateSyncModel would throw.
		/// </summary>
		public IEnumerable<NormeTix.Models.ACLItem> GetModifiedACLItem()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// When two entries share the name ACLItem, FirstOrDefault takes the earlier one,
				// and that entry's SyncId alone picks the parameters sent.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ACLItem").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				// No per-row callback is passed for this table, so only the two selectors and the
				// counter shape how its response is handled.
				GetModifiedResponseOfACLItem response = RequestModifiedTableDataGeneric<GetModifiedResponseOfACLItem>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ACLItemAction rows through a request of its own, built and sent
		/// separately from the other ACL tables even when they share a sync id.
		/// </summary>
		public IEnumerable<NormeTix.Models.ACLItemAction> GetModifiedACLItemAction()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// If this entry has IncludeModifiedTables set, SpecificTables lists every entry in
				// TableModifiedParameters whatever its SyncId. Three entries give three TableSync
				// items, each with its own LastSync.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ACLItemAction").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfACLItemAction response = RequestModifiedTableDataGeneric<GetModifiedResponseOfACLItemAction>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			// The rows come back as ProcessModifiedTableData reports them. Nothing here filters or
			// reorders them.
			return count.Modified;
		}

		/// <summary>
		/// The lookup string is AclItemActionCompany, with Acl in mixed case unlike ACLItemAction,
		/// so the entry must be stored with exactly this spelling.
		/// </summary>
		public IEnumerable<NormeTix.Models.AclItemActionCompany> GetModifiedAclItemActionCompany()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// ToLower in CreateSyncModel changes only the names sent to the service. This
				// match is untouched by it and stays case-sensitive.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AclItemActionCompany").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfAclItemActionCompany response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAclItemActionCompany>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ACLItemActionPermission rows. A missing entry for this name surfaces as
		/// an exception inside the delegate, not as an empty result.
		/// </summary>
		public IEnumerable<NormeTix.Models.ACLItemActionPermission> GetModifiedACLItemActionPermission()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ACLItemActionPermission").FirstOrDefault());

				// CreateSyncModel builds this array with ToArray, which never yields null, so only
				// the length test can actually be true here.
				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				// The request checked above is sent unchanged, because nothing alters messageModel
				// between the empty test and this call.
				GetModifiedResponseOfACLItemActionPermission response = RequestModifiedTableDataGeneric<GetModifiedResponseOfACLItemActionPermission>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ACLItemActionPermissionCompany rows. The Mapping folder holds a profile
		/// for this service and model pair that adds no custom members.
		/// </summary>
		public IEnumerable<NormeTix.Models.ACLItemActionPermissionCompany> GetModifiedACLItemActionPermissionCompany()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// With IncludeModifiedTables false the scope is Full, and TablesToSkip names every
				// entry flagged IsTableOut. Example: if Asset and Flag are flagged, the request
				// carries exactly those two names, in their stored case.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ACLItemActionPermissionCompany").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfACLItemActionPermissionCompany response = RequestModifiedTableDataGeneric<GetModifiedResponseOfACLItemActionPermissionCompany>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			// Only the Modified member of the result is handed back. The Credentials selected from
			// the response are not returned by this method.
			return count.Modified;
		}

		/// <summary>
		/// Returns changed Activity rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.Activity> GetModifiedActivity()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Example: with Activity and ActivityCategory on SyncId 2 and Asset on SyncId 5,
				// this request carries parameter sets for activity and activitycategory only.
				// Asset belongs to a different group.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "Activity").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					// Returning null leaves messageModel set but sends nothing for Activity.
					return null;
				}

				GetModifiedResponseOfActivity response = RequestModifiedTableDataGeneric<GetModifiedResponseOfActivity>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ActivityCategory rows. It runs independently of GetModifiedActivity, so
		/// calling both sends two requests even when the two tables share a sync id.
		/// </summary>
		public IEnumerable<NormeTix.Models.ActivityCategory> GetModifiedActivityCategory()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// CreateSyncModel runs only when ProcessModifiedTableData invokes this delegate.
				// TableModifiedParameters is therefore read at that moment, not when the method is
				// entered.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ActivityCategory").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				// Both selectors are lambdas over the response type, so that type must expose
				// Modified and Credentials members for this line to compile.
				GetModifiedResponseOfActivityCategory response = RequestModifiedTableDataGeneric<GetModifiedResponseOfActivityCategory>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed Asset rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.Asset> GetModifiedAsset()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Each parameter set copies NeedsBlob, NeedsDocumentBlob and NeedsImageBlob from
				// its own entry. The blob flags of other tables in the same sync id therefore
				// travel with the Asset request too.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "Asset").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				// The second selector picks the credentials out of the response, alongside the
				// Modified rows picked by the first.
				GetModifiedResponseOfAsset response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAsset>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed AssetClass rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.AssetClass> GetModifiedAssetClass()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// SafeLevelBlob is carried across by an enum cast, so the service receives the
				// numeric value of each entry's local setting.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AssetClass").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfAssetClass response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAssetClass>(messageModel, x => x.Modified, x => x.Credentials);

				// The typed response is the delegate's result, and getTotals counts its Modified
				// entries.
				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed AssetConditionalStyling rows. Neither this method nor
		/// GetModifiedAssetCondition calls the other, so any order between them is up to the
		/// caller.
		/// </summary>
		public IEnumerable<NormeTix.Models.AssetConditionalStyling> GetModifiedAssetConditionalStyling()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The request's UserId is read from LoginHelper.UserID when this line runs, so a
				// login change between table fetches shows up in later requests.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AssetConditionalStyling").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfAssetConditionalStyling response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAssetConditionalStyling>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed AssetCondition rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.AssetCondition> GetModifiedAssetCondition()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The Company and Site sent come from this table's own entry, so two tables under
				// one sync id can still send different company or site values.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AssetCondition").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					// A null here means no service call is made for AssetCondition during this
					// pass.
					return null;
				}

				// The call is synchronous: its result is used directly, so the delegate waits for
				// the service before returning.
				GetModifiedResponseOfAssetCondition response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAssetCondition>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed AssetCriticality rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.AssetCriticality> GetModifiedAssetCriticality()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// User is filled by calling p.GetUserInfo() on each request, so it reflects this
				// entry as it is when the delegate runs.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AssetCriticality").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfAssetCriticality response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAssetCriticality>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed AssetDefinition rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.AssetDefinition> GetModifiedAssetDefinition()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// SkipFormCreation, OnlineOnlyFormCreation and SkipTriggers are copied per entry,
				// so each parameter set in the request keeps its own values.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AssetDefinition").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfAssetDefinition response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAssetDefinition>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			// Every method in this file passes isMasterSync as false, including this one.
			return count.Modified;
		}

		/// <summary>
		/// Returns changed AssetDocument rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.AssetDocument> GetModifiedAssetDocument()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Document blob requests depend on NeedsDocumentBlob on each entry in the sync id
				// group. Nothing in this method sets or overrides them.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AssetDocument").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfAssetDocument response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAssetDocument>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed AssetGroup rows. A mapping profile with no custom members exists for
		/// this type pair.
		/// </summary>
		public IEnumerable<NormeTix.Models.AssetGroup> GetModifiedAssetGroup()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Example: if the entry were stored as Assetgroup, the names would differ only in
				// case. FirstOrDefault would then return null, and CreateSyncModel would throw on
				// p.SyncId.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AssetGroup").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfAssetGroup response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAssetGroup>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed AssetHierarchy rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.AssetHierarchy> GetModifiedAssetHierarchy()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// When this entry's IncludeModifiedTables is true, Scope is IncludeSpecified and
				// TablesToSkip is left unset on the request.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AssetHierarchy").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfAssetHierarchy response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAssetHierarchy>(messageModel, x => x.Modified, x => x.Credentials);

				// The empty test above ensures the request holds at least one parameter set when
				// this call is made.
				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ContractAssetHierarchy rows. The match is by whole-string equality, so
		/// this name never matches the AssetHierarchy entry.
		/// </summary>
		public IEnumerable<NormeTix.Models.ContractAssetHierarchy> GetModifiedContractAssetHierarchy()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The name sent in ModifiedParametersWithInfo is contractassethierarchy.
				// SpecificTables, when used, keeps ContractAssetHierarchy in its stored case.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ContractAssetHierarchy").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfContractAssetHierarchy response = RequestModifiedTableDataGeneric<GetModifiedResponseOfContractAssetHierarchy>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed AssetHierarchyLevel rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.AssetHierarchyLevel> GetModifiedAssetHierarchyLevel()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Where is lazy, so FirstOrDefault stops scanning TableModifiedParameters at the
				// first entry named AssetHierarchyLevel.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AssetHierarchyLevel").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfAssetHierarchyLevel response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAssetHierarchyLevel>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed AssetHierarchyItem rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.AssetHierarchyItem> GetModifiedAssetHierarchyItem()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Each ModifiedSince is copied from its own entry, so one request can mix
				// different resume points, one per table in the sync id group.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AssetHierarchyItem").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfAssetHierarchyItem response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAssetHierarchyItem>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed AssetHierarchyItemAsset rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.AssetHierarchyItemAsset> GetModifiedAssetHierarchyItemAsset()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AssetHierarchyItemAsset").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					// When the group is empty, no credentials or request leave the device for this
					// table.
					return null;
				}

				GetModifiedResponseOfAssetHierarchyItemAsset response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAssetHierarchyItemAsset>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed AssetLocation rows. Unlike CapitalWork, no callback copies location
		/// shapes for this table.
		/// </summary>
		public IEnumerable<NormeTix.Models.AssetLocation> GetModifiedAssetLocation()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// CreateSyncModel reads TableModifiedParameters up to three times for this one
				// request. A list changed during the call would leave the request's parts out of
				// step.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AssetLocation").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfAssetLocation response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAssetLocation>(messageModel, x => x.Modified, x => x.Credentials);

				// The response is handed back as it is. No rows are filtered before
				// ProcessModifiedTableData receives it.
				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed AssetReferenceItem rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.AssetReferenceItem> GetModifiedAssetReferenceItem()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// An entry flagged IsTableOut is still found by this lookup. The flag only affects
				// TablesToSkip when the scope is Full.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AssetReferenceItem").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfAssetReferenceItem response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAssetReferenceItem>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed AssetRisk rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.AssetRisk> GetModifiedAssetRisk()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The request carries this entry's own sync id as _syncid, even when
				// SpecificTables also lists tables from other sync ids.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AssetRisk").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfAssetRisk response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAssetRisk>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed AssetType rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.AssetType> GetModifiedAssetType()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Example: if AssetType is the only entry with SyncId 7,
				// ModifiedParametersWithInfo holds one item, named assettype, carrying this
				// entry's ModifiedSince.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AssetType").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfAssetType response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAssetType>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed AssetTypeParent rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.AssetTypeParent> GetModifiedAssetTypeParent()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The empty check that follows is the only guard before the service call, so a
				// non-empty array always leads to a request.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "AssetTypeParent").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfAssetTypeParent response = RequestModifiedTableDataGeneric<GetModifiedResponseOfAssetTypeParent>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CapitalWork rows. It also passes a per-row callback that writes the
		/// server's location shape onto the matching local row.
		/// </summary>
		public IEnumerable<NormeTix.Models.CapitalWork> GetModifiedCapitalWork()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The lookup and empty check are the same as for tables without a callback, so the
				// callback has no effect on which rows are requested.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CapitalWork").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCapitalWork response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCapitalWork>(messageModel, x => x.Modified, x => x.Credentials);

				// The callback runs with each local row and its server counterpart, and only for
				// CapitalWork is it used to write the location shape.
				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false, modifiedFunc: (NormeTix.Models.CapitalWork localCapitalWork, SynchronisationWS.CapitalWork serverCapitalWork) =>
			{
				// Rows without a server location keep whatever Location the local row already has,
				// because no update is issued for them.
				if (serverCapitalWork.Location != null)
				{
					// The shape is written with raw SQL because it goes through GeomFromText
					// rather than the mapped columns. Single quotes in its text are doubled to
					// stay inside the SQL literal, so a value like a'b becomes a''b. The command
					// is started but not awaited, so it may finish after this callback returns.
					// The row is matched on the local _id.
					Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<NormeTix.Models.CapitalWork>>().ExecuteCommandAsync(string.Format("update CapitalWork set Location=GeomFromText('{0}') where _id={1}", serverCapitalWork.Location.ToString().Replace("'", "''"), localCapitalWork._id));
				}
			});
			
			// The location updates started by the callback are not awaited, so some may still be
			// running when these rows reach the caller.
			return count.Modified;
		}

		/// <summary>
		/// Returns changed CapitalWorkFieldLog rows. No location callback is passed for this table.
		/// </summary>
		public IEnumerable<NormeTix.Models.CapitalWorkFieldLog> GetModifiedCapitalWorkFieldLog()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// If this entry is flagged IsTableOut under a Full scope, its name appears in
				// TablesToSkip, yet this method still builds and sends its request.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CapitalWorkFieldLog").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCapitalWorkFieldLog response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCapitalWorkFieldLog>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CapitalWorkAction rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.CapitalWorkAction> GetModifiedCapitalWorkAction()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Example: CapitalWork, CapitalWorkAction and CapitalWorkTask on SyncId 9 give
				// this request three parameter sets, named capitalwork, capitalworkaction and
				// capitalworktask. They appear in the order of TableModifiedParameters.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CapitalWorkAction").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCapitalWorkAction response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCapitalWorkAction>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CapitalWorkActionReferenceItem rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.CapitalWorkActionReferenceItem> GetModifiedCapitalWorkActionReferenceItem()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The request's company, site and user come from this entry alone. The other
				// entries in the group contribute only their modified parameters.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CapitalWorkActionReferenceItem").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCapitalWorkActionReferenceItem response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCapitalWorkActionReferenceItem>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CapitalWorkTaskFieldLog rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.CapitalWorkTaskFieldLog> GetModifiedCapitalWorkTaskFieldLog()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// NeedImageBlobs for this table is taken from NeedsImageBlob on its entry. The
				// local and service types name the flag differently.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CapitalWorkTaskFieldLog").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCapitalWorkTaskFieldLog response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCapitalWorkTaskFieldLog>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CapitalWorkTaskAction rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.CapitalWorkTaskAction> GetModifiedCapitalWorkTaskAction()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The table name is lower-cased only inside ModifiedParameters. The lookup here
				// and the TableSync names keep their case.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CapitalWorkTaskAction").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCapitalWorkTaskAction response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCapitalWorkTaskAction>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CapitalWorkTaskActionReferenceItem rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.CapitalWorkTaskActionReferenceItem> GetModifiedCapitalWorkTaskActionReferenceItem()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// A missing entry for this name stops the delegate with an exception before any
				// request is built.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CapitalWorkTaskActionReferenceItem").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCapitalWorkTaskActionReferenceItem response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCapitalWorkTaskActionReferenceItem>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CapitalWorkDocument rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.CapitalWorkDocument> GetModifiedCapitalWorkDocument()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// NeedDocumentBlobs is set per parameter set, copied from each entry's
				// NeedsDocumentBlob, so the choice is per table, not per request.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CapitalWorkDocument").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCapitalWorkDocument response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCapitalWorkDocument>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CapitalWorkTask rows. Like GetModifiedCapitalWork, it passes a callback
		/// that copies the server location shape onto the local row.
		/// </summary>
		public IEnumerable<NormeTix.Models.CapitalWorkTask> GetModifiedCapitalWorkTask()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The rows to fetch are chosen here exactly as for tables without a callback, so
				// the callback does not change the request.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CapitalWorkTask").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCapitalWorkTask response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCapitalWorkTask>(messageModel, x => x.Modified, x => x.Credentials);

				// As for CapitalWork, the callback's only job is to copy the server location shape
				// onto the matching local row.
				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false, modifiedFunc: (NormeTix.Models.CapitalWorkTask localCapitalWorkTask, SynchronisationWS.CapitalWorkTask serverCapitalWorkTask) =>
			{
				// As for CapitalWork, a null server location leaves the local shape unchanged.
				if (serverCapitalWorkTask.Location != null)
				{
					// The shape is set through GeomFromText, with single quotes doubled and the
					// row matched by local _id. The async command is not awaited.
					Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<NormeTix.Models.CapitalWorkTask>>().ExecuteCommandAsync(string.Format("update CapitalWorkTask set Location=GeomFromText('{0}') where _id={1}", serverCapitalWorkTask.Location.ToString().Replace("'", "''"), localCapitalWorkTask._id));
				}
			});
			
			// The shape updates may still be pending when this returns, because
			// ExecuteCommandAsync is not awaited in the callback.
			return count.Modified;
		}

		/// <summary>
		/// Returns changed CapitalWorkTaskDocument rows. Unlike CapitalWorkTask, no location
		/// callback is passed.
		/// </summary>
		public IEnumerable<NormeTix.Models.CapitalWorkTaskDocument> GetModifiedCapitalWorkTaskDocument()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CapitalWorkTaskDocument").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCapitalWorkTaskDocument response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCapitalWorkTaskDocument>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CapitalWorkType rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.CapitalWorkType> GetModifiedCapitalWorkType()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Under the include scope, this table's ModifiedSince is sent twice: once in its
				// parameter set and again as LastSync in SpecificTables.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CapitalWorkType").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCapitalWorkType response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCapitalWorkType>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed Classification rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.Classification> GetModifiedClassification()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// ToLower uses the current culture's casing rules when producing the
				// classification name sent to the service.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "Classification").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfClassification response = RequestModifiedTableDataGeneric<GetModifiedResponseOfClassification>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed Client rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.Client> GetModifiedClient()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// No try/catch surrounds this delegate's work, so a failure in CreateSyncModel or
				// in the service call propagates to ProcessModifiedTableData.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "Client").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfClient response = RequestModifiedTableDataGeneric<GetModifiedResponseOfClient>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed Company rows. It passes a callback that refreshes the cached company
		/// settings when the app's own company changes.
		/// </summary>
		public IEnumerable<NormeTix.Models.Company> GetModifiedCompany()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The request is built as for any other table. The callback acts only on rows
				// after they come back.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "Company").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCompany response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCompany>(messageModel, x => x.Modified, x => x.Credentials);

				// The callback refreshes cached company formats and the map position from the
				// local copy of the row.
				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false, modifiedFunc: (NormeTix.Models.Company localCompany, SynchronisationWS.Company serverCompany) =>
			{
				// Only a change to the company the app is running as updates the cached settings.
				// Changes to other companies are stored but leave these settings as they are.
				if (serverCompany.ID == App.CompanyID)
				{
					// Update the cached company information for Currency, Date and Time
					CompanySettings.CurrencySymbol = localCompany?.FormatCurrencySymbol ?? CompanySettings.CurrencySymbol;
					// A null local company or a null format keeps the previously cached value
					// rather than clearing it.
					CompanySettings.DateFormat = localCompany?.FormatDate ?? CompanySettings.DateFormat;
					// Example: if TimeFormat is cached as HH:mm and the local company's FormatTime
					// is null, TimeFormat stays HH:mm.
					CompanySettings.TimeFormat = localCompany?.FormatTime ?? CompanySettings.TimeFormat;

					// The default map position is replaced only when both latitude and longitude
					// have values. If either is missing, the old coordinate is kept whole, so a
					// new latitude is never paired with an old longitude.
					CompanySettings.DefaultCoordinate =
						(localCompany != null && localCompany.DefaultLatitude.HasValue && localCompany != null && localCompany.DefaultLongitude.HasValue)
						? new MvvmCross.Plugin.Location.MvxCoordinates() { Latitude = localCompany.DefaultLatitude.Value, Longitude = localCompany.DefaultLongitude.Value }
						: CompanySettings.DefaultCoordinate;
				}
			});

			// Settings updates happen in the per-row callback, so they are already applied by the
			// time the modified rows are returned.
			return count.Modified;
		}

		/// <summary>
		/// Returns changed CompanyContract rows. No callback is passed, so in this file the cached
		/// company settings change only through GetModifiedCompany.
		/// </summary>
		public IEnumerable<NormeTix.Models.CompanyContract> GetModifiedCompanyContract()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Example: if CompanyContract shares SyncId 1 with Company, this request also
				// carries a company parameter set with Company's own ModifiedSince.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CompanyContract").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCompanyContract response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCompanyContract>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CompanyRate rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.CompanyRate> GetModifiedCompanyRate()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Under IncludeSpecified, SpecificTables sends CompanyRate with its capitals,
				// while its parameter set reads companyrate.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CompanyRate").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCompanyRate response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCompanyRate>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CompanyRelationship rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.CompanyRelationship> GetModifiedCompanyRelationship()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// This entry's sync id picks both the group and _syncid. Other tables' sync ids
				// reach the service only through SpecificTables.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CompanyRelationship").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCompanyRelationship response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCompanyRelationship>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CompanyTerminology rows. A mapping profile with no custom members is
		/// defined for this pair.
		/// </summary>
		public IEnumerable<NormeTix.Models.CompanyTerminology> GetModifiedCompanyTerminology()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The empty check reads the array just built, not TableModifiedParameters itself.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CompanyTerminology").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCompanyTerminology response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCompanyTerminology>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CompanyTimesheetType rows. Its mapping profile adds no members to the
		/// base profile.
		/// </summary>
		public IEnumerable<NormeTix.Models.CompanyTimesheetType> GetModifiedCompanyTimesheetType()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// If TableModifiedParameters holds no entry named CompanyTimesheetType, the
				// delegate throws here and no request is sent.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CompanyTimesheetType").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCompanyTimesheetType response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCompanyTimesheetType>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed Contract rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.Contract> GetModifiedContract()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The Contract lookup compares whole names, so entries such as ContractRoad or
				// ContractAsset never match it.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "Contract").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfContract response = RequestModifiedTableDataGeneric<GetModifiedResponseOfContract>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ContractAdministrator rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.ContractAdministrator> GetModifiedContractAdministrator()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Company, site and user information is read from this entry each time the
				// delegate runs, not cached from an earlier table.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ContractAdministrator").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfContractAdministrator response = RequestModifiedTableDataGeneric<GetModifiedResponseOfContractAdministrator>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ContractAsset rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.ContractAsset> GetModifiedContractAsset()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The empty check reflects TableModifiedParameters as it was when this line ran.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ContractAsset").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfContractAsset response = RequestModifiedTableDataGeneric<GetModifiedResponseOfContractAsset>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ContractAssetType rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.ContractAssetType> GetModifiedContractAssetType()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Example: with ContractAsset and ContractAssetType both flagged IsTableOut under
				// a Full scope, TablesToSkip holds those two names, and this request is still
				// sent.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ContractAssetType").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfContractAssetType response = RequestModifiedTableDataGeneric<GetModifiedResponseOfContractAssetType>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ContractCustomMapLayer rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.ContractCustomMapLayer> GetModifiedContractCustomMapLayer()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The name sent in the parameter set is contractcustommaplayer, produced by
				// ToLower.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ContractCustomMapLayer").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfContractCustomMapLayer response = RequestModifiedTableDataGeneric<GetModifiedResponseOfContractCustomMapLayer>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ContractDocument rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.ContractDocument> GetModifiedContractDocument()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Each parameter set carries its entry's blob flags unchanged. This method adds no
				// blob request of its own.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ContractDocument").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfContractDocument response = RequestModifiedTableDataGeneric<GetModifiedResponseOfContractDocument>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ContractInspectionType rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.ContractInspectionType> GetModifiedContractInspectionType()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ContractInspectionType").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				// The local variable's type is also the generic argument, so both must name the
				// same response class for this line to compile.
				GetModifiedResponseOfContractInspectionType response = RequestModifiedTableDataGeneric<GetModifiedResponseOfContractInspectionType>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ContractJobType rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.ContractJobType> GetModifiedContractJobType()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// If ContractJobType is listed twice with different sync ids, the group of the
				// first listing is the one sent.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ContractJobType").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfContractJobType response = RequestModifiedTableDataGeneric<GetModifiedResponseOfContractJobType>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ContractRoad rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.ContractRoad> GetModifiedContractRoad()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Company and Site go into the request exactly as set on this entry, with no
				// fallback when they are empty.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ContractRoad").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfContractRoad response = RequestModifiedTableDataGeneric<GetModifiedResponseOfContractRoad>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ContractReference rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.ContractReference> GetModifiedContractReference()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Example: among five entries overall, one with SyncId 3 and IncludeModifiedTables
				// true gives one ModifiedParameters item, if no other entry shares SyncId 3, and
				// five TableSync items.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ContractReference").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfContractReference response = RequestModifiedTableDataGeneric<GetModifiedResponseOfContractReference>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ContractSetting rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.ContractSetting> GetModifiedContractSetting()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The request's UserId and User are separate fields: UserId comes from
				// LoginHelper.UserID, and User comes from this entry's GetUserInfo.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ContractSetting").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfContractSetting response = RequestModifiedTableDataGeneric<GetModifiedResponseOfContractSetting>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed Council rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.Council> GetModifiedCouncil()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Nothing caches the request between calls, so calling this method twice builds
				// and sends two requests.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "Council").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCouncil response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCouncil>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CouncilRoad rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.CouncilRoad> GetModifiedCouncilRoad()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The CouncilRoad lookup matches neither Council nor ContractRoad, because names
				// are compared whole.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CouncilRoad").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCouncilRoad response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCouncilRoad>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CustomJobFilter rows. A plain mapping profile exists for this type pair.
		/// </summary>
		public IEnumerable<NormeTix.Models.CustomJobFilter> GetModifiedCustomJobFilter()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The choice between include and skip is made by this entry's
				// IncludeModifiedTables flag alone, not by the flags of other entries in the
				// group.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CustomJobFilter").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCustomJobFilter response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCustomJobFilter>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed ContractCustomJobFilter rows. A plain mapping profile exists for this
		/// type pair.
		/// </summary>
		public IEnumerable<NormeTix.Models.ContractCustomJobFilter> GetModifiedContractCustomJobFilter()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// SkipTriggers, SkipFormCreation and OnlineOnlyFormCreation are sent as set on
				// each entry, and this method passes no overrides.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "ContractCustomJobFilter").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfContractCustomJobFilter response = RequestModifiedTableDataGeneric<GetModifiedResponseOfContractCustomJobFilter>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CustomMapLayer rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.CustomMapLayer> GetModifiedCustomMapLayer()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// SafeLevelBlob is converted by numeric value between the local and service enums,
				// so both need matching numeric members for the meaning to carry over.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CustomMapLayer").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCustomMapLayer response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCustomMapLayer>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed CustomMapLayerConditionalStyling rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.CustomMapLayerConditionalStyling> GetModifiedCustomMapLayerConditionalStyling()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The group is picked by SyncId, not by name. If CustomMapLayer shares this
				// table's sync id, its parameter set is sent in this request as well.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "CustomMapLayerConditionalStyling").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfCustomMapLayerConditionalStyling response = RequestModifiedTableDataGeneric<GetModifiedResponseOfCustomMapLayerConditionalStyling>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed Document rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.Document> GetModifiedDocument()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// The entry's NeedsBlob, NeedsDocumentBlob and NeedsImageBlob are all copied into
				// this table's parameter set.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "Document").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfDocument response = RequestModifiedTableDataGeneric<GetModifiedResponseOfDocument>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed Flag rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.Flag> GetModifiedFlag()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// When TableModifiedParameters is empty, FirstOrDefault returns null here, and
				// CreateSyncModel throws before any request is built.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "Flag").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfFlag response = RequestModifiedTableDataGeneric<GetModifiedResponseOfFlag>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed HazardResponse rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.HazardResponse> GetModifiedHazardResponse()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// getTotals counts the Modified member of GetModifiedResponseOfHazardResponse,
				// whatever the local type is called.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "HazardResponse").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfHazardResponse response = RequestModifiedTableDataGeneric<GetModifiedResponseOfHazardResponse>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed Inspection rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.Inspection> GetModifiedInspection()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// When Inspection and InspectionAction share a sync id, each one's parameters
				// travel in the other's request too.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "Inspection").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfInspection response = RequestModifiedTableDataGeneric<GetModifiedResponseOfInspection>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			return count.Modified;
		}

		/// <summary>
		/// Returns changed InspectionAction rows.
		/// </summary>
		public IEnumerable<NormeTix.Models.InspectionAction> GetModifiedInspectionAction()
		{
			CompanySync messageModel = null;

			var count = ProcessModifiedTableData(() =>
			{
				// Each call re-reads TableModifiedParameters, so changes made between
				// GetModifiedInspection and this method are reflected here.
				messageModel = CreateSyncModel(TableModifiedParameters.Where(t => t.TableName == "InspectionAction").FirstOrDefault());

				if (messageModel.ModifiedParametersWithInfo == null || messageModel.ModifiedParametersWithInfo.Length == 0)
				{
					return null;
				}

				GetModifiedResponseOfInspectionAction response = RequestModifiedTableDataGeneric<GetModifiedResponseOfInspectionAction>(messageModel, x => x.Modified, x => x.Credentials);

				return response;

			}, getTotals: y => y.Modified.Count(), isMasterSync: false);

			// The rows are returned in the same way as for every other table. Nothing in this file
			// fixes the order in which callers run these fetches.
			return count.Modified;
		}
	}
}
