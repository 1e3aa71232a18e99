/*
 * Checks the rules behind the app's screens, either by running a device script or by calling the
 * services that the last run left in the IoC container. Refusals from the server are set up in the
 * server's database or version store and are always undone in finally blocks, because the harness
 * is shared. Filter tests build a JobAndCapitalWorkFilter, InspectionFilter or timesheet filter,
 * run the same service for both the list and the count, and expect the two to agree. Chainage
 * tests call ChainageRange directly. The photo and document tests seed the device database or
 * write an EXIF block by hand before opening the job.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MvvmCross;
using NormeTix.Data.DataServices.AssetWithContractRoads;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.DataServices.JobList;
using NormeTix.Data.DataServices.TimesheetItems;
using NormeTix.Data.DataServices.TimesheetList;
using NormeTix.Extensions;
using NormeTix.Services;
using SQLite;
using SyncServer;
using Xunit;

namespace NormeTix.Tests
{
    /// <summary>
    /// The rules, branches and error paths the screens rest on, grouped by the part of the app they
    /// belong to, each through the app's own code (a running device, or its services resolved from
    /// the IoC of the last run).
    /// </summary>
    [Collection(AppCollection.Name)]
    public class RuleTests
    {
        /// <summary>
        /// Shared by the collection, so every test gets a fresh logged-in folder from it.
        /// </summary>
        readonly AppHarness _app;

        static RuleTests()
        {
            // Registers the same "section,index" converter that the photo tests use, because
            // OpenDocumentCommand here also takes "0,0".
            PhotoDocumentTests.Taps();
        }

        public RuleTests(AppHarness app)
        {
            _app = app;
        }

        // ---- Account and sync: the server refusing a sync, through CredentialFailureService and the version gate ----

        [Theory]
        [InlineData("delete from ServerDevice where DeviceID = 'refused-test'", null, "[alert] Device not registered: Your device is no longer registered. Changes you make will not be synchronised")]
        [InlineData("update SystemUser set Inactive = 1 where _id = 1", "update SystemUser set Inactive = 0 where _id = 1", "[alert] User account inactive: Your user account is inactive")]
        public void TheServerRefusingTheSyncIsToldAndNothingIsDownloaded(string refuse, string restore, string told)
        {
            // The device id is fixed so that the refusal SQL can single out this device's
            // ServerDevice row.
            var folder = _app.LoggedIn("refused-test");
            DeviceRun run;
            _app.Server(db => db.Execute(refuse));
            try
            {
                // The refusal is undone in finally, so a failing run cannot leave the shared
                // server refusing later tests. Deleting the device row has nothing to restore.
                run = OpenJobsWithoutASync(folder);
            }
            finally
            {
                if (restore != null)
                    _app.Server(db => db.Execute(restore));
            }

            // The alert must name the refusal, and OpenJobsWithoutASync has already checked that
            // nothing was downloaded.
            Assert.Contains(told, run.Output);
        }

        [Fact]
        public void TheSyncRefusesAVersionTheServerDoesNotKnow()
        {
            var version = Mvx.IoCProvider.Resolve<IAppInfoService>().Version;
            DeviceRun run;
            // Maps this app version to a name that the server does not know, for this test only.
            _app.Store.Versions[version] = "NoSuchVersion";
            try
            {
                run = OpenJobsWithoutASync(_app.LoggedIn());
            }
            finally
            {
                // Removed even if the run throws, so later tests sync with the real version again.
                _app.Store.Versions.Remove(version);
            }

            Assert.Contains("[alert] Communication Error: ", run.Output);
        }

        [Fact]
        public void ALockedDeviceIsNotUnlockedOnAVersionTheServerDoesNotKnow()
        {
            var folder = _app.LoggedIn("unlock-test");
            // Locks the device from the settings screen, so the next run has to log in again.
            _app.Run(folder, "run SettingsCommand\nrun LockDeviceUserCommand\nanswer OK");
            var version = Mvx.IoCProvider.Resolve<IAppInfoService>().Version;
            DeviceRun run;
            _app.Store.Versions[version] = "NoSuchVersion";
            try
            {
                // Logging in to a locked device would reach the server, which here does not accept
                // the version.
                run = _app.Run(folder, "set Username jsmith\nset Password field123\nrun LoginCommand");
            }
            finally
            {
                _app.Store.Versions.Remove(version);
            }

            // After only looks at output from the login onward, so alerts from earlier in the run
            // do not count.
            Assert.Contains("[alert] ", run.After("> run LoginCommand"));
            // No ServerDevice row exists for "unlock-test", so the device was not registered
            // again.
            Assert.Equal(0, _app.Server(db => db.Table<ServerDevice>().Count(d => d.DeviceID == "unlock-test")));
        }

        [Fact]
        public void AJobsDatesComeBackAsTheyWentThroughTheMappingProfiles()
        {
            // An empty script starts the app, which leaves the AutoMapper profiles and the
            // services configured.
            _app.Run(_app.LoggedIn(), "");
            var created = new DateTime(2025, 1, 6, 8, 0, 0, DateTimeKind.Utc).ToLong();
            // Modified sits 1500 above CreatedDate, so the round trip also shows that values other
            // than the creation time come back unchanged.
            var job = new Models.Job { _id = 5, CreatedDate = created, DueDate = null, Modified = created + 1500 };

            var sent = AutoMapper.Mapper.Map<Droid.SynchronisationWS.Job>(job);
            var back = AutoMapper.Mapper.Map<Models.Job>(sent);

            // The wire DateTime carries the same clock time as the UTC instant. DateTime equality
            // compares ticks only, so Kind does not matter here.
            Assert.Equal(new DateTime(2025, 1, 6, 8, 0, 0), sent.CreatedDate);
            Assert.Null(sent.DueDate);
            // Mapping back gives the same long values and keeps the null due date null.
            Assert.Equal((5, created, (long?)null, created + 1500), (back._id, back.CreatedDate, back.DueDate, back.Modified));
        }

        // ---- Jobs: the list's filters and counts (the seed's one job: jsmith's, Routine, open, Medium, due in January 2025) ----

        public static TheoryData<string, JobAndCapitalWorkFilter, int> JobFilters => new TheoryData<string, JobAndCapitalWorkFilter, int>
        {
            { "all job types", SeedJob(new JobAndCapitalWorkFilter { ShowAllJobTypes = true }), 1 },
            { "no job type chosen", SeedJob(new JobAndCapitalWorkFilter()), 0 },
            { "open Routine jobs", SeedJob(new JobAndCapitalWorkFilter { JobTypeFilters = new List<JobTypeSubFilter> { new JobTypeSubFilter { ActivityType = DatabaseValue.ActivityType.Routine, JobTypeIDs = new List<int> { 1 }, ShowOpen = true } } }), 1 },
            { "completed Routine jobs", SeedJob(new JobAndCapitalWorkFilter { JobTypeFilters = new List<JobTypeSubFilter> { new JobTypeSubFilter { ActivityType = DatabaseValue.ActivityType.Routine, JobTypeIDs = new List<int> { 1 }, ShowCompleted = true } } }), 0 },
            { "assigned to mlee", SeedJob(new JobAndCapitalWorkFilter { ShowAllJobTypes = true, JobAssignedToUserId = 2 }), 0 },
            { "urgent only", SeedJob(new JobAndCapitalWorkFilter { ShowAllJobTypes = true, PriorityUrgent = true }), 0 },
            { "overdue", SeedJob(new JobAndCapitalWorkFilter { ShowAllJobTypes = true, Overdue = true }), 1 },
            { "by activity and intervention code", SeedJob(new JobAndCapitalWorkFilter { ShowAllJobTypes = true, InterventionCode = "PAV01.PAV01-1" }), 1 },
            { "near forward chainage 290 to 320, any asset", SeedJob(new JobAndCapitalWorkFilter { ShowAllJobTypes = true, ForwardChainageRange = new ChainageRange { MinChainage = 290, MaxChainage = 320 }, ChainageRadius = 0 }), 1 },
        };

        /// <summary>The filter applied to the seed's job alone, without capital works.</summary>
        static JobAndCapitalWorkFilter SeedJob(JobAndCapitalWorkFilter filter)
        {
            // Restricting to job 1 and turning off every capital-work status keeps each count at 0
            // or 1, whatever else is in the seed.
            filter.JobId = 1;
            filter.ShowCapitalWorksOpen = filter.ShowCapitalWorksInProgress = filter.ShowCapitalWorksCompleted = false;
            return filter;
        }

        [Theory]
        [MemberData(nameof(JobFilters))]
        public void TheJobListAndItsCountKeepToTheFilter(string filterName, JobAndCapitalWorkFilter filter, int count)
        {
            _app.Run(_app.LoggedIn(), "");
            var jobs = Mvx.IoCProvider.Resolve<IJobForListService>();

            // The same filter goes to GetListData and GetCount, so the list and the count must not
            // disagree.
            var list = jobs.GetListData(filter, JobForListSortOrder.CreatedDate).Result;

            // The filter's label is the message, so a failure names the row that broke.
            Assert.True(count == list.Count, filterName);
            Assert.Equal(count, jobs.GetCount(filter).Result);
        }

        [Fact]
        public void AJobWhoseAssigneeIsNoLongerActiveIsStillListed()
        {
            var folder = _app.LoggedIn();
            // Marks user 2 with Status 1 and gives the job to that user before the app starts.
            AppHarness.Change(folder, "update SystemUser set Status = 1 where _id = 2", "update Job set AssignedUserID = 2 where _id = 1");
            _app.Run(folder, "");
            var jobs = Mvx.IoCProvider.Resolve<IJobForListService>();

            // The job is still found by id and is still counted, although its assignee's row has
            // changed.
            Assert.NotNull(jobs.GetJob(1, null).Result);
            Assert.Equal(1, jobs.GetCount(SeedJob(new JobAndCapitalWorkFilter { ShowAllJobTypes = true })).Result);
        }

        [Fact]
        public void AJobAtAPointIsFoundFromAForwardMinimumChainageAlone()
        {
            var folder = _app.LoggedIn();
            // With ChainageTo null, the job is at a single point given by its start chainage.
            AppHarness.Change(folder, "update Job set ChainageTo = null where _id = 1");
            _app.Run(folder, "");

            // A filter with only MinChainage 300 and no maximum still finds that point.
            Assert.Equal(1, Mvx.IoCProvider.Resolve<IJobForListService>().GetCount(SeedJob(new JobAndCapitalWorkFilter { ShowAllJobTypes = true, ForwardChainageRange = new ChainageRange { MinChainage = 300 }, ChainageRadius = 0 })).Result);
        }

        [Fact]
        public void AJobIsScheduledByItsCurrentPlannerEntry()
        {
            var folder = _app.LoggedIn();
            // Two planner rows for job 1, one long past (row 970) and one far in the future (row
            // 971).
            AppHarness.Change(folder, $"insert into Planner (_id, Status, SourceTableName, SourceTableID, FromDatetime, ToDatetime) values (970, 0, 'Job', 1, {new DateTime(2020, 3, 2).ToLong()}, {new DateTime(2020, 3, 3).ToLong()}), (971, 0, 'Job', 1, {new DateTime(2099, 3, 2).ToLong()}, {new DateTime(2099, 3, 3).ToLong()})");
            _app.Run(folder, "");

            // The job counts for a planned start from 2099 onward, so the future entry, not the
            // past one, is what gets weighed.
            Assert.Equal(1, Mvx.IoCProvider.Resolve<IJobForListService>().GetCount(SeedJob(new JobAndCapitalWorkFilter { ShowAllJobTypes = true, CurrentPlannedStartFrom = new DateTime(2099, 1, 1).ToLong() })).Result);
        }

        [Fact]
        public void AJobDueOnTheLastDayOfTheMonthIsDueThisMonth()
        {
            var folder = _app.LoggedIn();
            // Moves the due date to noon on the last day of the current month. On day 6 of a
            // 31-day month, for example, it adds 25 days and then 12 hours.
            AppHarness.Change(folder, $"update Job set DueDate = {DateTime.Today.AddDays(DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month) - DateTime.Today.Day).AddHours(12).ToLong()} where _id = 1");
            _app.Run(folder, "");
            var settings = Mvx.IoCProvider.Resolve<Settings.ISettingsService>();
            // The settings choose the due date and "this month", and LoadFromSettings turns them
            // into the filter's date range.
            settings.JobDateField = Settings.JobDateField.Due;
            settings.JobDateDuration = Settings.DateDuration.ThisMonth;
            var filter = new JobAndCapitalWorkFilter { ShowAllJobTypes = true };
            filter.LoadFromSettings(settings, new List<JobTypeSubFilter>());

            // Noon on the last day must still fall inside the month's range.
            Assert.Equal(1, Mvx.IoCProvider.Resolve<IJobForListService>().GetCount(SeedJob(filter)).Result);
        }

        [Fact]
        public void TheJobListSortsAndFiltersByProximityUnderACommaDecimalCulture()
        {
            var folder = _app.LoggedIn();
            // Gives the job coordinates a short distance from the filter's current position below.
            AppHarness.Change(folder, "update Job set GPSLat = -37.81, GPSLong = 144.96 where _id = 1");
            _app.Run(folder, "");
            var jobs = Mvx.IoCProvider.Resolve<IJobForListService>();
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE, numbers format with a comma as the decimal mark, so any coordinates
            // turned into text by the current culture would show it.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The proximity sort must still return the job, and DistanceFromMe 1000 must still
                // count it.
                Assert.Single(jobs.GetListData(SeedJob(new JobAndCapitalWorkFilter { ShowAllJobTypes = true, CurrentLatitude = -37.805, CurrentLongitude = 144.955 }), JobForListSortOrder.Proximity).Result);
                Assert.Equal(1, jobs.GetCount(SeedJob(new JobAndCapitalWorkFilter { ShowAllJobTypes = true, CurrentLatitude = -37.805, CurrentLongitude = 144.955, DistanceFromMe = 1000 })).Result);
            }
            finally
            {
                // Restored in finally, so other tests run under the original culture.
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>Task 1 sits in two container inspections, each with its own place for it.</summary>
        [Fact]
        public void ATaskInAContainerTakesThatContainersSortOrder()
        {
            var folder = _app.LoggedIn();
            // Task 1 sits in inspection 961 with sort order 5 and in inspection 963 with sort
            // order 7.
            AppHarness.Change(folder, "insert into CustomModuleLink (_id, InspectionID, SourceTableName, SourceTableID, SortOrder, Status) values (960, 961, 'CapitalWorkTask', 1, 5, 0), (962, 963, 'CapitalWorkTask', 1, 7, 0)");
            _app.Run(folder, "");
            var tasks = Mvx.IoCProvider.Resolve<NormeTix.Data.DataServices.CapitalWorkTasks.ICapitalWorkTaskService>();

            // Each lookup passes the container's inspection id and gets back that container's
            // order, not whichever link comes first.
            Assert.Equal(7, tasks.GetCapitalWorkTask(1, 963).Result.ContainerSortOrder);
            Assert.Equal(5, tasks.GetCapitalWorkTask(1, 961).Result.ContainerSortOrder);
        }

        /// <summary>As the job screen weighs an asset's chainage against what the contract and council allow.</summary>
        [Theory]
        [InlineData(0, 300, true, 100, 300, false)]
        [InlineData(0, 1000, true, 100, 500, true)]
        [InlineData(600, 1000, true, null, null, false)]
        [InlineData(0, 1000, false, null, null, false)]
        public void AnAssetsChainageIsCutToTheAllowedRanges(int allowedFrom, int allowedTo, bool sameCarriageway, int? from, int? to, bool allContained)
        {
            // The asset covers forward chainage 100 to 500 and has no reverse range.
            var asset = new List<ChainageRange> { ChainageRange.CreateFromChainage(DatabaseValue.Carriageway.Forward, 100, 500, null, null) };
            // In the four rows: 0 to 300 trims the asset to 100 to 300 and leaves part of it out.
            // 0 to 1000 keeps 100 to 500 whole. 600 to 1000 misses the asset. A reverse range
            // never meets a forward one.
            var allowed = new List<ChainageRange> { new ChainageRange { Carriageway = sameCarriageway ? DatabaseValue.Carriageway.Forward : DatabaseValue.Carriageway.Reverse, MinChainage = allowedFrom, MaxChainage = allowedTo } };

            var overlapping = asset.GetIntersectingChainageRanges(allowed);

            // An empty expectation when from is null means that no range overlaps at all.
            Assert.Equal(from == null ? new (int?, int?)[0] : new[] { (from, to) }, overlapping.Select(range => (range.MinChainage, range.MaxChainage)));
            Assert.Equal(allContained, overlapping.AllContained(asset));
        }

        [Theory]
        [InlineData(DatabaseValue.Carriageway.Forward, 100, 200)]
        [InlineData(DatabaseValue.Carriageway.Reverse, 150, 250)]
        [InlineData(null, 100, 250)]
        public void AChainageRangeTakesItsCarriagewaysEnds(DatabaseValue.Carriageway? carriageway, int min, int max)
        {
            // The forward ends 100 and 200 and the reverse ends 250 and 150 give 100 to 200 for
            // Forward and 150 to 250 for Reverse, the reverse ends being put in order. With no
            // carriageway the range spans both, from 100 to 250.
            var range = ChainageRange.CreateFromChainage(carriageway, 100, 200, 250, 150);

            Assert.Equal((min, max), (range.MinChainage, range.MaxChainage));
        }

        [Theory]
        [InlineData(101, 1)]
        [InlineData(102, 2)]
        public void TouchingChainageRangesMerge(int secondFrom, int count)
        {
            // The ranges are listed out of order, so the merge must not rely on its input being
            // sorted.
            var ranges = new List<ChainageRange>
            {
                new ChainageRange { MinChainage = secondFrom, MaxChainage = 300 },
                new ChainageRange { MinChainage = 0, MaxChainage = 100 },
            };

            // 0 to 100 and 101 to 300 leave no whole chainage between them and merge into one. A
            // start of 102 leaves 101 uncovered, so two ranges remain.
            Assert.Equal(count, ChainageRange.MergeChainageRanges(ranges).Count);
        }

        // ---- Inspections: the list's filters and counts (a route of two inspections, a completed and a scheduled one) ----

        public static TheoryData<string, InspectionFilter, bool, int> InspectionFilters => new TheoryData<string, InspectionFilter, bool, int>
        {
            { "all, a route counted once", new InspectionFilter { AllAssetTypes = true }, false, 3 },
            { "all, a route's inspections each", new InspectionFilter { AllAssetTypes = true }, true, 4 },
            { "no asset type chosen", new InspectionFilter(), false, 0 },
            { "completed", new InspectionFilter { AllAssetTypes = true, InspectionStatuses = new List<int> { (int)DatabaseValue.InspectionStatus.Completed } }, false, 1 },
            { "found by name", new InspectionFilter { AllAssetTypes = true, InspectionIDOrName = "culvert" }, false, 1 },
        };

        [Theory]
        [MemberData(nameof(InspectionFilters))]
        public void TheInspectionListAndItsCountKeepToTheFilter(string filterName, InspectionFilter filter, bool eachRouteInspection, int count)
        {
            var folder = _app.LoggedIn();
            using (var db = new SQLiteConnection(Path.Combine(folder, "files", "NormeTix.db3")))
            {
                // Route 950 holds group 951 with inspections 952 and 953. Groups 954 and 956 hold
                // the single inspections 955 and 957.
                db.Execute("insert into InspectionRoute (_id, Name, ContractID, Status) values (950, 'North loop', 1, 0)");
                db.Execute("insert into InspectionGroup (_id, InspectionTypeID, ContractID, InspectionRouteID, Status) values (951, 1, 1, 950, 0), (954, 1, 1, null, 0), (956, 1, 1, null, 0)");
                db.Execute("insert into Inspection (_id, InspectionGroupID, InspectionTypeID, ContractID, AssetID, Status, Name) values (952, 951, 1, 1, 1, 0, 'Loop part 1'), (953, 951, 1, 1, 1, 0, 'Loop part 2'), (955, 954, 1, 1, 1, 0, 'Culvert check'), (957, 956, 1, 1, 1, 0, 'Kerb check')");
                // The Completed status is passed as a parameter for the "?" and marks only
                // inspection 955 as completed.
                db.Execute("insert into InspectionStatus (_id, InspectionID, InspectionStatus, StatusDate, Status) values (958, 955, ?, 1, 0)", (int)DatabaseValue.InspectionStatus.Completed);
            }
            _app.Run(folder, "");
            var inspections = Mvx.IoCProvider.Resolve<IInspectionForListService>();

            var list = inspections.GetListData(filter, InspectionForListSortOrder.ModifiedDate).Result;

            // The list is only compared when the route is counted once, because that is the count
            // the list itself shows.
            Assert.Equal(count, inspections.GetCount(filter, eachRouteInspection).Result);
            if (!eachRouteInspection)
                Assert.True(count == list.Count, filterName);
        }

        // ---- Timesheets: items and list pages found by a filter (the seed's one entry: jsmith's Labour item on job 1) ----

        [Fact]
        public void TimesheetItemsAreFoundWithoutADateUserOrSource()
        {
            _app.Run(_app.LoggedIn(), "");
            var items = Mvx.IoCProvider.Resolve<ITimesheetItemService>();

            // None of these filters sets a date, a user or a source table, and each still finds
            // the seed's item 1.
            Assert.Equal(new[] { 1 }, items.GetList(new TimesheetItemFilter { TimesheetTypeIds = new List<int> { 1 } }).Result.Select(item => item._id));
            Assert.Equal(1, items.GetMostRecent(new TimesheetItemFilter()).Result?._id);
            // The seed's one item is not a quantity item, so the quantity sum is exactly zero.
            Assert.Equal(0m, items.GetQuantitySum(new TimesheetItemFilter { TimesheetTypeType = DatabaseValue.TimesheetTypeType.Quantity }).Result);
            Assert.Equal(new[] { 1 }, items.GetList(new TimesheetItemFilter { ContractIds = new List<int> { 1 } }).Result.Select(item => item._id));
            // No planned-resource sums exist, so the result is empty rather than null.
            Assert.Empty(items.GetTimesheetItemSums(new TimesheetItemFilter { PlannedResource = true }).Result);
        }

        [Theory]
        [InlineData(DatabaseValue.TimesheetTypeType.HoursMinutes, null, 1)]
        [InlineData(null, 4, 0)]
        public void TheTimesheetListKeepsToItsItemsTypeAndAssetType(DatabaseValue.TimesheetTypeType? type, int? assetTypeId, int count)
        {
            _app.Run(_app.LoggedIn(), "");
            // A null asset type leaves ContainsAssetTypeIds null, so only the timesheet type
            // narrows the search.
            var filter = new TimesheetFilter { ContainsTimesheetType = type, ContainsAssetTypeIds = assetTypeId == null ? null : new List<int> { assetTypeId.Value } };

            // HoursMinutes finds the seed's timesheet. Asset type 4 finds none.
            Assert.Equal(count, Mvx.IoCProvider.Resolve<ITimesheetListService>().GetTimesheets(filter, 0, 20).Result.Count);
        }

        // ---- Assets: assets with their contract roads (the seed's Main Street on contract 1's road section 1) ----

        [Fact]
        public void AssetsListedByCouncilKeepContractRoadsThatAreNotCurrentWhenAllowed()
        {
            var folder = _app.LoggedIn();
            // Sets the contract road's Status to 1 before the app starts.
            AppHarness.Change(folder, "update ContractRoad set Status = 1 where _id = 1");
            _app.Run(folder, "");

            // The final true lets the search keep a contract road that is not current, so asset 1
            // still shows road 1.
            var list = Mvx.IoCProvider.Resolve<IAssetWithContractRoadService>().GetAssetWithContractRoads(new AssetWithContractRoadFilter { CouncilIds = new[] { 1 } }, true).Result;

            Assert.Equal(1, list.Single(asset => asset.AssetID == 1).ContractRoadID);
        }

        [Fact]
        public void TheDetailsOfAnAssetThatIsNotThereAreNotFound()
        {
            _app.Run(_app.LoggedIn(), "");

            // Asset 999 is not in the seed, so the details come back null instead of throwing.
            Assert.Null(Mvx.IoCProvider.Resolve<NormeTix.Data.DataServices.Assets.IAssetService>().GetAssetDetails(999, 1, new List<int> { 1 }).Result);
        }

        // ---- Photos and documents: where a picked photo was taken, and what opening a document does with its state ----

        [Theory]
        [InlineData('S', 'E', -37.81, 144.96)]
        [InlineData('N', 'W', 37.81, -144.96)]
        public void APickedPhotoIsPlacedWhereItsExifSaysItWasTaken(char latitudeRef, char longitudeRef, double latitude, double longitude)
        {
            var folder = _app.LoggedIn();
            var picked = PhotoDocumentTests.Jpeg(folder);
            // 37° 48′ 36″ is 37 + 48/60 + 36/3600 = 37.81, and 144° 57′ 36″ is 144.96. An 'S' or
            // 'W' reference makes the value negative.
            File.WriteAllBytes(picked, WithGps(File.ReadAllBytes(picked), latitudeRef, new[] { 37, 48, 36 }, longitudeRef, new[] { 144, 57, 36 }));

            // Picks the photo from the gallery at the "Before" stage for the first job.
            _app.Run(folder, "set SelectedTabIndex 1\nrun JobEditIndexCommand 0\nrun AddPhotoCommand\nanswer Gallery\nanswer Before\nanswer " + picked + "\nanswer");

            using (var db = new SQLiteConnection(Path.Combine(folder, "files", "NormeTix.db3")))
            {
                // Location is read as WKB. The point's X is longitude and its Y is latitude, and
                // both are rounded to 6 places before comparing.
                var place = (NetTopologySuite.Geometries.Point)new NetTopologySuite.IO.WKBReader().Read(db.ExecuteScalar<byte[]>("select Location from Photo"));
                Assert.Equal((longitude, latitude), (Math.Round(place.X, 6), Math.Round(place.Y, 6)));
            }
        }

        /// <summary>The JPEG with an EXIF block whose GPS directory gives degrees, minutes and seconds.</summary>
        static byte[] WithGps(byte[] jpeg, char latitudeRef, int[] latitude, char longitudeRef, int[] longitude)
        {
            // Writes a little-endian TIFF structure in which every offset counts from the start of
            // the TIFF header.
            var tiff = new MemoryStream();
            var write = new BinaryWriter(tiff);
            // Each IFD entry is 12 bytes: a 2-byte tag, a 2-byte type, a 4-byte count and a 4-byte
            // value or offset.
            void Entry(short tag, short type, int count, int value)
            {
                write.Write(tag);
                write.Write(type);
                write.Write(count);
                write.Write(value);
            }
            // The little-endian TIFF header, followed by 8, the offset of the first IFD that comes
            // right after it.
            write.Write(0x002A4949);
            write.Write(8);
            write.Write((short)1);
            // IFD0 has a single entry, the GPS IFD pointer (tag 0x8825, type LONG). It points to
            // 26 = 8 header bytes + 2 count bytes + 12 entry bytes + 4 next-IFD bytes.
            Entry(unchecked((short)0x8825), 4, 1, 26);
            write.Write(0);
            write.Write((short)4);
            // The reference letter (ASCII, count 2) fits inside the 4-byte value: the letter
            // first, then a zero byte that ends the string.
            Entry(1, 2, 2, latitudeRef);
            // Latitude is 3 RATIONALs at 80 = 26 + 2 + 4 × 12 + 4, and longitude follows 24 bytes
            // later at 104.
            Entry(2, 5, 3, 80);
            Entry(3, 2, 2, longitudeRef);
            Entry(4, 5, 3, 104);
            write.Write(0);
            // Each part is written as a rational with a denominator of 1, so the three latitude
            // parts fill 80 to 103 and the longitude parts fill 104 to 127.
            foreach (var part in latitude.Concat(longitude))
            {
                write.Write(part);
                write.Write(1);
            }
            var exif = System.Text.Encoding.ASCII.GetBytes("Exif\0\0").Concat(tiff.ToArray()).ToArray();
            // A new SOI and an APP1 marker come first. The big-endian segment length counts its
            // own two bytes, hence + 2. Skip(2) drops the original JPEG's SOI so that it does not
            // appear twice.
            return new byte[] { 0xFF, 0xD8, 0xFF, 0xE1, (byte)((exif.Length + 2) >> 8), (byte)(exif.Length + 2) }.Concat(exif).Concat(jpeg.Skip(2)).ToArray();
        }



        /// <summary>
        /// The first two values seed LocalFileStatus and FileStatus. The third is the document's
        /// URL text, and the last is what the run must report after the open.
        /// </summary>
        [Theory]
        [InlineData(2, 2, null, "[alert] This document is currently uploading from your device, please wait until it's uploaded.")]
        [InlineData(null, 5, null, "[alert] There is a newer version of this document that has been edited by another user")]
        [InlineData(3, 3, "Plan: https://example.org/plan.pdf", "[browser] https://example.org/plan.pdf")]
        [InlineData(3, 3, "the shared drive", "[alert] Unable to open document from URL: the shared drive, as it appears invalid")]
        [InlineData(3, 3, null, "[alert] Failed to download the document: 'plan', please contact NormeTix support if this error persists.")]
        public void OpeningADocumentFollowsItsState(int? onDevice, int onServer, string url, string told)
        {
            var folder = _app.LoggedIn();
            using (var db = new SQLiteConnection(Path.Combine(folder, "files", "NormeTix.db3")))
            {
                // The two status values and the URL go in as parameters, so the null cases store
                // real NULLs.
                db.Execute("insert into Document (_id, Status, Modified, LastSync, UniqueID, Name, Type, FileExtension, FileStatus, LocalFileStatus, CompanyID, URL) values (900, 0, 1, 1, 'plan-900', 'plan', 1, '.txt', ?, ?, 1, ?)", onServer, onDevice, url);
                // Links document 900 to job 1, so it is the first document in the job's first
                // section that "0,0" opens.
                db.Execute("insert into JobDocument (_id, Status, Modified, LastSync, UniqueID, JobID, DocumentID) values (900, 0, 1, 1, 'job-plan-900', 1, 900)");
            }

            var run = _app.Run(folder, "set SelectedTabIndex 1\nrun JobEditIndexCommand 0\nrun OpenDocumentCommand 0,0");

            // The output from the open onward shows the outcome: an alert, a browser launch, or an
            // invalid-URL or download-failure message.
            Assert.Contains(told, run.After("> run OpenDocumentCommand 0,0"));
        }

        /// <summary>Opens the jobs list, which syncs; nothing must be downloaded.</summary>
        DeviceRun OpenJobsWithoutASync(string folder)
        {
            // Compares the latest LastSync in the Sync table before and after opening the list,
            // and an unchanged value means nothing was downloaded.
            var before = LastSync(folder);
            var run = _app.Run(folder, "set SelectedTabIndex 1");
            Assert.Equal(before, LastSync(folder));
            return run;
        }

        static long LastSync(string folder)
        {
            // Reads the device database directly, without going through the app.
            using (var db = new SQLiteConnection(Path.Combine(folder, "files", "NormeTix.db3")))
                return db.ExecuteScalar<long>("select max(LastSync) from Sync");
        }
    }
}
