/*
 * Builds view models for assets linked to a job, each holding a new JobAsset record with a
 * carriageway and chainage range, plus display data taken from the asset's type. Create is the
 * entry point: it makes the JobAsset, reads the asset type, strips the type prefix from the code,
 * sets colours and then derives chainages from the job, a parent record or a child record.
 * GetFamilyTree walks outward from one view model, adding parents and children that active
 * AssetTypeParent links mark for automatic adding, recursing depth-first through Create and
 * AddFamilyTree. One list is passed down the whole recursion; it holds every view model found so
 * far and is checked by asset id before an asset is added again. Cancellation is checked between
 * awaits, and a cancelled Create returns null, which quietly ends that branch of the walk.
 */
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using NormeTix.Data.DataServices.Roads;
using NormeTix.Models.Composite;
using MvvmCross.Commands;
using Color = System.Drawing.Color;

namespace NormeTix.ViewModels
{
    public class LinkedAssetViewModel : MvxViewModel
    {
        /// <summary>
        /// These services are handed on to every view model that Create builds during the family
        /// walk, so the whole tree shares the same instances.
        /// </summary>
        private readonly IAssetService _assetService;
        private readonly IAssetLocationService _assetLocationService;
        private readonly IReadableRepositoryAsync<AssetType> _assetTypeRepository;
        private readonly IReadableRepositoryAsync<AssetTypeParent> _assetTypeParentRepository;

        private string _assetTypePrefix;
        private string _assetTypeName;
        private string _assetCode;
        private Color? _assetTypeForeground;
        private Color? _assetTypeBackground;

        /// <summary>
        /// Resolves its services from the MvvmCross IoC container, for callers that create the view
        /// model without arguments.
        /// </summary>
        public LinkedAssetViewModel()
        {
            _assetService = Mvx.IoCProvider.Resolve<IAssetService>();
            _assetLocationService = Mvx.IoCProvider.Resolve<IAssetLocationService>();
            _assetTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetType>>();
            _assetTypeParentRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetTypeParent>>();
        }

        /// <summary>
        /// Create uses this constructor so that each new relation gets the caller's services and
        /// not freshly resolved ones.
        /// </summary>
        public LinkedAssetViewModel(IAssetService assetService, IAssetLocationService assetLocationService,
            IReadableRepositoryAsync<AssetType> assetTypeRepository,
            IReadableRepositoryAsync<AssetTypeParent> assetTypeParentRepository)
        {
            _assetService = assetService;
            _assetLocationService = assetLocationService;
            _assetTypeRepository = assetTypeRepository;
            _assetTypeParentRepository = assetTypeParentRepository;
        }

        /// <summary>
        /// Returns null if the token is cancelled at any of its four checks. The family walk passes
        /// a parent record when building children and a child record when building parents; the max
        /// chainage and direction flag only affect the parent-based case.
        /// </summary>
        public static async Task<LinkedAssetViewModel> Create(Job job, IAssetCore asset, bool bothDirections, bool generated, JobAsset parentJobAsset, JobAsset parentOtherDirectionJobAsset, JobAsset childJobAsset, IAssetService assetService, IAssetLocationService assetLocationService, IReadableRepositoryAsync<AssetType> assetTypeRepository,
            IReadableRepositoryAsync<AssetTypeParent> assetTypeParentRepository, CancellationToken cancellationToken, int? parentJobAsseLocationMaxChainage = null, bool useAssetDirectionNotParent = false)
        {
            // The record gets a fresh GUID and Status 0, and copies its ids from the job and the
            // asset; its carriageway and chainages stay unset until SetChainages runs.
            var originAsset = new JobAsset
                {AssetID = asset._id, AssetUniqueID = asset.UniqueID, JobID = job._id, JobUniqueID = job.UniqueID, Generated = generated, Status = 0, UniqueID = Guid.NewGuid().ToString()};

            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            // The type may be missing; every use below falls back to an empty string or a default
            // colour.
            var assetType = await assetTypeRepository.FindAsync(asset.AssetTypeID);

            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            // The code is shown without its type prefix. For example, prefix "SG" and code "SG123"
            // give "123", while code "X9" is kept whole. With no type the prefix is "", so
            // Substring(0) also keeps the whole code. The comparison is culture-sensitive.
            var code = asset?.Code?.StartsWith(assetType?.Prefix ?? "", StringComparison.CurrentCulture) == true ? asset?.Code?.Substring((assetType?.Prefix ?? "").Length) : asset?.Code;

            var linkedAsset = new LinkedAssetViewModel(assetService, assetLocationService, assetTypeRepository, assetTypeParentRepository)
            {
                Asset = asset,
                JobAsset = originAsset,
                AssetCode = code
            };

            linkedAsset.AssetTypePrefix = assetType?.Prefix ?? "";
            linkedAsset.AssetTypeName = assetType?.Name ?? "";
            // Hex strings from the type are converted with Xamarin.Essentials; a missing value
            // falls back to white text on the NormeTixGreen background.
            linkedAsset.AssetTypeForeground = assetType?.ForegroundColour == null ? Colour.White : Xamarin.Essentials.ColorConverters.FromHex(assetType.ForegroundColour);
            linkedAsset.AssetTypeBackground = assetType?.BackgroundColour == null ? Colour.NormeTixGreen : Xamarin.Essentials.ColorConverters.FromHex(assetType.BackgroundColour);

            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            // The asset service's repository is passed as the source for the child-based lookup.
            await linkedAsset.SetChainages(job, parentJobAsset, parentOtherDirectionJobAsset, childJobAsset, assetService.Repository, bothDirections, parentJobAsseLocationMaxChainage, useAssetDirectionNotParent);

            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            return linkedAsset;
        }

