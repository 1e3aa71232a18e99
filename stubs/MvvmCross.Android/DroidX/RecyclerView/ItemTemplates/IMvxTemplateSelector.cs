// Stands in for MvvmCross's Android platform: picks a row layout for each item of a recycler view.
namespace MvvmCross.DroidX.RecyclerView.ItemTemplates
{
    public interface IMvxTemplateSelector
    {
        int ItemTemplateId { get; set; }
        int GetItemViewType(object forItemObject);
        int GetItemLayoutId(int fromViewType);
    }
}
