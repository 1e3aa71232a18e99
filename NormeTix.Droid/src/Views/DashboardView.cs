/*
 * Shows the home dashboard: a grid of job counts built in code, the user's profile picture and a
 * timesheet list, all driven by a DashboardViewModel. ReloadJobTypeCountViews clears and rebuilds
 * the whole grid. Row 0 holds column headers, rows 1 to n hold one job type each, and optional
 * capital works and ETS rows follow. Columns are icon, assigned, flagged and unassigned/total.
 * Every event subscription is wrapped in a Handler with add and remove actions, so the
 * subscription can be attached and detached as a pair. OnResume then runs the view model's load
 * steps in a fixed order, and the counts arrive through property and collection notifications.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics.Drawable;
using NormeTix.Droid.CustomViews;
using NormeTix.Droid.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewModels;
using static NormeTix.DatabaseValue;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace NormeTix.Droid.Views
{
    /// <summary>
    /// MvvmCross places this fragment inside the home_frame container of its host activity.
    /// </summary>
    [MvxFragmentPresentation(
        FragmentContentId = Resource.Id.home_frame
        )]
    public class DashboardView : MvxFragment<DashboardViewModel>
    {
        /// <summary>
        /// Subscriptions that live as long as the view: they are attached at the end of
        /// OnCreateView and detached in OnDestroyView.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        /// <summary>
        /// Click subscriptions for the grid's count labels. AddLabelToGrid only queues them here;
        /// ReloadJobTypeCountViews detaches and clears them before rebuilding and attaches them
        /// once the new labels exist.
        /// </summary>
        private readonly List<IHandler> _clickThroughHandlers = new List<IHandler>();
        private ImageButton _imgUserProfile;
        /// <summary>
        /// Path of the profile picture last shown, so a non-forced refresh with the same path can
        /// skip decoding the file again.
        /// </summary>
        private string _profileImagePath;
        /// <summary>
        /// Set by OnCreateView; every grid and filter lookup goes through it, so those methods need
        /// OnCreateView to have run first.
        /// </summary>
        private View _rootView;

        /// <summary>
        /// Rebuilds the entire count grid from the view model's current flags and collections, with
        /// headers in row 0 and data rows below.
        /// </summary>
        private void ReloadJobTypeCountViews()
        {
            GridLayout gridJobCounts = _rootView.FindViewById<GridLayout>(Resource.Id.job_counts_grid_layout);

            // Old labels are detached before their views are removed, and the list is cleared so
            // the handlers attached at the end belong only to the new labels.
            _clickThroughHandlers.ForEach(h => h.RemoveHandler());
            _clickThroughHandlers.Clear();

            gridJobCounts.RemoveAllViews();

            // The "== true" test treats a null header and a null or false Role the same, so those
            // cases move on to the initials test. Column 1's header is a builder icon for a role,
            // the initials in a circle, or a generic account icon.
            if (ViewModel.AssignedColumnHeader?.Role == true)
            {
                AddImageToGrid(gridJobCounts, 0, 1, Resource.Drawable.white_builder);
            }
            else if (ViewModel.AssignedColumnHeader?.Initials != null)
            {
                // A fixed 80-pixel square: Math.Max(80, 80) / 2 gives a circle radius of 40, and
                // 80 is also passed as the cell's width and height.
                int circleSize = 80;
                AddImageToGrid(gridJobCounts, 0, 1, new CircledText
                    (
                        Math.Max(circleSize, circleSize) / 2,
                        Colour.NormeTixGreen.ToAndroidColor(),
                        Colour.NormeTixGreen.ToAndroidColor(),
                        ViewModel.AssignedColumnHeader?.Initials,
                        false
                    ), circleSize, circleSize);
            }
            else
            {
                AddImageToGrid(gridJobCounts, 0, 1, Resource.Drawable.account);
            }

            // The flagged header in column 2 is a white circle with a smaller badge in its
            // bottom-right corner. The badge is a builder icon, the initials or an account icon,
            // matching column 1's choice.
            if (ViewModel.ShowFlaggedJobCounts)
            {
                if (ViewModel.AssignedColumnHeader?.Role == true)
                {
                    ConstraintLayout viewGroup = new ConstraintLayout(Activity);
                    float smallViewSizePercentage = 0.6f;

                    // The circle background fills the whole ConstraintLayout cell.
                    var layoutParams = new ConstraintLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

                    var imageView = GetImageView(Resource.Drawable.white_circle_bg, null, layoutParams);
                    viewGroup.AddView(imageView);

                    // A size of 0 means match-constraint, so the percent values make the badge 60%
                    // of the circle's width and height. EndToEnd and BottomToBottom use the ID
                    // from GetImageView to pin it to the bottom-right.
                    var newLayout = new ConstraintLayout.LayoutParams(0, 0);
                    newLayout.EndToEnd = imageView.Id;
                    newLayout.BottomToBottom = imageView.Id;
                    newLayout.MatchConstraintPercentWidth = smallViewSizePercentage;
                    newLayout.MatchConstraintPercentHeight = smallViewSizePercentage;

                    var imageView2 = GetImageView(Resource.Drawable.white_builder, null, newLayout);

                    imageView2.SetAdjustViewBounds(true);
                    imageView2.SetScaleType(ImageView.ScaleType.FitCenter);

                    viewGroup.AddView(imageView2);
                    AddViewToGrid(gridJobCounts, 0, 2, viewGroup);
                }
                else if (ViewModel.AssignedColumnHeader?.Initials != null)
                {
                    ConstraintLayout viewGroup = new ConstraintLayout(Activity);

                    int circleSize = (int)(Resources.GetDimension(Resource.Dimension.job_count_height_width));
                    float smallViewSizePercentage = 0.6f;

                    var layoutParams = new ConstraintLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

                    var imageView = GetImageView(Resource.Drawable.white_circle_bg, null, layoutParams);
                    viewGroup.AddView(imageView);

                    var newLayout = new ConstraintLayout.LayoutParams(0, 0);
                    newLayout.EndToEnd = imageView.Id;
                    newLayout.BottomToBottom = imageView.Id;
                    newLayout.MatchConstraintPercentWidth = smallViewSizePercentage;
                    newLayout.MatchConstraintPercentHeight = smallViewSizePercentage;
                    // Radius for the smaller initials circle. With a dimension of 100 px,
                    // (int)(100 * 0.6) = 60 and 60 / 2 = 30.
                    int actualCircleSize = (Math.Max((int)(circleSize*smallViewSizePercentage), (int)(circleSize * smallViewSizePercentage)) / 2);

                    var imageView2 = GetImageView(null, new CircledText
                        (
                            actualCircleSize,
                            Colour.NormeTixGreen.ToAndroidColor(),
                            Colour.NormeTixGreen.ToAndroidColor(),
                            ViewModel.AssignedColumnHeader?.Initials ?? ""
                        ), newLayout);

                    imageView2.SetAdjustViewBounds(true);
                    imageView2.SetScaleType(ImageView.ScaleType.FitCenter);

                    viewGroup.AddView(imageView2);
                    AddViewToGrid(gridJobCounts, 0, 2, viewGroup);
                } else {
                    // No role and no initials, so the badge is a white account icon.
                    ConstraintLayout viewGroup = new ConstraintLayout(Activity);
                    float smallViewSizePercentage = 0.6f;


                    var layoutParams = new ConstraintLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                    var imageView = GetImageView(Resource.Drawable.white_circle_bg, null, layoutParams);
                    viewGroup.AddView(imageView);

                    var newLayout = new ConstraintLayout.LayoutParams(0, 0);
                    newLayout.EndToEnd = imageView.Id;
                    newLayout.BottomToBottom = imageView.Id;
                    newLayout.MatchConstraintPercentWidth = smallViewSizePercentage;
                    newLayout.MatchConstraintPercentHeight = smallViewSizePercentage;

                    var imageView2 = GetImageView(Resource.Drawable.white_account, null, newLayout);

                    imageView2.SetAdjustViewBounds(true);
                    imageView2.SetScaleType(ImageView.ScaleType.FitCenter);

                    viewGroup.AddView(imageView2);
                    AddViewToGrid(gridJobCounts, 0, 2, viewGroup);
                }
            }

            // Column 3's header, shown only when unassigned counts are.
            if (ViewModel.ShowUnassignedJobCounts)
            {
                AddImageToGrid(gridJobCounts, 0, 3, Resource.Drawable.white_warning);
            }

            // Each job type becomes one row, placed from its index in the collection.
            foreach (JobTypeCountViewModel jobTypeCount in ViewModel.JobTypeCounts)
            {
                AddJobTypeCountView(jobTypeCount);
            }

            // Row 0 is headers, so with 3 job types in rows 1 to 3, the first extra row is 4.
            int nextRow = ViewModel.JobTypeCounts.Count + 1;

            // The capital works row has an icon in column 0, an assigned count in column 1 and,
            // optionally, an unassigned count in column 3. It has no flagged column.
            if (ViewModel.ShowCapitalWorksCounts)
            {
                AddImageToGrid(gridJobCounts, nextRow, 0, Resource.Drawable.capital_works);
                int width = (int)Resources.GetDimension(Resource.Dimension.job_count_label_width);
                int height = (int)Resources.GetDimension(Resource.Dimension.job_count_label_height);
                AddLabelToGrid(gridJobCounts, ViewModel.CapitalWorksAssignedCount, nextRow, 1, width, height, onClickCommand: ViewModel.CapitalWorksAssignedCommand);
                if (ViewModel.ShowCapitalWorksUnassigned)
                {
                    AddLabelToGrid(gridJobCounts, ViewModel.CapitalWorksCount, nextRow, 3, width, height, onClickCommand: ViewModel.CapitalWorksCommand);
                }
                // Moves down so the ETS row lands below capital works, or takes its row when
                // capital works is hidden.
                nextRow += 1;
            }

            if (ViewModel.ShowEtsCounts)
            {
                // Column 0 of the ETS row is a coloured text label, not an icon. It gets no size,
                // so it wraps its text, and no command, so a click on it does nothing.
                AddLabelToGrid(gridJobCounts, ViewModel.EtsTerm, nextRow, 0, backgroundColourResource: Resource.Color.counts_button_left_and_right, foregroundColourResource: Android.Resource.Color.White);

                int width = (int)Resources.GetDimension(Resource.Dimension.job_count_label_width);
                int height = (int)Resources.GetDimension(Resource.Dimension.job_count_label_height);
                AddLabelToGrid(gridJobCounts, ViewModel.EtsAssignedCount, nextRow, 1, width, height, onClickCommand: ViewModel.EtsAssignedCommand);

                if (ViewModel.ShowEtsFlagged)
                {
                    AddLabelToGrid(gridJobCounts, ViewModel.EtsFlaggedCount, nextRow, 2, width, height, onClickCommand: ViewModel.EtsFlaggedCommand);
                }

                if (ViewModel.ShowEtsUnassigned)
                {
                    AddLabelToGrid(gridJobCounts, ViewModel.EtsCount, nextRow, 3, width, height, onClickCommand: ViewModel.EtsCommand);
                }
            }

            // All labels now exist, so their queued click handlers are attached in one pass.
            _clickThroughHandlers.ForEach(h => h.AddHandler());
        }

        /// <summary>
        /// Adds one job type's icon and count labels. Its row is its collection index plus one, to
        /// leave row 0 for the headers.
        /// </summary>
        private void AddJobTypeCountView(JobTypeCountViewModel jobTypeCount)
        {
            int row = ViewModel.JobTypeCounts.IndexOf(jobTypeCount) + 1;

            GridLayout gridJobCounts = _rootView.FindViewById<GridLayout>(Resource.Id.job_counts_grid_layout);


            Drawable drawable = GetJobTypeIcon(jobTypeCount);
            int size = (int)Resources.GetDimension(Resource.Dimension.job_count_image_size);
            // Job type icons use their own square size rather than the default cell size used by
            // the headers.
            AddImageToGrid(gridJobCounts, row, 0, drawable, size, size);

            int width = (int)Resources.GetDimension(Resource.Dimension.job_count_label_width);
            int height = (int)Resources.GetDimension(Resource.Dimension.job_count_label_height);
            // Every row shares the same commands and passes its own JobTypeCountViewModel as the
            // parameter, so the command knows which job type was tapped.
            AddLabelToGrid(gridJobCounts, jobTypeCount.AssignedCount, row, 1, width, height, onClickCommand: ViewModel.AssignedCommandForJobType, commandParameter: jobTypeCount);
            // The flagged and total columns follow the same flags as the header icons, so data
            // cells line up under their headers.
            if (ViewModel.ShowFlaggedJobCounts)
            {
                AddLabelToGrid(gridJobCounts, jobTypeCount.FlaggedCount, row, 2, width, height, onClickCommand: ViewModel.FlaggedCommandForJobType, commandParameter: jobTypeCount);
            }
            if (ViewModel.ShowUnassignedJobCounts)
            {
                AddLabelToGrid(gridJobCounts, jobTypeCount.TotalCount, row, 3, width, height, onClickCommand: ViewModel.TotalCommandForJobType, commandParameter: jobTypeCount);
            }
        }

        /// <summary>
        /// Overload for a ready-made drawable with an explicit size.
        /// </summary>
        private void AddImageToGrid(GridLayout gridJobCounts, int row, int column, Drawable drawable, int width, int height)
        {
            AddImageToGrid(gridJobCounts, row, column, null, drawable, width, height);
        }
        /// <summary>
        /// Overload for a drawable resource ID; without a size it uses the default square cell.
        /// </summary>
        private void AddImageToGrid(GridLayout gridJobCounts, int row, int column, int imageResourceID, int? width = null, int? height = null)
        {
            AddImageToGrid(gridJobCounts, row, column, imageResourceID, null, width, height);
        }

        /// <summary>
        /// Places an ImageView in a fixed grid cell. InvokeSpec(row) and InvokeSpec(column) pin it
        /// to that exact cell rather than the next free one.
        /// </summary>
        private void AddImageToGrid(GridLayout gridJobCounts, int row, int column, int? imageResourceID, Drawable drawable, int? width, int? height)
        {
            GridLayout.LayoutParams layout = new GridLayout.LayoutParams(GridLayout.InvokeSpec(row), GridLayout.InvokeSpec(column));
            layout.SetGravity(GravityFlags.Center);
            var size = Resources.GetDimension(Resource.Dimension.job_count_height_width);
            // A null width or height falls back to the job_count_height_width dimension, so cells
            // are square by default.
            layout.Width = width ?? (int)size;
            layout.Height = height ?? (int)size;
            layout.TopMargin = (int)Resources.GetDimension(Resource.Dimension.job_count_double_width);

            var imageView = GetImageView(imageResourceID, drawable, layout);

            gridJobCounts.AddView(imageView);
        }

        /// <summary>
        /// Puts a composite view in a grid cell. It always uses the default square size and top
        /// margin, and replaces any layout params the view already had.
        /// </summary>
        private void AddViewToGrid(GridLayout gridJobCounts, int row, int column, View view)
        {
            GridLayout.LayoutParams layout = new GridLayout.LayoutParams(GridLayout.InvokeSpec(row), GridLayout.InvokeSpec(column));
            layout.SetGravity(GravityFlags.Center);
            var size = Resources.GetDimension(Resource.Dimension.job_count_height_width);
            layout.Width = (int)size;
            layout.Height = (int)size;
            layout.TopMargin = (int)Resources.GetDimension(Resource.Dimension.job_count_double_width);
            view.LayoutParameters = layout;
            gridJobCounts.AddView(view);
        }

        /// <summary>
        /// Creates an ImageView with a freshly generated ID, which the ConstraintLayout badge
        /// constraints need to refer to it. If both a resource and a drawable are given, the
        /// drawable is set last and is the one shown.
        /// </summary>
        private ImageView GetImageView(int? imageResourceID, Drawable drawable, ViewGroup.LayoutParams layoutParams)
        {
            ImageView imageView = new ImageView(this.Activity);
            imageView.Id = View.GenerateViewId();
            imageView.LayoutParameters = layoutParams;
            if (imageResourceID != null)
            {
                imageView.SetImageResource(imageResourceID.Value);
            }
            if (drawable != null)
            {
                imageView.SetImageDrawable(drawable);
            }

            return imageView;
        }

        /// <summary>
        /// Adds a centred TextView to a grid cell. It wraps its content when no size is given and
        /// uses the counts_text colour unless a foreground colour resource is passed.
        /// </summary>
        private void AddLabelToGrid(GridLayout gridJobCounts, string text, int row, int column, int? width = null, int? height = null, int? backgroundColourResource = null, int? foregroundColourResource = null, ICommand onClickCommand = null, object commandParameter = null)
        {
            TextView textView = new TextView(Activity);
            GridLayout.LayoutParams textViewLayout = new GridLayout.LayoutParams(GridLayout.InvokeSpec(row), GridLayout.InvokeSpec(column));
            textViewLayout.SetGravity(GravityFlags.Center);
            textViewLayout.Width = width ?? ViewGroup.LayoutParams.WrapContent;
            textViewLayout.Height = height ?? ViewGroup.LayoutParams.WrapContent;
            textView.LayoutParameters = textViewLayout;
            textView.Text = text;
            textView.Gravity = GravityFlags.Center;
            textView.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(Activity, foregroundColourResource ?? Resource.Color.counts_text)));
            if (backgroundColourResource != null)
            {
                textView.SetBackgroundResource(backgroundColourResource.Value);
            }
            // Text shrinks or grows to fit between 9 and 18 in steps of 1, where unit 2 is
            // Android's scaled-pixel (sp) unit.
            textView.SetAutoSizeTextTypeUniformWithConfiguration(9, 18, 1, 2);
            textView.Clickable = true;
            // The click handler is only queued here; it runs the command with its parameter, and a
            // null command makes the click do nothing.
            _clickThroughHandlers.Add(new Handler<EventHandler>((sender,e) => { onClickCommand?.Execute(commandParameter); }, handler => textView.Click += handler, handler => textView.Click -= handler));

            gridJobCounts.AddView(textView);
        }

        /// <summary>
        /// Picks the booking icon for Routine, the incident icon for Hazard and the generic job
        /// icon otherwise, then tints it with the job type's colour.
        /// </summary>
        private Drawable GetJobTypeIcon(JobTypeCountViewModel jobType)
        {
            Drawable drawable = ContextCompat.GetDrawable(Context, Resource.Drawable.job);
            switch (jobType.ActivityType)
            {
                case ActivityType.Routine:
                    drawable = ContextCompat.GetDrawable(Context, Resource.Drawable.booking);
                    break;
                case ActivityType.Hazard:
                    drawable = ContextCompat.GetDrawable(Context, Resource.Drawable.incident);
                    break;
            }
            // Mutate keeps the tint off other users of the same drawable resource. The colour is
            // accepted with or without a leading '#': "1A2B3C" and "#1A2B3C" both become
            // "#1A2B3C". SrcAtop tints only the icon's opaque pixels.
            drawable.Mutate().SetColorFilter(AndroidX.Core.Graphics.BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(Android.Graphics.Color.ParseColor("#" + jobType.IconColour.TrimStart('#')), AndroidX.Core.Graphics.BlendModeCompat.SrcAtop));
            return drawable;
        }

        /// <summary>
        /// Keeps the grid in step with the JobTypeCounts collection. Only Add and Reset change the
        /// grid: Add appends rows for the new items, and Reset rebuilds everything.
        /// </summary>
        private void JobTypeCountsListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Move:
                    {
                        break;
                    }
                case NotifyCollectionChangedAction.Add:
                    {
                        // Each added item is placed by its current index, so its row matches its
                        // position in the collection.
                        foreach (object item in e.NewItems)
                        {
                            if (item is JobTypeCountViewModel jobTypeCount)
                            {
                                AddJobTypeCountView(jobTypeCount);
                            }
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Replace:
                    {
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    ReloadJobTypeCountViews();
                    break;
            }
        }

        /// <summary>
        /// Builds the view, shows the profile picture, wires the toolbar and collection events,
        /// draws the grid and then attaches the lifetime handlers.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Inflated through MvvmCross so that bindings declared in the layout connect to the
            // ViewModel.
            _rootView = this.BindingInflate(Resource.Layout.view_job_home, null);

            
            _imgUserProfile = _rootView.FindViewById<ImageButton>(Resource.Id.imgUserProfile);
            ViewModel.PropertyChanged += ViewModelPropertyChanged;
            // Forced so the picture is drawn into the new ImageButton even when the path matches
            // the one from an earlier view.
            SetUserProfileImage(forceReload: true);

            // The toolbar belongs to the host activity, so it is looked up there; its navigation
            // button runs the settings command.
            AndroidX.AppCompat.Widget.Toolbar toolbar = Activity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.Title = "Home";
            _handlers.Add(new Handler<EventHandler<AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs>>(Toolbar_NavigationOnClick, handler => toolbar.NavigationClick += handler, handler => toolbar.NavigationClick -= handler));

            // The collection subscription is wrapped like the others so that OnDestroyView removes
            // it.
            _handlers.Add(new Handler(() => ViewModel.JobTypeCounts.CollectionChanged += JobTypeCountsListChanged, () => ViewModel.JobTypeCounts.CollectionChanged -= JobTypeCountsListChanged));

            // The grid is built once here from current data, and later updates come through
            // collection and property changes.
            ReloadJobTypeCountViews();

            _handlers.Add(new Handler(() => ViewModel.ReloadProfileImage += ViewModel_ReloadProfileImage, () => ViewModel.ReloadProfileImage -= ViewModel_ReloadProfileImage));

            _handlers.ForEach(handler => handler.AddHandler());

            var systemUserTextFilterViewModel = ViewModel.SystemUserTextFilterViewModel;
            
            // Tapping a timesheet row runs that row's own TapAction, with no parameter.
            _rootView.FindViewById<DashboardTimesheetLayout>(Resource.Id.dashboard_timesheet_layout_include).ItemClick = new MvvmCross.Commands.MvxCommand<ITimesheetCountViewModel>((vm) => vm.TapAction?.Execute(null));

            return _rootView;
        }

        private void Toolbar_NavigationOnClick(object sender, AndroidX.AppCompat.Widget.Toolbar.NavigationClickEventArgs e)
        {
            ViewModel.SettingsCommand?.Execute(null);
        }

        /// <summary>
        /// Removes the lifetime subscriptions and clears the list, so a recreated view adds a fresh
        /// set rather than duplicates.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _handlers.ForEach(handler => handler.RemoveHandler());
            _handlers.Clear();
        }

        /// <summary>
        /// Each step is awaited before the next starts. The job type counts are fetched once, and
        /// that same list feeds both the settings and permissions load and the count update.
        /// </summary>
        public async override void OnResume()
        {
            base.OnResume();
            await ViewModel.LoadContractData();
            var jobTypeCounts = await ViewModel.GetJobTypeCountViewModels();
            await ViewModel.LoadSettingsAndPermissions(jobTypeCounts);
            await ViewModel.UpdateJobTypeCounts(jobTypeCounts);
            await ViewModel.LoadSurveillanceData();
            await ViewModel.SetNonJobTypeCounts();
            await ViewModel.UpdateTimesheetCounts();
        }

        /// <summary>
        /// Adds a text filter to each user dropdown in the filter layout. Each child is expected to
        /// contain a dropDownView spinner.
        /// </summary>
        private void AddTextFilterToUserDropdowns()
        {
            MvxLinearLayout layoutUserFilter = _rootView.FindViewById<MvxLinearLayout>(Resource.Id.filter_layout_sync_wrap);
            for (int i = 0; i < layoutUserFilter.ChildCount; i++)
            {
                ExtendedSpinner dropDownView = layoutUserFilter.GetChildAt(i)
                    .FindViewById<ExtendedSpinner>(Resource.Id.dropDownView);

                // An item counts as present in a list when some list entry has the same non-null
                // system user ID or, failing that, the same non-null company ID.
                dropDownView.FilterManager = new ExtendedSpinner.ExtendedSpinnerFilterManager<int, CompanyOrSystemUser>(dropDownView)
                {
                    Comparison = (list, companyOrUserA) => list.Any(companyOrUserB =>
                    {
                        // Null list entries never match. System user IDs are compared before
                        // company IDs.
                        if (companyOrUserB != null)
                        {
                            if (companyOrUserB.SystemUser?._id != null && companyOrUserB.SystemUser._id == companyOrUserA.SystemUser?._id)
                            {
                                return true;
                            }
                            else if (companyOrUserB.Company?._id != null && companyOrUserB.Company._id == companyOrUserA.Company?._id)
                            {
                                return true;
                            }
                        }
                        return false;
                    })
                };
                // All dropdowns share the view model's CompanyOrUserTextFilterViewModel as their
                // filter text source.
                TextSpinnerFilterView<string, CompanyOrSystemUser> textSpinnerFilterView = new TextSpinnerFilterView<string, CompanyOrSystemUser>(base.Context)
                {
                    FilterViewModel = ViewModel.CompanyOrUserTextFilterViewModel
                };
                dropDownView.AddFilterView(textSpinnerFilterView);
            }
        }

        /// <summary>
        /// Updates the profile picture, the initials image or the dropdown filters when the
        /// matching view model property changes; other properties are ignored.
        /// </summary>
        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.UserProfilePictureFilename):
                    SetUserProfileImage(forceReload: false);
                    break;
                case nameof(ViewModel.UserInitials):
                    SetUserInitialsImage();
                    break;
                case nameof(DashboardViewModel.InitializeTask):
                    // The filters need a Context to create views, so they are skipped when the
                    // fragment is not attached.
                    if (Context != null)
                    {
                        AddTextFilterToUserDropdowns();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The view model asks for a reload when the file may have changed under the same name, so
        /// the unchanged-path check has to be bypassed.
        /// </summary>
        private void ViewModel_ReloadProfileImage(object sender, EventArgs e)
        {
            SetUserProfileImage(forceReload: true);
        }

        /// <summary>
        /// Shows the circular profile picture, trying the full-size photo and then its thumbnail.
        /// Without forceReload, an unchanged path is skipped to avoid decoding it
        /// again.
        /// </summary>
        private void SetUserProfileImage(bool forceReload)
        {
            // An empty or missing filename clears the picture.
            if (!String.IsNullOrEmpty(ViewModel.UserProfilePictureFilename))
            {
                // The file service comes from MvvmCross's IoC container and turns a filename into
                // a full-size or thumbnail path.
                IFileService fileService = Mvx.IoCProvider.Resolve<IFileService>();
                var path = fileService.GetImagePath(ImageType.FullSize, ViewModel.UserProfilePictureFilename);
                if (!forceReload && _profileImagePath == path)
                {
                    return;
                }

                _profileImagePath = path;

                AndroidX.Core.Graphics.Drawable.RoundedBitmapDrawable defaultProfilePicture = null;
                if (System.IO.File.Exists(_profileImagePath))
                {
                    defaultProfilePicture = GetCircledBitmap(_profileImagePath);
                }

                // When the full-size photo is not there, its thumbnail is tried.
                if (defaultProfilePicture == null)
                {
                    path = fileService.GetImagePath(ImageType.Thumbnails, ViewModel.UserProfilePictureFilename);
                    if (!forceReload && _profileImagePath == path)
                    {
                        return;
                    }

                    _profileImagePath = path;
                    if (System.IO.File.Exists(_profileImagePath))
                    {
                        defaultProfilePicture = GetCircledBitmap(_profileImagePath);
                    }
                }

                // If neither file exists or decodes, the picture already shown is left in place.
                if (defaultProfilePicture != null)
                {
                    _imgUserProfile.SetImageDrawable(defaultProfilePicture);
                }
            }
            else
            {
                _imgUserProfile.SetImageDrawable(null);
            }
        }

        /// <summary>
        /// Draws the user's initials in a circle on the activity's toolbar padding button. Its
        /// radius is half the wider of the padding and profile buttons; for example, widths 96 and
        /// 120 give 60.
        /// </summary>
        private void SetUserInitialsImage()
        {
            // Does nothing when the fragment is detached, since both buttons are found through the
            // activity.
            if(Activity != null)
            {
                var imgToolbarPadding = Activity.FindViewById<ImageButton>(Resource.Id.imgToolbarPadding);
                var imgToolbarPaddingUserAdmin = Activity.FindViewById<ImageButton>(Resource.Id.imgUserProfile);
                if(imgToolbarPadding != null)
                {
                    imgToolbarPadding.SetImageDrawable(new CircledText(
                        Math.Max(imgToolbarPadding.Width, imgToolbarPaddingUserAdmin.Width) / 2,
                        Colour.NormeTixGreen.ToAndroidColor(),
                        Colour.NormeTixGreen.ToAndroidColor(),
                        ViewModel.UserInitials
                        ));
                }
            }
        }

        /// <summary>
        /// Decodes the file into a bitmap drawable clipped to a circle. It returns null when the
        /// fragment is detached, which SetUserProfileImage treats like a missing file.
        /// </summary>
        private RoundedBitmapDrawable GetCircledBitmap(string path)
        {
            if(Activity != null)
            {
                var roundedBitmapDrawable = RoundedBitmapDrawableFactory.Create(Resources, path);
                roundedBitmapDrawable.Circular = true;
                return roundedBitmapDrawable;
            }
            return null;
        }
    }
}
