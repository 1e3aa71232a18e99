/*
 * Shows a documents list as a tab in several host screens and opens a chosen document in another
 * installed app. The view model raises an open-file interaction, and the bound OpenFileInteraction
 * property subscribes to it. OnOpenFileInteraction then checks that some app can view the file,
 * launches that app through a FileProvider URI and remembers the document. When the app returns
 * any result other than cancelled, OnActivityResult asks the view model to re-upload the
 * remembered document.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using NormeTix.Droid.Views;
using NormeTix.Models;
using NormeTix.ViewModels;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using MvvmCross.Plugin.Messenger;
using System;
using NormeTix.Droid.Extensions;
using AndroidX.Core.Content;
using Java.IO;
using System.Linq;
using System.IO;
using Android.Webkit;
using Path = System.IO.Path;
using Xamarin.Auth;
using System.Collections.Generic;

namespace NormeTix.Droid.Views
{
    /// <summary>
    /// The same fragment is registered as the "Documents" tab for five host view models, and every
    /// one uses the same tabs and viewpager resource ids.
    /// </summary>
    [MvxTabLayoutPresentation(Title = "Documents",
          ActivityHostViewModelType = typeof(CapitalWorkTabViewModel),
          TabLayoutResourceId = Resource.Id.tabs,
          ViewPagerResourceId = Resource.Id.viewpager)]
    [MvxTabLayoutPresentation(Title = "Documents",
          ActivityHostViewModelType = typeof(CapitalWorkTaskTabViewModel),
          TabLayoutResourceId = Resource.Id.tabs,
          ViewPagerResourceId = Resource.Id.viewpager)]
    [MvxTabLayoutPresentation(Title = "Documents",
          ActivityHostViewModelType = typeof(EditAssetTabViewModel),
          TabLayoutResourceId = Resource.Id.tabs,
          ViewPagerResourceId = Resource.Id.viewpager)]
    [MvxTabLayoutPresentation(Title = "Documents",
          ActivityHostViewModelType = typeof(JobQuickViewTabViewModel),
          TabLayoutResourceId = Resource.Id.tabs,
          ViewPagerResourceId = Resource.Id.viewpager)]
    [MvxTabLayoutPresentation(Title = "Documents",
          ActivityHostViewModelType = typeof(EditSingleInspectionViewModel),
          TabLayoutResourceId = Resource.Id.tabs,
          ViewPagerResourceId = Resource.Id.viewpager)]
    [Register("DocumentListView")]
    public class DocumentListView : MvxFragment<DocumentListViewModel>
    {
        /// <summary>
        /// Subscriptions that are attached in OnCreateView and detached in OnDestroyView, kept
        /// together so each add has a matching remove.
        /// </summary>
        private readonly List<Handler> _handlers = new List<Handler>();
        /// <summary>
        /// Live weak subscription to the open-file interaction, replaced each time the bound
        /// interaction changes.
        /// </summary>
        private MvxValueEventSubscription<DocumentListViewModel.OpenFileNativeInteraction> _openFileSubscription;
        /// <summary>
        /// Document last handed to another app, read back in OnActivityResult to choose what to
        /// re-upload; a later open overwrites it.
        /// </summary>
        private Document _openedDocument;
        /// <summary>
        /// Request code that lets OnActivityResult recognise the launch made in
        /// OnOpenFileInteraction.
        /// </summary>
        private const int RequestOpenApp = 100;

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.fragment_document_list, null);
            var bindingSet = this.CreateBindingSet<DocumentListView, DocumentListViewModel>();
            // The one-way binding pushes the view model's interaction into the OpenFileInteraction
            // setter, and the subscription is made in that setter.
            bindingSet.Bind(this).For(view => view.OpenFileInteraction).To(vm => vm.OpenFileInteraction).OneWay();
            bindingSet.Apply();

            _handlers.Add(new Handler(
                () => ViewModel.WaitUntilTop += ViewModel_WaitUntilTop,
                () => ViewModel.WaitUntilTop -= ViewModel_WaitUntilTop
                ));
            _handlers.ForEach(handler => handler.AddHandler());

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _handlers.ForEach(handler => handler.RemoveHandler());
            // OnCreateView adds a new handler each time the view is recreated, so clearing the
            // list stops old entries from piling up and being detached again.
            _handlers.Clear();
        }

        public IMvxInteraction<DocumentListViewModel.OpenFileNativeInteraction> OpenFileInteraction
        {
            get
            {
                return _openFileInteraction;
            }
            set
            {
                // The old subscription is disposed first, so rebinding never leaves two
                // subscriptions calling OnOpenFileInteraction.
                if (_openFileSubscription != null)
                {
                    _openFileSubscription.Dispose();
                    _openFileSubscription = null;
                }

                _openFileInteraction = value;
                _openFileSubscription = _openFileInteraction.WeakSubscribe(OnOpenFileInteraction);
            }
        }

        IMvxInteraction<DocumentListViewModel.OpenFileNativeInteraction> _openFileInteraction;

        private void OnOpenFileInteraction(object sender, MvxValueEventArgs<DocumentListViewModel.OpenFileNativeInteraction> e)
        {
            // If no app handles ACTION_VIEW for this file, the method returns before Callback
            // runs, so the view model gets no reply.
            var viewToOpen = CanView(e.Value.FilePath) ? Android.Content.Intent.ActionView : null;
            var action = viewToOpen;

            if (action == null)
            {
                return;
            }

            // For "report.pdf", GetExtension gives ".pdf" and dropping the dot leaves "pdf", which
            // MimeTypeMap maps to a MIME type.
            var extension = Path.GetExtension(e.Value.FilePath).Replace(".", "");
            var fileUri = Android.Net.Uri.Parse(e.Value.FilePath);
            var file = new Java.IO.File(fileUri.Path);
            var mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);

            var intent = new Android.Content.Intent(action);
            // The file is shared as a content URI from the FileProvider whose authority is the
            // package name plus ".fileprovider", not as the raw path.
            intent.SetDataAndType(FileProvider.GetUriForFile(Application.Context, Application.Context.PackageName + ".fileprovider", file), mimeType);

            // Read permission is always granted; write permission is added only when the document
            // may be edited, so the other app can save into the same file.
            var flags = e.Value.CanEdit
                ? ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission | ActivityFlags.ClearTop | ActivityFlags.SingleTop
                : ActivityFlags.GrantReadUriPermission | ActivityFlags.ClearTop | ActivityFlags.SingleTop;

            // LaunchAdjacent exists only from API 24 (N) and asks for the viewer to open beside
            // this app in multi-window mode.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                flags |= ActivityFlags.LaunchAdjacent;
            }

            intent.SetFlags(flags);
            _openedDocument = e.Value.Document;
            StartActivityForResult(intent, RequestOpenApp);

            // Success is reported as soon as the activity starts, not when the other app finishes.
            e.Value.Callback(true);
        }

        private bool CanView(string filePath)
        {
            return CheckIntentAction(filePath, "android.intent.action.VIEW");
        }

        private bool CheckIntentAction(string filePath, string action)
        {
            // This query uses the plain parsed path, not the FileProvider URI used at launch; it
            // only asks whether any default handler matches the action and MIME type.
            var fileUri = Android.Net.Uri.Parse(filePath);
            var intent = new Android.Content.Intent(action);

            var extension = Path.GetExtension(filePath).Replace(".", "");
            var mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);

            intent.SetDataAndType(fileUri, mimeType);

            // A detached fragment has no Context, so the method answers that nothing can view the
            // file.
            if (this.Context == null)
                return false;
            
            return this.Context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly).Any();
        }

        public override void OnActivityResult(int requestCode, int resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Result code 0 is Result.Canceled; any other result is treated as a sign that the
            // file may have changed.
            if (requestCode == RequestOpenApp && resultCode != 0)
            {
                ViewModel.ReuploadChangedFileCommand.Execute(_openedDocument);
            }
        }

        private async void ViewModel_WaitUntilTop(object sender, DocumentListViewModel.WaitUntilTopEventArgs e)
        {
            // The handler is async void, so control goes back to the code raising the event at
            // this await; Top is set later, after WaitUntilTopmost(3000) completes.
            await Activity.WaitUntilTopmost(3000);
            e.Top = true;
        }
    }
}
