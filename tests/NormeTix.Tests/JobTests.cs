/*
 * End-to-end tests of the job screens, each driving the app through a text script of commands run
 * by the shared harness. A test usually takes a logged-in device folder, adjusts its SQLite data
 * with SQL through AppHarness.Change, runs a script, then asserts on three things: the run's
 * printed output, the device database through the run, and the server database through the
 * harness. Script lines can set properties, run commands, fake a GPS fix, tap the map, answer
 * prompts or print a list. The output echoes each line after "> ", and the tests use After and
 * Split on that marker to check only the text that follows a given step. Several tests start a
 * second run on the same folder so that the sync at its start uploads what the first run saved.
 */
using System.Linq;
using System.Threading;
using NormeTix.Models;
using SyncServer;
using Xunit;

namespace NormeTix.Tests
{
    /// <summary>
    /// The Jobs tab and the job editor, driven as a user drives the device. New jobs
    /// go to Nina Newstart or are completed, so jsmith's open jobs stay the seed's job 1.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class JobTests
    {
        /// <summary>
        /// One harness instance is shared by every test in the collection, so each test works in
        /// its own folder from LoggedIn rather than in a new harness.
        /// </summary>
        readonly AppHarness _app;

        /// <summary>
        /// xUnit passes in the collection's shared AppHarness instance here.
        /// </summary>
        public JobTests(AppHarness app)
        {
            _app = app;
        }

        /// <summary>From Home: a new job on the stop sign that the GPS finds, for the Signage work, with its tasks.</summary>
        const string SignJob =
            "set SelectedTabIndex 1\n" +
            "run AddNewJobForAssetTypeCommand AssetTypes[1]\n" +
            "run RegionSelectedCommand Regions[0]\n" +
            "location -37.8101 144.9645\n" +
            "run UseCurrentLocationCommand\n" +
            "run ActivityCategorySelectedCommand ActivityCategories[1]\n" +
            "set EstimatedQuantity 2\n" +
            "run PrioritySelectedCommand Priorities[2]\n" +
            "set TaskGroups[0].Tasks[2].CustomNumberString 2.1\n";

        /// <summary>
        /// Selects the Jobs tab (index 1) and opens the first listed job in the editor; tests that
        /// append edits rely on job 1 still being at index 0 in that folder.
        /// </summary>
        const string OpenJob1 = "set SelectedTabIndex 1\nrun JobSelectedObjectCommand JobsList[0]\n";

        /// <summary>
        /// Takes the last row, in table order, among the device's jobs on the asset; after a test
        /// has just made a job on that asset, that row is the new job. Last throws if the asset has
        /// no job. Tests take its UniqueID to find the server row, because the server gives the job
        /// its own _id.
        /// </summary>
        static Job DeviceJob(DeviceRun run, int assetId)
        {
            using (var db = run.Db())
                return db.Table<Job>().Where(j => j.AssetID == assetId).ToList().Last();
        }

        /// <summary>Puts a copy of job 1, job 900, on the device, with the changes given.</summary>
        static void CopyJob1(string folder, string changes) =>
            AppHarness.Change(folder, "create temp table Copy as select * from Job where _id = 1", $"update Copy set _id = 900, UniqueID = 'job-900', {changes}", "insert into Job select * from Copy");

        [Fact]
        public void TheJobsTabListsTheUsersOpenJobs()
        {
            // Job 900 is due and was created after job 1; sorting by created date puts it first.
            // Its intervention is a copy of job 1's with no code.
            var folder = _app.LoggedIn();
            // Uses the same temp-table copy pattern as CopyJob1, and must run before it so that
            // InterventionID 900 exists when job 900 is inserted and listed.
            AppHarness.Change(folder, "create temp table I as select * from Intervention where _id = 1", "update I set _id = 900, Code = null", "insert into Intervention select * from I");
            // Dates are in milliseconds (a day is 86400000 elsewhere in this class), so + 1 makes
            // job 900 one millisecond newer and due later, just enough to decide the sort.
            CopyJob1(folder, "CreatedDate = CreatedDate + 1, DueDate = DueDate + 1, InterventionID = 900");
            // The jobs are listed twice, before and after choosing sort option 1, so that each
            // ordering can be checked on its own.
            var run = _app.Run(folder, "set SelectedTabIndex 1\nshow JobsList\nrun SortOptionsViewModel.OptionSelectedCommand SortOptionsViewModel.OptionsList[1]\nshow JobsList");

            Assert.Contains("== JobView (JobViewModel)", run.Output);
            // The text before the sort command holds only the first listing, where job 1 heads the
            // list.
            Assert.Contains("[0] Job - 1 - RD-0001 - Main Street", run.Output.Split("> run SortOptionsViewModel")[0]);
            // Once sorted by created date, the newer copy, job 900, moves to index 0.
            Assert.Contains("[0] Job - 900 - RD-0001 - Main Street", run.After("> show JobsList"));
        }

        [Fact]
        public void TheJobsMapShowsTheUsersJobsAndOpensATappedOne()
        {
            // A tap on job 1's line selects it (among the other tests' jobs there, if any); a tap on its info
            // window opens the job's menu.
            var run = _app.Run(_app.LoggedIn(), "set SelectedTabIndex 1\nrun ShowMapCommand\nlocation -37.8101 144.9645\nrun MapViewModel.DefaultMapToCurrentLocationCommand\nshow MapViewModel.Items[0].ItemViewModels\n"
                + "tap -37.81 144.963\nanswer Job - 1 - RD-0001 - Main Street\ntap -37.81 144.963\nanswer Open\nrun ToggleCommentHistoryCommand");

            // The script fixes a location, centres the map on it and prints the first map item's
            // jobs. It then taps near job 1 twice: the first tap is answered with job 1's line,
            // and the second is answered with Open.
            Assert.Contains("JobCountForMap = 1", run.Output);
            // Job 1 is the first job under the first map item.
            Assert.Contains("[0] Job - 1 - RD-0001 - Main Street", run.After("> show MapViewModel.Items[0].ItemViewModels"));
            // Answering Open must lead to the job editor.
            Assert.Contains("== EditJobView (EditJobViewModel)", run.After("> answer Open"));
        }

        /// <summary>
        /// Each case runs one filter command. The fourth case resets the filter, turns on the
        /// assigned-to filter and picks the entry at CompaniesAndUsers[2]. Only the medium-priority
        /// case keeps job 1 listed, so job 1 must fail the flagged, urgent and assigned-user
        /// filters.
        /// </summary>
        [Theory]
        [InlineData("FlaggedCommand", false)]
        [InlineData("PriorityMediumCommand", true)]
        [InlineData("PriorityUrgentCommand", false)]
        [InlineData("ResetCommand\nrun AssignedToUserIDCheckedCommand\nrun AssignedCompanyOrUserSelectedCommand CompaniesAndUsers[2]", false)]
        public void TheJobFilterNarrowsTheList(string filter, bool listed)
        {
            // Reopened, the filter shows what it filters by (jsmith's capital works stay his own).
            var run = _app.Run(_app.LoggedIn(), $"set SelectedTabIndex 1\nrun OpenJobFilterCommand\nrun {filter}\nrun CloseCommand\nshow JobsList\nrun OpenJobFilterCommand");

            Assert.Contains("== JobFilterView (JobFilterViewModel)", run.Output);
            // This is expected in every case, whichever filter was set.
            Assert.Contains("ShowPriorityFilter = True", run.Output);
            // The newlines on both sides make sure the show line was echoed as a whole line.
            Assert.Contains("\n> show JobsList\n", run.Output);
            // Only the listing printed between the show and the reopened filter is checked, so job
            // 1 in some other printout cannot satisfy or break the assertion.
            Assert.Equal(listed, run.After("> show JobsList").Split("> run OpenJobFilterCommand")[0].Contains("Job - 1 - RD-0001"));
            // The reopened filter should name the chosen user only in the case that picked
            // CompaniesAndUsers[2]. In every other case that selection must be absent.
            Assert.Equal(filter.Contains("CompaniesAndUsers[2]"), run.After("> run OpenJobFilterCommand").Contains("SelectedCompanyOrUser = Mary Lee"));
        }

        /// <summary>Job 900 is a completed copy of job 1. "All asset types" drops the sign chosen before it.</summary>
        [Theory]
        [InlineData("set JobIDString 1", "[0] Job - 1 - RD-0001")]
        [InlineData("set JobIDString 99", null)]
        [InlineData("run StatusCompletedToggleCommand", "[0] Job - 900 - RD-0001")]
        [InlineData("run PopulateAssetTypeFunction\nrun AssetTypeSelectedCommand AssetTypes[2]\nrun AssetSelectedCommand Assets[1]\nrun AssetTypeSelectedCommand AssetTypes[0]", "[0] Job - 1 - RD-0001")]
        public void TheJobSearchFindsAJobUntilCleared(string criteria, string found)
        {
            var folder = _app.LoggedIn();
            // Job 900 is completed, so the completed-status case can find it while job 1 stays in
            // the open list.
            CopyJob1(folder, "Completed = 1");
            // The script opens the search, applies the criteria, searches and lists, then clears
            // the search and lists again.
            var run = _app.Run(folder, $"set SelectedTabIndex 1\nrun OpenJobSearchCommand\n{criteria}\nrun SearchCommand\nshow JobsList\nrun ClearSearchCommand\nshow JobsList");

            Assert.Contains("SearchApplied = True", run.After("> run SearchCommand"));
            // This slice runs from SearchCommand up to the clear, so it holds only the filtered
            // listing.
            var searched = run.After("> run SearchCommand").Split("> run ClearSearchCommand")[0];
            // A null expectation means an empty result. JobIDString 99 matches no job, so no row
            // at index 0 may be printed.
            if (found == null)
                Assert.DoesNotContain("[0] Job", searched);
            else
                Assert.Contains(found, searched);
            // Clearing reports itself with a toast.
            Assert.Contains("[toast] Cleared Job Search Criteria", run.Output);
            // Clearing must bring back the unfiltered list, headed again by job 1.
            Assert.Contains("[0] Job - 1 - RD-0001", run.After("> show JobsList"));
        }

        /// <summary>
        /// With the "Before job" preference, a surveillance is done first; the parent picker lists the road; then another
        /// job is started.
        /// </summary>
        [Fact]
        public void ANewJobIsSavedWithItsTaggedAssetsAssignedAndUploaded()
        {
            var folder = _app.LoggedIn();
            // Setting row 60, for user 1 and company 1, turns on the surveillance prompt. The
            // replaced script answers Create at the prompt, completes the inspection, acknowledges
            // it with OK and closes it before the job form continues.
            AppHarness.Change(folder, "insert into Setting (_id, SystemUserID, CompanyID, Name, Value, Status) values (60, 1, 1, 'Prompt Surveillance On Job Save', '1', 0)");
            // Used again away from the sign, the location jumps to the sign's point.
            var run = _app.Run(folder, SignJob.Replace("AssetTypes[1]\n", "AssetTypes[1]\nanswer Create\nrun CompleteInspectionCommand\nanswer OK\nrun CloseCommand\nanswer No Thanks\n") +
                "location -37.8150 144.9645\nrun UseCurrentLocationCommand\nanswer OK\n" +
                "run PopulateParentAssetNoProximityFunction\nshow ParentAssets\n" +
                "set Comments Sign knocked over\n" +
                "run SaveCommand\n" +
                "run AssignedUserSelectedCommand CompaniesAndUsers[2]\n" +
                "run ConfirmSaveCommand\n" +
                "answer Create Another\nanswer No Thanks");

            // The first GPS fix in SignJob lands on the sign, so it becomes the selected asset.
            Assert.Contains("SelectedAsset = SG-0001 Stop sign, Main St / Mill Rd", run.Output);
            // The toast must follow the OK answer given to the second use of the location, the one
            // away from the sign.
            Assert.Contains("[toast] Your location details have been entered", run.After("> answer OK"));
            Assert.Contains("SelectedParentAsset = RD-0001 Main Street", run.Output);
            // PopulateParentAssetNoProximityFunction lists the road at index 0, as well as
            // selecting it.
            Assert.Contains("[0] RD-0001 Main Street", run.After("> show ParentAssets"));
            Assert.Contains("SelectedIntervention = SGN01-1 Replace sign", run.Output);
            // Asset 2 is the sign, so DeviceJob returns the job just made on it.
            var job = DeviceJob(run, 2);
            // Quantity 2 comes from EstimatedQuantity in SignJob. AssignedUserID 3 follows the
            // CompaniesAndUsers[2] pick made after SaveCommand and before ConfirmSaveCommand.
            Assert.Equal((1, 3, 3, 2m, 3), (job.ContractID, job.InterventionID, job.Priority, job.Quantity.Value, job.AssignedUserID));
            // The server row is matched by UniqueID, since its _id is the server's own.
            var uploaded = _app.Server(db => db.Table<Job>().Single(j => j.UniqueID == job.UniqueID));
            // The comment typed before saving arrives as the single JobComment of the uploaded
            // job.
            Assert.Equal("Sign knocked over", _app.Server(db => db.Table<JobComment>().Single(c => c.JobID == uploaded._id).Comment));
            // The job is linked to both the road (1) and the sign (2). Sorting the ids makes the
            // check independent of row order.
            Assert.Equal(new[] { 1, 2 }, _app.Server(db => db.Table<JobAsset>().Where(a => a.JobID == uploaded._id).ToList()).Select(a => a.AssetID).OrderBy(id => id));
            // JobTaskID 8 is the task at TaskGroups[0].Tasks[2], set to 2.1 in SignJob.
            Assert.Equal(2.1m, _app.Server(db => db.Table<JobAction>().Single(a => a.JobID == uploaded._id && a.JobTaskID == 8).CustomNumber));
            // The inspection of type 3, made at the prompt, points back to the new job by its
            // UniqueID.
            using (var db = run.Db())
                Assert.Equal(job.UniqueID, db.Table<Inspection>().Single(i => i.InspectionTypeID == 3).JobUniqueID);
            // Create Another must open a fresh job editor.
            Assert.Contains("== EditJobView (EditJobViewModel)", run.After("> answer Create Another"));
        }

        /// <summary>
        /// Each case leaves out one required value, or gives an invalid one such as 2.1.3, and
        /// expects the message shown for it. The priority case also clears the custom number and
        /// reselects category and intervention before saving.
        /// </summary>
        [Theory]
        [InlineData("set SelectedTabIndex 1\nrun AddNewJobForAssetTypeCommand AssetTypes[1]\nrun RegionSelectedCommand Regions[0]\n", "Please select an asset")]
        [InlineData(SignJob + "set EstimatedQuantity null\n", "Please enter a quantity")]
        [InlineData(SignJob + "set TaskGroups[0].Tasks[2].CustomNumberString null\n", "Please complete Sign height (m)")]
        [InlineData(SignJob + "set TaskGroups[0].Tasks[2].CustomNumberString 2.1.3\n", "Please enter a valid number for Sign height (m)")]
        [InlineData(SignJob + "set TaskGroups[0].Tasks[2].CustomNumberString null\nrun ActivityCategorySelectedCommand ActivityCategories[0]\nrun InterventionSelectedCommand Interventions[0]\n", "Please select a priority")]
        [InlineData(SignJob + "run InterventionSelectedCommand null\n", "Please select an intervention")]
        [InlineData(SignJob + "run ContractSelectedCommand null\n", "Please select a Contract")]
        public void AJobMissingWhatItNeedsIsNotSaved(string script, string message)
        {
            var run = _app.Run(_app.LoggedIn(), script + "run SaveCommand");

            // A validation failure must be reported through the form, not as an exception.
            Assert.DoesNotContain("[exception]", run.Output);
            var saving = run.After("> run SaveCommand");
            // The error is displayed, and the save stops before the confirm step.
            Assert.Contains("InvalidDisplayed = True", saving);
            Assert.DoesNotContain("ConfirmingSave = True", saving);
            // The last matching line is used because InvalidMessage can be printed more than once
            // during a run. Printed property lines are indented by two spaces.
            Assert.Equal($"  InvalidMessage = \"{message}\"", run.Output.Split('\n').Last(line => line.StartsWith("  InvalidMessage = ")));
            using (var db = run.Db())
                Assert.Equal(1, db.Table<Job>().Count());
        }

        [Fact]
        public void AnOpenedJobIsEditedAndTheChangeUploaded()
        {
            // River Road, put on job 1's contract, is linked, removed and linked again through the link-assets list.
            var folder = _app.LoggedIn();
            // The device database file is opened directly, and asset 3's ContractAsset row is
            // moved to contract 1.
            using (var db = new SQLite.SQLiteConnection(System.IO.Path.Combine(folder, "files", "NormeTix.db3")))
                db.Execute("update ContractAsset set ContractID = 1 where AssetID = 3");
            // Link opens the job's asset list, ticks the entry at index 0 and applies the
            // selection. It is used twice, before and after the removal.
            const string Link = "run ShowJobAssetsCommand\nrun AssetSelectedCommand 0\nrun ApplySelectionsCommand\n";
            // The quantity is changed to 3 first. The linked asset is then removed through the
            // Remove answer and linked again before saving.
            var run = _app.Run(folder, OpenJob1 + "set EstimatedQuantity 3\n" + Link + "run LinkedAssetSelectedCommand LinkedAssets[0]\nanswer Remove\n" + Link + "run SaveCommand\nrun ConfirmSaveCommand");

            // The editor opened on job 1 shows Mill Rd as its start point.
            Assert.Contains("SelectedStartPoint = Mill Rd", run.Output);
            Assert.Contains("[alert] Job Saved: Your job has been successfully saved.", run.Output);
            // Job 1 keeps _id 1 on the server, so it is looked up by id here rather than by
            // UniqueID.
            Assert.Equal(3m, _app.Server(db => db.Table<Job>().Single(j => j._id == 1).Quantity));
            // The relinked asset 3 reached the server.
            Assert.Contains(3, _app.Server(db => db.Table<JobAsset>().Where(a => a.JobID == 1).ToList()).Select(a => a.AssetID));
        }

        [Fact]
        public void AJobFilledToItsRoadTagsTheSignOnItWithItsChainages()
        {
            var folder = _app.LoggedIn();
            // AutoAddChildToJob on parent link 1 lets filling the job to its road also add child
            // assets on that road, such as the sign.
            AppHarness.Change(folder, "update AssetTypeParent set AutoAddChildToJob = 1 where _id = 1");
            // NoServer: only the device database is checked here, and no upload is asserted.
            var run = _app.Run(folder, OpenJob1 + "run FillJobToExtentsCommand\nrun SaveCommand\nrun ConfirmSaveCommand", AppHarness.NoServer);

            // The stop sign, a point at 450 on Main Street, lies inside the job's 0 to 1200: it is covered from 0 to 0 of its own length.
            using (var db = run.Db())
            {
                // Single fails if the sign was added twice or not at all.
                var sign = db.Table<JobAsset>().Single(a => a.JobID == 1 && a.AssetID == 2);
                Assert.Equal((0, 0), (sign.ChainageFrom, sign.ChainageTo));
            }
        }

        [Fact]
        public void AJobIsCompletedWithItsTaskValues()
        {
            var folder = _app.LoggedIn();
            // A signature task on the sign work, on this device only.
            using (var db = new DeviceRun(folder, "").Db())
                db.Insert(new JobTaskLog { _id = 10, JobTaskID = 10, ContractID = 1, InterventionID = 3, SortOrder = 5, Name = "Signed off", FieldType = 14, Display = true, ParentID = 6 });
            // The script fills task values and signs twice. Changed is set to True before each
            // SaveCommand. It then completes and confirms the job, and declines the follow-up
            // prompt.
            var run = _app.Run(folder, SignJob +
                "set TaskGroups[0].Tasks[0].CustomNumberString 1.5\n" +
                "set TaskGroups[0].Tasks[1].CustomBit True\n" +
                "run TaskGroups[0].Tasks[3].CreateSignatureCommand\nset Changed True\nrun SaveCommand\n" +
                // Signed again: the new signature replaces the first.
                "run TaskGroups[0].Tasks[3].CreateSignatureCommand\nset Changed True\nrun SaveCommand\n" +
                "run CompleteCommand\n" +
                "run ConfirmSaveCommand\n" +
                "answer No Thanks");

            Assert.Contains("ConfirmActivityDescription = \"You are about to complete this Routine maintenance Job\"", run.Output);
            var job = DeviceJob(run, 2);
            // Completed is 1 and the completer is user 1.
            Assert.Equal((1, 1), (job.Completed, job.CompletedUserID));
            var uploaded = _app.Server(db => db.Table<Job>().Single(j => j.UniqueID == job.UniqueID));
            Assert.Equal(1, uploaded.Completed);
            var actions = _app.Server(db => db.Table<JobAction>().Where(a => a.JobID == uploaded._id).ToList());
            // Tasks[0], set to 1.5, is JobTaskID 1, and the checkbox at Tasks[1] is JobTaskID 3.
            Assert.Equal(1.5m, actions.Single(a => a.JobTaskID == 1).CustomNumber);
            Assert.True(actions.Single(a => a.JobTaskID == 3).CustomBit);
            // The signature follows its task to the task's server id, on the device and on the server.
            using (var db = run.Db())
                Assert.Contains(db.Table<Photo>().Single(p => p.SourceTableName == "JobAction").SourceTableID, actions.Select(a => a._id));
            Assert.Contains(_app.Server(db => db.Table<Photo>().Where(p => p.SourceTableName == "JobAction").ToList()), p => actions.Any(a => a._id == p.SourceTableID));
            // The uploaded job's server history must include workflow item 3.
            Assert.Contains(_app.Server(db => db.Table<WorkflowItemHistory>().Where(h => h.SourceTableName == "Job" && h.SourceTableID == uploaded._id).ToList()), h => h.WorkflowItemID == 3);

            // The completed job is found by searching on completed status and reopened from its
            // menu. The last answer is a text reply to the reopen prompt.
            var reopened = _app.Run(folder, "set SelectedTabIndex 1\nrun OpenJobSearchCommand\nrun StatusCompletedToggleCommand\nrun SearchCommand\nrun JobsList[0].JobMenuCommand\nanswer Reopen\nanswer Sign put back up");
            // On the device the job is no longer completed.
            Assert.Equal(0, DeviceJob(reopened, 2).Completed);
            // Reopening moves the job back from Done to Open, on the device and, after its sync, on the server.
            using (var db = reopened.Db())
                Assert.Equal(1, db.Table<WorkflowItemHistory>().Where(h => h.SourceTableName == "Job" && h.SourceTableUniqueID == job.UniqueID).OrderBy(h => h.StatusDate).ToList().Last().WorkflowItemID);
            // A further run on the folder lets the reopen sync before the server is read.
            _app.Run(folder, "set SelectedTabIndex 1");
            // The same latest-by-StatusDate rule, applied to the server's history.
            Assert.Equal(1, _app.Server(db => db.Table<WorkflowItemHistory>().Where(h => h.SourceTableName == "Job" && h.SourceTableID == uploaded._id).OrderBy(h => h.StatusDate).ToList().Last().WorkflowItemID));
        }

        /// <summary>
        /// Without a GPS fix, using the location says so.
        /// Then a fix on River Road (chainage 1110 forward), turned to its reverse carriageway and
        /// ended at the reverse chainage closest to a later fix (1601), keeps the job at reverse chainage 1390.
        /// </summary>
        [Fact]
        public void UsingTheLocationWithoutAGpsFixSaysSo()
        {
            // The first UseCurrentLocationCommand runs before any location line, so there is no
            // fix yet. The later steps switch to Carriageways[1], set ChainageTo 1600 and move the
            // fix before asking for the closest end chainage.
            var run = _app.Run(_app.LoggedIn(), "set SelectedTabIndex 1\nrun AddNewJobForAssetTypeCommand AssetTypes[0]\nrun RegionSelectedCommand Regions[1]\nrun UseCurrentLocationCommand\n" +
                "location -37.8400 144.9600\nrun UseCurrentLocationCommand\nrun CarriagewaySelectedCommand Carriageways[1]\nset ChainageTo 1600\nlocation -37.8381 144.9600\nrun DetermineClosestChainageToOnSelectedAssetCommand");

            // Without a fix, the location command raises an alert instead of filling the form.
            Assert.Contains("[alert] Location Unknown: We can't currently determine your location", run.Output);
            // Only the output before the first location line is checked, so River Road must not be
            // selected yet at that point.
            Assert.DoesNotContain("SelectedAsset = RD-0002", run.Output.Split("> location")[0]);
            // The GPS latitude stays at the first fix, -37.840, and not at -37.8381, the fix used
            // only to pick the end chainage.
            Assert.Contains("JobGpsLat = -37.840", run.After("> run DetermineClosestChainageToOnSelectedAssetCommand"));
        }

        /// <summary>The sign, with no direction, is outside Main Street's forward chainage, but is listed once no parent is chosen.</summary>
        [Fact]
        public void ANewJobsAssetListFollowsItsParent()
        {
            var folder = _app.LoggedIn();
            // Clearing the sign's direction is what keeps it off Main Street's forward chainage
            // while the road is the chosen parent.
            AppHarness.Change(folder, "update Asset set Direction = null where _id = 2");
            var run = _app.Run(folder, "set SelectedTabIndex 1\nrun AddNewJobForAssetTypeCommand AssetTypes[1]\nrun RegionSelectedCommand Regions[0]\nrun PopulateParentAssetNoProximityFunction\n" +
                "run ParentAssetSelectedCommand ParentAssets[0]\nrun PopulateAssetFunction\nrun ParentAssetSelectedCommand null\nrun PopulateAssetFunction\nshow Assets");

            // Choosing ParentAssets[0] selects Main Street before the parent is cleared again.
            Assert.Contains("SelectedParentAsset = RD-0001 Main Street", run.Output);
            // With the parent cleared to null, PopulateAssetFunction lists the sign at index 0.
            Assert.Contains("[0] SG-0001 Stop sign", run.After("> show Assets"));
        }

        [Fact]
        public void AJobsCommentIsKeptInItsHistory()
        {
            var folder = _app.LoggedIn();
            // The first run saves a comment, reopens job 1 and saves quantity 3, which gives the
            // history screens entries to show.
            _app.Run(folder, OpenJob1 + "set Comments Bigger than reported\nrun SaveCommand\nrun ConfirmSaveCommand\nrun JobSelectedObjectCommand JobsList[0]\nset EstimatedQuantity 3\nrun SaveCommand\nrun ConfirmSaveCommand");
            // A second run on the folder lets those saves sync.
            _app.Run(folder, "set SelectedTabIndex 1");

            // Job 1's three saved actions, on this device, are tasks of one group.
            AppHarness.Change(folder, "insert into JobAction (_id, JobID, JobTaskID, Name, SortOrder, Status, JobDate, ActualModified, ModifiedUserID, Modified, LastSync) select 900 + JobTaskID, 1, JobTaskID, Name, SortOrder, 0, 0, 0, 1, 0, 0 from JobTaskLog where JobTaskID in (1, 2, 3)",
                // Without a response the job has no classification; its contract lists only interventions with priorities.
                "update Job set ResponseID = null where _id = 1", "insert into ContractSetting (_id, ContractID, Name, Value, Status, ModifiedUserID) values (60, 1, 'ShowInterventionsWithPrioritiesOnly', 'true', 0, 1)",
                // Two older logs of the job: the later one has no priority.
                "insert into JobLog (_id, JobID, Priority, Status, Modified, ModifiedUserID) values (900, 1, 2, 0, 1, 1), (901, 1, null, 0, 2, 1)");
            // Job 1 is opened again, its history panels are printed, and the activity categories
            // are listed under the changed settings.
            var run = _app.Run(folder, OpenJob1 + "run ToggleCommentHistoryCommand\nshow CommentHistory\nshow QuantityHistory\nshow PriorityHistory\nrun PopulateActivityCategoryFunction\nshow ActivityCategories");

            // TaskGroups counts groups, not tasks, so the three inserted actions make 1 item.
            Assert.Contains("TaskGroups = 1 items", run.Output);
            Assert.Contains("CommentHistoryHasItems = True", run.Output);
            Assert.Contains("Bigger than reported", run.After("> show CommentHistory"));
            // An earlier quantity is listed with its unit, alongside the later change to 3.
            Assert.Contains(" - 1.5 m2", run.After("> show QuantityHistory"));
            // The older log with a null priority appears as Unknown.
            Assert.Contains(" - Unknown", run.After("> show PriorityHistory"));
            // Signage is still offered at index 1.
            Assert.Contains("[1] SGN Signage", run.After("> show ActivityCategories"));
        }

        /// <summary>The flag is saved on the device; the next sync (here the Jobs tab's, at a later start) uploads it.</summary>
        [Fact]
        public void AJobIsFlaggedToAnotherUser()
        {
            var folder = _app.LoggedIn();
            // Flag 1 is toggled on the job's Flags page from the job menu and then saved.
            var run = _app.Run(folder, "set SelectedTabIndex 1\nrun JobsList[0].JobMenuCommand\nanswer Flags\nrun ToggleFlagCommand 1\nrun SaveCommand");
            using (var db = run.Db())
                Assert.Equal(2, db.Table<Flag>().Single(f => f.JobID == 1).SystemUserID);

            // This run's start triggers the sync that uploads the flag.
            _app.Run(folder, "set SelectedTabIndex 1");

            // The count text comes from the first run's output and includes its double space.
            Assert.Contains("FlaggedCount = \"1  people flagged\"", run.Output);
            Assert.Contains(_app.Server(db => db.Table<Flag>().Where(f => f.JobID == 1).ToList()), f => f.SystemUserID == 2);
        }

        /// <summary>Job 1, assigned on Thursday 9 January 2025, is due two working days later, on Monday.</summary>
        [Fact]
        public void AResponseInWorkingDaysSkipsTheWeekend()
        {
            var folder = _app.LoggedIn();
            // AssignedDate moves forward by three days in milliseconds (3 × 86400000). Response 1
            // is given ResponseValue 2 with ResponseUnit 6.
            AppHarness.Change(folder, "update Job set AssignedDate = AssignedDate + 3 * 86400000 where _id = 1", "update Response set ResponseValue = 2, ResponseUnit = 6 where _id = 1");
            var run = _app.Run(folder, OpenJob1 + "run PrioritySelectedCommand Priorities[1]");

            // The due date text is read from the output after the priority change.
            Assert.Contains("DueDateDescription = \"Due date 13/01/2025\"", run.After("> run PrioritySelectedCommand Priorities[1]"));
        }

        [Fact]
        public void AJobMovesToTheNextWorkflowStatus()
        {
            // This is a separate folder with movement 1's MovementType cleared.
            var untyped = _app.LoggedIn();
            AppHarness.Change(untyped, "update WorkflowItemMovement set MovementType = null where _id = 1");
            // Even untyped, the movement still offers In progress as the first next status.
            Assert.Contains("[0] WorkflowItemID=2, Code=\"PROG\", Name=\"In progress\"", _app.Run(untyped, OpenJob1 + "show ToWorkflowItems").Output);

            // This is a second folder where the movement is left as seeded. Tapping the first next
            // status and saving applies it.
            var run = _app.Run(_app.LoggedIn(), OpenJob1 + "show ToWorkflowItems\nrun ToWorkflowItems[0].TapCommand\nrun SaveAndCloseCommand");

            Assert.Contains("[0] WorkflowItemID=2, Code=\"PROG\", Name=\"In progress\"", run.Output);
            Assert.Contains("[alert] Job Saved", run.Output);
            // The server's history for job 1 now holds workflow item 2.
            Assert.Contains(_app.Server(db => db.Table<WorkflowItemHistory>().Where(h => h.SourceTableName == "Job" && h.SourceTableID == 1).ToList()), h => h.WorkflowItemID == 2);
        }

        /// <summary>
        /// The road's points have no reverse chainage on this device; the hazard's contract has no
        /// workflow for it, so No Action is allowed. Made offline with a linked job; the linked job is
        /// marked as gone up before its new parent, with the parent's device id, so the parent's
        /// upload moves it to the parent's id.
        /// </summary>
        [Fact]
        public void AHazardIsMadeSafeOnARoad()
        {
            var folder = _app.LoggedIn();
            // Clearing Reverse on every point leaves the road with no reverse chainage. The
            // InterventionChild row makes intervention 1 a child of intervention 2.
            AppHarness.Change(folder, "update Point set Reverse = null", "insert into InterventionChild (_id, Status, ParentInterventionID, ChildInterventionID) values (1, 0, 2, 1)");
            // The carriageway is switched to Carriageways[1] and back to Carriageways[0] before
            // the location is used again. The job is then made safe, assigned, and saved with a
            // linked job.
            var run = _app.Run(folder,
                "set SelectedTabIndex 1\n" +
                "run AddNewJobForAssetTypeCommand AssetTypes[0]\n" +
                "run RegionSelectedCommand Regions[0]\n" +
                "location -37.8101 144.9650\n" +
                "run UseCurrentLocationCommand\n" +
                "run CarriagewaySelectedCommand Carriageways[1]\n" +
                "run CarriagewaySelectedCommand Carriageways[0]\n" +
                "run UseCurrentLocationCommand\n" +
                "run ActivityCategorySelectedCommand ActivityCategories[0]\n" +
                "run InterventionSelectedCommand Interventions[1]\n" +
                "set EstimatedQuantity 1\n" +
                "run MadeSafeToggleCommand\n" +
                "run SaveCommand\n" +
                "run AssignedUserSelectedCommand CompaniesAndUsers[2]\n" +
                "run CreateLinkedJobToggleCommand\n" +
                "run ConfirmSaveCommand\n" +
                "answer No Thanks", AppHarness.NoServer);
            // Rows with a LinkedJobID get LastSync set to Modified, so they count as already
            // uploaded when the next run syncs.
            using (var db = run.Db())
                db.Execute("update Job set LastSync = Modified where LinkedJobID is not null");
            // This run does the upload, since the first run had NoServer.
            _app.Run(folder, "set SelectedTabIndex 1");

            Assert.DoesNotContain("[exception]", run.Output);
            // With no workflow for the hazard's contract, No Action is allowed.
            Assert.Contains("NoActionAllowed = True", run.Output);
            Assert.Contains("SelectedStartPoint = Mill Rd", run.Output);
            Assert.Contains("DisplayedJobType = Hazard", run.Output);
            var job = DeviceJob(run, 1);
            var uploaded = _app.Server(db => db.Table<Job>().Single(j => j.UniqueID == job.UniqueID));
            // Intervention 2 is the one picked as Interventions[1]. Point 2 is the point the fix
            // resolved to. MadeSafe is kept on the server.
            Assert.Equal((2, true, 2), (uploaded.InterventionID, uploaded.MadeSafe, uploaded.PointID));
            Assert.NotNull(uploaded.MadeSafeDate);
            using (var db = run.Db())
                Assert.Equal(uploaded._id, db.Table<Job>().Single(j => j.LinkedJobUniqueID == job.UniqueID).LinkedJobID);
        }

        [Fact]
        public void ANewJobIsMergedIntoASimilarJobNearby()
        {
            var run = _app.Run(_app.LoggedIn(),
                "set SelectedTabIndex 1\nrun AddNewJobForAssetTypeCommand AssetTypes[0]\nrun RegionSelectedCommand Regions[0]\nlocation -37.8101 144.9630\nrun UseCurrentLocationCommand\n" +
                "run ActivityCategorySelectedCommand ActivityCategories[0]\nrun InterventionSelectedCommand Interventions[2]\nrun InterventionSelectedCommand Interventions[0]\n" +
                "run ShowSimilarJobsCommand\nrun JobSelectedCommand 0\nrun MergeSelectedJobsCommand\nanswer OK");

            // Only the output between the two intervention picks is checked: while
            // Interventions[2] is chosen, the approval number can be edited.
            Assert.Contains("CanEditApprovalNumber = True", run.After("> run InterventionSelectedCommand Interventions[2]").Split("> run InterventionSelectedCommand Interventions[0]")[0]);
            // Showing similar jobs opens a job list view.
            Assert.Contains("== JobView (JobViewModel)", run.After("> run ShowSimilarJobsCommand"));
            var merged = run.After("> answer OK");
            // After OK is answered, the merge is reported as done and the due date is printed.
            Assert.Contains("SimilarJobsMerged = True", merged);
            Assert.Contains("DueDateDescription = \"Due date 20/01/2025\"", merged);
        }

        [Fact]
        public void TheJobsOnAJobsAssetAreListed()
        {
            // The job menu's View All Jobs on this Asset option opens a separate activity view.
            var run = _app.Run(_app.LoggedIn(), "set SelectedTabIndex 1\nrun JobsList[0].JobMenuCommand\nanswer View All Jobs on this Asset\nshow JobsList");

            Assert.Contains("== JobActivityView (JobActivityViewModel)", run.Output);
            // Job 1 itself is first among the jobs on its asset.
            Assert.Contains("[0] Job - 1 - RD-0001 - Main Street", run.After("> show JobsList"));
        }

        [Fact]
        public void AJobIsPreviewedFromTheJobList()
        {
            var run = _app.Run(_app.LoggedIn(), "set SelectedTabIndex 1\nrun JobsList[0].JobMenuCommand\nanswer Preview");

            // Everything after the Preview answer belongs to the quick view.
            var preview = run.After("> answer Preview");
            Assert.Contains("== JobQuickViewTabView (JobQuickViewTabViewModel)", preview);
            Assert.Contains("ActivityCodeAndName = \"PAV01-1 Pothole repair\"", preview);
            // The preview also includes a document list.
            Assert.Contains("== DocumentListView (DocumentListViewModel)", preview);
        }

        [Fact]
        public void AJobReportIsSentToAnEmailAddress()
        {
            // The last three answers pick the menu entry, the Standard report and the recipient
            // address.
            var run = _app.Run(_app.LoggedIn(), "set SelectedTabIndex 1\nrun JobsList[0].JobMenuCommand\nanswer Send this Job to...\nanswer Standard\nanswer office@riverbend.example");

            ServerRecord sent = null;
            // The server record may appear only after the run returns, so the server is polled up
            // to 100 times, sleeping 100 ms after each check. That waits about 10 seconds before
            // the NotNull check fails.
            for (var i = 0; i < 100 && sent == null; i++, Thread.Sleep(100))
                sent = _app.Server(db => db.Table<ServerRecord>().FirstOrDefault(r => r.Operation == "SendJobPDFToEmail"));
            Assert.NotNull(sent);
            // The request body carries the job id and the address exactly as entered.
            Assert.Contains("<jobID>1</jobID>", sent.Body);
            Assert.Contains("<emailAddress>office@riverbend.example</emailAddress>", sent.Body);
            // The address was asked for with the recipient prompt.
            Assert.Contains("? Recipient's Email", run.Output);
        }
    }
}
