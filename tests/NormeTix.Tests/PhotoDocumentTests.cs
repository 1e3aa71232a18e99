/*
 * Drives the app as a device through scripted runs to check that job photos and documents are
 * stored, synced and opened. A photo is picked from the gallery and a document from the file
 * picker, each by the path of a file the test writes. Results are checked on three sides: the
 * device's SQLite database, the server database through the harness, and the server's image and
 * blob URLs over HTTP. The static constructor registers the "section,index" converter before any
 * test script taps a list item. Uploads that run on after a script ends are awaited by polling
 * with Eventually.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using MvvmCross;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Settings;
using SkiaSharp;
using SQLite;
using Xunit;

namespace NormeTix.Tests
{
    /// <summary>
    /// Photos and documents on the seed's job, through the device: the media and file
    /// picker stand-ins take the path of a file the test writes.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class PhotoDocumentTests
    {
        /// <summary>
        /// Each script line sets a property, runs a command or answers the next prompt. OpenJob
        /// selects the second tab and opens the first job listed there. Sync only selects that tab,
        /// and the later assertions on server state rely on that run having synced.
        /// </summary>
        const string OpenJob = "set SelectedTabIndex 1\nrun JobEditIndexCommand 0";
        const string Sync = "set SelectedTabIndex 1";
        /// <summary>
        /// The script ends in "answer " so that the caller appends the picked file's path as the
        /// last answer, after the sharing choice and the picker choice.
        /// </summary>
        const string Attach = "\nrun AddCommand\nanswer Just users in my organisation\nanswer Browse for file\nanswer ";
        // A finger drawn with the widest brush over the photo (64 by 48, fitted into the device's 1080 by 1920 drawing view) from its pixel (4, 4) to (60, 44).
        const string Annotate = "\nrun EditCommand\nrun SelectColourCommand #0060b7\nrun SelectWidthCommand 40\nstroke 68,345 1012,1020\nrun SaveCommand\nrun CloseCommand";

        /// <summary>
        /// One client is shared by every test here for reading the server's images and document
        /// blobs.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// Shared through the xUnit collection, so each test first asks it for its own logged-in
        /// device folder.
        /// </summary>
        readonly AppHarness _app;

        /// <summary>
        /// Runs once, before the first test of the class, so "0,0" tap arguments already convert
        /// when a script uses them.
        /// </summary>
        static PhotoDocumentTests()
        {
            Taps();
        }

        /// <summary>A tap on an item of a sectioned list gives the view model its (section, index), typed "0,1".</summary>
        internal static void Taps() => TypeDescriptor.AddAttributes(typeof(Tuple<int, int>), new TypeConverterAttribute(typeof(SectionAndIndex)));

        public PhotoDocumentTests(AppHarness app)
        {
            _app = app;
        }

        [Fact]
        public void APhotoAddedToAJobIsStoredAndReachesTheServer()
        {
            // A fresh folder per test keeps one test's photos and documents out of another's
            // database.
            var folder = _app.LoggedIn();
            var picked = Jpeg(folder);

            // Only this run's output is checked for the photo count; the second run pushes the new
            // photo to the server.
            var run = _app.Run(folder, OpenJob + AddPhoto(picked));
            _app.Run(folder, Sync);

            Assert.Contains("PhotoCount = \"1 photo attached to this job\"", run.Output);
            // After the sync the device's photo row must hold a positive id. The server row is
            // found by UniqueID, which is shared by the device and the server.
            var photo = JobPhoto(folder);
            Assert.True(photo._id > 0);
            var stored = _app.Server(db => db.Table<Photo>().Single(p => p.UniqueID == photo.UniqueID));
            // Comparing tuples makes the source table, the row and the image type one assertion.
            Assert.Equal(("Job", 1, (int)DatabaseValue.PhotoType.During), (stored.SourceTableName, stored.SourceTableID, stored.ImageType));
            // The server's image must equal the picked file byte for byte, so the photo reaches it
            // without being re-encoded.
            Assert.Equal(File.ReadAllBytes(picked), Http.GetByteArrayAsync($"{_app.Url}GetImage.aspx?id={stored._id}").Result);
        }

        [Fact]
        public void APhotoNoLongerOnTheDeviceIsDownloadedForTheGalleryAndOpened()
        {
            var folder = _app.LoggedIn();
            var picked = Jpeg(folder);
            _app.Run(folder, OpenJob + AddPhoto(picked));
            _app.Run(folder, Sync);
            // Both the full-size file and the thumbnail are deleted, so the gallery cannot fall
            // back on either and must download.
            var (full, thumbnail) = Files(JobPhoto(folder));
            File.Delete(full);
            File.Delete(thumbnail);

            // "0,0" is turned into a Tuple of section 0 and item 0 by SectionAndIndex.
            var run = _app.Run(folder, OpenJob + "\nrun ViewPhotosCommand\nrun OpenPhotosCommand 0,0");

            Assert.Contains("ChildHeaderTitle = \"Photos for This Job (1)\"", run.Output);
            Assert.Contains("== ImageEditView (ImageEditViewModel)", run.Output);
            // The download must leave a thumbnail again and a full image identical to the file
            // that was picked.
            Assert.True(File.Exists(thumbnail));
            Assert.Equal(File.ReadAllBytes(picked), File.ReadAllBytes(full));
        }

        [Fact]
        public void AnAnnotatedPhotoIsSavedAndReachesTheServer()
        {
            var folder = _app.LoggedIn();
            var picked = Jpeg(folder);
            _app.Run(folder, OpenJob + AddPhoto(picked));
            _app.Run(folder, Sync);

            // Drawn on again after the save, the photo asks to be saved again when closed.
            var edit = _app.Run(folder, OpenJob + "\nrun ViewPhotosCommand\nrun OpenPhotosCommand 0,0" + Annotate.Replace("run CloseCommand", "run EditCommand\nstroke 68,345 1012,1020\nrun CloseCommand\nanswer Save"));
            // The sync after the edit carries the saved photo to the server.
            _app.Run(folder, Sync);

            // The prompt only shows because of the second stroke drawn after the first save.
            Assert.Contains("? Would you like to save your changes?", edit.Output);

            var photo = JobPhoto(folder);
            // The device's full-size file must carry the stroke, and the server's image must be
            // those same bytes.
            var saved = File.ReadAllBytes(Files(photo).Full);
            AssertStroke(saved);
            Assert.Equal(saved, Http.GetByteArrayAsync($"{_app.Url}GetImage.aspx?id={photo._id}").Result);
        }

        [Fact]
        public void ADocumentAttachedToAJobIsUploadedToTheServersStorage()
        {
            var folder = _app.LoggedIn();
            var note = Path.Combine(folder, "note.txt");
            File.WriteAllText(note, "Cones left at the north end.");
            // A longer file of the new document's name, left in the upload folder, is written over whole.
            var upload = Directory.CreateDirectory(Path.Combine(folder, "files", "Documents", "Upload")).FullName;
            File.WriteAllText(Path.Combine(upload, "-1.txt"), "A longer note, left from an earlier upload.");

            // "show DocumentSections" prints the sections, so the output can confirm a "Job"
            // section.
            var run = _app.Run(folder, OpenJob + Attach + note + "\nshow DocumentSections");

            Assert.Contains("[0] SectionName=\"Job\", Title=\"Job\"", run.Output);
            // Waits until the device marks the document up to date, because its upload finishes
            // after the run.
            var document = Uploaded(folder);
            Assert.Equal(("note", ".txt"), (document.Name, document.FileExtension));
            // Equal bytes here mean that none of the longer leftover's tail survived in the
            // uploaded file.
            Assert.Equal(File.ReadAllBytes(note), Blob(document));
            var stored = _app.Server(db => db.Table<Document>().Single(d => d.UniqueID == document.UniqueID));
            // The server links the stored document to job 1 through a JobDocument row.
            Assert.Equal(1, _app.Server(db => db.Table<JobDocument>().Single(link => link.DocumentID == stored._id).JobID));

            // Shared with any organisation again; the next sync uploads it.
            _app.Run(folder, OpenJob + "\nrun DocumentSections[0].Documents[0].ChangeSharingCommand\nanswer Users from any organisation");
            _app.Run(folder, Sync);
            // Once the wider sharing has synced, the server's AllowedCompanyID is null.
            Assert.Null(_app.Server(db => db.Find<Document>(stored._id).AllowedCompanyID));
        }

        [Fact]
        public void ADocumentWhoseFileIsGoneIsNotUploadedEmpty()
        {
            var folder = _app.LoggedIn();
            var note = Path.Combine(folder, "note.txt");
            File.WriteAllText(note, "Barrier moved to the kerb.");
            // Attached offline; its file is then lost before a sync.
            _app.Run(folder, OpenJob + Attach + note, AppHarness.NoServer);
            File.Delete(Path.Combine(folder, "files", "Documents", "Upload", "-1.txt"));

            // Two syncs in a row show that a retry does not upload the missing file either.
            _app.Run(folder, Sync);
            _app.Run(folder, Sync);

            using (var db = new SQLiteConnection(Path.Combine(folder, "files", "NormeTix.db3")))
            {
                var document = db.Table<Document>().Single();
                // The document is not marked up to date, and the blob URL answers 404, so no empty
                // file was stored.
                Assert.NotEqual((int)DatabaseValue.DocumentFileStatus.UpToDate, document.LocalFileStatus);
                Assert.Equal(System.Net.HttpStatusCode.NotFound, Http.GetAsync($"{_app.Url}blobs/documents/{document._id}.txt").Result.StatusCode);
            }
        }

        [Fact]
        public void AnImageDocumentNotOnTheDeviceIsDownloadedOpenedAndItsChangesUploaded()
        {
            var folder = _app.LoggedIn();
            var picked = Jpeg(folder);
            _app.Run(folder, OpenJob + Attach + picked);
            var document = Uploaded(folder);
            // Resolved from the IoC left by the last run, so the path is the one the app itself
            // uses.
            var path = Mvx.IoCProvider.Resolve<ICloudService>().GetDocumentFilePath(document);
            File.Delete(path);

            // Opening the document goes through the download and then into the same drawing steps
            // as a photo.
            var run = _app.Run(folder, OpenJob + "\nrun OpenDocumentCommand 0,0" + Annotate);

            Assert.Contains("== ImageEditView (ImageEditViewModel)", run.Output);
            var saved = File.ReadAllBytes(path);
            AssertStroke(saved);
            // The upload of the edited file runs on after the script, so the blob is polled until
            // it matches.
            Eventually(() => Blob(document).SequenceEqual(saved));
        }

        [Fact]
        public void DocumentsAreClearedFromTheDeviceAndDownloadedAgainForOfflineUse()
        {
            var folder = _app.LoggedIn();
            var note = Path.Combine(folder, "note.txt");
            File.WriteAllText(note, "Traffic plan for the night works.");
            _app.Run(folder, OpenJob + Attach + note);
            var path = Mvx.IoCProvider.Resolve<ICloudService>().GetDocumentFilePath(Uploaded(folder));
            // Opens the settings, toggles automatic document downloads and confirms the prompt.
            const string Preferences = "run SettingsCommand\nrun JobDetailManagementViewCommand\nrun DownloadDocumentsAutomaticallyCommand\nanswer Yes";

            // Toggled twice in one run, the setting ends off, and the last toggle is the one that
            // asks to remove all documents.
            var cleared = _app.Run(folder, Preferences + "\nrun DownloadDocumentsAutomaticallyCommand\nanswer Yes");

            Assert.Contains("? Do you want to remove all documents from the device?", cleared.Output);
            Assert.False(File.Exists(path));
            Assert.False(Mvx.IoCProvider.Resolve<ISettingsService>().DownloadDocumentsAutomatically);

            // One more toggle, in a new run, turns the setting back on and downloads the documents
            // again.
            var downloaded = _app.Run(folder, Preferences);

            Assert.Contains("? This will download all documents", downloaded.Output);
            Assert.Equal(File.ReadAllBytes(note), File.ReadAllBytes(path));
            Assert.True(Mvx.IoCProvider.Resolve<ISettingsService>().DownloadDocumentsAutomatically);

            // A download cancelled before it starts ends quietly, and gives back no slot that it never took.
            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();
            // Wait rethrows any fault of the task, so this line passes only if the cancelled
            // download ends without an exception.
            Mvx.IoCProvider.Resolve<ICloudService>().DownloadFromCloud(DocumentType.Document, 1, null, cancellationToken: cancelled).Wait();
        }

        /// <summary>
        /// The answers pick the gallery, the "During" stage and the file path. The final empty
        /// answer closes the last prompt.
        /// </summary>
        static string AddPhoto(string path) => $"\nrun AddPhotoCommand\nanswer Gallery\nanswer During\nanswer {path}\nanswer";

        /// <summary>A small photo, as a camera would leave it in the gallery.</summary>
        internal static string Jpeg(string folder)
        {
            // Always written to the same picked.jpg, so a test that calls it again overwrites the
            // earlier photo.
            var path = Path.Combine(folder, "picked.jpg");
            using (var bitmap = new SKBitmap(64, 48))
            {
                // A single flat colour lets AssertStroke tell the stroke's blue from the untouched
                // orange.
                bitmap.Erase(SKColors.Orange);
                using (var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90))
                    File.WriteAllBytes(path, data.ToArray());
            }
            return path;
        }

        /// <summary>The blue stroke crosses the middle of the orange picture.</summary>
        static void AssertStroke(byte[] jpeg)
        {
            using (var bitmap = SKBitmap.Decode(jpeg))
            {
                // The middle pixel (32, 24) lies on the stroke and must be bluer than it is red.
                // The pixel (60, 4), near the top-right corner, must still be strongly red, so the
                // stroke did not cover the whole picture.
                var middle = bitmap.GetPixel(32, 24);
                Assert.True(middle.Blue > middle.Red, middle.ToString());
                Assert.True(bitmap.GetPixel(60, 4).Red > 200);
            }
        }

        static Photo JobPhoto(string folder)
        {
            // Single throws unless the device holds exactly one photo for job 1.
            using (var db = new SQLiteConnection(Path.Combine(folder, "files", "NormeTix.db3")))
                return db.Table<Photo>().Single(p => p.SourceTableName == "Job" && p.SourceTableID == 1);
        }

        /// <summary>The photo's full-size and thumbnail files where the app keeps them.</summary>
        static (string Full, string Thumbnail) Files(Photo photo)
        {
            var files = Mvx.IoCProvider.Resolve<IFileService>();
            // The file name is the photo's id followed by its extension, so id 5 with ".jpg" gives
            // "5.jpg" in both folders.
            var name = photo._id + photo.FileExtension;
            return (files.GetImagePath(ImageType.FullSize, name), files.GetImagePath(ImageType.Thumbnails, name));
        }

        /// <summary>The device's one document once its file is in the server's storage (the upload goes on after the sync).</summary>
        static Document Uploaded(string folder)
        {
            Document document = null;
            // Reopens the database on every poll, so each check reads what the app has written
            // since the last one.
            Eventually(() =>
            {
                using (var db = new SQLiteConnection(Path.Combine(folder, "files", "NormeTix.db3")))
                    document = db.Table<Document>().Single();
                return document.LocalFileStatus == (int)DatabaseValue.DocumentFileStatus.UpToDate;
            });
            return document;
        }

        byte[] Blob(Document document)
        {
            // A failed request gives an empty array, so a missing blob fails the equality check
            // instead of throwing.
            var response = Http.GetAsync($"{_app.Url}blobs/documents/{document._id}{document.FileExtension}").Result;
            return response.IsSuccessStatusCode ? response.Content.ReadAsByteArrayAsync().Result : new byte[0];
        }

        static void Eventually(Func<bool> done)
        {
            // Checks up to 100 times, 100 ms apart (about 10 seconds), then asserts a final call
            // so that a late success still passes.
            for (var i = 0; i < 100 && !done(); i++)
                Thread.Sleep(100);
            Assert.True(done());
        }

        class SectionAndIndex : TypeConverter
        {
            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                // "0,1" gives section 0 and index 1. Text without a comma, or with a part that is
                // not a number, throws.
                var numbers = ((string)value).Split(',').Select(int.Parse).ToArray();
                return Tuple.Create(numbers[0], numbers[1]);
            }
        }
    }
}
