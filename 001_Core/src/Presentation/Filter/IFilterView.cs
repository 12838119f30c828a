/*
 * Defines what the filter screen shows: models, vehicle types and equipment, plus the number of
 * active filters.
 */
using System.Collections.Immutable;
using Core.Domain.Search;
using Core.Presentation.Base;
namespace Core.Presentation.Filter
{
    public interface IFilterView : IView
    {
        /// <summary>
        /// Each list has its own loading toggle paired with a Show call, so the three lists load
        /// independently.
        /// </summary>
        void ShowModelsLoading(bool loading);

        void ShowModels(ImmutableList<SelectableItem> models);

        void ShowTypesLoading(bool loading);

        void ShowTypes(ImmutableList<SelectableItem> types);

        void ShowEquipementsLoading(bool loading);

        void ShowEquipements(ImmutableList<SelectableItem> equipments);

        void ShowFilterCount(int count);

    }
}
