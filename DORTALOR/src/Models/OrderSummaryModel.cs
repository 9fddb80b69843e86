/*
 * An order as the orders page shows it; App.mapper fills it from an OrderSummary.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DORTALOR.Api.Model;

namespace DORTALOR.Models
{
    public partial class OrderSummaryModel : ObservableObject
    {
        [ObservableProperty]
        private OrderHeader header;

        [ObservableProperty]
        private List<OrderSummaryItem> items;
    }
}
