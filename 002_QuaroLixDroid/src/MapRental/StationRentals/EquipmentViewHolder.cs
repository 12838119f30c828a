/*
 * Holds the views for one equipment item in a RecyclerView. It finds the title and image views.
 * When given a delegate, it listens for clicks and passes the full equipment list to MoreSelected
 * whenever the tapped item's title reads "More". Bind and BindFromList both set the title from the
 * equipment type and choose an icon by equipment id, with any unlisted id getting the plus icon.
 * They differ only for id -5: BindFromList tints the image with the accent color, while Bind tints
 * both image and title white.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;

namespace QuaroLix.Droid.MapRental.StationRentals
{
    internal class EquipmentViewHolder : RecyclerView.ViewHolder
    {
        public TextView Title { get; }
        public ImageView Image { get; }

        /// <summary>
        /// The closure keeps the list given at creation, and MoreSelected always receives that
        /// list, whichever item is bound later.
        /// </summary>
        public EquipmentViewHolder(View itemView, IEquipmentsDelegate equipmentsDelegate, List<Equipment> allEquipments) : base(itemView)
        {
            Title = itemView.FindViewById<TextView>(Resource.Id.equipmentText);
            Image = itemView.FindViewById<ImageView>(Resource.Id.imageEquipment);

            // With no delegate there is no click subscription, so taps do nothing.
            if (equipmentsDelegate == null)
            {
                return;
            }

            Observable.FromEventPattern(
                   handler => itemView.Click += handler,
                   handler => itemView.Click -= handler)
               .Subscribe(_ =>
               {
                   // The title is checked when the click happens, so the outcome depends on the
                   // last bind. The match is exact and case-sensitive; any other title ignores the
                   // tap.
                   if (Title.Text.Equals("More"))
                   {
                       equipmentsDelegate.MoreSelected(allEquipments);
                   }
               });
        }

        internal void BindFromList(Equipment equipment)
        {
            Title.Text = equipment.Type;
            // Only the listed ids get specific drawables. Any other id, for example 0 or 2, falls
            // to the default plus icon.
            switch (equipment.Id)
            {
                case -1:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.childseat));
                    break;
                case -2:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.childseat2));
                    break;
                case -3:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.roof_rack2));
                    break;
                case -4:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.roof_box));
                    break;
                case -5:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.baggage));
                    // A Multiply filter tints the icon with the accent color.
                    Image.SetColorFilter(new Color(Image.Context.GetColor(Resource.Color.colorAccent)), PorterDuff.Mode.Multiply);
                    break;
                case 1:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.gps));
                    break;
                case 3:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.group));
                    break;
                default:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.gridicons_plus));
                    break;
            }
        }

        /// <summary>
        /// Same icon mapping as BindFromList, except for the colors applied to id -5.
        /// </summary>
        internal void Bind(Equipment equipment)
        {
            Title.Text = equipment.Type;

            switch (equipment.Id)
            {
                case -1:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.childseat));
                    break;
                case -2:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.childseat2));
                    break;
                case -3:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.roof_rack2));
                    break;
                case -4:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.roof_box));
                    break;
                case -5:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.baggage));
                    // Tints the icon white and also turns the title text white.
                    Image.SetColorFilter(new Color(Image.Context.GetColor(Resource.Color.white)), PorterDuff.Mode.Multiply);
                    Title.SetTextColor(new Color(Title.Context.GetColor(Resource.Color.white)));
                    break;
                case 1:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.gps));
                    break;
                case 3:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.group));
                    break;
                default:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.gridicons_plus));
                    break;
            }
        }
    }
}