        /// <summary>
        /// Picks one of three sources in this order: the job itself when this is the job's own
        /// asset, then a parent record, then a child record. With none of them the chainages stay
        /// unset. Asset and JobAsset must already be set.
        /// </summary>
        public async Task SetChainages(Job job, JobAsset parentJobAsset, JobAsset parentOtherDirectionJobAsset, JobAsset childJobAsset, IReadableRepositoryAsync<Asset> assetRepository, bool bothDirections, int? parentJobAsseLocationMaxChainage = null, bool useAssetDirectionNotParent = false)
        {
            if (Asset._id == job.AssetID)
            {
                JobAsset.Carriageway = job.Carriageway;
                JobAsset.ChainageFrom = job.ChainageFrom;
                JobAsset.ChainageTo = job.ChainageTo;

                // Both ends are needed to map the range onto the opposite side.
                if (bothDirections && JobAsset.ChainageFrom != null && JobAsset.ChainageTo != null)
                {
                    //Create jobasset for other direction

                    OtherDirectionJobAsset ??= new JobAsset
                        {AssetID = JobAsset.AssetID, AssetUniqueID = JobAsset.AssetUniqueID, JobID = JobAsset.JobID, JobUniqueID = JobAsset.JobUniqueID, Generated = JobAsset.Generated, Status = 0, UniqueID = Guid.NewGuid().ToString()};

                    // Carriageway 0 becomes 1, and any other value becomes 0.
                    OtherDirectionJobAsset.Carriageway = job.Carriageway.Value == 0 ? 1 : 0;

                    var pointAndChainageService = Mvx.IoCProvider.Resolve<IPointAndChainageService>();

                    var roadService = Mvx.IoCProvider.Resolve<IRoadService>();


                    // The road is looked up by the job's asset id; if none is found, road id 0 is
                    // passed on.
                    var foundRoad = await roadService.Repository.FindAsync(road => road.AssetID == job.AssetID);


                    OtherDirectionJobAsset.ChainageFrom = await pointAndChainageService.GetOppositeCarriagewayChainage(foundRoad?._id ?? 0, (DatabaseValue.Carriageway)OtherDirectionJobAsset.Carriageway.GetValueOrDefault(), JobAsset.ChainageFrom.Value);
                    OtherDirectionJobAsset.ChainageTo = await pointAndChainageService.GetOppositeCarriagewayChainage(foundRoad?._id ?? 0, (DatabaseValue.Carriageway)OtherDirectionJobAsset.Carriageway.GetValueOrDefault(), JobAsset.ChainageTo.Value);
                }
                else
                {
                    // Clearing this drops any other-direction record left from an earlier call
                    // when the job now covers one direction or an open range.
                    OtherDirectionJobAsset = null;
                }
            }
            else if (parentJobAsset != null)
            {
                // Only reached for assets that are not the job's own asset.
                SetChainagesFromParentJobAsset(parentJobAsset, parentOtherDirectionJobAsset, parentJobAsseLocationMaxChainage, useAssetDirectionNotParent);
            }
            else if (childJobAsset != null)
            {
                await SetChainagesInJobAssetFromChildJobAsset(childJobAsset, assetRepository);
            }
        }

