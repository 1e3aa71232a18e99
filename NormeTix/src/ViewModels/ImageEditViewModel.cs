/*
 * Opens a picture and lets the user draw freehand strokes over it with pan and zoom, then writes
 * the result back as a JPEG. The picture comes from a file path, a photo record, a document
 * record, or a white canvas for signing. Prepare stores the arguments, and Initialize loads the
 * saved brush settings and picks one loader. Every loader sets FilePath and decodes the file,
 * undoing its EXIF orientation. The Image and CanvasSize setters both rebuild the screen matrix,
 * so whichever arrives last fixes the fit. Strokes keep the matrix in force when drawn, and Draw
 * maps them back into image pixels. Sync messages re-point FilePath when an uploaded record gets a
 * new id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using SkiaSharp;
using DataServices = NormeTix.Data.DataServices;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Navigated to with ImageEditViewModelArguments and closed with an ImageEditViewModelResult,
    /// which carries a Changed flag and, for a signing canvas only, the encoded JPEG bytes.
    /// </summary>
    public class ImageEditViewModel
        : MvxViewModel<ImageEditViewModelArguments, ImageEditViewModelResult>, IClosableViewModel
    {
        private readonly DataServices.Settings.IDbSettingService _dbSettingService;
        private readonly IWritableRepositoryAsync<Document> _documentRepository;
        private readonly IFileService _fileService;
        private readonly IFileSystem _fileSystem;
        private readonly IImageService _imageService;
        private readonly ILogService _logService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private readonly IWritableRepositoryAsync<Photo> _photoRepository;
        private readonly IUserDialogs _userDialogService;

        /// <summary>
        /// Set by Prepare and read throughout, including by Initialize, the brush setting keys and
        /// the close logic, so Prepare must run before any of them.
        /// </summary>
        private ImageEditViewModelArguments _parameter;
        /// <summary>
        /// Kept in a field because an MvvmCross messenger subscription lasts only as long as its
        /// token is referenced.
        /// </summary>
        private readonly MvxSubscriptionToken _syncMessageSubscription;

        /// <summary>
        /// Only one of _photo and _document is ever set, by OpenPhoto or OpenDocument, and
        /// UpdateRepository checks _photo first.
        /// </summary>
        private Photo _photo;
        private Document _document;
        /// <summary>
        /// A null value makes SaveThumbnail skip writing a thumbnail. Only the file-path loader can
        /// leave it null, when the caller passes no thumbnail path.
        /// </summary>
        private string _thumbnailPath;

        /// <summary>
        /// Set true once SaveAndFinishEditing finishes and reset by each stroke movement;
        /// CloseCommandAction asks about saving only when Changed is set and this is false.
        /// </summary>
        private bool _changesSaved;

        // SKIA
        private SKSize _bitmapSize;
        /// <summary>
        /// True between StartPanZoom and EndPan or EndZoom, so repeated StartPan or StartZoom calls
        /// during one gesture keep the first anchor.
        /// </summary>
        private bool _isPanZoom;

        /// <summary>
        /// Translation of the current gesture, measured from its anchor by AdjustPan or given
        /// outright by SetPan, and reused by the zoom methods.
        /// </summary>
        private SKPoint _totalDistance;

        /// <summary>
        /// Holds the fit-to-canvas matrix computed by SetInitialMatrix.
        /// </summary>
        private SKMatrix _initialMatrix = SKMatrix.CreateIdentity();
        /// <summary>
        /// Snapshot of _matrix taken when a gesture starts; each update rebuilds from it, so
        /// repeated updates replace the previous one rather than compounding.
        /// </summary>
        private SKMatrix _panZoomStartMatrix = SKMatrix.CreateIdentity();
        private SKPoint _startPanZoomAnchor = SKPoint.Empty;
        /// <summary>
        /// Scale relative to the start of the current gesture, reset to 1 by StartPanZoom.
        /// </summary>
        private float _scale = 1;
        /// <summary>
        /// Current transform from image pixels to canvas coordinates, overwritten by DoPanZoom.
        /// </summary>
        private SKMatrix _matrix = SKMatrix.CreateIdentity();

        /// <summary>
        /// Finished strokes, each stored in screen coordinates together with the matrix and brush
        /// in force when it was completed.
        /// </summary>
        private readonly List<PathWithInfo> _completedPaths = new List<PathWithInfo>();
        private readonly List<PathWithInfo> _completedPathsBitmapRelative = new List<PathWithInfo>();
        /// <summary>
        /// Current brush. Colour and width changes mutate it, so each finished stroke keeps a clone
        /// instead.
        /// </summary>
        private readonly SKPaint _paintBrush;

        private bool _canEdit;
        private bool _editMode;
        private bool _changed;
        private string _title;

        private bool _colourPanelShowing;
        private bool _widthPanelShowing;
        private SKImage _image;
        /// <summary>
        /// Only a starting value, because Initialize immediately replaces it with the stored colour
        /// setting or the mode's default.
        /// </summary>
        private string _selectedColourHex = "#FF0000";
        private int _selectedWidth = 10;
        /// <summary>
        /// Stays empty until the view sets CanvasSize, and SetInitialMatrix does nothing while
        /// either dimension is zero.
        /// </summary>
        private SKSize _canvasSize = SKSize.Empty;
        /// <summary>
        /// Raised whenever what is drawn changes, so the view knows to repaint.
        /// </summary>
        private readonly MvxInteraction<TrueFalseInteraction> _invalidateCanvasInteraction = new MvxInteraction<TrueFalseInteraction>();


        public ImageEditViewModel(
            DataServices.Settings.IDbSettingService dbSettingService,
            IWritableRepositoryAsync<Document> documentRepository,
            IFileService fileService,
            IFileSystem fileSystem,
            IImageService imageService,
            ILogService logService,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService,
            IWritableRepositoryAsync<Photo> photoRepository,
            IUserDialogs userDialogService)
        {
            _dbSettingService = dbSettingService;
            _documentRepository = documentRepository;
            _fileService = fileService;
            _fileSystem = fileSystem;
            _imageService = imageService;
            _logService = logService;
            _messenger = messenger;
            _navigationService = navigationService;
            _photoRepository = photoRepository;
            _userDialogService = userDialogService;
            // Sync uploads can renumber the open photo or document; the handler keeps _id and
            // FilePath in step.
            _syncMessageSubscription = _messenger.Subscribe<SyncMessage>(OnSyncMessage);

            // Built from the default colour and width; Initialize then overwrites both through
            // SelectColour and SelectWidth. Round caps and joins smooth the polyline strokes made
            // from touch points.
            _paintBrush = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColor.Parse(SelectedColourHex),
                    StrokeWidth = SelectedWidth,
                    StrokeCap = SKStrokeCap.Round,
                    StrokeJoin = SKStrokeJoin.Round
                };
        }


        public override void Prepare(ImageEditViewModelArguments parameter)
        {
            _parameter = parameter;
        }


        /// <summary>
        /// Validates the arguments, loads brush settings, then opens exactly one source. A failure
        /// in any loader is caught below, which blocks editing but leaves the view open.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
            try
            {
                Title = _parameter?.Title ?? "Edit Image";
                CanEdit = _parameter.CanEdit;

                // None of the four load modes is given. The case is logged, reported to the user,
                // and the view closes with an empty result.
                if (_parameter.LoadByPhoto == null &&
                    _parameter.LoadByDocument == null &&
                    _parameter.LoadByPath == null &&
                    !_parameter.BlankCanvas)
                {
                    var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

                    await _logService.AddServerAndLocalLog(
                        LogLevel.Critical,
                        nameof(ImageEditViewModel),
                        "Opened with empty parameters",
                        fullSyncService.LastUsedHost,
                        true);

                    await _userDialogService.AlertAsync(
                        "Something went wrong when opening your image, please try again");

                    await _navigationService.Close(this, new ImageEditViewModelResult());
                    return;
                }
                
                // The loading indicator is disposed when the block ends, including when an
                // exception escapes to the catch below.
                using (_userDialogService.LoadingWithCatch("Loading..."))
                {
                    // Signing and markup keep separate colour settings. Without a stored value the
                    // fallback is blue for a blank canvas and red otherwise. SelectColour also
                    // saves the value back.
                    SelectColour(await _dbSettingService.GetStringValue(
                                     _parameter.BlankCanvas ? "BrushColourSigning" : "BrushColourMarkup") ??
                                 (_parameter.BlankCanvas ? BrushColours.Blue : BrushColours.Red));

                    // Width falls back to BrushSizes.Small (10) when no size is stored for the
                    // current mode.
                    SelectWidth(await _dbSettingService.GetIntValue(
                                    _parameter.BlankCanvas ? "BrushSizeSigning" : "BrushSizeMarkup",
                                    BrushSizes.Small) ?? BrushSizes.Small);

                    // Sources are tried in order: file path, then photo, then document, then blank
                    // canvas. A path wins even when a photo or document is also supplied.
                    if (_parameter.LoadByPath?.FilePath != null)
                    {
                        await OpenByFilePath(_parameter.LoadByPath.FilePath, _parameter.LoadByPath.ThumbnailPath);
                    }
                    else if (_parameter.LoadByPhoto?.PhotoId != null || _parameter.LoadByPhoto?.PhotoUniqueId != null)
                    {
                        await OpenPhoto(_parameter.LoadByPhoto.PhotoId, _parameter.LoadByPhoto.PhotoUniqueId);
                    }
                    else if (_parameter.LoadByDocument?.DocumentId != null
                             || _parameter.LoadByDocument?.DocumentUniqueId != null
                             || _parameter.LoadByDocument?.FilePath != null)
                    {
                        await OpenDocument(_parameter.LoadByDocument.DocumentId,
                                           _parameter.LoadByDocument.DocumentUniqueId,
                                           _parameter.LoadByDocument.FilePath);
                    }
                    else
                    {
                        // A signing canvas opens ready to draw, whereas loaded pictures start
                        // outside edit mode until EditCommand runs.
                        if (_parameter.BlankCanvas)
                        {
                            CreateBlankCanvas();
                            EditMode = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Turning CanEdit off keeps the user from drawing on a view whose image never
                // loaded; the view itself stays open.
                CanEdit = false;
                var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

                await _logService.AddServerAndLocalLog(
                    LogLevel.Critical,
                    nameof(ImageEditViewModel),
                    $"Failed to open photo: {_parameter.LoadByPhoto?.PhotoId}/{_parameter.LoadByPhoto?.PhotoUniqueId} " +
                    $"or document: {_parameter.LoadByDocument?.DocumentId}/{_parameter.LoadByDocument?.DocumentUniqueId} " +
                    $"or path: {_parameter.LoadByPath?.FilePath}",
                    ex,
                    fullSyncService.LastUsedHost,
                    false);

                // The wording says image for photo or path loads and document otherwise.
                await _userDialogService
                    .AlertAsync($"We weren't able to open your {(_parameter.LoadByPhoto != null || _parameter.LoadByPath != null ? "image" : "document")}.\n" +
                                "Please try again.\n" +
                                "If this problem persists, please report it via the support section in the menu.",
                                "Unable to open");
            }
        }


        /// <summary>
        /// Stores the caller's paths as given; a null thumbnail path means no thumbnail is written
        /// on save.
        /// </summary>
        private async Task OpenByFilePath(string filePath, string thumbnailPath)
        {
            FilePath = filePath;
            _thumbnailPath = thumbnailPath;
            await OpenImageFromFilePath($"Unable to open file by path {filePath}");
        }


        private async Task OpenPhoto(int? photoId, string photoUniqueId)
        {
            // Looks up by UniqueID first and falls back to the numeric id. A null id becomes 0 for
            // the lookup.
            _photo = photoUniqueId != null ? await _photoRepository.FindAsync(p => p.UniqueID == photoUniqueId) : null;

            if (_photo == null)
            {
                _photo = await _photoRepository.FindAsync(photoId ?? 0);
            }

            if (_photo == null)
            {
                await ErrorAndClose("Something went wrong when opening your photo, please try again",
                                    $"Unable to find photo {photoId} / {photoUniqueId}");
                return;
            }

            Title = _photo.Caption ?? Title;
            // Both the full-size image and its thumbnail are named after the record id plus its
            // file extension, e.g. id 42 with ".jpg" gives "42.jpg" in each folder.
            var fileName = $"{_photo._id}{_photo.FileExtension}";
            FilePath = _fileService.GetImagePath(ImageType.FullSize, fileName);
            _thumbnailPath = _fileService.GetImagePath(ImageType.Thumbnails, fileName);

            await OpenImageFromFilePath($"Unable to read photo {photoId} / {photoUniqueId}");
        }


        private async Task OpenDocument(int? documentId, string? documentUniqueId, string filePath)
        {
            // Same lookup order as OpenPhoto: UniqueID first, then numeric id, with 0 standing in
            // for a null id.
            _document = documentUniqueId != null 
                            ? await _documentRepository.FindAsync(d => d.UniqueID == documentUniqueId) 
                            : null;

            if (_document == null)
            {
                _document = await _documentRepository.FindAsync(documentId ?? 0);
            }

            if (_document == null)
            {
                await ErrorAndClose("Something went wrong when opening your document, please try again",
                                    $"Unable to find document {documentId} / {documentUniqueId}");
                return;
            }

            Title = _document?.Name ?? "Edit Document";
            // An explicit file path overrides the location derived from the record, but the
            // thumbnail is always derived from the record id with a ".jpg" extension.
            FilePath = filePath ?? 
                       _fileService.GetDocumentPath(
                           DocumentFolder.Document,
                           $"{_document._id}{_document.FileExtension}");
            _thumbnailPath = _document != null ? 
                                 _fileService.GetDocumentPath(
                                     DocumentFolder.Thumbnail,
                                     $"{_document._id}.jpg")
                                 : null;

            await OpenImageFromFilePath($"Unable to read document {documentId} / {documentUniqueId} / {filePath}");
        }


        /// <summary>
        /// Decodes whatever FilePath points at. An exception from opening or decoding propagates to
        /// the catch in Initialize instead of reaching ErrorAndClose here.
        /// </summary>
        private async Task OpenImageFromFilePath(string errorLog)
        {
            using var stream = _fileSystem.File.OpenRead(FilePath);
            if (stream != null)
            {
                Image = ReadAndRotateImage(stream);
            }

            // A null Image covers ReadAndRotateImage returning null when its drawing surface could
            // not be created.
            if (stream == null || Image == null)
            {
                await ErrorAndClose("Something went wrong reading your image, please try again", errorLog);
            }
        }


        /// <summary>
        /// Logs the message as critical, with the exception when one is given, then alerts the
        /// user. The view closes with an empty result unless close is false, as Save passes.
        /// </summary>
        private async Task ErrorAndClose(string userMessage, string log, bool close = true, Exception ex = null)
        {
            var fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();

            if (ex != null)
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(ImageEditViewModel), log, ex,
                                                       fullSyncService.LastUsedHost, true);
            }
            else
            {
                await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(ImageEditViewModel), log,
                                                       fullSyncService.LastUsedHost, true);
            }

            await _userDialogService.AlertAsync(userMessage);

            if (close)
            { 
                await _navigationService.Close(this, new ImageEditViewModelResult());
            }
        }
        
        
        /// <summary>
        /// Creates a blank SKImage if the ViewModel is to be used for signing
        /// </summary>
        public void CreateBlankCanvas()
        {
            // A fixed 1920x1080 white image gives signatures a known size, and the Image setter
            // fits it to the canvas.
            var info = new SKImageInfo(1920, 1080);
            var surface = SKSurface.Create(info);
            var canvas = surface.Canvas;
            canvas.Clear(SKColors.White);
            
            canvas.Flush();
            Image = surface.Snapshot();
        }
       

        /// <summary>
        /// Rotates an image based on it's EXIF data. This keeps the original image quality
        /// </summary>
        /// <param name="stream">Stream with the image data</param>
        /// <returns>Rotated image</returns>
        public SKImage ReadAndRotateImage(Stream stream)
        {
            int useWidth;
            int useHeight;

            // The codec is read only for EncodedOrigin. The stream is then rewound so
            // SKBitmap.Decode starts from the first byte, which requires a seekable stream.
            using var skStream = new SKManagedStream(stream);
            var skCodec = SKCodec.Create(skStream);
            stream.Position = 0;
            var bitmap = SKBitmap.Decode(stream);

            useWidth = bitmap.Width;
            useHeight = bitmap.Height;
            
            // The no-op default covers TopLeft and any orientation not listed, so the bitmap is
            // drawn as is.
            Action<SKCanvas> adaptCanvas = canvas => { };

            // This manages the rotation of the image
            #pragma warning disable RCS1251
            switch (skCodec.EncodedOrigin)
            {
                case SKEncodedOrigin.TopRight:
                    // Each lambda reads useWidth and useHeight when it runs, not when it is
                    // created. Centres are integer halves.
                    adaptCanvas = canvas => { canvas.Scale(-1, 1, useWidth / 2, useHeight / 2); };
                    break;
                case SKEncodedOrigin.BottomRight:
                    adaptCanvas = canvas => { canvas.RotateDegrees(180, useWidth / 2, useHeight / 2); };
                    break;
                case SKEncodedOrigin.BottomLeft:
                    adaptCanvas = canvas => { canvas.Scale(1, -1, useWidth / 2, useHeight / 2); };
                    break;
                case SKEncodedOrigin.LeftTop:
                    // For 90-degree orientations the output is sized with width and height
                    // swapped, e.g. a 4000x3000 bitmap tagged RightTop gets a 3000x4000 surface.
                    useWidth = bitmap.Height;
                    useHeight = bitmap.Width;
                    adaptCanvas = canvas =>
                        {
                            canvas.RotateDegrees(90, useWidth / 2, useHeight / 2);
                            canvas.Scale(useHeight * 1.0f / useWidth, -useWidth * 1.0f / useHeight, useWidth / 2, useHeight / 2);
                        };
                    break;
                case SKEncodedOrigin.RightTop:
                    useWidth = bitmap.Height;
                    useHeight = bitmap.Width;
                    adaptCanvas = canvas =>
                        {
                            // DrawBitmap stretches the 4000x3000 bitmap into the 3000x4000 rect.
                            // The scale by 4000/3000 and 3000/4000 about the centre undoes that
                            // stretch, and the 90-degree rotation turns the result back into
                            // 3000x4000.
                            canvas.RotateDegrees(90, useWidth / 2, useHeight / 2);
                            canvas.Scale(useHeight * 1.0f / useWidth, useWidth * 1.0f / useHeight, useWidth / 2, useHeight / 2);
                        };
                    break;
                case SKEncodedOrigin.RightBottom:
                    useWidth = bitmap.Height;
                    useHeight = bitmap.Width;
                    adaptCanvas = canvas =>
                        {

                            canvas.RotateDegrees(90, useWidth / 2, useHeight / 2);
                            // A negative factor on one axis adds a mirror to the rotation; the
                            // sign pattern is what separates the four rotated orientations.
                            canvas.Scale(-useHeight * 1.0f / useWidth, useWidth * 1.0f / useHeight, useWidth / 2, useHeight / 2);
                        };
                    break;
                case SKEncodedOrigin.LeftBottom:
                    useWidth = bitmap.Height;
                    useHeight = bitmap.Width;
                    adaptCanvas = canvas =>
                        {

                            canvas.RotateDegrees(90, useWidth / 2, useHeight / 2);
                            canvas.Scale(-useHeight * 1.0f / useWidth, -useWidth * 1.0f / useHeight, useWidth / 2, useHeight / 2);
                        };
                    break;
            }

            #pragma warning restore RCS1251
            
            var info = new SKImageInfo(useWidth, useHeight);
            using var surface = SKSurface.Create(info);
            using var paint = new SKPaint
            {
                IsAntialias = true
            };

            // Returning null lets OpenImageFromFilePath report the failure through ErrorAndClose.
            if (surface?.Canvas == null || paint == null)
            {
                return null;
            }

            adaptCanvas?.Invoke(surface.Canvas);
            // The bitmap is drawn into the surface's full rect with Mitchell cubic sampling, after
            // the orientation transform has been applied to the canvas.
            surface.Canvas.DrawBitmap(bitmap, info.Rect, new SKSamplingOptions(SKCubicResampler.Mitchell), paint);

            surface.Canvas.Flush();
            // The snapshot is taken before the using declarations dispose the surface and paint.
            return surface.Snapshot();
        }


        /// <summary>
        /// Initialises the matrix used to transform from the image on disk's
        /// resolution to the one that can be seen on screen
        /// </summary>
        private void SetInitialMatrix()
        {
            // Both the Image and CanvasSize setters call this, and it returns until both an image
            // and a non-zero canvas are known. Running it again discards any pan or zoom.
            if (_image == null || 
                _canvasSize.Width == 0 || _canvasSize.Height == 0 ||
                _image.Width == 0 || _image.Height == 0)
            { 
                return; 
            }
            
            var canvasRec = SKRect.Create(_canvasSize.Width, _canvasSize.Height);
            // AspectFit gives the image rectangle fitted into the canvas rectangle. Its width
            // divided by the bitmap width is the fit scale. For example, a 1920-wide image in a
            // 960-wide rectangle gives a scale of 0.5.
            var bitmapRec = canvasRec.AspectFit(_bitmapSize);
            // The identity matrix is passed as the start matrix, so calling this again after
            // panning or a canvas size change rebuilds the fit rather than compounding it.
            DoPanZoom(SKMatrix.CreateIdentity(), new SKPoint(0, 0), new SKPoint(bitmapRec.Left, bitmapRec.Top / 2f),
                      bitmapRec.Width / _bitmapSize.Width);
            // Stores the fitted matrix that DoPanZoom has just written into _matrix.
            _initialMatrix = _matrix;
        }
        
        
        /// <summary>
        /// Encodes the current image and lines added to a JPEG SKData instance
        /// </summary>
        /// <returns>JPEG encoded SKData</returns>
        private SKData? CreateJpeg()
        {
            // Renders at the image's own pixel size with the identity matrix, so the strokes land
            // in image pixel coordinates at full resolution.
            var info = new SKImageInfo(Image.Width, Image.Height);
            var surface = SKSurface.Create(info);
            var canvas = surface.Canvas;
            canvas.Clear();

            Draw(canvas, SKMatrix.CreateIdentity());
            canvas.Flush();
            // JPEG quality is 80 on the 0 to 100 scale.
            return surface.Snapshot().Encode(SKEncodedImageFormat.Jpeg, 80);
        }
        
        
        #region Drawing

        /// <summary>
        /// The view's paint entry point, drawing with the current pan and zoom.
        /// </summary>
        public void Draw(SKCanvas canvas)
        {
            Draw(canvas, _matrix);
        }


        public void Draw(SKCanvas canvas, SKMatrix matrix)
        {
            // Set the matrix
            canvas.SetMatrix(matrix);
            // Clears under the new matrix and then draws the image at its own pixel rect, so the
            // matrix alone decides where it appears.
            canvas.Clear();
            if (Image != null)
            {
                canvas.DrawImage(Image, new SKRect(0, 0, Image.Width, Image.Height));
            }
            // Do all the prevuously canned paths
            foreach (var p in _completedPaths)
            {
                // Completed strokes are mapped back into image space by AdjustAndDrawPath, so they
                // follow later pan and zoom.
                AdjustAndDrawPath(canvas, p.Path, p.Matrix, p.PaintBrush);
            }

            if (InProgressPath != null)
            {
                // The in-progress stroke still holds raw touch points, so it is drawn with the
                // identity matrix and appears exactly under the finger.
                canvas.SetMatrix(SKMatrix.CreateIdentity());
                canvas.DrawPath(InProgressPath, _paintBrush);
            }
        }


        /// <summary>
        /// Maps a stroke from the screen space it was drawn in back to image pixels by inverting
        /// its stored matrix, then lets the canvas matrix place it. With a stored scale of 2, the
        /// inverse ScaleX of 0.5 turns width 10 into 5 image pixels, which shows as 10 again at
        /// that zoom.
        /// </summary>
        private void AdjustAndDrawPath(SKCanvas canvas, SKPath path, SKMatrix matrix, SKPaint paintBrush)
        {
            // The stored brush is cloned so the width adjustment never changes the saved stroke.
            var newPaintBrush = paintBrush.Clone();
            
            if (matrix.TryInvert(out var locationMatrix))
            {
                newPaintBrush.StrokeWidth *= locationMatrix.ScaleX;
                var adjustedPath = new SKPath();
            
                // Rebuilds the path from its points as one MoveTo and then LineTo segments, which
                // matches the way PaintingStarted and PaintingMoved build paths.
                for (var i = 0; i < path.Points.Length; i++)
                {
                    var adjustedPoint = locationMatrix.MapPoint(path.Points[i]);
                    if (i == 0)
                    {
                        adjustedPath.MoveTo(adjustedPoint);
                    }
                    else
                    {
                        adjustedPath.LineTo(adjustedPoint);
                    }
                }
                
                path = adjustedPath;
            }
            
            // When the matrix cannot be inverted, the original path is drawn unchanged with the
            // cloned brush.
            canvas.DrawPath(path, newPaintBrush);
        }
        
        #endregion Drawing
        
        #region Edit

        public void PaintingStarted(SKPoint point)
        {
            // Ignored while a stroke is already in progress, so a second touch cannot restart the
            // current line.
            if (InProgressPath == null)
            {
                var path = new SKPath();
                path.MoveTo(point);
                InProgressPath = path;
                _invalidateCanvasInteraction.Raise(null);
            }
        }


        public void PaintingMoved(SKPoint point)
        {
            if (InProgressPath != null)
            {
                // Any movement counts as a change, even outside edit mode, and clears the saved
                // flag so closing asks about saving again.
                Changed = true;
                _changesSaved = false;
                InProgressPath.LineTo(point);
                _invalidateCanvasInteraction.Raise(null);
            }
        }


        public void PaintingEnded()
        {
            if (InProgressPath != null)
            {
                // Commits the stroke with the matrix in force now, then ends any pan or zoom
                // gesture that accompanied it.
                AddCompletedPath(InProgressPath);
                InProgressPath = null;
                _invalidateCanvasInteraction.Raise(null);
            }
            EndPan();
        }


        /// <summary>
        /// Drops the unfinished stroke without adding it to the completed list.
        /// </summary>
        public void PaintingCancelled()
        {
            if (InProgressPath != null)
            {
                InProgressPath = null;
                _invalidateCanvasInteraction.Raise(null);
            }
        }
        
        #endregion Edit
        
        #region Command actions

        private async Task CancelChanges()
        {
            // The user can add lines without "editing" and it counts as a change
            var discardChanges = !_changed || await _userDialogService.ConfirmAsync(
                                     "Are you sure you want to cancel editing and clear all your changes?");
            
            // Clears every stroke and leaves edit mode. For a signing canvas, CloseCommandAction
            // then returns a JPEG of the cleared canvas with Changed false.
            if (discardChanges)
            {
                _completedPaths.Clear();
                _completedPathsBitmapRelative.Clear();
                _invalidateCanvasInteraction?.Raise(null);
                EditMode = false;
                Changed = false;

                if (_parameter.BlankCanvas)
                {
                    await CloseCommandAction();
                }
            }
        }


        private async Task SaveAndFinishEditing()
        {
            // A signing canvas is never written to disk; its JPEG goes back to the caller through
            // the close result instead.
            if (_parameter.BlankCanvas)
            {
                EditMode = false;
                await CloseCommandAction();
                return;
            }

            if (Changed)
            {
                using (_userDialogService.LoadingWithCatch("Saving..."))
                {
                    await Save();
                    
                }
            }

            // Reached whether or not anything was saved, and Save catches its own errors, so edit
            // mode ends in every case.
            EditMode = false;
            _changesSaved = true;
        }


        public async Task CloseCommandAction()
        {
            var save = false;
            SKData imageData = null;

            // The user isn't in edit mode but can still add lines, so check for changes
            if (Changed && !_changesSaved && !_parameter.BlankCanvas)
            {
                var cancelButton = "Cancel";
                var dontSaveButton = "Don't save";
                var saveButton = "Save";
                var selected =
                    await _userDialogService.ActionSheetAsync("Would you like to save your changes?",
                                          cancelButton,
                                          dontSaveButton,
                                          null,
                                          saveButton);
                
                // Cancel keeps the view open. Any answer other than the three button labels leaves
                // save false and closes below with the current Changed flag.
                if (selected == cancelButton)
                {
                    return;
                }
                if (selected == saveButton)
                {
                    save = true;
                }
                else if (selected == dontSaveButton)
                {
                    await _navigationService.Close(this, new ImageEditViewModelResult{ Changed = false});
                    return;
                }
            }
            else if (_parameter.BlankCanvas)
            {
                // A signing canvas always returns its rendered JPEG, whether or not anything was
                // drawn.
                imageData = CreateJpeg();
            }
            
            if (save && !_parameter.BlankCanvas)
            {
                await SaveAndFinishEditing();
            }
            // After a save Changed stays true, so the caller learns the file was rewritten.
            await _navigationService.Close(this, new ImageEditViewModelResult{ Changed = Changed, ImageData = imageData});
        }


        /// <summary>
        /// Order matters: the thumbnail is resized from the file SaveImage has just written, and
        /// the record is updated last. Errors are shown without closing so the user can retry.
        /// </summary>
        private async Task Save()
        {
            try
            {
                SaveImage();
                await SaveThumbnail();
                await UpdateRepository();
            }
            catch (Exception ex)
            {
                await ErrorAndClose("We were unable to save your image, please try again",
                                    $"Failed to save {FilePath}",
                                    close: false,
                                    ex: ex);
            }
        }


        private void SaveImage()
        {
            var saveData = CreateJpeg();
            // Writes the JPEG to the current FilePath, which a sync message may have changed since
            // opening.
            using var imageFileStream = _fileSystem.File.OpenWrite(FilePath);
            saveData.SaveTo(imageFileStream);
        }


        private async Task SaveThumbnail()
        {
            if (_thumbnailPath == null)
            {
                return;
            }

            // The thumbnail is made from the saved full-size file at the thumbnail job dimensions
            // from Constants.
            var imageThumbnail = await _imageService
                                       .ResizeImage(FilePath,
                                                    Constants.ThumbJobImageWidth,
                                                    Constants.ThumbJobImageHeight);

            _fileSystem.File.WriteAllBytes(_thumbnailPath, imageThumbnail);
        }


        private async Task UpdateRepository()
        {
            // Only one record is ever loaded. A photo is written back as is, while a document
            // first gets both status fields set to 1.
            if (_photo != null)
            {
                await _photoRepository.UpdateAsync(_photo);
            }
            else if (_document != null)
            {
                _document.FileStatus = 1;
                _document.LocalFileStatus = 1;
                await _documentRepository.UpdateAsync(_document);
            }
        }


        /// <summary>
        /// Removes the last entry of each stroke list separately and repaints only if either list
        /// was non-empty. Changed is left as it is.
        /// </summary>
        private void Undo()
        {
            var removed = false;

            if (_completedPaths.Count > 0)
            {
                removed = true;
                _completedPaths.RemoveAt(_completedPaths.Count - 1);
            }

            if (_completedPathsBitmapRelative.Count > 0)
            {
                removed = true;
                _completedPathsBitmapRelative.RemoveAt(_completedPathsBitmapRelative.Count - 1);
            }
            
            if (removed)
            {
                _invalidateCanvasInteraction?.Raise(null);
            }
        }


        #endregion Command actions
        
        #region Pan & zoom
        
        /// <summary>
        /// Stores the stroke with the current _matrix. SKMatrix is a struct, so later pan or zoom
        /// cannot change the stored copy.
        /// </summary>
        public void AddCompletedPath(SKPath path)
        {
            // Need a copy of the paint, otherwise, as it's passed as a reference type, changing the colour
            // later on would change it retrospectively
            var paint = _paintBrush.Clone();
            
            _completedPaths.Add(new PathWithInfo { Path = path, PaintBrush = paint, Matrix = _matrix });
        }
        

        public void StartPan(SKPoint centrePoint, bool forceRestart = false)
        {
            // forceRestart re-anchors a gesture already under way. Both operands are evaluated,
            // but the result matches a logical or.
            if (!_isPanZoom | forceRestart)
            {
                StartPanZoom(centrePoint);
            }
        }


        public void AdjustPan(SKPoint currentPoint)
        {
            // Translation is measured from the anchor, e.g. anchor (100,100) and current point
            // (130,90) gives (30,-10).
            _totalDistance = new SKPoint(currentPoint.X - _startPanZoomAnchor.X, currentPoint.Y - _startPanZoomAnchor.Y);
            DoPanZoom(_panZoomStartMatrix, _startPanZoomAnchor, _totalDistance, _scale);
        }


        public void SetPan(SKPoint currentPoint)
        {
            // Unlike AdjustPan, the point is taken as the whole translation rather than an
            // absolute position.
            _totalDistance = new SKPoint(currentPoint.X, currentPoint.Y);
            DoPanZoom(_panZoomStartMatrix, _startPanZoomAnchor, _totalDistance, _scale);
        }


        public void EndPan()
        {
            _isPanZoom = false;
        }


        public void StartZoom(SKPoint centrePoint)
        {
            if (!_isPanZoom)
            {
                StartPanZoom(centrePoint);
            }
        }


        public void AdjustZoomByFactor(float scaleFactor)
        {
            // Factors compound over a gesture, e.g. 1.1 and then 1.1 give 1.21 relative to the
            // gesture's start matrix.
            _scale *= scaleFactor;
            DoPanZoom(_panZoomStartMatrix, _startPanZoomAnchor, _totalDistance, _scale);
        }


        public void AdjustZoomByScale(float scale)
        {
            // Sets the gesture scale outright instead of multiplying it.
            _scale = scale;
            DoPanZoom(_panZoomStartMatrix, _startPanZoomAnchor, _totalDistance, _scale);
        }


        public void EndZoom()
        {
            _isPanZoom = false;
        }


        /// <summary>
        /// Snapshots the current matrix and resets scale and translation, so every update in the
        /// gesture is applied to that snapshot.
        /// </summary>
        private void StartPanZoom(SKPoint centrePoint)
        {
            _panZoomStartMatrix = _matrix;
            _startPanZoomAnchor = centrePoint;
            _scale = 1;
            _totalDistance = SKPoint.Empty;
            _isPanZoom = true;
        }
        
        
        /// <summary>
        /// Builds the matrix from three steps: the start matrix first, then scaling about the
        /// anchor, then translation. With an identity start, anchor (100,100), scale 2 and
        /// translation (10,0), point (150,100) scales to (200,100) and translates to (210,100).
        /// </summary>
        private void DoPanZoom(SKMatrix startMatrix, SKPoint anchorPoint, SKPoint translation, double scale)
        {
            var t = SKMatrix.CreateTranslation(translation.X, translation.Y);
            var s = SKMatrix.CreateScale((float)scale, (float)scale, anchorPoint.X, anchorPoint.Y);
            var rc = SKMatrix.CreateIdentity();
            
            // This is the order of using the Concat!!!
            SKMatrix.Concat(ref rc, t, s);
            // The result goes straight into _matrix, so any call here replaces the current view
            // transform.
            SKMatrix.Concat(ref _matrix, rc, startMatrix);
        
            _invalidateCanvasInteraction.Raise(null);
        }
        
        
        #endregion Pan & zoom

        
        #region Brush changes
        
        private void SelectColour(string colourHex)
        {
            // A hex string that does not parse leaves the colour unchanged, but the current colour
            // is still saved to the setting for this mode.
            if (SKColor.TryParse(colourHex, out var colour))
            {
                SelectedColourHex = colourHex;
                _paintBrush.Color = colour;
            }

            _dbSettingService.Save(_parameter.BlankCanvas ? "BrushColourSigning" : "BrushColourMarkup", SelectedColourHex);
        }


        private void SelectWidth(int width)
        {
            SelectedWidth = width;
            // The width is stored and applied without any range check.
            _paintBrush.StrokeWidth = width;

            _dbSettingService.Save(_parameter.BlankCanvas ? "BrushSizeSigning" : "BrushSizeMarkup", SelectedWidth.ToString());
        }


        private void ToggleBrushPanelsShowing()
        {
            // Both panels are tied to the colour panel's state, so they always show or hide
            // together.
            ColourPanelShowing = !ColourPanelShowing;
            WidthPanelShowing = ColourPanelShowing;
        }
        
        
        #endregion Brush changes

        
        #region Messenger handling
        
        private void OnSyncMessage(SyncMessage message)
        {
            if (message.SyncMessageType == SyncMessage.MessageType.RecordUploaded)
            {
                SyncMessageRecordUploaded(message.RecordUploadDetails);
            }
        }


        /// <summary>
        /// When an upload renumbers the open record, its id and FilePath follow so later saves
        /// write under the new name. Uploads that keep the same id need no change.
        /// </summary>
        private void SyncMessageRecordUploaded(SyncMessage.SyncRecordUpload e)
        {
            if (e.OriginalId == e.NewId)
            {
                return;
            }
            
            if (e.Item.TableName == nameof(Document)  &&  _document?._id == e.OriginalId)
            {
                _document._id = e.NewId;
                FilePath = _fileService.GetDocumentPath(DocumentFolder.Document, $"{_document._id}{_document.FileExtension}");
            }
            else if (e.Item.TableName == nameof(Photo)  &&  _photo?._id == e.OriginalId)
            {
                _photo._id = e.NewId;
                FilePath = _fileService.GetImagePath(ImageType.FullSize, $"{_photo._id}{_photo.FileExtension}");
            }
        }

        #endregion

        #region Classes & Structs

        /// <summary>
        /// One finished stroke: its points in screen coordinates, a brush snapshot, and the matrix
        /// used to map them back to image pixels.
        /// </summary>
        private class PathWithInfo
        {
            public SKPath Path { get; set; }
            public SKPaint PaintBrush { get; set; }
            public SKMatrix Matrix { get; set; }
        }
        
        /// <summary>
        /// Hex colours accepted by SelectColour; Blue is the signing default and Red the markup
        /// default.
        /// </summary>
        public static class BrushColours
        {
            public static string Black => "#000000";
            public static string Blue => "#0060b7";
            public static string Green => "#00a28e";
            public static string Red => "#ff0000";
        }
        
        
        /// <summary>
        /// Stroke widths in screen pixels; Small (10) is the default when no size is stored.
        /// </summary>
        public static class BrushSizes
        {
            public static int VerySmall = 5;
            public static int Small = 10;
            public static int Medium = 15;
            public static int Large = 20;
            public static int VeryLarge = 40;
        }

        #endregion Classes & Structs

        /// <summary>
        /// Each getter builds a new command object every time the property is read.
        /// </summary>
        public ICommand SaveCommand => new MvxAsyncCommand(SaveAndFinishEditing);
        public ICommand EditCommand => new MvxCommand(() => { EditMode = true; });
        public ICommand CancelCommand => new MvxAsyncCommand(CancelChanges);
        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);
        public ICommand UndoCommand => new MvxCommand(Undo);
        public ICommand ToggleBrushPanelsCommand => new MvxCommand(ToggleBrushPanelsShowing);
        public ICommand SelectColourCommand => new MvxCommand<string>(colour => SelectColour(colour));
        public ICommand SelectWidthCommand => new MvxCommand<int>(width => SelectWidth(width));

        
        public bool CanEdit
        {
            get => _canEdit;
            set => SetProperty(ref _canEdit, value);
        }

        
        public bool EditMode
        {
            get => _editMode;
            set => SetProperty(ref _editMode, value);
        }

        public bool Changed
        {
            get => _changed;
            set => SetProperty(ref _changed, value);
        }

        
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
        
        // Brush change controls
        
        public bool ColourPanelShowing
        {
            get => _colourPanelShowing;
            set => SetProperty(ref _colourPanelShowing, value);
        }

        public string SelectedColourHex
        {
            get => _selectedColourHex;
            set => SetProperty(ref _selectedColourHex, value);
        }

        
        public bool WidthPanelShowing
        {
            get => _widthPanelShowing;
            set => SetProperty(ref _widthPanelShowing, value);
        }

        
        public int SelectedWidth
        {
            get => _selectedWidth;
            set => SetProperty(ref _selectedWidth, value);
        }
        
        
        /// <summary>
        /// Holds raw screen points while a finger is down and is null otherwise; the Painting
        /// methods depend on that null check.
        /// </summary>
        public SKPath InProgressPath { get; set; }


        private SKImage Image
        {
            get => _image;
            // _bitmapSize is updated only for a non-null image, and SetInitialMatrix then refits
            // the image to the canvas.
            set
            {
                _image = value;
                if (_image != null)
                {
                    _bitmapSize = new SKSize(_image.Width, _image.Height);
                }
                SetInitialMatrix();
            }
        }

        public SKSize CanvasSize
        {
            get => _canvasSize;
            // The view sets this on layout or resize, which resets the matrix to the fit and drops
            // any current pan and zoom.
            set
            {
                _canvasSize = value;
                SetInitialMatrix();
            }
        }

        public bool IsSignature => _parameter.BlankCanvas;

        /// <summary>
        /// The file that saves overwrite, set by the loaders and changed by sync renumbering.
        /// </summary>
        public string FilePath { get; set; }
        
        // defines the trigger used to tell the view when to invalidate the canvas
        public IMvxInteraction<TrueFalseInteraction> InvalidateCanvasInteraction => _invalidateCanvasInteraction;
    }
}
