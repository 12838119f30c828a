/*
 * Backs the vehicle filter screen. It loads the model, vehicle-type and equipment lists, turns
 * each into multi-select items for the view, and shows how many vehicles match. Every user edit
 * reads the current Filter from the store, builds a changed copy through a With method and
 * dispatches it through UpdateFilter, so the store holds the filter state. ClearFilters replaces
 * the filter with an empty one and restarts the subscriptions and list requests.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Search.EquipmentTypes;
using Core.Domain.Search.Models;
using Core.Domain.Search.VehicleTypes;
using Core.Extensions;
using Core.Presentation.Base;

namespace Core.Presentation.Filter
{
    public class FilterPresenter : BasePresenter<IFilterView>, IFilterPresenter
    {
        private readonly ModelsActionCreator _modelsActionCreator;
        private readonly VehicleTypesActionCreator _vehicleTypesActionCreator;
        private readonly EquipmentActionCreator _equipmentActionCreator;
        private readonly Domain.Search.SearchActionCreator _searchActionCreator;

        public FilterPresenter(AppActionCreator appActionCreator, ModelsActionCreator modelsActionCreator, VehicleTypesActionCreator vehicleTypesActionCreator, EquipmentActionCreator equipmentActionCreator, Domain.Search.SearchActionCreator searchActionCreator)
            : base(appActionCreator)
        {
            _modelsActionCreator = modelsActionCreator;
            _vehicleTypesActionCreator = vehicleTypesActionCreator;
            _equipmentActionCreator = equipmentActionCreator;
            _searchActionCreator = searchActionCreator;
        }

        public override void StartSubscriptions()
        {
            // Subscriptions are made before the three list requests below, so their results reach
            // the handlers.
            Domain.Search.SearchInteractor.Models.Subscribe(OnModels).DisposeWith(Disposables);
            Domain.Search.SearchInteractor.VehicleTypes.Subscribe(OnVehicleTypes).DisposeWith(Disposables);
            Domain.Search.SearchInteractor.Equipments.Subscribe(OnEquipments).DisposeWith(Disposables);
            // Vehicles is used only for the match count shown by OnFilter.
            Domain.Search.SearchInteractor.Vehicles.Subscribe(OnFilter).DisposeWith(Disposables);

            Domain.App.ZALNODORApp.Store.Dispatch(_modelsActionCreator.RequestModels(Disposables, true));
            Domain.App.ZALNODORApp.Store.Dispatch(_vehicleTypesActionCreator.RequestVehicleTypes(Disposables, true));
            Domain.App.ZALNODORApp.Store.Dispatch(_equipmentActionCreator.RequestEquimentTypes(Disposables, true));
            
            Domain.App.ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
        }

        private void OnModels(Domain.Async.Async<ImmutableList<Model>> async)
        {
            View?.ShowModelsLoading(async.Loading);

            // Items are mapped only when there is no error and a result exists; on an error only
            // the loading flag reaches the view. The list is wrapped in Observable.Return so
            // mapping and delivery pass through ManageThreading. Each qualifying update adds
            // another one-shot subscription to Disposables.
            if (async.Error == null && async.Result != null)
                Observable
                    .Return(async.Result)
                    .Select(Domain.Search.Models.ModelsMapper.MapToSelectableItem(Domain.Search.SelectableItem.SelectionType.MultipleSelection))
                    .ManageThreading()
                    .Subscribe(items =>
                    {
                        View?.ShowModels(items);
                    })
                    .DisposeWith(Disposables);
        }

        private void OnVehicleTypes(Domain.Async.Async<ImmutableList<VehicleType>> async)
        {
            View?.ShowTypesLoading(async.Loading);

            // Same flow as OnModels, applied to vehicle types.
            if (async.Error == null && async.Result != null)
                Observable
                    .Return(async.Result)
                    .Select(Domain.Search.VehicleTypes.VehicleTypesMapper.MapToSelectableItem(Domain.Search.SelectableItem.SelectionType.MultipleSelection))
                    .ManageThreading()
                    .Subscribe(items =>
                    {
                        View?.ShowTypes(items);
                    })
                    .DisposeWith(Disposables);
        }

        private void OnEquipments(Domain.Async.Async<ImmutableList<Equipment>> async)
        {
            View?.ShowEquipementsLoading(async.Loading);

            if (async.Error == null && async.Result != null)
                Observable
                    .Return(async.Result)
                    .Select(Domain.Search.EquipmentTypes.EquipmentsMapper.MapToSelectableItem(Domain.Search.SelectableItem.SelectionType.MultipleSelection))
                    .ManageThreading()
                    .Subscribe(items =>
                    {
                        View?.ShowEquipements(items);
                    })
                    .DisposeWith(Disposables);
        }

        private void OnFilter(Domain.Async.Async<ImmutableList<Vehicle>> vehicles)
        {
            // Without a result the previously shown count stays.
            if (vehicles.Result == null)
                return;

            View?.ShowFilterCount(vehicles.Result.Count);
        }


        public void MinCcChanged(int cc)
        {
            // Each change starts from the store's current filter and alters one field, so the
            // other criteria are kept.
            var currentFilter = ZALNODORApp.Store.GetState().SearchState.Filter;

            ZALNODORApp.Store.Dispatch(
                _searchActionCreator.UpdateFilter(
                    currentFilter.WithMinCc(cc)));
        }

        public void MaxCcChanged(int cc)
        {
            var currentFilter = ZALNODORApp.Store.GetState().SearchState.Filter;

            ZALNODORApp.Store.Dispatch(
                _searchActionCreator.UpdateFilter(
                    currentFilter.WithMaxCc(cc)));
        }

        public void MinPriceChanged(string price)
        {
            // The price stays a string and is passed to WithMinPrice as received.
            var currentFilter = ZALNODORApp.Store.GetState().SearchState.Filter;

            ZALNODORApp.Store.Dispatch(
                _searchActionCreator.UpdateFilter(
                    currentFilter.WithMinPrice(price)));
        }

        public void MaxPriceChanged(string price)
        {
            var currentFilter = ZALNODORApp.Store.GetState().SearchState.Filter;

            ZALNODORApp.Store.Dispatch(
                _searchActionCreator.UpdateFilter(
                    currentFilter.WithMaxPrice(price)));
        }

        public void ModelSelected(Domain.Search.SelectableItem item)
        {
            // The selected item is handed to WithModel, which decides how it changes the model
            // selection.
            var currentFilter = ZALNODORApp.Store.GetState().SearchState.Filter;

            ZALNODORApp.Store.Dispatch(
                _searchActionCreator.UpdateFilter(
                    currentFilter.WithModel(item)));
        }

        public void VehicleTypeSelected(Domain.Search.SelectableItem item)
        {
            var currentFilter = ZALNODORApp.Store.GetState().SearchState.Filter;

            ZALNODORApp.Store.Dispatch(
                _searchActionCreator.UpdateFilter(
                    currentFilter.WithVehicleType(item)));
        }

        public void EquipmentSelected(Domain.Search.SelectableItem item)
        {
            var currentFilter = ZALNODORApp.Store.GetState().SearchState.Filter;

            ZALNODORApp.Store.Dispatch(
                _searchActionCreator.UpdateFilter(
                    currentFilter.WithEquipment(item)));
        }

        public void ClearFilters()
        {
            // Resets the store's filter first, then drops the subscriptions held in Disposables
            // and calls StartSubscriptions, which subscribes again and re-requests all three lists
            // so the view receives them again.
            ZALNODORApp.Store.Dispatch(_searchActionCreator.UpdateFilter(new Data.DTO.Filter()));
            Disposables.Clear();
            StartSubscriptions();
        }
    }
}
