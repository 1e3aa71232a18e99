/*
 * A compound badge view that inflates its layout into itself and keeps references to an arrow
 * image and a status text. Every constructor calls Initialize, so those references are found
 * before StatusText or SetColourFromColour is used. SetColourFromColour paints the text background
 * and tints the arrow with one colour.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Android.Views;
using Android.Graphics;
using Android.Text;

namespace NormeTix.Droid.CustomViews
{
    public class StatusBadge : ConstraintLayout
    {
        private View _view;
        private ImageView _imgArrow;
        private TextView _tvStatus;


        public StatusBadge(Context context) : base(context)
        {
            Initialize();
        }

        public StatusBadge(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public StatusBadge(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }


        public string StatusText
        {
            get => _tvStatus?.Text;
            set => _tvStatus.Text = value;
        }



        private void Initialize()
        {
            var inflater = LayoutInflater.From(Context);
            // With this as the root, the layout's children are attached to the badge and the badge
            // itself is returned, so the lookups below search its children.
            _view = inflater.Inflate(Resource.Layout.view_csi_card_status_badge, this);

            _imgArrow = _view.FindViewById<ImageView>(Resource.Id.arrow_status);
            _tvStatus = _view.FindViewById<TextView>(Resource.Id.tvStatus);
        }

        public void SetColourFromColour(Color? colour)
        {
            // Passing null leaves both the text background and the arrow tint as they were.
            if (colour != null)
            {
                _tvStatus.SetBackgroundColor((Color)colour);
                // Mutate gives this drawable its own state, so the tint does not spread to other
                // views using the same resource. SrcIn keeps the arrow's shape and replaces its
                // colour.
                _imgArrow.Drawable?.Mutate()?.SetColorFilter(colour.Value, PorterDuff.Mode.SrcIn);
            }
        }
    }
}
