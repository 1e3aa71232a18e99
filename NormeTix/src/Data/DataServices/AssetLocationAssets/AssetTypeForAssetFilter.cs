
/*
 * Holds one asset type's ID, name, prefix, colours, company name and a Selected flag, and can copy
 * itself.
 */
namespace NormeTix.Data.DataServices.AssetLocationAssets
{
    public class AssetTypeForAssetFilter : IDeepClonable
    {
        public int AssetTypeID { get; set; }
        public string AssetTypeName { get; set; }
        public bool Selected { get; set; }
        public string Prefix { get; set; }
        public string BackgroundColour { get; set; }
        public string ForegroundColour { get; set; }
        public string CompanyName { get; set; }

        /// <summary>
        /// The deep clone is just the memberwise copy: every member is an int, bool or immutable
        /// string, so the copy shares nothing mutable with the original.
        /// </summary>
        public IDeepClonable DeepClone()
        {
            return ShallowClone();
        }

        public IDeepClonable ShallowClone()
        {
            return MemberwiseClone() as AssetTypeForAssetFilter;
        }
    }
}
