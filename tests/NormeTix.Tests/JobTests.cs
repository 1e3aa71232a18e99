using System.Linq;
using NormeTix.Models;
using Xunit;

namespace NormeTix.Tests
{
    /// <summary>
    /// The Jobs tab and the job editor, driven as a user drives the device (jobs 20–38).
    /// </summary>
    [Collection(AppCollection.Name)]
    public class JobTests
    {
        readonly AppHarness _app;

        public JobTests(AppHarness app)
        {
            _app = app;
        }

        /// <summary>The Jobs tab, then a new job on the stop sign found by the GPS, for the Signage work.</summary>
        const string NewSignJob =
            "set SelectedTabIndex 1\n" +
            "run AddNewJobForAssetTypeCommand AssetTypes[1]\n" +
            "run RegionSelectedCommand Regions[0]\n" +
            "location -37.8101 144.9645\n" +
            "run UseCurrentLocationCommand\n" +
            "run ActivityCategorySelectedCommand ActivityCategories[1]\n" +
            "set EstimatedQuantity 2\n" +
            "run PrioritySelectedCommand Priorities[2]\n";

        [Fact]
        public void TheJobsTabListsTheUsersOpenJobs()
        {
            var run = _app.Run(_app.LoggedIn(), "set SelectedTabIndex 1\nshow JobsList");

            Assert.Contains("== JobView (JobViewModel)", run.Output);
            Assert.Contains("[0] Job - 1 - RD-0001 - Main Street", run.Output);
        }

        [Fact]
        public void ANewJobIsSavedOnTheDeviceAndUploaded()
        {
            var run = _app.Run(_app.LoggedIn(), NewSignJob +
                "set Comments Sign knocked over\n" +
                "run SaveCommand\n" +
                "run ConfirmSaveCommand\n" +
                "answer No Thanks");

            Assert.Contains("SelectedAsset = SG-0001 Stop sign, Main St / Mill Rd", run.Output);
            Assert.Contains("SelectedIntervention = SGN01-1 Replace sign", run.Output);
            Job job;
            using (var db = run.Db())
                job = db.Table<Job>().Single(j => j.AssetID == 2);
            Assert.Equal((1, 3, 3, 2m, 1), (job.ContractID, job.InterventionID, job.Priority, job.Quantity.Value, job.AssignedUserID));
            var uploaded = _app.Server(db => db.Table<Job>().SingleOrDefault(j => j.UniqueID == job.UniqueID));
            Assert.NotNull(uploaded);
            Assert.Equal("Sign knocked over", _app.Server(db => db.Table<JobComment>().Single(c => c.JobID == uploaded._id).Comment));
        }

        [Fact]
        public void AnOpenedJobIsEditedAndTheChangeUploaded()
        {
            var run = _app.Run(_app.LoggedIn(),
                "set SelectedTabIndex 1\n" +
                "run JobSelectedObjectCommand JobsList[0]\n" +
                "run PrioritySelectedCommand Priorities[3]\n" +
                "set Comments Bigger than reported\n" +
                "run SaveCommand\n" +
                "run ConfirmSaveCommand");

            Assert.Contains("== EditJobView (EditJobViewModel)", run.Output);
            Assert.Contains("[alert] Job Saved: Your job has been successfully saved.", run.Output);
            var job = _app.Server(db => db.Table<Job>().Single(j => j._id == 1));
            Assert.Equal(4, job.Priority);
            Assert.Contains(_app.Server(db => db.Table<JobComment>().Where(c => c.JobID == 1).ToList()), c => c.Comment == "Bigger than reported");
        }
    }
}
