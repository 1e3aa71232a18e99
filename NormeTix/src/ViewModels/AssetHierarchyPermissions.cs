/*
 * Holds the view and manage flags for one asset hierarchy, keyed by its ID.
 */
namespace NormeTix.ViewModels
{
    public class AssetHierarchyPermissions
    {
        public int AssetHierarchyID { get; set; }

        public bool CanView { get; set; }

        public bool CanManage { get; set; }
    }
}
