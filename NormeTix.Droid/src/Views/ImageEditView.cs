/*
 * Shows an image or a signature on a SkiaSharp canvas and lets the user draw strokes over it in a
 * chosen colour and width, with pinch-zoom and panning for images. Touch events are turned into
 * view model calls: PaintingStarted, PaintingMoved and PaintingEnded for strokes; StartPan,
 * AdjustPan and EndPan for panning; StartZoom, AdjustZoomByFactor and EndZoom for zooming. The
 * view model holds the drawing state (EditMode, Changed, InProgressPath, CanvasSize) and renders
 * it through Draw on each paint. The canvas is wired up only after the view model's initialization
 * task finishes. Changing EditMode rebuilds the toolbar menu, shows or hides the edit controls and
 * swaps the close icon. The view model requests repaints through a bound interaction.
 */
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using Google.Android.Material.Button;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using SkiaSharp.Views.Android;
using System;
using System.Linq.Expressions;
using NormeTix.LocalModels;
using NormeTix.ViewModels;
using NormeTix.Extensions;
using NormeTix.Droid.Extensions;

namespace NormeTix.Droid.Views
{
	[MvxActivityPresentation]
	[Activity(Label = "", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
	public class ImageEditView : ClosableActivity<ImageEditViewModel>
	{
		/// <summary>
		/// Sends a pinch to the view model as a focus point at the start, a scale factor per step,
		/// and an end. Returning true from OnScale makes Android measure the next ScaleFactor from
		/// the current span, so each factor is incremental: spans 200, then 220, then 242 give 1.1
		/// twice.
		/// </summary>
		private class ScaleListener : ScaleGestureDetector.SimpleOnScaleGestureListener
		{
			private readonly ImageEditViewModel _viewModel;

			public ScaleListener(ImageEditViewModel viewModel) { _viewModel = viewModel; }

			public override bool OnScaleBegin(ScaleGestureDetector detector)
			{
				base.OnScaleBegin(detector);
				_viewModel.StartZoom(new SkiaSharp.SKPoint(detector.FocusX, detector.FocusY));
				return true;
			}

			public override bool OnScale(ScaleGestureDetector detector)
			{
				base.OnScale(detector);
				_viewModel.AdjustZoomByFactor(detector.ScaleFactor);
				return true;
			}

			public override void OnScaleEnd(ScaleGestureDetector detector)
			{
				base.OnScaleEnd(detector);
				_viewModel.EndZoom();
			}
		}

		private SKCanvasView _canvasView;
		private Toolbar _toolbar;
		private IMenuItem _miSave;
		private IMenuItem _miEdit;
		/// <summary>
		/// Item id given to the EDIT entry that OnCreateOptionsMenu adds in code;
		/// Toolbar_MenuItemClick matches on it.
		/// </summary>
		private const int menuEditId = 100;
		/// <summary>
		/// Held in fields so the property listeners live as long as the activity.
		/// </summary>
		private MvxPropertyChangedListener _saveEnabledListener, _editModeListener;
		private MvxValueEventSubscription<TrueFalseInteraction> _invalidateCanvasSubscription;
		private ScaleGestureDetector _scaleDetector;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.ImageEditPage);

			SetupViews();
			SetupBinding();
			// IsSignature chooses which canvas view is used, so the canvas can only be set up once
			// initialization has completed.
			ViewModel.RunOnInitializeTaskCompleted(() =>
			{
				SetupImageAndCanvas();
				_canvasView?.Invalidate();
			});

			_editModeListener = new MvxPropertyChangedListener(ViewModel)
				.Listen(() => ViewModel.EditMode, EditModeChanged);

			// Called once directly because the listener only fires on later changes to EditMode.
			EditModeChanged();
		}

		private void SetupViews()
		{
			_toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(_toolbar);
			_toolbar.NavigationClick += Toolbar_NavigationClick;
			_toolbar.MenuItemClick += Toolbar_MenuItemClick;
		}

		private void SetupBinding()
		{
			MaterialButton 
				btnBlack = FindViewById<MaterialButton>(Resource.Id.btnBlack),
				btnBlue = FindViewById<MaterialButton>(Resource.Id.btnBlue),
				btnGreen = FindViewById<MaterialButton>(Resource.Id.btnGreen),
				btnRed = FindViewById<MaterialButton>(Resource.Id.btnRed),
				btnVerySmall = FindViewById<MaterialButton>(Resource.Id.btnVerySmall),
				btnSmall = FindViewById<MaterialButton>(Resource.Id.btnSmall),
				btnMedium = FindViewById<MaterialButton>(Resource.Id.btnMedium),
				btnLarge = FindViewById<MaterialButton>(Resource.Id.btnLarge),
				btnVeryLarge = FindViewById<MaterialButton>(Resource.Id.btnVeryLarge);

			var set = this.CreateBindingSet<ImageEditView, ImageEditViewModel>();
			// One-way: the view model hands its interaction to this view's setter, which
			// subscribes to it for repaint requests.
			set.Bind(this).For(view => view.InvalidateCanvasInteraction).To(vm => vm.InvalidateCanvasInteraction).OneWay();
			set.Bind(btnBlack).To(vm => vm.SelectColourCommand).CommandParameter(ImageEditViewModel.BrushColours.Black);
			set.Bind(btnBlue).To(vm => vm.SelectColourCommand).CommandParameter(ImageEditViewModel.BrushColours.Blue);
			set.Bind(btnGreen).To(vm => vm.SelectColourCommand).CommandParameter(ImageEditViewModel.BrushColours.Green);
			set.Bind(btnRed).To(vm => vm.SelectColourCommand).CommandParameter(ImageEditViewModel.BrushColours.Red);
			set.Bind(btnVerySmall).To(vm => vm.SelectWidthCommand).CommandParameter(ImageEditViewModel.BrushSizes.VerySmall);
			set.Bind(btnSmall).To(vm => vm.SelectWidthCommand).CommandParameter(ImageEditViewModel.BrushSizes.Small);
			set.Bind(btnMedium).To(vm => vm.SelectWidthCommand).CommandParameter(ImageEditViewModel.BrushSizes.Medium);
			set.Bind(btnLarge).To(vm => vm.SelectWidthCommand).CommandParameter(ImageEditViewModel.BrushSizes.Large);
			set.Bind(btnVeryLarge).To(vm => vm.SelectWidthCommand).CommandParameter(ImageEditViewModel.BrushSizes.VeryLarge);
			set.Apply();

			// Keeps the Save item's enabled state in step with Changed; _miSave is null until the
			// edit-mode menu has been created, hence the ?. in SetSaveEnabled.
			_saveEnabledListener = new MvxPropertyChangedListener(ViewModel)
				   .Listen(() => ViewModel.Changed, SetSaveEnabled);
		}

		private void SetupImageAndCanvas()
		{
			if (ViewModel.IsSignature)
			{
				_canvasView = FindViewById<SKCanvasView>(Resource.Id.signatureCanvasView);
			}
			else
			{
				_canvasView = FindViewById<SKCanvasView>(Resource.Id.canvasView);

			}
			_canvasView.PaintSurface += Canvas_PaintSurface;
			_canvasView.Touch += Canvas_Touch;

			if (!ViewModel.IsSignature)
			{
				// Only images get a scale detector; a signature canvas can be drawn on and panned
				// but not zoomed.
				_scaleDetector = new ScaleGestureDetector(this, new ScaleListener(ViewModel));
			}
		}

		private void EditModeChanged()
		{
			// Refresh the options menu
			InvalidateOptionsMenu();

			// Edit controls
			FindViewById<MaterialButton>(Resource.Id.v_editControls).Visibility = ViewModel.EditMode ? ViewStates.Visible : ViewStates.Gone;

			// Toolbar
			if (ViewModel.EditMode)
			{
				// In edit mode there is no close button.
				_toolbar.NavigationIcon = null;
			} else
			{
				_toolbar.NavigationIcon = ContextCompat.GetDrawable(this, Resource.Drawable.btn_top_close);
			}
		}

		private void Canvas_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{

			// Set the size of the image
			if (ViewModel.CanvasSize == SkiaSharp.SKSize.Empty)
			{
				// Captured only on the first paint, while the size is still Empty, so later paints
				// keep the first surface size in pixels.
				ViewModel.CanvasSize = e.Info.Size;
			}
			ViewModel.Draw(e.Surface.Canvas);
		}

		private void Canvas_Touch(object sender, View.TouchEventArgs e)
		{
			// Every event goes to the scale detector first so a pinch is tracked even while the
			// code below pans or paints.
			_scaleDetector?.OnTouchEvent(e.Event);
			// Two or more fingers always count as panning; outside edit mode, one finger pans too.
			var isPanning = e.Event.PointerCount > 1;

			if (isPanning || !ViewModel.EditMode)
			{
				// With several pointers the pan point is the midpoint of the first two: (100,200)
				// and (300,400) give (200,300).
				var point = e.Event.PointerCount == 1
					? new SkiaSharp.SKPoint(e.Event.GetX(0), e.Event.GetY(0))
					: new SkiaSharp.SKPoint((e.Event.GetX(0) + e.Event.GetX(1)) / 2, (e.Event.GetY(0) + e.Event.GetY(1)) / 2);
				ViewModel.StartPan(point, isPanning);
				if (ViewModel.InProgressPath != null && isPanning)
				{
					// If there was an in progress path, but they have started paning, then we need to assume it is not an in progress path, so let's just add it in.
					if (Math.Abs(ViewModel.InProgressPath[0].X - e.Event.GetX(0)) > 10 || Math.Abs(ViewModel.InProgressPath[0].Y - e.Event.GetY(0)) > 10)
					{
						ViewModel.AddCompletedPath(ViewModel.InProgressPath);
					}
					ViewModel.InProgressPath = null;
					_canvasView.Invalidate();
				}
			}
			// ActionMasked removes the pointer-index bits, and ActionIndex names the pointer that
			// caused the event, so coordinates are read for that pointer.
			var action = e.Event.ActionMasked;
			var index = e.Event.ActionIndex;
			var xPos = (int)e.Event.GetX(index);
			var yPos = (int)e.Event.GetY(index);
			switch (action)
			{
				case MotionEventActions.Down:
					if (ViewModel.EditMode)
					{
						ViewModel.PaintingStarted(ConvertToPixel(xPos, yPos));

					}
					break;
				case MotionEventActions.Move:
					// Called on every move in both modes.
					ViewModel.PaintingMoved(ConvertToPixel(xPos, yPos));
					// Panning moves the view only when no stroke is in progress and no pinch is
					// active, so zoom and pan do not fight.
					if (ViewModel.InProgressPath == null && !(_scaleDetector?.IsInProgress ?? false) && (isPanning || !ViewModel.EditMode))
					{
						var panPoint = e.Event.PointerCount == 1
							? new SkiaSharp.SKPoint(e.Event.GetX(0), e.Event.GetY(0))
							: new SkiaSharp.SKPoint((e.Event.GetX(0) + e.Event.GetX(1)) / 2, (e.Event.GetY(0) + e.Event.GetY(1)) / 2);
						ViewModel.AdjustPan(panPoint);
					}
					break;
				case MotionEventActions.Up:
				// Lifting a secondary finger ends painting or panning just as lifting the last
				// finger does.
				case MotionEventActions.PointerUp:
					if (ViewModel.EditMode)
					{
						ViewModel.PaintingEnded();
					} else
					{
						ViewModel.EndPan();
					}
					break;
				case MotionEventActions.Cancel:
					ViewModel.PaintingCancelled();
					break;

				case MotionEventActions.Outside:
				case MotionEventActions.HoverMove:
				case MotionEventActions.HoverExit:
				default:
					break;
			}
		}

		private SkiaSharp.SKPoint ConvertToPixel(int x, int y)
		{
			// Maps view coordinates to canvas pixels: a canvas 2000 wide in a view 1000 wide turns
			// x=300 into 600. CanvasSize is a float size, so the division is done in floating
			// point.
			var convertedX = _canvasView.CanvasSize.Width * x / _canvasView.Width;
			var convertedY = _canvasView.CanvasSize.Height * y / _canvasView.Height;
			return new SkiaSharp.SKPoint((float)convertedX, (float)convertedY);
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// In edit mode the confirm menu is shown, with Save enabled only if something changed.
			// Otherwise EDIT is added when CanEdit is true, and the menu stays empty when it is
			// not.
			if (ViewModel.EditMode)
			{
				MenuInflater.Inflate(Resource.Menu.signoff_menu, menu);
				_miSave = menu.FindItem(Resource.Id.miConfirm);
				_miSave?.SetEnabled(ViewModel.Changed);
			} else if (ViewModel.CanEdit)
			{
				_miEdit = menu.Add(0, menuEditId, 0, "EDIT");
				_miEdit.SetShowAsAction(ShowAsAction.IfRoom);
			}
			

			return base.OnCreateOptionsMenu(menu);
		}

		private void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
		{
			switch(e.Item.ItemId)
			{
				case menuEditId:
					ViewModel.EditCommand.Execute(null);
					break;
				case Resource.Id.miConfirm:
					ViewModel.SaveCommand.Execute(null);
					break;
			}
		}

		private void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
		{
			ViewModel.CloseCommand.Execute(null);
		}

		private void SetSaveEnabled()
		{
			_miSave?.SetEnabled(ViewModel.Changed);
		}

		private void OnInvalidateCanvas(object sender, MvxValueEventArgs<TrueFalseInteraction> e)
		{
			// Any value raised by the interaction triggers a repaint; the value itself is not
			// read.
			_canvasView.Invalidate();
		}

		protected override void OnDestroy()
		{
			if (_canvasView != null)
			{
				_canvasView.PaintSurface -= Canvas_PaintSurface;
			}
			base.OnDestroy();
		}

		public IMvxInteraction<TrueFalseInteraction> InvalidateCanvasInteraction
		{
			get => _invalidateCanvasInteraction;
			set
			{
				// The old subscription is disposed before the new interaction is subscribed, so a
				// replaced interaction no longer triggers repaints.
				if (_invalidateCanvasSubscription != null)
				{
					_invalidateCanvasSubscription.Dispose();
					_invalidateCanvasSubscription = null;
				}
				_invalidateCanvasInteraction = value;
				// A weak subscription does not keep this activity alive; the field holds it so it
				// stays active.
				_invalidateCanvasSubscription = _invalidateCanvasInteraction.WeakSubscribe(OnInvalidateCanvas);
			}
		}
		private IMvxInteraction<TrueFalseInteraction> _invalidateCanvasInteraction;
	}
}
