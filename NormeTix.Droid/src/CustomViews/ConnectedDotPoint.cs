/*
 * Compound row view that inflates a dot with connector lines above and below, plus a label and a
 * value. Every constructor calls Setup first, so the child fields are set before any property or
 * method uses them.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Views;

namespace NormeTix.Droid.CustomViews
{
	public class ConnectedDotPoint : LinearLayout
	{
		View vwTopConnector;
		View vwBottomConnector;
		ImageView imgDot;
		TextView txtLabel;
		TextView txtValue;

		public ConnectedDotPoint(Context context) : base(context)
		{
			Setup();
		}

		public ConnectedDotPoint(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Setup();
		}

		public ConnectedDotPoint(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Setup();
		}

		/// <summary>
		/// Passes the enabled state on to the dot image, so the dot changes along with the row.
		/// </summary>
		public override bool Enabled
		{
			get => base.Enabled;

			set
			{
				base.Enabled = value;
				imgDot.Enabled = value;
			}
		}

		/// <summary>
		/// Null or empty text sets the label to Gone, so it takes no space. Any other text makes it
		/// visible again.
		/// </summary>
		public string Label
		{
			get => txtLabel ?.Text;

			set
			{
				txtLabel.Text = value;
				if(string.IsNullOrEmpty(value))
                {
					txtLabel.Visibility = ViewStates.Gone;
				}
                else
                {
					txtLabel.Visibility = ViewStates.Visible;
				}
			}
		}

		public string Value
		{
			get => txtValue?.Text;

			set => txtValue.Text = value;
		}

		/// <summary>
		/// Hiding uses Invisible, not Gone, so the connector keeps its space and the row layout
		/// does not shift.
		/// </summary>
		public void ShowTopConnector(bool show)
		{
			if (show)
			{
				vwTopConnector.Visibility = ViewStates.Visible;
			}
			else
			{
				vwTopConnector.Visibility = ViewStates.Invisible;
			}
		}

		public void ShowBottomConnector(bool show)
		{
			if (show)
			{
				vwBottomConnector.Visibility = ViewStates.Visible;
			}
			else
			{
				vwBottomConnector.Visibility = ViewStates.Invisible;
			}
		}

		void Setup()
		{
			// Inflating with this view as root adds the layout's views as children, so the lookups
			// below find them.
			View v = LayoutInflater.From(Context).Inflate(Resource.Layout.layout_connected_dot_point, this);

			vwTopConnector = v.FindViewById<View>(Resource.Id.vwTopConnector);
			vwBottomConnector = v.FindViewById<View>(Resource.Id.vwBottomConnector);
			imgDot = v.FindViewById<ImageView>(Resource.Id.imgDot);
			txtLabel = v.FindViewById<TextView>(Resource.Id.txtLabel);
			txtValue = v.FindViewById<TextView>(Resource.Id.txtValue);
		}
	}
}
