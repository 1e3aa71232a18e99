namespace NormeTix.ViewModels
{
    /// <summary>
    /// Returned when the map closes so the caller knows whether to reload its jobs.
    /// </summary>
    public class InspectionMapViewResult
    {
        //True if a value on a Job changed in this map
        public bool JobsChanged { get; set; }
    }
}
