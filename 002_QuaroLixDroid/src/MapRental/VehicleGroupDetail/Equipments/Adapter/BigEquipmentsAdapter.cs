/*
 * Shows equipment items in a vertical list of large rows, each with the equipment's type as text
 * and a matching picture. The adapter inflates the big equipment row layout for every holder and
 * binds items by position. The holder chooses the drawable by comparing the equipment Id with the
 * known equipment constants.
 */
using System;
using System.Reactive.Subjects;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Presentation.Base;
using QuaroLix.Droid.Base;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.Equipments.Adapter
{
    public class BigEquipmentsAdapter : ZALNODORBaseAdapter<Equipment>
    {
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new BigEquipmentsViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.bigEquipmentItem, parent, false));
        }
        
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders of any other type are skipped.
            if (!(holder is BigEquipmentsViewHolder bigEquipmentsViewHolder)) return;

            bigEquipmentsViewHolder.Bind(Items[position]);
        }

    }

    public class BigEquipmentsViewHolder : RecyclerView.ViewHolder
    {
        public TextView Title { get; }
        public ImageView Image { get; }

        public BigEquipmentsViewHolder(View itemView) : base(itemView)
        {
            Image = itemView.FindViewById<ImageView>(Resource.Id.bigEquipmentImg);
            Title = itemView.FindViewById<TextView>(Resource.Id.bigEquipmentTextView);
        }

        internal void Bind(Equipment equipment)
        {
            // The row text comes from the Type field.
            Title.Text = equipment.Type;

            // Each listed Id maps to its own drawable, and any Id not listed falls back to the
            // generic equipment picture. Every branch sets an image, so a recycled holder never
            // keeps the previous row's picture.
            switch (equipment.Id)
            {
                case Constants.Equipements.ChildSafeSeat1:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.childSeat1)); break;
                case Constants.Equipements.ChildSafeSeat2:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.childSeat2)); break;
                case Constants.Equipements.BoosterSeat1:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.boosterSeat)); break;
                case Constants.Equipements.BoosterSeat2:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.boosterSeat2)); break;
                case Constants.Equipements.BabySafeSeat:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.babySeat)); break;
                case Constants.Equipements.CampingGaz:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.wc)); break;
                case Constants.Equipements.GPS:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.gps)); break;
                default:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.equipment)); break;
            }
        }
    }
}
