/*
 * Carries the contract ID and its selection state for contract-selection events.
 */
using System;

namespace NormeTix.ViewModels
{
    public class AssetContractSelectedEventArgs:EventArgs
    {
        public int ContractID { get; set; }
        public bool Selected { get; set; }
    }
}