        /// <summary>
        /// Maps the child's offsets onto the parent's range. Worked example, same direction: parent
        /// 200 to 900, asset from 50 to 300. The base is 200, so from = 200 - 50 = 150. The far end
        /// is 900, so the range is min(900 - 50, 300 - 50) = 250, which is not above 300, so to =
        /// 250.
        /// </summary>
        private void SetChainagesFromParentJobAsset(JobAsset parentJobAsset, JobAsset parentOtherDirectionJobAsset, int? parentJobAssetLocationMaxChainage, bool useAssetDirectionNotParent)
        {
            // By default the child takes the parent's carriageway; the flag keeps the asset's own
            // direction.
            JobAsset.Carriageway = useAssetDirectionNotParent ? Asset.Direction : parentJobAsset.Carriageway;

            // A child lying on the other side switches to the parent's other-direction record, so
            // its chainages come from the matching side. This also replaces the carriageway set
            // just above.
            if (Asset.Direction != parentJobAsset.Carriageway && parentOtherDirectionJobAsset != null)
            {
                parentJobAsset = parentOtherDirectionJobAsset;
                JobAsset.Carriageway = Asset.Direction;
            }

            if (Asset.ChainageFrom != null)
            {
                // When the child follows the parent, or keeps its own direction on the same
                // carriageway, the base is the lower end of the parent's range. Otherwise the base
                // is counted back from the far end: maxChainage minus the parent's from. For
                // example, with max 1000 and parent from 200, the base is 800. With no max
                // chainage the result is null, and ChainageFrom ends up null.
                var baseChainage = !useAssetDirectionNotParent || JobAsset.Carriageway == parentJobAsset.Carriageway ? Math.Min(parentJobAsset.ChainageFrom ?? 0, parentJobAsset.ChainageTo ?? int.MaxValue) : parentJobAssetLocationMaxChainage - (parentJobAsset.ChainageFrom ?? 0);

                // The result is clamped at zero, so a base of 200 with an asset from of 250 gives
                // 0 and not -50.
                if (parentJobAsset.ChainageFrom != null)
                {
                    var min = baseChainage - Asset.ChainageFrom;

                    if (min < 0)
                    {
                        min = 0;
                    }

                    JobAsset.ChainageFrom = min;
                }

                if (Asset.ChainageTo != null)
                {
                    // This is the far end: the upper end of the parent's range, or, when counted
                    // back, max minus the parent's to. With max 1000 and parent to 600 that gives
                    // 400.
                    var childLength = !useAssetDirectionNotParent || JobAsset.Carriageway == parentJobAsset.Carriageway ? Math.Max(parentJobAsset.ChainageFrom ?? 0, parentJobAsset.ChainageTo ?? 0) : parentJobAssetLocationMaxChainage - (parentJobAsset.ChainageTo ?? 0);

                    // In the counted-back case with no max chainage this is null, and ChainageTo
                    // is left as it was.
                    if (parentJobAsset.ChainageTo != null && childLength != null)
                    {
                        // The asset's own length, which acts as the upper limit on the result.
                        var max = Asset.ChainageTo.Value - Asset.ChainageFrom.Value;

                        var impactedLocationLength = childLength.Value - Asset.ChainageFrom.Value;

                        var min = Math.Min(impactedLocationLength, max);

                        // The result is never allowed to exceed the asset's own ChainageTo.
                        if (min > Asset.ChainageTo.Value)
                        {
                            min = Asset.ChainageTo.Value;
                        }

                        JobAsset.ChainageTo = min;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the child's Asset record, which carries its offsets from this parent. The
        /// carriageway becomes that record's direction, or null when the record is not found.
        /// Positions null, 0 and 1 add the child's job chainages to the record's from; any other
        /// position uses the record's from alone for both ends.
        /// </summary>
        private async Task SetChainagesInJobAssetFromChildJobAsset(JobAsset childJobAsset, IReadableRepositoryAsync<Asset> assetRepository)
        {
            var parentChildAssetRel = await assetRepository.FindAsync(childJobAsset?.AssetID ?? 0);

            JobAsset.Carriageway = parentChildAssetRel?.Direction;

            var add = new[] {null, (int?)0, (int?)1}.Contains(parentChildAssetRel?.ParentAssetPosition);

            if (parentChildAssetRel?.ChainageFrom != null)
            {
                // Example: record from 100 and child job from 20 give 120.
                JobAsset.ChainageFrom = parentChildAssetRel.ChainageFrom + (add ? childJobAsset.ChainageFrom ?? 0 : 0);
            }

            // The to end is set only when the record and the child job asset both have one. Its
            // base is still the record's from, so from 100 and child to 60 give 160.
            if (parentChildAssetRel?.ChainageTo != null && childJobAsset?.ChainageTo != null)
            {
                JobAsset.ChainageTo = parentChildAssetRel.ChainageFrom + (add ? childJobAsset.ChainageTo ?? 0 : 0);
            }
        }

        /// <summary>
        /// The list starts with this view model; AddFamilyTree finds it by reference and does not
        /// add it again.
        /// </summary>
        public async Task<List<LinkedAssetViewModel>> GetFamilyTree(Job job, CancellationToken cancellationToken)
        {
            var familyTree = new List<LinkedAssetViewModel> {this};

            await AddFamilyTree(job, cancellationToken, familyTree);

            return familyTree;
        }

        /// <summary>
        /// Parents are added before children. Because each added relation calls this method in
        /// turn, the walk also reaches siblings through a shared parent and further ancestors
        /// through a child.
        /// </summary>
        private async Task AddFamilyTree(Job job, CancellationToken cancellationToken, List<LinkedAssetViewModel> relations)
        {
            if (!relations.Contains(this))
            {
                relations.Add(this);
            }

            await AddParents(this, job, relations, cancellationToken);
            await AddChildren(this, job, relations, cancellationToken);
        }

        /// <summary>
        /// The early check skips assets with no parent id or whose parent is already in the list.
        /// </summary>
        private async Task AddParents(LinkedAssetViewModel linkedAsset, Job job, List<LinkedAssetViewModel> relations, CancellationToken cancellationToken)
        {
            if (linkedAsset.Asset.ParentAssetID != null && !relations.Any(a => a.Asset._id == linkedAsset.Asset.ParentAssetID))
            {
                var parentAsset = await _assetService.Repository.FindAsync(linkedAsset.Asset.ParentAssetID);

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Checked again after the awaited lookup, which also covers a parent found under
                // the same id; a null parent matches nothing here and fails the next test.
                if (relations.Any(asset => asset.Asset._id == parentAsset?._id))
                {
                    return;
                }

                // A parent joins only if it exists, its stage is not 1 or 3, and an active type
                // link between the two types has AutoAddParentToJob set.
                bool isParent = parentAsset != null && !new[] {1, 3}.Contains(parentAsset.Stage) && await _assetTypeParentRepository
                    .AsQueryable()
                    .Any(link =>
                        link.ParentAssetTypeID == parentAsset.AssetTypeID && link.ChildAssetTypeID == linkedAsset.Asset.AssetTypeID && link.AutoAddParentToJob == true && link.Status == (int)DatabaseValue.Status.Active);

                if (isParent)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    // The child's JobAsset is passed as the child record, so the parent's
                    // chainages are worked back from it unless the parent is the job's own asset.
                    var parentLinkedAsset = await Create(job, parentAsset, false, true, null, null, linkedAsset.JobAsset, _assetService, _assetLocationService, _assetTypeRepository, _assetTypeParentRepository, cancellationToken, null);

                    if (parentLinkedAsset == null)
                    {
                        return;
                    }

                    // Recursing from the parent adds its other children and its own parents to the
                    // same list.
                    await parentLinkedAsset.AddFamilyTree(job, cancellationToken, relations);
                }
            }
        }

        /// <summary>
        /// Looks for child assets that active type links mark for automatic adding, within the
        /// chainage ranges this job asset covers.
        /// </summary>
        private async Task AddChildren(LinkedAssetViewModel linkedAsset, Job job, List<LinkedAssetViewModel> relations, CancellationToken cancellationToken)
        {
            var assetType = await _assetTypeRepository.FindAsync(linkedAsset.Asset.AssetTypeID);

            // A linear asset with no from chainage or no carriageway has no range to search, so no
            // children are looked for.
            if (assetType?.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear && (linkedAsset.JobAsset.ChainageFrom == null || linkedAsset.JobAsset.Carriageway == null))
            {
                return;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var assetTypeParents = await _assetTypeParentRepository.WhereAsync(parent =>
                parent.ParentAssetTypeID == linkedAsset.Asset.AssetTypeID && parent.AutoAddChildToJob == true && parent.Status == (int)DatabaseValue.Status.Active);

            // No active auto-add child links means no search.
            if (assetTypeParents == null || assetTypeParents.Count == 0)
            {
                return;
            }

            var chainageRanges = new List<ChainageRange>();

            var singleDirection = false;
            List<AssetLocationWithWkb> assetLocations = null;
            int? maxChainage = null;

            if (assetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Linear)
            {
                assetLocations = await _assetLocationService.Repository.WhereAsync(al => al.Status == (int)DatabaseValue.Status.Active && al.AssetID == linkedAsset.JobAsset.AssetID);
                // The highest ChainageTo over the asset's active locations is used to mirror
                // positions onto the other side.
                maxChainage = assetLocations.Max(al => al.ChainageTo);

                // No active location on this carriageway marks a single-direction asset, and the
                // range is mirrored onto the other side. Example: max 1000, job asset 200 to 300
                // on carriageway 0 gives 700 to 800 on carriageway 1.
                if (assetLocations.Count(al => al.Carriageway == linkedAsset.JobAsset.Carriageway) == 0)
                {
                    singleDirection = true;

                    chainageRanges.Add(new ChainageRange
                    {
                        MinChainage = maxChainage - (linkedAsset.JobAsset.ChainageTo ?? linkedAsset.JobAsset.ChainageFrom),
                        MaxChainage = maxChainage - linkedAsset.JobAsset.ChainageFrom,
                        Carriageway = (DatabaseValue.Carriageway?) (linkedAsset.JobAsset.Carriageway == 0 ? 1 : 0)
                    });
                }
            }

            // The asset's own range is always searched; with no to end, a point range from..from
            // is used.
            chainageRanges.Add(new ChainageRange
            {
                MinChainage = linkedAsset.JobAsset.ChainageFrom,
                MaxChainage = linkedAsset.JobAsset.ChainageTo ?? linkedAsset.JobAsset.ChainageFrom,
                Carriageway = (DatabaseValue.Carriageway?) linkedAsset.JobAsset.Carriageway
            });

            // Matches children of this asset, of the linked child types, in the job's contract and
            // in any listed range, with stages 1 and 3 excluded.
            var filter = new AssetFilter
            {
                ParentAssetId = linkedAsset.Asset._id,
                AssetTypeIds = assetTypeParents.Select(parents => parents.ChildAssetTypeID).ToList(),
                ContractIds = new List<int> {job.ContractID},
                AssetChainageRanges = chainageRanges,
                NotStages = new List<int>{1, 3}
            };

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var children = await _assetService.GetAssetCores(filter);

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Dropping assets already in the list keeps duplicates out and stops the recursion
            // from returning to them.
            children = children?.Where(asset => !relations.Any(linked => linked.Asset._id == asset._id)).ToList();

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // A null child from Create after cancellation ends the walk. Each child recurses
            // before the next one is created, so the tree is depth-first.
            for (var i = 0; i < children.Count; i++)
            {
                var child = children[i];

                LinkedAssetViewModel joinedChild;

                // A child on the far side of a single-direction parent is placed by counting back
                // from maxChainage in its own direction.
                if (singleDirection && child.Direction != linkedAsset.JobAsset.Carriageway && maxChainage != null)
                {
                    joinedChild = await Create(job, child, false, true, linkedAsset.JobAsset, linkedAsset.OtherDirectionJobAsset, null, _assetService, _assetLocationService, _assetTypeRepository, _assetTypeParentRepository, cancellationToken, maxChainage, true);
                }
                else
                {
                    joinedChild = await Create(job, child, false, true, linkedAsset.JobAsset, linkedAsset.OtherDirectionJobAsset, null, _assetService, _assetLocationService, _assetTypeRepository, _assetTypeParentRepository, cancellationToken, null);
                }

                if (joinedChild == null)
                {
                    return;
                }

                await joinedChild.AddFamilyTree(job, cancellationToken, relations);
            }
        }

        /// <summary>
        /// The display properties raise change notifications through SetProperty for binding;
        /// Asset, JobAsset and OtherDirectionJobAsset below are plain properties without
        /// notification.
        /// </summary>
        public string AssetTypePrefix
        {
            get => _assetTypePrefix;
            set => SetProperty(ref _assetTypePrefix, value);
        }

        public string AssetTypeName
        {
            get => _assetTypeName;
            set => SetProperty(ref _assetTypeName, value);
        }

        public string AssetCode
        {
            get => _assetCode;
            set => SetProperty(ref _assetCode, value);
        }

        public Color? AssetTypeForeground
        {
            get => _assetTypeForeground;
            set => SetProperty(ref _assetTypeForeground, value);
        }

        public Color? AssetTypeBackground
        {
            get => _assetTypeBackground;
            set => SetProperty(ref _assetTypeBackground, value);
        }

        public IAssetCore Asset { get; set; }

        public JobAsset JobAsset { get; set; }

        public JobAsset OtherDirectionJobAsset { get; set; }

        /// <summary>
        /// Set by the owner, which receives this view model as the command parameter.
        /// </summary>
        public ICommand LinkedAssetSelectedCommand { get; set; }

        /// <summary>
        /// Each read returns a new command, which forwards a tap to LinkedAssetSelectedCommand and
        /// does nothing when that is unset.
        /// </summary>
        public ICommand JobAssetTappedCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    LinkedAssetSelectedCommand?.Execute(this);
                });
            }
        }
    }
}
