/*
 * Builds a suffix naming a job's linked parent job and a code for it. The code comes from the
 * parent's intervention, activity, asset type, road classification and matching active responses.
 * Each lookup depends on the one before, and a missing link leaves the result empty.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
	public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
	{
        public async Task<string> GetJobTypeDescription()
		{
			string jobType = string.Empty;
			if (Job.LinkedJobID is int linkedId)
			{

				var parentJob = await _jobRepository.FindAsync(linkedId);
				string parentDescription = "parent job";
				// Ids of zero or below keep the generic label; for example, linkedId 42 gives "job
				// 42".
				if (linkedId > 0) {
					parentDescription = $"job {linkedId}";
				}
													 
				if (parentJob?.InterventionID != null)
				{
					var parentIntervention = await _interventionService.Repository.FindAsync(parentJob.InterventionID);

					if (parentIntervention?.ActivityID != null)
					{
						var parentActivity = await _activityService.Repository.FindAsync(parentIntervention.ActivityID);
					    var activityCode = parentActivity?.Code + " " + parentIntervention?.Code;
						// Avoids repeating the prefix: activity "RD" with intervention "RD12"
						// gives "RD12" rather than "RD RD12".
						if (parentIntervention?.Code!=null && parentActivity?.Code!=null && parentIntervention.Code.StartsWith(parentActivity.Code)){ 
						activityCode= parentIntervention.Code;
						}
					
						var parentAsset = await _assetService.Repository.FindAsync(parentJob.AssetID);
						var parentAssetType = await _assetTypeService.Repository.FindAsync(parentAsset?.AssetTypeID);
						if (parentAssetType != null)
						{
							var parentRoadClass = await _classificationService.Repository.WhereAsync(c => c.Status == (int)DatabaseValue.Status.Active
																									  && c.RoadClass == (int?)parentJob.RoadCategory
																									  && c.CompanyID == parentAssetType.CompanyID);
							// With no active classification for the parent's road category and
							// company, road class 0 is used.
							var parentRoadClassValue = parentRoadClass?.FirstOrDefault()?.RoadClass ?? 0;
							var parentResponses = await _responseRepository.WhereAsync(r => r.Status == (int)DatabaseValue.Status.Active
																						 && r.InterventionID == parentIntervention._id
																						 && r.RoadClass == parentRoadClassValue
																						 && (r.Priority == null || r.Priority == (int?)parentJob.Priority));

							// Responses whose priority matches the parent's are preferred over
							// those with a null priority; otherwise the first match is used.
							var response = parentResponses?.FirstOrDefault(r => r.Priority != null) ?? ((parentResponses?.Any() == true) ? parentResponses[0] : null);
							// With no response or no hazard code, the activity code is used.
							var responseCode = response?.HazardCode??activityCode;

							jobType = $" - from {parentDescription} - {responseCode }";
						};
					}
				};

			}
			// Empty when there is no linked id, or when the parent's intervention, activity or
			// asset type is missing.
			return jobType;
		}
	}
}
