/*
 * Coloured message box that starts hidden and places itself above or below a selected view inside
 * a scrolling parent. Setup inflates the layout and applies the colour attribute. Show fades the
 * box in or out over 500 ms. SetPosition computes TranslationY from the selected view's offset
 * within ParentView and from the parent's scroll. Setting SelectedView, scrolling a
 * NestedScrollView parent and the post after each Show all run SetPosition again. Without a
 * ParentView the visible range runs from 0 to 0.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Widget;
using Android.Views;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using AndroidX.Core.Widget;
using Java.Lang;
namespace NormeTix.Droid.CustomViews
{
	public class InfoBox : LinearLayout
	{
		public enum Colour { Red = 1, Orange = 2, Green = 3 }

		View _parentView;
		View _selectedView;
		TextView txtInfoBox;
		FrameLayout frameInfoBox;

		public View ParentView
		{
			get => _parentView;
			set
			{
				_parentView = value;
				// Only a NestedScrollView parent moves the box again when it scrolls.
				if (_parentView is NestedScrollView nestedScrollView)
				{
					nestedScrollView.ScrollChange += (sender, e) => { SetPosition(); };
				}
			}
		}

		public View SelectedView
		{
			get => _selectedView;
			set
			{
				_selectedView = value;
				SetPosition();
			}
		}

		/// <summary>
		/// Visibility, not alpha, decides this, so a box faded to alpha 0 but still Visible counts
		/// as showing.
		/// </summary>
		bool _showing => Visibility == ViewStates.Visible;

		public string Text
		{
			get => txtInfoBox.Text;
			set => txtInfoBox.Text = value;
		}

		public InfoBox(Context context) : base(context)
		{
			Setup(null);
		}

		public InfoBox(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Setup(attrs);
		}

		public InfoBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Setup(attrs);
		}

		void Setup(IAttributeSet attrs)
		{
			LayoutInflater.From(Context).Inflate(Resource.Layout.layout_info_box, this);
			Visibility = ViewStates.Gone;
			txtInfoBox = FindViewById<TextView>(Resource.Id.txtInfoBox);
			frameInfoBox = FindViewById<FrameLayout>(Resource.Id.frameInfoBox);
			TypedArray ta = Context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.info_box, 0, 0);
			try
			{
				// The attribute defaults to 0, which matches no Colour member, so an unset colour
				// keeps the frame's layout background. The values 1, 2 and 3 give red, orange and
				// green.
				int? colourNumber = ta?.GetInt(Resource.Styleable.info_box_color, 0);
				if (colourNumber.HasValue)
				{
					Colour colour = (Colour)colourNumber.Value;
					SetColour(colour);
				}
			}
			catch (System.Exception e)
			{
				var msg = e.Message;
			}
		}

		void Show(bool show, View selectedView, string message, int? hideInSeconds)
		{
			SelectedView = selectedView;
			txtInfoBox.Text = message;
			// Only a change of state animates. Showing a box that is already visible just updates
			// its text and selected view.
			if (show && !_showing)
			{
				Visibility = ViewStates.Visible;
				Animate().WithLayer().Alpha(1).SetDuration(500).WithEndAction(new Runnable(() =>
				{
					if (hideInSeconds != null)
					{
						// The delay is in seconds, so hideInSeconds 3 waits 3000 ms before the 500
						// ms fade. Afterwards the text and selected view are cleared, but
						// Visibility stays Visible.
						Animate().WithLayer().Alpha(0).SetDuration(500).SetStartDelay(hideInSeconds.Value * 1000).WithEndAction(new Runnable(() =>
						{
							SelectedView = null;
							txtInfoBox.Text = "";
						}));
					}

				}));
			}
			else if (!show && _showing)
			{
				Animate().WithLayer().Alpha(0).SetDuration(500).WithEndAction(new Runnable(() =>
				{
					Visibility = ViewStates.Gone;

				}));
			}
			if (_showing)
			{
				// The post defers positioning until after the current work, so layout can measure
				// the new text before Height is read.
				Post(new Runnable(() =>
				 {
					 SetPosition();
				 }));
			}
		}

		void Show(bool show, string message) { Show(show, SelectedView, message, null); }
		void Show(bool show, View selectedView, string message) { Show(show, selectedView, message, null); }
		void Hide() { Show(false, null, "", null); }

		void SetColour(Colour colour)
		{
			Drawable backgroundDrawable = null;
			Drawable buttonBackground = null;
			switch (colour)
			{
				case Colour.Red:
					buttonBackground = ContextCompat.GetDrawable(Context, Resource.Drawable.shape_info_button_nav_red);
					break;
				case Colour.Green:
					buttonBackground = ContextCompat.GetDrawable(Context, Resource.Drawable.shape_info_button_nav_green);
					break;
				case Colour.Orange:
					buttonBackground = ContextCompat.GetDrawable(Context, Resource.Drawable.shape_info_button_nav_orange);
					break;
			}

			if (buttonBackground != null)
			{
				frameInfoBox.Background = buttonBackground;
			}
		}

		/// <summary>
		/// Works in ParentView content coordinates, and subtracting ScrollY turns them into
		/// on-screen offsets. Example: the selected view is at 900 with height 100, and the parent
		/// is scrolled to 600 and is 800 tall, so the screen spans 600 to 1400. A box 150 tall fits
		/// below (1000 + 150 &lt; 1400), so TranslationY = 1000 - 600 + Offset.
		/// </summary>
		void SetPosition()
		{
			float selectedViewY = 0;
			int? selectedViewHeight = null;
			if (_selectedView != null)
			{
				selectedViewY = YInRelationToParentView(_selectedView);
				selectedViewHeight = _selectedView.Height;
			}

			int screenTop = _parentView?.ScrollY ?? 0;
			int screenBottom = screenTop + (_parentView?.Height ?? 0);
			if (!_showing && _selectedView == null) return;

			if (selectedViewY < screenTop && !_showing)
			{
				TranslationY = 0 + Offset;
				Animate()?.WithLayer()?.Alpha(1)?.SetDuration(500)?.SetStartDelay(0);
			}
			else if (selectedViewY < screenTop && _showing)
			{
				// When the selected view has scrolled above the top, the box follows its bottom
				// edge and stops at 0.
				float newY = selectedViewY + selectedViewHeight.GetValueOrDefault() - (_parentView?.ScrollY ?? 0);
				if (newY < 0) newY = 0;
				TranslationY = newY + Offset;
			}
			else if (_showing && selectedViewY > screenTop && selectedViewY < screenBottom)
			{
				var bottomOfSelectedView = selectedViewY + selectedViewHeight.GetValueOrDefault();
				if (bottomOfSelectedView + Height > screenBottom)
				{
					// There is no room below the selected view, so the box goes above it.
					TranslationY = selectedViewY - Height - (_parentView?.ScrollY ?? 0) + Offset;
				}
				else if ((selectedViewY - Height) < screenTop)
				{
					TranslationY = bottomOfSelectedView - (_parentView?.ScrollY ?? 0) + Offset;
				}
				else
				{
					TranslationY = bottomOfSelectedView - (_parentView?.ScrollY ?? 0) + Offset;
				}
			}
			else if (_showing && selectedViewY > screenBottom)
			{
				TranslationY = screenBottom - Height - (_parentView?.ScrollY ?? 0) + Offset;
			}
		}

		/// <summary>
		/// Adds up GetY for the view and for each ancestor up to, but not including, ParentView.
		/// </summary>
		int YInRelationToParentView(View view)
		{
			int y = 0;
			if (view != null)
			{
				y += (int)view.GetY();
				ViewGroup parent = view.Parent as ViewGroup;
				while (parent != null && (parent != null && parent != _parentView))
				{
					y += (int)parent.GetY();
					parent = parent.Parent as ViewGroup;
				}
			}
			return y;
		}

		public int Offset { get; set; }
	}
}
