/*
 * Groups a list of contract references, one contract setting and a list of asset definitions into
 * one settable object.
 */
using System.Collections.Generic;
using NormeTix.Data.DataServices.ContractReferences;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.ContractReferences
{
    public class ContractReferenceServicePreload
    {
        public List<ContractReference> ContractReferences { get; set; }
        public ContractSetting ContractSettingForOrder { get; set; }
        public List<AssetDefinition> AssetDefinitions { get; set; }
    }
}
