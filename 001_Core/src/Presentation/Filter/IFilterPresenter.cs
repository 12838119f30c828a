/*
 * Defines the filter changes a view reports to its presenter.
 */
using Core.Data.DTO;
using Core.Domain.Search;
using Core.Presentation.Base;
namespace Core.Presentation.Filter
{
    public interface IFilterPresenter
    {
        void MinCcChanged(int cc);

        void MaxCcChanged(int cc);

        /// <summary>
        /// Prices arrive as raw strings, while the cc limits above arrive as ints, so conversion
        /// happens on the presenter's side.
        /// </summary>
        void MinPriceChanged(string price);

        void MaxPriceChanged(string price);

        void ModelSelected(SelectableItem item);

        void VehicleTypeSelected(SelectableItem item);

        void EquipmentSelected(SelectableItem item);

        void ClearFilters();
    }
}
