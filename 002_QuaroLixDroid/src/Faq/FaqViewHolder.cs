/*
 * Holds one FAQ row with a question, a collapsible answer and an arrow that rotates to show
 * whether the row is open. Tapping the row animates the change and flips the bound item's
 * IsExpanded flag. Bind restores the view from that flag, so the open or closed state survives
 * recycling and rebinding.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.Transitions;
using Core.Data.DTO;
using QuaroLix.Droid.Transitions;
using Object = Java.Lang.Object;

namespace QuaroLix.Droid.Faq
{
    public class FaqViewHolder : RecyclerView.ViewHolder
    {
        private ImageView _arrow;
        /// <summary>
        /// The item last passed to Bind; RowClicked writes the expanded state back into it.
        /// </summary>
        private FAQItem _faqItem;

        public TextView Question { get; }
        public TextView Answer { get; }
        
        public FaqViewHolder(View itemView) : base(itemView)
        {
            Question = itemView.FindViewById<TextView>(Resource.Id.txtQuestion);
            Answer = itemView.FindViewById<TextView>(Resource.Id.txtAnswer);
            _arrow = itemView.FindViewById<ImageView>(Resource.Id.imgArrow);
            // A rotation of 90 marks a collapsed row and 0 an expanded one; rows start collapsed
            // with the answer hidden.
            _arrow.Rotation = 90;
            Answer.Visibility = ViewStates.Gone;

            Observable
                .FromEventPattern(
                    handler => itemView.Click += handler,
                    handler => itemView.Click -= handler)
                .Subscribe(_ => RowClicked(itemView));
        }

        private void RowClicked(View view)
        {
            // The arrow gets its own 300 ms rotate transition and is excluded from the auto
            // transition, so the answer's show or hide animation does not also act on the arrow.
            var transitionSet = new TransitionSet()
                .AddTransition(new Rotate()
                    .AddTarget(_arrow)
                    .SetDuration(300))
                .AddTransition(new AutoTransition()
                    .ExcludeTarget(_arrow, true));
            
            TransitionManager.BeginDelayedTransition(view as ConstraintLayout, transitionSet);
            _arrow.Rotation = _arrow.Rotation == 90 ? 0 : 90;
            Answer.Visibility = Answer.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
            _faqItem.IsExpanded = !_faqItem.IsExpanded;
        }

        internal void Bind(FAQItem fAQItem)
        {
            // When the new item has the same Id as the one already shown, its expanded flag is
            // taken from the old object. A refreshed list with new instances of the same entry
            // therefore keeps a row open instead of collapsing it.
            if (_faqItem != null && _faqItem.Id == fAQItem.Id)
            {
                var isExpanded = _faqItem.IsExpanded;
                _faqItem = fAQItem;
                _faqItem.IsExpanded = isExpanded;
            }
            else
            {
                _faqItem = fAQItem;
            }
            
            _arrow.Rotation = !_faqItem.IsExpanded ? 90 : 0;
            // These two lines together give Gone when collapsed and Visible when expanded. For
            // IsExpanded false, the first line yields Visible and the second flips it to Gone.
            Answer.Visibility = !_faqItem.IsExpanded ? ViewStates.Visible : ViewStates.Gone;
            Answer.Visibility = Answer.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
            Question.Text = fAQItem.Question;

            try
            {
                // The answer is parsed as HTML in legacy mode and reduced to plain text by
                // ToString, so tags and entities are resolved but no styling is kept.
                Answer.Text = Html.FromHtml(fAQItem.Answer, FromHtmlOptions.ModeLegacy).ToString();
            }
            catch (Exception)
            {
                // If parsing throws, the raw answer string is shown as it is.
                Answer.Text = fAQItem.Answer;
            }
        }
    }
}
