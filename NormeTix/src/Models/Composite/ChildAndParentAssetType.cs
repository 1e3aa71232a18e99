/*
 * Pairs a child asset type with a parent asset type; the parent fields are nullable, so a row can
 * have no parent.
 */
using System;

namespace NormeTix.Models.Composite
{
    public class ChildAndParentAssetType
    {
        public Int32 ChildAssetTypeID { get; set; }
        public String ChildAssetTypeName { get; set; }
        public Boolean MustHaveParent { get; set; }
        public Int32 ChildCompanyID { get; set; }
        public Int32? ParentAssetTypeID { get; set; }
        public String ParentAssetTypeName { get; set; }
    }
}
