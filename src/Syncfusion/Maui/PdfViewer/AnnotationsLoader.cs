/*
 * Connects a loaded PDF document to the viewer's editable annotation, form field and bookmark
 * models. Pages are parsed lazily: LoadAnnotations turns each page's PDF annotations into viewer
 * annotations under a lock, and records each pair in PdfAnnotationMap so later saves update the
 * same PDF objects. RenderAnnotations, RenderFormFields and RenderLinkAnnotations then place the
 * results on page views. Saving, printing and exporting write the viewer annotations back through
 * SaveToPage, into either the loaded document or a reloaded copy, then remove deleted ones and
 * re-flag unsupported ones. Most document operations do nothing until SetDocumentManager supplies
 * a manager; Unload and Dispose reset the shared collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core.Annotations;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Primitives;
using Syncfusion.Pdf.Security;
using Color = Microsoft.Maui.Graphics.Color;
using Point = Microsoft.Maui.Graphics.Point;
using PointF = Microsoft.Maui.Graphics.PointF;
using Rectangle = Microsoft.Maui.Graphics.Rect;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Holds methods related to load annotations 
    /// </summary>
    internal class AnnotationsLoader : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Source of the loaded document for rendering, saving and export. Every use is
        /// null-guarded, so those operations do nothing before SetDocumentManager is called or
        /// after Dispose clears it.
        /// </summary>
        private PdfDocumentManager? documentManager;
        /// <summary>
        /// Last sticky note passed to OnStickyNotePointerEntered. It is not cleared on exit, so the
        /// exit event carries the most recently entered note, or null if no note was ever entered.
        /// </summary>
        private Annotation? hoveredStickyNote;
        /// <summary>
        /// Backing field for AnnotationMode. IsInkModeWithStylus, IsTextMarkupAnnotationMode and
        /// SaveAnnotations read it directly rather than through the property.
        /// </summary>
        private AnnotationMode annotationMode;
        /// <summary>
        /// True only while SaveDocumentForPrinting runs SaveAnnotations and
        /// PreserveUnsupportedAnnotations. SaveAnnotations then takes pages from the print copy and
        /// passes the flag on to SaveToPage.
        /// </summary>
        private bool isPrinting = false;
        /// <summary>
        /// Set by Save when any annotation or form field has FlattenOnSave. While it is true,
        /// SaveAnnotations writes into the reloaded copy held in pdfLoadedDocument instead of the
        /// loaded document. Save resets it at its end.
        /// </summary>
        private bool isFlattenRequiredOnSave = false;
        private PageLayoutMode pageLayoutMode;
        /// <summary>
        /// PDF annotations whose viewer annotations were deleted.
        /// RemoveDeletedAnnotationsFromDocument takes them off their pages at the end of
        /// SaveAnnotations and then empties the list.
        /// </summary>
        private List<PdfAnnotation>? removedPdfAnnotations;
        /// <summary>
        /// PDF annotations of kinds that CreateExistingAnnotation has no viewer type for.
        /// PreserveUnsupportedAnnotations reads them during saving and printing.
        /// </summary>
        private List<PdfAnnotation>? unsupportedPdfAnnotations;
        /// <summary>
        /// Copy of the document reopened from an in-memory save, used by flattening saves and
        /// printing so the loaded document itself is not flattened. Each of those methods disposes
        /// it after writing its output.
        /// </summary>
        private PdfLoadedDocument? pdfLoadedDocument;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether navigation is enabled for link annotations associated with a specific page
        /// </summary>
        internal bool EnableDocumentLinkNavigation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether navigation is enabled for link annotations linking to external URIs
        /// </summary>
        internal bool EnableHyperlinkNavigation { get; set; }

        #endregion

        #region Internal properties

        /// <summary>
        /// Gets the list of loaded annotations.
        /// </summary>
        internal ObservableCollection<Annotation>? Annotations { get; private set; } = new ObservableCollection<Annotation>();

        /// <summary>
        /// Gets or sets the annotation settings.
        /// </summary>
        internal AnnotationSettings? Settings { get; set; }

        /// <summary>
        /// Gets the list of loaded form fields
        /// </summary>
        internal ObservableCollection<FormField> FormFields { get; private set; } = new ObservableCollection<FormField>();

        /// <summary>
        /// Gets the list of newly added custom bookmarks
        /// </summary>
        internal ObservableCollection<Bookmark>? CustomBookmarks { get; private set; } = new ObservableCollection<Bookmark>();

        /// <summary>
        /// Gets the collection of loaded custom bookmarks.
        /// </summary>
        internal List<Bookmark>? Bookmarks { get; private set; } = new List<Bookmark>();

        /// <summary>
        /// Gets the list of loaded form field widgets
        /// </summary>
        internal List<FormWidget>? FormWidgets { get; private set; } = new List<FormWidget>();

        #endregion

        #region Private properties

        internal bool IsPolylineOrPolygonStarted { get; set; } = false;

        /// <summary>
        /// True only in Ink mode with ink touch input set to stylus. It is false whenever Settings
        /// is null.
        /// </summary>
        internal bool IsInkModeWithStylus => Settings != null && annotationMode == AnnotationMode.Ink && Settings.Ink.TouchScreenInputMode == TouchScreenInputMode.Stylus;

        internal int PreviouslyTappedPageNumber { get; set; } = 0;

        internal bool TappedOnSamePage { get; set; } = false;

        /// <summary>
        /// Gets the list of ink annotations that has not been confirmed whether it can be aggregated, since the pointer released event did not occur for the ink.
        /// </summary>
        internal List<InkAnnotation>? UnconfirmedInks { get; set; } = new List<InkAnnotation>();

        /// <summary>
        /// Gets or sets the backup annotations.
        /// </summary>
        internal List<Annotation>? BackupAnnotation { get; set; } = new List<Annotation>();

        /// <summary>
        /// Links each viewer annotation to the PDF annotation it was loaded from or first saved to.
        /// SaveAnnotations passes the mapped object back to SaveToPage, and the removal, re-add and
        /// import checks all look annotations up here.
        /// </summary>
        private Dictionary<Annotation, PdfAnnotation>? PdfAnnotationMap = new Dictionary<Annotation, PdfAnnotation>();

        /// <summary>
        /// One-based page numbers whose annotations are fully loaded. RenderAnnotations compares
        /// its count with the page count to decide whether the Annotations list covers every page.
        /// </summary>
        private List<int>? parsedAnnotationPageNumbers = new List<int>();

        /// <summary>
        /// One-based page numbers currently being parsed. Together with the parsed list, and under
        /// annotationParsingLock, it stops two threads from loading the same page.
        /// </summary>
        private List<int>? parsingAnnotationPageNumbers = new List<int>();

        /// <summary>
        /// Guards only the check-and-claim and the final mark-as-parsed steps of LoadAnnotations.
        /// The parsing work itself runs outside the lock.
        /// </summary>
        private readonly object annotationParsingLock = new object();

        /// <summary>
        /// For each one-based page number, the annotations that the first parse of that page added
        /// to Annotations. RenderAnnotations falls back to these lists until every page has been
        /// parsed.
        /// </summary>
        private Dictionary<int, List<Annotation>>? pageWiseAnnotations = new Dictionary<int, List<Annotation>>();

        #endregion

        #region Constructor
        internal AnnotationsLoader()
        {
            // The removed and unsupported lists are created here, while the other collections use
            // initializers. Dispose sets all of them to null.
            this.removedPdfAnnotations = new List<PdfAnnotation>();
            this.unsupportedPdfAnnotations = new List<PdfAnnotation>();
        }

        #endregion

        #region Events

        internal event EventHandler<LinkTappedEventArgs>? LinkTapped;

        internal event EventHandler? AnnotationContainerTapped;

        internal event EventHandler<FormFieldEventArgs>? FormFieldTapped;

        public event PropertyChangedEventHandler? PropertyChanged;

        internal event EventHandler<PanModeChangeRequestedEventArgs>? PanModeChangeRequested;

        internal event EventHandler<AnnotationEventArgs>? AnnotationSelected;

        internal event EventHandler<AnnotationEventArgs>? AnnotationDeselected;

        internal event EventHandler<AnnotationEventArgs>? AnnotationAdded;

        internal event EventHandler<InkSessionEndedEventArgs>? InkSessionEnded;

        /// <summary>
        /// AnnotationPropertyChanging and AnnotationPropertyChanged are forwarded from each
        /// annotation's own events, with that annotation as sender. OnAnnotationAdded and
        /// CreateExistingAnnotation hook those events.
        /// </summary>
        internal event EventHandler<AnnotationPropertyChangingEventArgs>? AnnotationPropertyChanging;

        internal event EventHandler<PropertyChangedEventArgs>? AnnotationPropertyChanged;

        internal event EventHandler<PropertyChangedEventArgs>? FormFieldPropertyChanged;

        internal event EventHandler<FormFieldFocusChangedEvenArgs>? FormFieldFocusChanged;

        internal event EventHandler<InkErasedEventArgs>? InkErased;

        internal event EventHandler? PageTapped;

        internal event EventHandler<AnnotationEventArgs>? PageTappedToAddSignature;

        internal event EventHandler<AnnotationEventArgs>? StickyNoteDoubleTapped;

        internal event EventHandler<AnnotationEventArgs>? StickyNoteSelected;

        internal event EventHandler<AnnotationEventArgs>? StickyNotePointerEntered;

        internal event EventHandler<AnnotationEventArgs>? StickyNotePointerExited;

        internal event EventHandler<AnnotationEventArgs>? FreeTextAnnotationDoubleTapped;

        #endregion

        #region Methods

        /// <summary>
        /// Waits till current page's annotations to get loaded
        /// </summary>
        private void WaitForParsingPageAnnotations(int pageNumber)
        {
            bool areAnnotationsLoaded = false;

            // The loop rereads the parsed list with no delay between checks. It ends once
            // LoadAnnotations adds the page in its final lock block, and by then that page's
            // annotations are already in Annotations and pageWiseAnnotations.
            while (!areAnnotationsLoaded)
            {
                if (parsedAnnotationPageNumbers != null)
                    areAnnotationsLoaded = parsedAnnotationPageNumbers.Contains(pageNumber);
            }
        }

        #region Pan mode request

        /// <summary>
        /// Raises the PanModeChangeRequested event to request pan mode change.
        /// </summary>
        internal void RequestPanModeChange(bool enablePan, PointerDeviceType pointerType)
        {
            PanModeChangeRequested?.Invoke(this, new PanModeChangeRequestedEventArgs(enablePan, pointerType));
        }

        #endregion

        #region On annotation manipulation

        /// <summary>
        /// Raises the AnnotationSelected event when an annotation is selected.
        /// </summary>
        /// <param name="e">Event args associated with the arguments of the selection</param>
        internal void OnAnnotationSelected(AnnotationEventArgs e)
        {
            this.AnnotationSelected?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the AnnotationDeselected event when an annotation is deselected. 
        /// </summary>
        /// <param name="e">Event args associated with the arguments of the deselection</param>
        internal void OnAnnotationDeselected(AnnotationEventArgs e)
        {
            this.AnnotationDeselected?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the InkErased event when the ink annotations collides with eraser points
        /// </summary>
        /// <param name="e">Event args associated with the arguments of the ink erasing action</param>
        internal void OnInkErased(InkErasedEventArgs e)
        {
            this.InkErased?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the page tapped event when page is tapped.
        /// </summary>
        internal void OnPageTapped(PdfPageView pageView)
        {
            this.PageTapped?.Invoke(pageView, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the PageTappedToAddSignature event when any page is tapped.
        /// </summary>
        internal void OnTapToAddSignature(int pageNumber, Syncfusion.Drawing.PointF pagePosition)
        {
            // The tap position is multiplied by AnnotationConstants.ZoomFactor. Every branch below
            // places the signature relative to this scaled point.
            pagePosition = new Syncfusion.Drawing.PointF((float)(pagePosition.X * AnnotationConstants.ZoomFactor), (float)(pagePosition.Y * AnnotationConstants.ZoomFactor));
            Annotation? tappedAnnot = null;
            // Drawn signatures have their ink points rescaled and centered on the tap. If the
            // signature item already carries an ink annotation, that annotation is moved to this
            // page with the new points instead of a new one being created.
            if (SignatureHelper.CurrentSignatureItem is DrawSignatureItem signature)
            {
                var points = this.ConvertInkPointOriginToTappedPoint(signature.InkPoints, pagePosition);
                if (SignatureHelper.CurrentSignatureItem.Annotation != null)
                {
                    if (SignatureHelper.CurrentSignatureItem.Annotation is InkAnnotation signatureAnnot)
                    {
                        signatureAnnot.PageNumber = pageNumber;
                        signatureAnnot.PointsCollection = points;
                        tappedAnnot = signatureAnnot;
                    }
                }
                else
                {
                    // A new drawn signature gets the item's color, the fixed signature stroke size
                    // and the IsSignature flag.
                    var annot = new InkAnnotation(points, pageNumber);
                    annot.IsSignature = true;
                    annot.Color = signature.Color;
                    annot.BorderWidth = AnnotationConstants.SignatureInkStrokeSize;
                    tappedAnnot = annot;
                }
            }
            else if (SignatureHelper.CurrentSignatureItem is TypeSignatureItem textSignature)
            {
                // Typed signatures become stamp annotations positioned at the tapped point itself,
                // without the centering applied to drawn and image signatures.
                if (SignatureHelper.CurrentSignatureItem.Annotation != null)
                {
                    if (SignatureHelper.CurrentSignatureItem.Annotation is StampAnnotation signatureAnnot)
                    {
                        signatureAnnot.PageNumber = pageNumber;
                        signatureAnnot.Position = new Point(pagePosition.X, pagePosition.Y);
                        tappedAnnot = signatureAnnot;
                    }
                }
                else
                {
                    var stampAnnot = new StampAnnotation(pageNumber, new Point(pagePosition.X, pagePosition.Y), textSignature.Text, textSignature.FontFamily, textSignature.TextColor);
                    tappedAnnot = stampAnnot;
                }
            }
            else if (SignatureHelper.CurrentSignatureItem is ImageSignatureItem imageSignature)
            {
                // Image signatures are centered on the tap: a 200 by 100 image tapped at (300,400)
                // gets bounds (200,350,200,100). When the image stream is null nothing is made,
                // and the event below carries a null annotation.
                if (imageSignature.ImageStream != null)
                {
                    double x = pagePosition.X - (imageSignature.ImageSize.Width / 2);
                    double y = pagePosition.Y - (imageSignature.ImageSize.Height / 2);
                    if (SignatureHelper.CurrentSignatureItem.Annotation != null)
                    {
                        if (SignatureHelper.CurrentSignatureItem.Annotation is StampAnnotation signatureAnnot)
                        {
                            signatureAnnot.PageNumber = pageNumber;
                            signatureAnnot.SetBounds((RectF)new Rectangle(x, y, imageSignature.ImageSize.Width, imageSignature.ImageSize.Height));
                            tappedAnnot = signatureAnnot;
                        }
                    }
                    else
                    {
                        StampAnnotation? annotation = new StampAnnotation(imageSignature.ImageStream, pageNumber, (RectF)new Rectangle(x, y, imageSignature.ImageSize.Width, imageSignature.ImageSize.Height));
                        annotation.IsSignature = true;
                        tappedAnnot = annotation;
                    }
                }
            }

            // One tap consumes the signature item: its annotation link and the current item are
            // both cleared before the event. A second tap therefore matches no branch and raises
            // the event with null.
            if (SignatureHelper.CurrentSignatureItem != null)
            {
                SignatureHelper.CurrentSignatureItem.Annotation = null;
            }

            SignatureHelper.CurrentSignatureItem = null;
            this.PageTappedToAddSignature?.Invoke(this, new AnnotationEventArgs(tappedAnnot));
        }

        /// <summary>
        /// Converts the point to another origin by subtracting them from the origin.
        /// </summary>
        private List<List<float>> ConvertInkPointOriginToTappedPoint(List<List<float>> pointsToConvert, Syncfusion.Drawing.PointF tappedPoint)
        {
            var pointCollection = new List<List<float>>();
            if (pointsToConvert.Count > 0)
            {
                // Each inner list is one stroke of flattened x,y pairs, so even indexes are x and
                // odd indexes are y. The minimum and maximum over all strokes give the box around
                // the whole signature.
                var minPointX = pointsToConvert.SelectMany(list => list.Where((x, index) => index % 2 == 0)).Min();
                var minPointY = pointsToConvert.SelectMany(list => list.Where((y, index) => index % 2 != 0)).Min();
                var maxPointX = pointsToConvert.SelectMany(list => list.Where((x, index) => index % 2 == 0)).Max();
                var maxPointY = pointsToConvert.SelectMany(list => list.Where((y, index) => index % 2 != 0)).Max();
                var originalDimensionWidth = maxPointX - minPointX;
                var originalDimensionHeight = maxPointY - minPointY;
                float destinationDimensionWidth = originalDimensionWidth;
                float destinationDimensionHeight = originalDimensionHeight;

                // Only the shorter side is tested against the maximum. If it exceeds it, that side
                // is set to the maximum M and the other side keeps the ratio: a 100 by 50 drawing
                // with M below 50 becomes 2M by M.
                if (destinationDimensionWidth < destinationDimensionHeight)
                {
                    if (destinationDimensionWidth > AnnotationConstants.MaximumFreeHandSignatureDimension)
                    {
                        destinationDimensionHeight = AnnotationConstants.MaximumFreeHandSignatureDimension * (destinationDimensionHeight / destinationDimensionWidth);
                        destinationDimensionWidth = AnnotationConstants.MaximumFreeHandSignatureDimension;
                    }
                }
                else
                {
                    if (destinationDimensionHeight > AnnotationConstants.MaximumFreeHandSignatureDimension)
                    {
                        destinationDimensionWidth = AnnotationConstants.MaximumFreeHandSignatureDimension * (destinationDimensionWidth / destinationDimensionHeight);
                        destinationDimensionHeight = AnnotationConstants.MaximumFreeHandSignatureDimension;
                    }
                }

                // Per-axis scale from the original box to the destination box. In the example
                // above both factors are M/50, and both are 1 when no side was reduced.
                var xMultiplierToOriginalPoint = destinationDimensionWidth / originalDimensionWidth;
                var yMultiplierToOriginalPoint = destinationDimensionHeight / originalDimensionHeight;

                foreach (List<float> innerList in pointsToConvert)
                {
                    List<float> tempCollection = new List<float>();
                    for (int i = 0; i < innerList.Count; i += 2)
                    {
                        // Each point is placed relative to the tap, scaled, then moved back by
                        // half the destination size, which centers the drawing on the tap. With
                        // scale 1, box minimum (10,20), size 100 by 50 and tap (300,400), point
                        // (10,20) becomes (250,375).
                        var pointX = tappedPoint.X + ((innerList[i] - minPointX) * (float)xMultiplierToOriginalPoint);
                        var pointY = tappedPoint.Y + ((innerList[i + 1] - minPointY) * (float)yMultiplierToOriginalPoint);
                        pointX -= (float)destinationDimensionWidth / 2;
                        pointY -= (float)destinationDimensionHeight / 2;
                        tempCollection.Add(pointX);
                        tempCollection.Add(pointY);
                    }
                    pointCollection.Add(tempCollection);
                }
            }

            // An empty stroke list yields an empty collection without any scaling.
            return pointCollection;
        }

        /// <summary>
        /// Raises the AnnotationAdded event when an annotation is added.
        /// </summary>
        /// <param name="annotation">The added annotation</param>
        internal void OnAnnotationAdded(Annotation annotation)
        {
            // Property forwarding is hooked before the annotation is added or announced, so
            // changes made by AnnotationAdded subscribers are already forwarded.
            annotation.PropertyChanging += this.Annotation_PropertyChanging;
            annotation.PropertyChanged += this.Annotation_PropertyChanged;
            // With ink aggregation enabled, each new ink stroke is also tracked in
            // UnconfirmedInks. EndInkSession passes that list to InkSessionEnded subscribers, and
            // RenderAnnotations queues it in Ink mode.
            if (annotation is InkAnnotation ink && this.Settings != null && this.Settings.Ink.AggregateInkStrokes)
            {
                this.UnconfirmedInks?.Add(ink);
            }

            this.Annotations?.Add(annotation);
            AnnotationEventArgs args = new AnnotationEventArgs(annotation);
            this.AnnotationAdded?.Invoke(this, args);
        }

        /// <summary>
        /// Raises the AnnotationPropertyChanging event when a property of an annotation about to be changed.
        /// </summary>
        private void Annotation_PropertyChanging(object? sender, AnnotationPropertyChangingEventArgs e)
        {
            AnnotationPropertyChanging?.Invoke(sender, e);
        }

        #endregion

        /// <summary>
        /// Gets or sets the annotation interaction mode.
        /// </summary>
        internal AnnotationMode AnnotationMode
        {
            get
            {
                return annotationMode;
            }

            set
            {
                // Setting the same mode does nothing. Leaving Ink mode ends the ink session first,
                // so InkSessionEnded fires before PropertyChanged announces the new mode.
                if (annotationMode != value)
                {
                    AnnotationMode lastAnnotationMode = annotationMode;
                    annotationMode = value;
                    if (lastAnnotationMode == AnnotationMode.Ink)
                        EndInkSession();
                    OnPropertyChanged(nameof(AnnotationMode));
                }
            }
        }

        /// <summary>
        /// Gets or sets the Page layout mode
        /// </summary>
        internal PageLayoutMode PageLayoutMode
        {
            get
            {
                return pageLayoutMode;
            }

            set
            {
                if (pageLayoutMode != value)
                {
                    pageLayoutMode = value;
                    OnPropertyChanged(nameof(PageLayoutMode));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the text markup mode (highlight, strikethrough, squiggly and underline).
        /// </summary>
        internal bool IsTextMarkupAnnotationMode
        {
            get
            {
                // True for the four text markup modes and false for every other mode.
                return annotationMode == AnnotationMode.Highlight ||
                       annotationMode == AnnotationMode.StrikeOut ||
                       annotationMode == AnnotationMode.Underline || annotationMode == AnnotationMode.Squiggly;
            }
        }

        /// <summary>
        /// Ends current ink session.
        /// </summary>
        internal void EndInkSession(int pageNumberToSkip = -1)

        {
            // Raises InkSessionEnded with the current UnconfirmedInks list and the given page
            // argument. Nothing here empties the list, and after Dispose, when the list is null,
            // no event is raised.
            if (UnconfirmedInks != null)
            {
                var args = new InkSessionEndedEventArgs(UnconfirmedInks, pageNumberToSkip);
                InkSessionEnded?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Raises the PropertyChanged event when a property is changed.
        /// </summary>
        /// <param name="propertyName">The name of the property that has been changed</param>
        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Save Annotations

        /// <summary>
        /// Saves annotations.
        /// </summary>
        /// <param name="outputStream">Destination stream</param>
        internal void Save(Stream outputStream, System.Threading.CancellationToken cancellationToken = default)
        {
            // Waits on the document manager's loading task before anything is written, then runs
            // every form field's Save.
            documentManager?.AwaitAnnotationsLoadingTaskCompletion();
            this.SaveForm();
            if (this.Annotations != null && FormFields != null)
            {
                // Flattening is needed if even one annotation or one form field has FlattenOnSave
                // set.
                this.isFlattenRequiredOnSave = this.Annotations.Any(annotation => annotation.FlattenOnSave) || FormFields.Any(formField => formField.FlattenOnSave);
            }

            if (isFlattenRequiredOnSave)
            {
                // For a flattening save, the current document, including the form state just
                // saved, is written to memory and reopened as a separate copy. Annotations and
                // field flattening are then applied to that copy.
                MemoryStream stream = new MemoryStream();
                documentManager?.LoadedDocument?.Save(stream);
                stream.Position = 0;
                this.pdfLoadedDocument = new PdfLoadedDocument(stream);
            }
            // Must run after the copy exists, because SaveAnnotations takes its pages from
            // pdfLoadedDocument whenever isFlattenRequiredOnSave is set.
            this.SaveAnnotations(cancellationToken);
            // SaveCustomBookmarks writes into the loaded document's catalog, and
            // PreserveUnsupportedAnnotations updates the PDF annotations recorded while loading
            // that document.
            this.SaveCustomBookmarks();
            this.PreserveUnsupportedAnnotations();
            if (isFlattenRequiredOnSave)
                this.FlattenRelevantFormFieldsOnSave();
            // The flattened copy is written when flattening was required; otherwise the loaded
            // document is written directly.
            if (isFlattenRequiredOnSave)
                this.pdfLoadedDocument?.Save(outputStream);
            else
            {
                if (documentManager != null)
                    documentManager.LoadedDocument?.Save(outputStream);
            }

            // The flag is reset so that later SaveAnnotations calls, such as the one in
            // ExportAnnotations, write to the loaded document again. The output stream is rewound
            // so the caller can read it from the start.
            this.isFlattenRequiredOnSave = false;
            outputStream.Position = 0;
            this.pdfLoadedDocument?.Dispose();
            this.pdfLoadedDocument = null;
        }

        /// <summary>
        /// Pairs each viewer field with the copy's field at the index it has in the loaded
        /// document's field list, and marks it for flattening only when FlattenOnSave is set. It
        /// does nothing when there is no copy in pdfLoadedDocument, so it belongs after Save has
        /// made one.
        /// </summary>
        internal void FlattenRelevantFormFieldsOnSave()
        {
            if (this.FormFields != null)
            {
                foreach (var formField in FormFields)
                {
                    var loadedField = formField.LoadedField;
                    if (documentManager != null && documentManager.LoadedDocument != null && this.pdfLoadedDocument != null)
                    {
                        int index = documentManager.LoadedDocument.Form.Fields.IndexOf(loadedField);
                        if (formField.FlattenOnSave)
                            this.pdfLoadedDocument.Form.Fields[index].Flatten = true;
                    }

                }
            }
        }

        private void SaveCustomBookmarks()
        {
            string allBookmarks = string.Empty;
            // Runs when there are bookmarks to store or a stored entry already exists. So after
            // all custom bookmarks are removed, the stored entry is overwritten with an empty
            // string.
            if (CustomBookmarks != null && (CustomBookmarks.Count > 0 || documentManager?.LoadedDocument?.Catalog?.Names?.m_dictionary.ContainsKey("CustomBookmarks") == true))
            {
                for (int i = 0; i < CustomBookmarks.Count; i++)
                {
                    // Each bookmark is stored as name/page followed by a comma: "Intro" on page 1
                    // and "End" on page 5 give "Intro/1,End/5,". GetLoadedCustomBookmarks reads
                    // this format back.
                    string name = string.Join("/", CustomBookmarks[i].Name, CustomBookmarks[i].PageNumber);
                    allBookmarks += name + ",";
                }

                var catalog = documentManager?.LoadedDocument?.Catalog;
                if (catalog != null)
                {
                    var catalogNames = catalog.Names;
                    if (catalogNames == null && catalog != null)
                    {
                        // A catalog without a Names dictionary gets one created. Names is then
                        // read again so the entry can be written into it.
                        catalog.CreateNamesIfNone();
                    }

                    catalogNames = catalog.Names;
                    catalogNames.m_dictionary["CustomBookmarks"] = new PdfReferenceHolder(new PdfString(allBookmarks));
                }
            }
        }

        internal void AssignCustomBookmark(List<Bookmark> bookmarks)
        {
            // The list reference is stored, not its items. Unload and Dispose later clear this
            // same list object, which is the caller's list.
            Bookmarks = bookmarks;
        }

        /// <summary>
        /// Saves the documents for printing.
        /// </summary>
        /// <param name="outputStream">Destination stream</param>
        internal void SaveDocumentForPrinting(Stream outputStream, System.Threading.CancellationToken cancellationToken = default)
        {
            // Nothing is written, and the stream is not rewound, when no document is loaded.
            if (documentManager?.LoadedDocument != null)
            {
                this.SaveForm();
                MemoryStream stream = new MemoryStream();
                documentManager.LoadedDocument.Save(stream);
                stream.Position = 0;
                // A password-protected document is reopened with the stored password. Its
                // permissions are reset to default and both passwords are set to empty strings, so
                // the print copy is written without that protection.
                if (documentManager.Password == null)
                {
                    this.pdfLoadedDocument = new PdfLoadedDocument(stream);
                }
                else
                {
                    this.pdfLoadedDocument = new PdfLoadedDocument(stream, documentManager.Password);
                    this.pdfLoadedDocument.Security.Permissions = PdfPermissionsFlags.Default;
                    this.pdfLoadedDocument.Security.UserPassword = string.Empty;
                    this.pdfLoadedDocument.Security.OwnerPassword = string.Empty;

                }
                // isPrinting is true only around the annotation passes. During them
                // SaveAnnotations writes into the copy's pages and tells SaveToPage the save is
                // for printing.
                this.isPrinting = true;
                this.SaveAnnotations(cancellationToken);
                this.PreserveUnsupportedAnnotations();
                if (this.pdfLoadedDocument.Form != null)
                {
                    // Every form field in the print copy is flattened, whatever its FlattenOnSave
                    // setting.
                    this.pdfLoadedDocument.Form.FlattenFields();
                }

                this.isPrinting = false;
                this.pdfLoadedDocument.Save(outputStream);
                outputStream.Position = 0;
                this.pdfLoadedDocument.Dispose();
                stream.Dispose();
            }
        }

        /// <summary>
        /// Saves the form fields.
        /// </summary>
        private void SaveForm()
        {
            // Each viewer field's Save runs before the document is serialised by Save,
            // SaveDocumentForPrinting and ExportFormData.
            if (this.FormFields != null)
            {
                foreach (var formField in this.FormFields)
                    formField.Save();
            }
        }

        /// <summary>
        /// Preserves unsupported annotations while saving.
        /// </summary>
        private void PreserveUnsupportedAnnotations()
        {
            if (this.unsupportedPdfAnnotations != null)
            {
                foreach (var unsupportedPdfAnnotation in this.unsupportedPdfAnnotations)
                {
                    // Each unsupported annotation's flags are replaced by Print alone, which drops
                    // flags such as Hidden. SetAppearance(true) is then called on it.
                    unsupportedPdfAnnotation.AnnotationFlags = PdfAnnotationFlags.Print;
                    unsupportedPdfAnnotation.SetAppearance(true);
                    if (this.isPrinting && this.documentManager != null && this.documentManager.LoadedDocument != null && this.pdfLoadedDocument != null)
                    {
                        PdfLoadedPage? loadedPage = unsupportedPdfAnnotation.LoadedPage as PdfLoadedPage;
                        int pageIndex = this.documentManager.LoadedDocument.Pages.IndexOf(loadedPage);
                        int annotIndex = this.documentManager.LoadedDocument.Pages[pageIndex].Annotations.IndexOf(unsupportedPdfAnnotation);
                        PdfLoadedPage? page = this.pdfLoadedDocument.Pages[pageIndex] as PdfLoadedPage;
                        PdfAnnotation? annot = null;
                        if (page != null)
                            annot = page.Annotations[annotIndex];
                    }
                }
            }
        }

        /// <summary>
        /// Saves the annotations to the output PDF page.
        /// </summary>
        internal void SaveAnnotations(System.Threading.CancellationToken cancellationToken)
        {
            // A pending ink session is ended first, so InkSessionEnded subscribers handle
            // unconfirmed strokes before anything is written.
            if (annotationMode == AnnotationMode.Ink)
                EndInkSession();
            if (this.Annotations != null)
            {
                foreach (var annotation in this.Annotations)
                {
                    // Cancellation returns in the middle of the loop. Some annotations are then
                    // already written, and the removal of deleted annotations is skipped.
                    if (cancellationToken.IsCancellationRequested)
                        return;
                    // PageNumber is one-based, while the PDF page list is zero-based.
                    var pageNumber = annotation.PageNumber - 1;
                    PdfLoadedPage? page = null;
                    if (this.isFlattenRequiredOnSave || isPrinting)
                        page = this.pdfLoadedDocument?.Pages[pageNumber] as PdfLoadedPage;
                    else
                    {
                        if (documentManager != null)
                            page = documentManager.LoadedDocument?.Pages[pageNumber] as PdfLoadedPage;
                    }

                    PdfAnnotation? pdfAnnotation = null;
                    if (PdfAnnotationMap != null && PdfAnnotationMap.ContainsKey(annotation))
                        pdfAnnotation = PdfAnnotationMap[annotation];
                    // Mapped PDF objects come from the loaded document, so when writing into a
                    // copy the object is swapped for the one at the same index on the copy's page.
                    // If the mapped object is not on its loaded page, it is passed unchanged.
                    if ((this.isFlattenRequiredOnSave || isPrinting) && pdfAnnotation != null && page != null && documentManager != null && documentManager.LoadedDocument != null)
                    {
                        int index = -1;
                        PdfLoadedPage? loadedPage = documentManager.LoadedDocument.Pages[pageNumber] as PdfLoadedPage;
                        if (loadedPage != null)
                            index = loadedPage.Annotations.IndexOf(pdfAnnotation);
                        if (index >= 0)
                            pdfAnnotation = page.Annotations[index];
                    }

                    // Only a PdfLoadedAnnotation is passed to SaveToPage as the existing object.
                    // Any other kind of PdfAnnotation held in the map is passed as null.
                    if (pdfAnnotation is not PdfLoadedAnnotation)
                        pdfAnnotation = null;

                    if (page != null)
                    {
                        var pdfPageAnnotation = annotation.SaveToPage(page, pdfAnnotation, isPrinting);
                        // The result is recorded only for annotations not yet mapped, so an
                        // annotation keeps its first mapped PDF object across later saves.
                        if (PdfAnnotationMap != null && !PdfAnnotationMap.ContainsKey(annotation) && pdfPageAnnotation != null)
                            PdfAnnotationMap.Add(annotation, pdfPageAnnotation);
                    }
                }
            }

            // After writing, PDF annotations whose viewer annotations were deleted are removed
            // from the loaded document's pages.
            this.RemoveDeletedAnnotationsFromDocument();
        }

        /// <summary>
        /// Removes the deleted annotations from loaded document.
        /// </summary>
        private void RemoveDeletedAnnotationsFromDocument()
        {
            if (this.removedPdfAnnotations != null && this.removedPdfAnnotations.Any())
            {
                foreach (var annotationToRemove in this.removedPdfAnnotations)
                {
                    if (this.PdfAnnotationMap != null)
                    {
                        // The page comes from the viewer annotation mapped to the PDF object,
                        // found by a linear reverse search of the map. An object with no mapping
                        // is skipped, but it is still cleared from the list below.
                        var ann = this.PdfAnnotationMap.FirstOrDefault(x => x.Value == annotationToRemove).Key;
                        if (ann != null)
                        {
                            var pageNumber = ann.PageNumber - 1;
                            // Pages are always taken from the loaded document, even when a
                            // flattening or printing copy is active.
                            var pdfPage = this.documentManager?.LoadedDocument?.Pages[pageNumber] as PdfLoadedPage;
                            if (pdfPage != null)
                            {
                                // Removal is tried by reference first. Otherwise the page's
                                // annotations are compared by underlying dictionary, and the first
                                // wrapper for the same PDF annotation is removed.
                                if (pdfPage.Annotations.Contains(annotationToRemove))
                                    pdfPage?.Annotations?.Remove(annotationToRemove);
                                else
                                {
                                    foreach (PdfLoadedAnnotation? loadedAnnotation in pdfPage.Annotations)
                                    {
                                        if (loadedAnnotation.Dictionary == annotationToRemove.Dictionary)
                                        {
                                            pdfPage.Annotations.Remove(loadedAnnotation);
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }

                this.removedPdfAnnotations.Clear();
            }
        }

        /// <summary>
        /// Update the removed annotation collection with the annotation associated with the corresponding views.
        /// </summary>
        internal void UpdateRemovedAnnotationCollection(Annotation annotation, bool shouldAdd)
        {
            // Called with shouldAdd true to schedule a mapped annotation's PDF object for removal,
            // and with false to cancel that. The list never holds duplicates, and annotations with
            // no mapping are ignored.
            if (this.PdfAnnotationMap != null && this.PdfAnnotationMap.ContainsKey(annotation))
            {
                var pdfAnnotation = this.PdfAnnotationMap[annotation];
                if (shouldAdd)
                {
                    if (this.removedPdfAnnotations != null && !this.removedPdfAnnotations.Contains(pdfAnnotation))
                        this.removedPdfAnnotations?.Add(pdfAnnotation);
                }
                else
                {
                    if (this.removedPdfAnnotations != null && this.removedPdfAnnotations.Contains(pdfAnnotation))
                        this.removedPdfAnnotations?.Remove(pdfAnnotation);
                }
            }
        }

        /// <summary>
        /// Add the back up annotations to document, when the removed annotations(from PdfAnnotationMap) are added again.
        /// </summary>
        internal void AddAnnotationToDocument(Annotation annotation)
        {
            // If a mapped PDF annotation is missing from its page in the loaded document, it is
            // put back onto that page. Annotations without a mapping are left unchanged.
            var page = this.documentManager?.LoadedDocument?.Pages[annotation.PageNumber - 1] as PdfLoadedPage;
            PdfAnnotation? pdfAnnotation = null;
            if (this.PdfAnnotationMap != null && this.PdfAnnotationMap.ContainsKey(annotation))
            {
                pdfAnnotation = this.PdfAnnotationMap[annotation];
                if (page != null && !page.Annotations.Contains(pdfAnnotation))
                {
                    page.Annotations.Add(pdfAnnotation);
                }
            }
        }

        #endregion

        #region Export annotations

        /// <summary>
        /// Export Annotations.
        /// </summary>
        /// <param name="exportAnnotationStream">Destination stream</param>
        /// <param name="dataFormat">DataFormat</param>
        internal void ExportAnnotations(Stream exportAnnotationStream, AnnotationDataFormat dataFormat, System.Threading.CancellationToken cancellationToken, List<Annotation> annotations)
        {
            using (MemoryStream saveannotationStream = new MemoryStream())
            {
                documentManager?.AwaitAnnotationsLoadingTaskCompletion();
                // With an explicit list, only those annotations are exported. An empty list
                // returns at once and leaves the destination stream untouched and not rewound.
                if (annotations != null)
                {
                    if (!annotations.Any())
                        return;
                    // The loaded document is saved and reopened, and every page of the copy has
                    // its annotations cleared. Only the listed annotations are then written into
                    // the copy, with no existing PDF object, so the loaded document and
                    // PdfAnnotationMap are not changed.
                    MemoryStream originalStream = new MemoryStream();
                    documentManager?.LoadedDocument?.Save(originalStream);
                    originalStream.Position = 0;
                    using (PdfLoadedDocument pdfLoadedDocument1 = new PdfLoadedDocument(originalStream))
                    {
                        foreach (PdfLoadedPage item in pdfLoadedDocument1.Pages)
                        {
                            if (cancellationToken.IsCancellationRequested)
                                return;
                            item.Annotations.Clear();
                        }

                        foreach (var item in annotations)
                        {
                            if (cancellationToken.IsCancellationRequested)
                                return;
                            var page = pdfLoadedDocument1.Pages[item.PageNumber - 1] as PdfLoadedPage;
                            if (page != null)
                                item.SaveToPage(page, null, false);
                        }
                        pdfLoadedDocument1.Save(saveannotationStream);
                    }
                }
                else
                {
                    // With no list, all viewer annotations are first saved into the loaded
                    // document, and that document supplies the export.
                    this.SaveAnnotations(cancellationToken);
                    documentManager?.LoadedDocument?.Save(saveannotationStream);
                }

                if (saveannotationStream.Length > 0)
                {
                    saveannotationStream.Position = 0;
                    // The saved bytes are reopened and the library's ExportAnnotations writes them
                    // in the requested format. A cancellation here returns before rewinding the
                    // destination.
                    using (PdfLoadedDocument pdfLoadedDocument = new PdfLoadedDocument(saveannotationStream))
                    {
                        if (cancellationToken.IsCancellationRequested)
                            return;
                        pdfLoadedDocument.ExportAnnotations(exportAnnotationStream, dataFormat);
                    }
                }
            }

            exportAnnotationStream.Position = 0;
        }

        #endregion

        #region Export FormData

        /// <summary>
        /// Export FormData.
        /// </summary>
        /// <param name="exportFormStream">Destination stream</param>
        /// <param name="dataFormat">DataFormat</param>
        internal void ExportFormData(Stream exportFormStream, DataFormat dataFormat, System.Threading.CancellationToken cancellationToken)
        {
            using (MemoryStream saveannotationStream = new MemoryStream())
            {
                // Only a document with a form is saved. Otherwise the buffer stays empty, the
                // export is skipped, and the destination is still rewound.
                if (documentManager?.LoadedDocument?.Form != null)
                {
                    this.SaveForm();
                    documentManager?.LoadedDocument?.Save(saveannotationStream);
                }

                if (saveannotationStream.Length > 0)
                {
                    saveannotationStream.Position = 0;
                    using (PdfLoadedDocument pdfLoadedDocument = new PdfLoadedDocument(saveannotationStream))
                    {
                        if (cancellationToken.IsCancellationRequested)
                            return;
                        pdfLoadedDocument.Form.ExportData(exportFormStream, dataFormat, "");
                    }
                }
            }

            exportFormStream.Position = 0;
        }
        #endregion

        #region import FormData
        /// <summary>
        /// Import FormData.
        /// </summary>
        /// <param name="stream">Import form is the stream to the importform.</param>
        /// <param name="dataFormat">DataFormat</param>
        /// <param name="continueImportOnError">Flag to continue if there occurs an error in any particular formfield while importing it.</param>
        internal void ImportFormData(Stream stream, DataFormat dataFormat, bool continueImportOnError, System.Threading.CancellationToken cancellationToken)
        {
            // The source is rewound so the import reads it from the start. continueImportOnError
            // becomes the IgnoreErrors setting.
            stream.Position = 0;
            var formSettings = new ImportFormSettings();
            formSettings.DataFormat = dataFormat;
            formSettings.IgnoreErrors = continueImportOnError;
            documentManager?.LoadedDocument?.Form.ImportData(stream, formSettings);

            // After the PDF form is updated, each viewer field runs UpdateImportedValue.
            if(FormFields != null)
                foreach (var item in FormFields)
                   item.UpdateImportedValue();
        }
        internal List<Annotation>? ImportAndGetAnnotations(Stream stream, AnnotationDataFormat dataFormat, System.Threading.CancellationToken cancellationToken)
        {
            List<Annotation>? annotations = new List<Annotation>();
            // Imports into the loaded document's pages, then rescans every page. Only annotations
            // that were not mapped before the import become viewer annotations, and they are
            // returned without being added to Annotations here.
            documentManager?.LoadedDocument?.ImportAnnotations(stream, dataFormat);
            var count = documentManager?.LoadedDocument?.Pages?.Count;
            // count is a nullable int: with no document the comparison with null is false, the
            // loop runs zero times, and an empty list is returned.
            for (int i = 0; i < count; i++)
            {
                var page = documentManager?.LoadedDocument?.Pages?[i];
                if (page != null)
                {
                    var pageAnnotations = GetImportedAnnotationsFromPage(page, i + 1, cancellationToken);

                    // On cancellation, the annotations collected from earlier pages are returned.
                    if (cancellationToken.IsCancellationRequested)
                        return annotations;

                    if (pageAnnotations.Count > 0)
                        annotations.AddRange(pageAnnotations);

                }
            }

            return annotations;
        }

        internal List<Annotation>? GetImportedAnnotationsFromPage(PdfPageBase page, int pageNumber, System.Threading.CancellationToken cancellationToken)
        {
            var annotationList = new List<Annotation>();

            #region To load Annotation
            PdfLoadedAnnotationCollection? pageAnnotations = page.Annotations;
            foreach (PdfAnnotation? annot in pageAnnotations)
            {
                // Links are skipped, and so is any annotation whose dictionary already belongs to
                // a mapped annotation. That keeps annotations present before the import from being
                // created again.
                if (!((this.IsLinkAnnotation(annot) || this.IsExistentBeforeImporting(annot))))
                {
                    Annotation? annotation = CreateExistingAnnotation(annot, pageNumber);
                    if (cancellationToken.IsCancellationRequested)
                        return annotationList;
                    // Hidden annotations are still created and mapped by CreateExistingAnnotation,
                    // but they are not returned.
                    if (annotation != null && !annotation.Hidden)
                    {
                        annotationList.Add(annotation);
                    }
                }
            }
            #endregion

            return annotationList;
        }

        private bool IsExistentBeforeImporting(PdfAnnotation pdfAnnotation)
        {
            // Matching is by underlying dictionary, not by wrapper object, the same test used when
            // removing deleted annotations. Each call scans the whole map.
            if (this.PdfAnnotationMap != null)
            {
                foreach (var pair in PdfAnnotationMap)
                {
                    if (pair.Value.Dictionary == pdfAnnotation.Dictionary)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get the field type from loaded field.
        /// </summary>
        /// <param name="loadedField">Loaded field.</param>
        /// <param name="pageIndex">Page index of the form filed.</param>
        /// <returns>Field type.</returns>
        private FormField? GetFormField(PdfLoadedField loadedField, int pageIndex)
        {
            FormField? field = null;
            // The first matching field type wins, and an unrecognised type returns null. A field
            // is visible only when its Visibility is not Hidden and its Visible flag is set.
            if (loadedField is PdfLoadedTextBoxField textBoxField)
            {
                field = new TextFormField(textBoxField, pageIndex);
                field.IsVisible = !(textBoxField.Visibility == PdfFormFieldVisibility.Hidden || !textBoxField.Visible);
            }
            else if (loadedField is PdfLoadedComboBoxField comboBoxField)
            {
                field = new ComboBoxFormField(comboBoxField, pageIndex);
                field.IsVisible = !(comboBoxField.Visibility == PdfFormFieldVisibility.Hidden || !comboBoxField.Visible);
            }
            else if (loadedField is PdfLoadedRadioButtonListField radioBoxField)
            {
                field = new RadioButtonFormField(radioBoxField, pageIndex);
                field.IsVisible = !(radioBoxField.Visibility == PdfFormFieldVisibility.Hidden || !radioBoxField.Visible);
            }
            else if (loadedField is PdfLoadedCheckBoxField checkBoxField)
            {
                field = new CheckboxFormField(checkBoxField, pageIndex);
                field.IsVisible = !(checkBoxField.Visibility == PdfFormFieldVisibility.Hidden || !checkBoxField.Visible);
            }
            else if (loadedField is PdfLoadedListBoxField listBoxField)
            {
                field = new ListBoxFormField(listBoxField, pageIndex);
                field.IsVisible = !(listBoxField.Visibility == PdfFormFieldVisibility.Hidden || !listBoxField.Visible);
            }
            else if (loadedField is PdfLoadedSignatureField signatureField)
            {
                field = new SignatureFormField(signatureField, pageIndex);
                field.IsVisible = !(signatureField.Visibility == PdfFormFieldVisibility.Hidden || !signatureField.Visible);
            }
            else if (loadedField is PdfLoadedButtonField buttonField)
            {
                field = new ButtonFormField(buttonField, pageIndex);
                field.IsVisible = !(buttonField.Visibility == PdfFormFieldVisibility.Hidden || !buttonField.Visible);
            }

            return field;
        }

        /// <summary>
        /// Loads the form fields of the PDF document.
        /// </summary>
        /// <param name="loadedDocument">Loaded PDF document.</param>
        internal void LoadFormFields(PdfLoadedDocument loadedDocument)
        {
            if (loadedDocument.Form != null)
            {
                foreach (PdfLoadedField? loadedField in loadedDocument.Form.Fields)
                {
                    // Zero-based index of the field's page, or -1 when that page is not in the
                    // document's page list.
                    int pageIndex = loadedDocument.Pages.IndexOf(loadedField.Page);
                    var field = this.GetFormField(loadedField, pageIndex);
                    if (field != null)
                    {
                        field.PropertyChanged += this.FormField_PropertyChanged;
                        field.FormFieldFocusChanged += this.FormField_FormFieldFocusChanged;
                        // A CustomData entry in the field dictionary is copied to the viewer field
                        // as a string.
                        if (loadedField.Dictionary.ContainsKey("CustomData"))
                        {
                            field.CustomData = (string)loadedField.GetValue("CustomData");
                        }

                        FormFields?.Add(field);
                        // Every recognised field is listed in FormFields, but the widgets of
                        // already signed signature fields are left out of FormWidgets.
                        // RenderFormFields therefore never places them on a page.
                        if (loadedField is not PdfLoadedSignatureField || (loadedField is PdfLoadedSignatureField loadedSignatureField && !loadedSignatureField.IsSigned))
                            FormWidgets?.AddRange(field.FormWidgets);
                    }
                }
            }
        }

        private void CheckInkOverlapsSignatureField(Annotation annotation)
        {
            if (FormFields != null)
            {
                // Only signature fields on the annotation's own page are candidates.
                var signButtons = FormFields.Where(x => x is SignatureFormField && x.PageNumber == annotation.PageNumber);
                foreach (var item in signButtons)
                {
                    var inkBounds = annotation.BoundingBox;
                    // The annotation's box is shrunk by 5 units on each side before the
                    // containment test, so a drawing that spills up to 5 units past the field
                    // still fits. For example, box (100,200,60,30) is tested as (105,205,50,20).
                    var bounds = new RectF(inkBounds.X + 5, inkBounds.Y + 5, inkBounds.Width - 10, inkBounds.Height - 10);
                    if (item is SignatureFormField signButton)
                    {
                        // Only each field's first widget is tested, and every signature field that
                        // contains the box gets the annotation through SetSignature.
                        if (signButton.FormWidgets[0].Bounds.Contains(bounds))
                        {
                            signButton.SetSignature(annotation);
                        }
                    }
                }
            }
        }

        #endregion

        #region Load annotations

        /// <summary>
        /// Loads annotations of a particular PDF page.
        /// </summary>
        /// <param name="page">PDF page on which annotation will be loaded.</param>
        /// <param name="pageNumber">Index of PDF page on which annotation will be loaded.</param>
        internal void LoadAnnotations(PdfPageBase page, int pageNumber)
        {
            // Checking and claiming a page happen in one lock, so only one thread parses a given
            // page. A caller that finds the page parsed or in progress returns at once without
            // waiting, which is why RenderAnnotations waits afterwards.
            lock (annotationParsingLock)
            {
                if ((parsedAnnotationPageNumbers != null && parsedAnnotationPageNumbers.Contains(pageNumber)) || (parsingAnnotationPageNumbers != null && parsingAnnotationPageNumbers.Contains(pageNumber)))
                    return;
                parsingAnnotationPageNumbers?.Add(pageNumber);
            }
            var addedAnnotations = new List<Annotation>();

            #region To load Annotation
            // FormWidgets is null only after Dispose. In that case no annotations are read, and
            // the page is still recorded with an empty list.
            if (FormWidgets != null)
            {
                // Z-order continues after the page's form widgets: with three widgets on the page,
                // the first annotation gets ZOrder 3 and the next one 4.
                int zOrderIndex = FormWidgets.Where(x => x.PageIndex == (pageNumber - 1)).Count();
                PdfLoadedAnnotationCollection? pageAnnotations = page.Annotations;
                foreach (PdfAnnotation? annot in pageAnnotations)
                {
                    // Link annotations are not built as annotations here. GetLinkViews turns the
                    // supported kinds into LinkView overlays.
                    if (!this.IsLinkAnnotation(annot))
                    {
                        Annotation? annotation = CreateExistingAnnotation(annot, pageNumber);
                        if (annotation != null)
                        {
                            annotation.ZOrder = zOrderIndex++;
                            // Ink and stamp annotations become a signature field's signature when
                            // they fit inside that field.
                            if (annotation is InkAnnotation || annotation is StampAnnotation)
                            {
                                CheckInkOverlapsSignatureField(annotation);
                            }
                            // Hidden annotations are created and mapped but not added here.
                            // SaveAnnotations, which walks Annotations, therefore never rewrites
                            // them.
                            if (!annotation.Hidden)
                            {
                                Annotations?.Add(annotation);
                                addedAnnotations.Add(annotation);
                            }
                        }
                    }
                }

                // Backup annotations for this page are appended after the page's own annotations,
                // continuing the same z-order count.
                if (BackupAnnotation != null)
                {
                    foreach (var annotation in BackupAnnotation)
                    {
                        if (annotation.PageNumber == pageNumber)
                        {
                            if (annotation != null)
                            {
                                annotation.ZOrder = zOrderIndex++;
                                if (annotation is InkAnnotation || annotation is StampAnnotation)
                                {
                                    CheckInkOverlapsSignatureField(annotation);
                                }
                                if (!annotation.Hidden)
                                {
                                    Annotations?.Add(annotation);
                                    addedAnnotations.Add(annotation);
                                }
                            }
                        }
                    }
                }
            }

            #endregion

            // Only the list from the first parse of a page is kept.
            if (!this.pageWiseAnnotations!.ContainsKey(pageNumber))
            {
                this.pageWiseAnnotations[pageNumber] = addedAnnotations;
            }

            // The page is marked parsed only after its list is stored, so a thread waiting in
            // WaitForParsingPageAnnotations sees complete data.
            lock (annotationParsingLock)
            {
                parsedAnnotationPageNumbers?.Add(pageNumber);
                parsingAnnotationPageNumbers?.Remove(pageNumber);
            }
        }
        internal void GetLoadedCustomBookmarks()
        {
            if (documentManager != null && documentManager.LoadedDocument != null)
            {
                var catalog = documentManager.LoadedDocument.Catalog;
                if (catalog != null)
                {
                    var catalogNames = catalog.Names;
                    if (catalogNames != null)
                    {
                        foreach (var dict in catalogNames.m_dictionary.Items)
                        {
                            if (dict.Key.Value == "CustomBookmarks")
                            {
                                var value = (PdfReferenceHolder)dict.Value;
                                var stream = (PdfString)value.Object;
                                var customBookmarks = stream.Value;
                                // Reverses SaveCustomBookmarks: "Intro/1,End/5," splits into
                                // "Intro/1", "End/5" and a trailing empty entry, which the
                                // empty-name check skips. Items are appended without clearing
                                // CustomBookmarks first.
                                var MyDesires = customBookmarks.Split(',').ToList();
                                foreach (string? item in MyDesires)
                                {
                                    // Each entry is split on "/" into name and page, and the page
                                    // text is parsed as an integer.
                                    var cc = item.Split("/").ToList();

                                    if (cc[0] != string.Empty)
                                    {
                                        var name = cc[0];
                                        var pageNumber = cc[1];
                                        CustomBookmarks?.Add(new Bookmark(name, int.Parse(pageNumber)));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the annotation and its corresponding PDF base annotation.
        /// </summary>
        /// <param name="annotation">Annotation</param>
        /// <param name="pdfAnnotation">Pdf base annotation</param>
        internal void MapAnnotationToPdfAnnotation(Annotation annotation, PdfAnnotation pdfAnnotation)
        {
            // Dictionary.Add throws if the annotation is already mapped.
            this.PdfAnnotationMap?.Add(annotation, pdfAnnotation);
        }

        /// <summary>
        /// Checks whether the loaded annotation is a link annotation.
        /// </summary>
        /// <param name="pdfAnnotation">Loaded PdfAnnotation</param>
        private bool IsLinkAnnotation(PdfAnnotation pdfAnnotation)
        {
            // These six link kinds never become viewer annotations. GetLinkViews makes overlays
            // for four of them; web link and file link annotations get neither.
            return pdfAnnotation is PdfLoadedDocumentLinkAnnotation ||
                   pdfAnnotation is PdfLoadedWebLinkAnnotation ||
                   pdfAnnotation is PdfLoadedTextWebLinkAnnotation ||
                   pdfAnnotation is PdfLoadedFileLinkAnnotation ||
                   pdfAnnotation is PdfUriAnnotation ||
                   pdfAnnotation is PdfLoadedUriAnnotation;
        }

        /// <summary>
        /// Creates a PDF viewer annotation from the loaded annotation. 
        /// </summary>
        /// <param name="pdfAnnotation">Loaded PdfAnnotation</param>
        /// <param name="pageNumber">Page number of annotation</param>
        private Annotation? CreateExistingAnnotation(PdfAnnotation pdfAnnotation, int pageNumber)
        {
            Annotation? annotation = null;
            PdfLoadedAnnotation? loadedAnnotation = pdfAnnotation as PdfLoadedAnnotation;

            // Only annotations read from the file are converted. Any other annotation returns null
            // and is not recorded as unsupported.
            if (loadedAnnotation == null)
                return null;

            var bounds = new RectF(pdfAnnotation.Bounds.X, pdfAnnotation.Bounds.Y, pdfAnnotation.Bounds.Width, pdfAnnotation.Bounds.Height);
            if (pdfAnnotation is PdfLoadedStyledAnnotation annot)
            {
                // Styled annotations report their bounds through ObtainBounds rather than Bounds.
                bounds = new RectF(annot.ObtainBounds().X, annot.ObtainBounds().Y, annot.ObtainBounds().Width, annot.ObtainBounds().Height);
            }

            // Bounds are mapped into the page's rotated orientation before any type-specific
            // handling. Sticky notes and free text later recompute them with their own mappings.
            bounds = (RectF)ConversionUtil.AdjustForRotation(loadedAnnotation.Page.Size.Width, loadedAnnotation.Page.Size.Height, loadedAnnotation.Page.Rotation, bounds);
            if (pdfAnnotation is PdfLoadedRectangleAnnotation || pdfAnnotation is PdfLoadedSquareAnnotation)
            {
                annotation = new SquareAnnotation(bounds, pageNumber);
            }
            else if (pdfAnnotation is PdfLoadedCircleAnnotation || pdfAnnotation is PdfLoadedEllipseAnnotation)
            {
                annotation = new CircleAnnotation(bounds, pageNumber);
            }
            else if (pdfAnnotation is PdfLoadedLineAnnotation lineAnnotation)
            {
                var linePoints = new float[4];

                // Getting the original page size.
                var page = lineAnnotation.Page;
                var pageSize = page.Size;

                // Original points.
                linePoints[0] = lineAnnotation.LinePoints[0];
                // Y values are subtracted from the page height: on a 792-high page, points
                // (100,700) and (300,700) become (100,92) and (300,92) before the rotation
                // mapping.
                linePoints[1] = pageSize.Height - lineAnnotation.LinePoints[1];
                linePoints[2] = lineAnnotation.LinePoints[2];
                linePoints[3] = pageSize.Height - lineAnnotation.LinePoints[3];

                var startPoint = ConversionUtil.AdjustForRotation(pageSize.Width, pageSize.Height, page.Rotation, linePoints[0], linePoints[1]);
                var endPoint = ConversionUtil.AdjustForRotation(pageSize.Width, pageSize.Height, page.Rotation, linePoints[2], linePoints[3]);

                // Calculate rotated points
                startPoint = new Point(startPoint.X, startPoint.Y);
                endPoint = new Point(endPoint.X, endPoint.Y);

                // Populate rotated points in linePoints array
                linePoints[0] = (float)startPoint.X;
                linePoints[1] = (float)startPoint.Y;
                linePoints[2] = (float)endPoint.X;
                linePoints[3] = (float)endPoint.Y;

                // Only an open-arrow end is kept. Any other end style loads as no ending, and the
                // start style is not read.
                if (lineAnnotation.EndLineStyle == PdfLineEndingStyle.OpenArrow)
                    annotation = new LineAnnotation(linePoints, pageNumber, bounds, LineEndingStyle.Open);
                else
                    annotation = new LineAnnotation(linePoints, pageNumber, bounds, LineEndingStyle.None);
            }
            else if (pdfAnnotation is PdfLoadedPolyLineAnnotation polyLineAnnotation)
            {
                var points = new List<PointF>();
                var polylinePoints = polyLineAnnotation.PolylinePoints;
                var page = polyLineAnnotation.Page;
                var pageSize = page.Size;
                // Values are read as x,y pairs, with y taken from the page height, then rotated. A
                // trailing odd value is ignored.
                for (var k = 0; k < polylinePoints.Length - 1; k += 2)
                {
                    var point = new PointF((float)polylinePoints[k], pageSize.Height - polylinePoints[k + 1]);
                    PointF outPoint = (PointF)ConversionUtil.AdjustForRotation(pageSize.Width, pageSize.Height, page.Rotation, point.X, point.Y);
                    outPoint = (PointF)new Point(outPoint.X, outPoint.Y);
                    points.Add(outPoint);
                }

                // When the last point equals the one before it, one copy is dropped.
                if (points.Count >= 2 && points[points.Count - 1] == points[points.Count - 2])
                    points.RemoveAt(points.Count - 1);
                annotation = new PolylineAnnotation(points, pageNumber, polyLineAnnotation.Border.Width);
            }
            else if (pdfAnnotation is PdfLoadedPolygonAnnotation polyGonAnnotation)
            {
                var points = new List<PointF>();
                var polygonPoints = polyGonAnnotation.PolygonPoints;
                var page = polyGonAnnotation.Page;
                var pageSize = page.Size;
                for (var k = 0; k < polygonPoints.Length - 1; k += 2)
                {
                    var point = new PointF((float)polygonPoints[k], pageSize.Height - polygonPoints[k + 1]);
                    PointF outPoint = (PointF)ConversionUtil.AdjustForRotation(pageSize.Width, pageSize.Height, page.Rotation, point.X, point.Y);
                    outPoint = (PointF)new Point(outPoint.X, outPoint.Y);
                    // Every repeated vertex is dropped, including a closing point equal to the
                    // first: (0,0),(10,0),(10,10),(0,0) loads as three points.
                    if (!points.Contains(outPoint))
                        points.Add(outPoint);
                }

                annotation = new PolygonAnnotation(points, pageNumber, polyGonAnnotation.Border.BorderLineWidth);
            }
            else if (pdfAnnotation is PdfLoadedInkAnnotation inkAnnotation)
            {
                if (bounds.Y < 0)
                {
                    bounds.Y = 0;
                }
                // The InkAnnotation constructor gets the raw point collection and the page height.
                // On rotated pages its resulting points are then mapped one by one into the
                // rotated orientation and stored through SetRotatedPointsCollection.
                annotation = new InkAnnotation(inkAnnotation.BorderWidth, inkAnnotation.InkPointsCollection, pageNumber, inkAnnotation.Page.Size.Height);
                var page = inkAnnotation.Page;
                if (page.Rotation != PdfPageRotateAngle.RotateAngle0)
                {
                    var pointsCollection = new List<List<float>>();
                    if (annotation is InkAnnotation inkannot)
                    {
                        foreach (var item in inkannot.PointsCollection)
                        {
                            var newPoints = new List<float>();
                            for (int i = 0; i < item.Count; i += 2)
                            {
                                var point = ConversionUtil.AdjustForRotation(page.Size.Width, page.Size.Height, page.Rotation, item[i], item[i + 1]);
                                point = new Point(point.X, point.Y);
                                newPoints.Add((float)point.X);
                                newPoints.Add((float)point.Y);
                            }

                            pointsCollection.Add(newPoints);
                        }

                        inkannot.SetRotatedPointsCollection(pointsCollection);
                    }
                }
            }
            else if (pdfAnnotation is PdfLoadedRubberStampAnnotation stampAnnotation)
            {
                Stream?[]? streams = null;
                streams = stampAnnotation.GetImages();
                // A stamp with embedded images becomes an image stamp from the first stream. With
                // no images it becomes a standard stamp only when its Name entry passes
                // IsValidIconName; otherwise no annotation is made and nothing is recorded as
                // unsupported.
                if (streams != null && streams.Length > 0)
                {
                    if (streams[0] != null)
                    {
                        annotation = new StampAnnotation(streams[0]!, pageNumber, bounds);
                    }
                }
                else
                {
                    if (stampAnnotation.Dictionary.ContainsKey("Name"))
                    {
                        var iconName = (stampAnnotation.Dictionary[new PdfName("Name")]).ToString();
                        if (iconName != null && this.IsValidIconName(iconName))
                        {
                            annotation = new StampAnnotation(bounds, pageNumber, stampAnnotation);
                        }
                    }
                }
            }
            else if (pdfAnnotation is PdfLoadedTextMarkupAnnotation textMarkupAnnotation)
            {
                // For a styled markup, its obtained bounds, after rotation, replace the union of
                // the per-line rectangles computed below.
                var markupBounds = Microsoft.Maui.Graphics.RectF.Zero;
                if (pdfAnnotation is PdfLoadedStyledAnnotation bounds1)
                {
                    markupBounds = ConversionUtil.ConvertRectangleFToRectF(bounds1.ObtainBounds());
                    markupBounds = (RectF)ConversionUtil.AdjustForRotation(bounds1.Page.Size.Width, bounds1.Page.Size.Height, bounds1.Page.Rotation, markupBounds);
                }

                var annotationType = textMarkupAnnotation.TextMarkupAnnotationType;
                var boundsCollection = textMarkupAnnotation.BoundsCollection;
                var pageBounds = new List<RectF>();
                var page = textMarkupAnnotation.Page;
                RectF tightBounds;
                var pageSize = page.Size;
                // Each line rectangle is rotated separately and kept as one of the annotation's
                // page bounds.
                foreach (var rect in boundsCollection)
                {
                    tightBounds = ConversionUtil.ConvertRectangleFToRectF(rect);
                    tightBounds = (RectF)ConversionUtil.AdjustForRotation(pageSize.Width, pageSize.Height, page.Rotation, tightBounds);
                    var topLeftPoint = new Point(tightBounds.X, tightBounds.Y);
                    var newRectF = new RectF((float)topLeftPoint.X, (float)topLeftPoint.Y, tightBounds.Width, tightBounds.Height);
                    pageBounds.Add(newRectF);
                }

                var subBounds = new List<RectF>();
                for (var i = 0; i < pageBounds.Count; i++)
                {
                    var newRectF = new RectF((float)pageBounds[i].X, (float)pageBounds[i].Y, pageBounds[i].Width, (float)pageBounds[i].Height);
                    subBounds.Add(newRectF);
                }
                // The union of the line rectangles is used only when markupBounds is still zero.
                var bounds2 = ConversionUtil.GetBoundingBox(subBounds);
                if (markupBounds != Microsoft.Maui.Graphics.RectF.Zero)
                    bounds2 = markupBounds;

                // Markup types other than these four leave the annotation null.
                switch (annotationType)
                {
                    case PdfTextMarkupAnnotationType.Highlight:
                        annotation = new HighlightAnnotation(pageNumber, pageBounds, bounds2) { Rotation = page.Rotation };
                        break;
                    case PdfTextMarkupAnnotationType.Underline:
                        annotation = new UnderlineAnnotation(pageNumber, pageBounds, bounds2) { Rotation = page.Rotation };
                        break;
                    case PdfTextMarkupAnnotationType.Squiggly:
                        annotation = new SquigglyAnnotation(pageNumber, pageBounds, bounds2) { Rotation = page.Rotation };
                        break;
                    case PdfTextMarkupAnnotationType.StrikeOut:
                        annotation = new StrikeOutAnnotation(pageNumber, pageBounds, bounds2) { Rotation = page.Rotation };
                        break;
                }
            }
            else if (pdfAnnotation is PdfLoadedPopupAnnotation stickyAnnotation)
            {
                if (pdfAnnotation is PdfLoadedStyledAnnotation bounds1)
                {
                    var annotBounds = bounds1.ObtainBounds();
                    bounds = new Microsoft.Maui.Graphics.RectF(annotBounds.X, annotBounds.Y, annotBounds.Width, annotBounds.Height);
                }

                var page = stickyAnnotation.Page;
                // Sticky notes use AdjustForStickyRotation, which moves the note's position but
                // keeps its size.
                bounds = (RectF)AdjustForStickyRotation(page.Size.Width, page.Size.Height, page.Rotation, bounds);

                annotation = new StickyNoteAnnotation(pageNumber, bounds, pdfAnnotation.Text, stickyAnnotation.Icon);
                // The modified date is formatted with the current culture's short date and short
                // time patterns, so the stored text differs between locales.
                var culture = System.Globalization.CultureInfo.CurrentCulture;
                var dt = culture.DateTimeFormat.ShortDatePattern + " " + culture.DateTimeFormat.ShortTimePattern;
                annotation.DateTime = stickyAnnotation.ModifiedDate.ToString(dt, culture);
                annotation.Author = pdfAnnotation.Author;
            }
            else if (pdfAnnotation is PdfLoadedFreeTextAnnotation freeTextAnnotation)
            {
                if (pdfAnnotation is PdfLoadedStyledAnnotation bounds1)
                {
                    var annotBounds = bounds1.ObtainBounds();
                    bounds = new RectF(annotBounds.X, annotBounds.Y, annotBounds.Width, annotBounds.Height);
                }
                // Free text uses AdjustForFreeTextRotation, which swaps width and height at 90 and
                // 270 degrees.
                bounds = (RectF)AdjustForFreeTextRotation(freeTextAnnotation.Page.Size.Width, freeTextAnnotation.Page.Size.Height, freeTextAnnotation.Page.Rotation, bounds);
                annotation = new FreeTextAnnotation(pdfAnnotation.Text, pageNumber, bounds);
            }
            else
            {
                // Add the unsupported annotations to a new list and use during save.
                this.unsupportedPdfAnnotations?.Add(pdfAnnotation);
            }

            if (annotation != null)
            {
                // Every annotation created here gets the same setup: events hooked, custom data,
                // name, thickness, border style, color, fill and opacity copied from the PDF
                // annotation.
                annotation.PropertyChanging += this.Annotation_PropertyChanging;
                annotation.PropertyChanged += this.Annotation_PropertyChanged;
                if (pdfAnnotation.Dictionary.ContainsKey("CustomData"))
                {
                    // Only the first CustomData value is kept.
                    annotation.CustomData = loadedAnnotation.GetValues("CustomData").FirstOrDefault();
                }

                annotation.SetName(pdfAnnotation.Name);
                if (annotation is InkAnnotation inkAnnotation1)
                    inkAnnotation1.SetThickness(pdfAnnotation.Border.Width);
                else if (annotation is ShapeAnnotation shapeAnnotation)
                {
                    shapeAnnotation.SetThickness(pdfAnnotation.Border.Width);
                    this.SetBorderStyle(shapeAnnotation, loadedAnnotation);
                }

                annotation.SetColor(new Color(pdfAnnotation.Color.R, pdfAnnotation.Color.G, pdfAnnotation.Color.B, pdfAnnotation.Color.A));
                annotation.SetFillColor(new Color(pdfAnnotation.InnerColor.R, pdfAnnotation.InnerColor.G, pdfAnnotation.InnerColor.B, pdfAnnotation.InnerColor.A));
                annotation.SetOpacity(pdfAnnotation.Opacity);
                // Locking is set only when the flags are exactly Print plus Locked; any extra flag
                // leaves the annotation unlocked.
                if (pdfAnnotation.AnnotationFlags == (PdfAnnotationFlags.Print | PdfAnnotationFlags.Locked))
                    annotation.SetIsLocked(true);

                if (annotation is FreeTextAnnotation freeText && pdfAnnotation is PdfLoadedFreeTextAnnotation freeTextAnnot)
                {
                    // A free-text annotation with no rotation of its own adopts the page rotation.
                    // One that already has a rotation gets 0.
                    if (freeTextAnnot.Rotate == PdfAnnotationRotateAngle.RotateAngle0)
                        freeText.SetFreeTextRotation(loadedAnnotation.Page.Rotation);
                    else
                        freeText.FreeTextRotation = 0;
                    freeText.IsNewlyAdded = false;
                    freeText.SetBorderThickness(pdfAnnotation.Border.Width);
                    // For free text the colors are read again: the text markup color becomes the
                    // annotation color and the PDF color becomes the fill, overriding the values
                    // set above.
                    annotation.SetColor(new Color(freeTextAnnot.TextMarkupColor.R, freeTextAnnot.TextMarkupColor.G, freeTextAnnot.TextMarkupColor.B, freeTextAnnot.TextMarkupColor.A));
                    annotation.SetFillColor(new Color(pdfAnnotation.Color.R, pdfAnnotation.Color.G, pdfAnnotation.Color.B, pdfAnnotation.Color.A));
                    freeText.SetTextSize((float)freeTextAnnot.Font.Size);
                    freeText.SetBorderColor(new Color(freeTextAnnot.BorderColor.R, freeTextAnnot.BorderColor.G, freeTextAnnot.BorderColor.B, freeTextAnnot.BorderColor.A));
                }
                if (annotation is StickyNoteAnnotation)
                {
                    // Sticky notes are locked or hidden only for these exact flag combinations.
                    if ((pdfAnnotation.AnnotationFlags == (PdfAnnotationFlags.Print | PdfAnnotationFlags.NoZoom | PdfAnnotationFlags.NoRotate | PdfAnnotationFlags.Locked)))
                        annotation.SetIsLocked(true);
                    if (pdfAnnotation.AnnotationFlags == (PdfAnnotationFlags.Hidden | PdfAnnotationFlags.NoZoom | PdfAnnotationFlags.NoRotate))
                        annotation.Hidden = true;
                }
                // Hidden is set only when the flags are exactly Hidden.
                if (pdfAnnotation.AnnotationFlags == PdfAnnotationFlags.Hidden)
                    annotation.Hidden = true;
                // Every created annotation is mapped, hidden ones included. Later saves, the
                // re-add path and the import check depend on this mapping.
                this.MapAnnotationToPdfAnnotation(annotation, pdfAnnotation);
            }

            return annotation;
        }

        /// <summary>
        /// Check whether it is a valid icon name and return it.
        /// </summary>
        /// <param name="iconName">Icon</param>
        private bool IsValidIconName(string iconName)
        {
            // Each stamp name is accepted in three spellings, compared by upper-casing the input
            // with the current culture. Any other name is rejected.
            if (iconName.ToUpper() == "APPROVED" ||
                iconName.ToUpper() == "/SBAPPROVED" ||
                iconName.ToUpper() == "/#23APPROVED")
                return true;
            else if (iconName.ToUpper() == "ASIS" ||
                iconName.ToUpper() == "/SBASIS" ||
                iconName.ToUpper() == "/#23ASIS")
                return true;
            else if (iconName.ToUpper() == "DEPARTMENTAL" ||
                iconName.ToUpper() == "/SBDEPARTMENTAL" ||
                iconName.ToUpper() == "/#23DEPARTMENTAL")
                return true;
            else if (iconName.ToUpper() == "EXPIRED" ||
                iconName.ToUpper() == "/SBEXPIRED" ||
                iconName.ToUpper() == "/#23EXPIRED")
                return true;
            else if (iconName.ToUpper() == "DRAFT" ||
                iconName.ToUpper() == "/SBDRAFT" ||
                iconName.ToUpper() == "/#23DRAFT")
                return true;
            else if (iconName.ToUpper() == "CONFIDENTIAL" ||
                iconName.ToUpper() == "/SBCONFIDENTIAL" ||
                iconName.ToUpper() == "/#23CONFIDENTIAL")
                return true;
            else if (iconName.ToUpper() == "VOID" ||
                iconName.ToUpper() == "/SBVOID" ||
                iconName.ToUpper() == "/#23VOID")
                return true;
            else if (iconName.ToUpper() == "FINAL" ||
                iconName.ToUpper() == "/SBFINAL" ||
                iconName.ToUpper() == "/#23FINAL")
                return true;
            else if (iconName.ToUpper() == "NOTAPPROVED" ||
                iconName.ToUpper() == "/SBNOTAPPROVED" ||
                iconName.ToUpper() == "/#23NOTAPPROVED")
                return true;
            else if (iconName.ToUpper() == "COMPLETED" ||
                iconName.ToUpper() == "/SBCOMPLETED" ||
                iconName.ToUpper() == "/#23COMPLETED")
                return true;
            else if (iconName.ToUpper() == "FORPUBLICRELEASE" ||
                iconName.ToUpper() == "/SBFORPUBLICRELEASE" ||
                iconName.ToUpper() == "/#23FORPUBLICRELEASE")
                return true;
            else if (iconName.ToUpper() == "NOTFORPUBLICRELEASE" ||
                iconName.ToUpper() == "/SBNOTFORPUBLICRELEASE" ||
                iconName.ToUpper() == "/#23NOTFORPUBLICRELEASE")
                return true;
            else if (iconName.ToUpper() == "FORCOMMENT" ||
                iconName.ToUpper() == "/SBFORCOMMENT" ||
                iconName.ToUpper() == "/#23FORCOMMENT")
                return true;
            else if (iconName.ToUpper() == "PRELIMINARYRESULTS" ||
                iconName.ToUpper() == "/SBPRELIMINARYRESULTS" ||
                iconName.ToUpper() == "/#23PRELIMINARYRESULTS")
                return true;
            else if (iconName.ToUpper() == "INFORMATIONONLY" ||
                iconName.ToUpper() == "/SBINFORMATIONONLY" ||
                iconName.ToUpper() == "/#23INFORMATIONONLY")
                return true;
            return false;
        }

        private void FormField_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Form field events are re-raised with the original field as sender.
            this.FormFieldPropertyChanged?.Invoke(sender, e);
        }

        private void FormField_FormFieldFocusChanged(object? sender, FormFieldFocusChangedEvenArgs e)
        {
            this.FormFieldFocusChanged?.Invoke(sender, e);
        }

        private void Annotation_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            this.AnnotationPropertyChanged?.Invoke(sender, e);
        }

        private void SetBorderStyle(ShapeAnnotation shapeAnnotation, PdfLoadedAnnotation loadedAnnotation)
        {
            // Only square and polygon annotations take a border style. The annotation's current
            // style is kept when the PDF type does not match, and it is applied with
            // SetBorderStyleWithoutNotification like the other Set calls made while loading.
            if (shapeAnnotation != null && loadedAnnotation != null)
            {
                if (shapeAnnotation is SquareAnnotation square)
                {
                    var borderStyle = square.BorderStyle;
                    if (loadedAnnotation is PdfLoadedRectangleAnnotation)
                        borderStyle = ((PdfLoadedRectangleAnnotation)loadedAnnotation).BorderEffect.Style;
                    else if (loadedAnnotation is PdfLoadedSquareAnnotation)
                        borderStyle = ((PdfLoadedSquareAnnotation)loadedAnnotation).BorderEffect.Style;

                    square.SetBorderStyleWithoutNotification(borderStyle);
                }
                else if (shapeAnnotation is PolygonAnnotation polygon)
                {
                    BorderStyle borderStyle = polygon.BorderStyle;
                    if (loadedAnnotation is PdfLoadedPolygonAnnotation)
                        borderStyle = ((PdfLoadedPolygonAnnotation)loadedAnnotation).BorderEffect.Style;
                    polygon.SetBorderStyleWithoutNotification(borderStyle);
                }
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Populate the annotations and form fields in the page view.
        /// </summary>
        /// <param name="page">Page view instance.</param>
        internal void RenderAnnotations(PdfPageView page)
        {
            // The page's annotations must exist before rendering. A page being parsed elsewhere is
            // waited for; otherwise it is parsed here on the calling thread.
            if (parsedAnnotationPageNumbers != null && !parsedAnnotationPageNumbers.Contains(page.PageNumber))
            {
                if (parsingAnnotationPageNumbers != null && parsingAnnotationPageNumbers.Contains(page.PageNumber))
                    this.WaitForParsingPageAnnotations(page.PageNumber);
                else if (documentManager?.LoadedDocument != null)
                {
                    this.LoadAnnotations(documentManager.LoadedDocument.Pages[page.PageNumber - 1], page.PageNumber);
                    // Another thread may have claimed the page after the check above; wait for its parse.
                    this.WaitForParsingPageAnnotations(page.PageNumber);
                }
            }

            // Once every page is parsed, annotations come from the live Annotations list, which
            // includes ones added after loading. Until then, only the lists captured when each
            // page was first parsed are used.
            if (documentManager != null && documentManager.LoadedDocument != null && parsedAnnotationPageNumbers?.Count == documentManager.PageCount && Annotations != null)
            {
                var pageAnnotations = Annotations.Where(x => x.PageNumber == page.PageNumber);
                if (pageAnnotations.Any())
                {
                    if (page != null)
                    {
                        foreach (var annotation in pageAnnotations)
                        {
                            page.AddOrQueueAnnotation(annotation);
                        }
                    }
                }
            }
            else if (this.pageWiseAnnotations != null && this.pageWiseAnnotations.Any())
            {
                if (page != null && this.pageWiseAnnotations.ContainsKey(page.PageNumber))
                {
                    var pageAnnotations = this.pageWiseAnnotations[page.PageNumber];
                    foreach (var annotation in pageAnnotations)
                    {
                        page.AddOrQueueAnnotation(annotation);
                    }
                }
            }

            // In Ink mode, pending ink strokes on this page are also queued.
            if (this.AnnotationMode == AnnotationMode.Ink && UnconfirmedInks != null)
            {
                var inks = UnconfirmedInks.Where(x => x.PageNumber == page.PageNumber);
                if (inks.Any() && page != null)
                {
                    foreach (var ink in inks)
                        page.AddOrQueueAnnotation(ink);
                }
            }
        }

        internal void RenderFormFields(PdfPageView page)
        {
            if (FormWidgets != null)
            {
                // Widgets store zero-based page indexes, while page views use one-based page
                // numbers.
                var forms = FormWidgets.Where(x => x.PageIndex == (page.PageNumber - 1));

                if (forms.Any())
                {
                    foreach (var item in forms)
                    {
                        page?.AddOrQueueFormWidget(item);
                    }
                }
            }
        }

        #endregion

        #region Dispose
        internal void SetDocumentManager(PdfDocumentManager documentManager)
        {
            // A null argument is ignored, so this cannot clear an existing manager; only Dispose
            // does that.
            if (documentManager != null)
            {
                this.documentManager = documentManager;
            }
        }

        internal void RefreshAnnotations()
        {
            if (this.Annotations != null)
            {
                foreach (var annotation in this.Annotations)
                {
                    // Sets MarkAnnotationViewDirty on every loaded annotation.
                    annotation.MarkAnnotationViewDirty = true;
                }
            }
        }

        internal void Unload()
        {
            // Empties every collection but keeps the objects, so the loader can take another
            // document. Unlike Dispose, it keeps Settings, the document manager and all event
            // subscribers.
            parsedAnnotationPageNumbers?.Clear();
            parsingAnnotationPageNumbers?.Clear();
            pageWiseAnnotations?.Clear();
            this.Annotations?.Clear();
            FormFields?.Clear();
            FormWidgets?.Clear();
            CustomBookmarks?.Clear();
            PdfAnnotationMap?.Clear();
            removedPdfAnnotations?.Clear();
            unsupportedPdfAnnotations?.Clear();
            UnconfirmedInks?.Clear();
            this.isFlattenRequiredOnSave = false;
            BackupAnnotation?.Clear();
            Bookmarks?.Clear();

        }
        #endregion

        #region Render Links

        /// <summary>
        /// Renders link annotations by adding LinkView instances in particular pages.
        /// </summary>
        /// <param name="pageView">PdfPageView instance.</param>
        internal void RenderLinkAnnotations(PdfPageView pageView)
        {
            // Link bounds are unscaled page values multiplied by the manager's PageSizeMultiplier,
            // which is 1 without a manager: bounds (72,100,144,20) at 1.5 become (108,150,216,30).
            var pageSizeMultiplier = 1d;
            if (this.documentManager != null)
            {
                pageSizeMultiplier = this.documentManager.PageSizeMultiplier;
            }

            // New LinkView objects are built on each call and added to the page view's children.
            var linkViews = this.GetLinkViews(pageView.PageNumber - 1);
            if (linkViews != null && linkViews.Any())
            {
                foreach (var linkView in linkViews)
                {
                    var x = linkView.UnscaledBounds.X * pageSizeMultiplier;
                    var y = linkView.UnscaledBounds.Y * pageSizeMultiplier;
                    var width = linkView.UnscaledBounds.Width * pageSizeMultiplier;
                    var height = linkView.UnscaledBounds.Height * pageSizeMultiplier;

                    var layoutBounds = new Microsoft.Maui.Graphics.Rect(x, y, width, height);
                    AbsoluteLayout.SetLayoutBounds(linkView, layoutBounds);
                    pageView.Children.Add(linkView);
                }
            }
        }

        #endregion
        internal void OnFormFieldTapped(FormWidget formItem)
        {
            FormFieldTapped?.Invoke(this, new FormFieldEventArgs(formItem));
        }

        internal void OnLinkTapped(LinkView linkView)
        {
            this.LinkTapped?.Invoke(this, new LinkTappedEventArgs(linkView));
        }

        internal void OnAnnotationContainerTapped()
        {
            this.AnnotationContainerTapped?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Triggers when sticky note annotation is double tapped by the user.
        /// </summary>
        /// <param name="stickyNoteAnnotation">AnnotationEventArgs instance.</param>
        internal void OnStickyNoteDoubleTapped(Annotation stickyNoteAnnotation)
        {
            StickyNoteDoubleTapped?.Invoke(this, new AnnotationEventArgs(stickyNoteAnnotation));
        }

        /// <summary>
        /// Triggers when sticky note annotation is selected by the user.
        /// </summary>
        /// <param name="stickyNoteAnnotation">AnnotationEventArgs instance.</param>
        internal void OnStickyNoteSelected(Annotation stickyNoteAnnotation)
        {
            StickyNoteSelected?.Invoke(this, new AnnotationEventArgs(stickyNoteAnnotation));
        }

        /// <summary>
        /// Triggers when sticky note annotation is hovered by the user.
        /// </summary>
        /// <param name="stickyNoteAnnotation">AnnotationEventArgs instance.</param>
        internal void OnStickyNotePointerEntered(Annotation stickyNoteAnnotation)
        {
            hoveredStickyNote = stickyNoteAnnotation;
            StickyNotePointerEntered?.Invoke(this, new AnnotationEventArgs(stickyNoteAnnotation));
        }

        /// <summary>
        /// Triggers when none of the annotations are hovered by the user.
        /// </summary>
        internal void OnStickyNotePointerExited()
        {
            // The exit event carries the note stored on entry, not the note under the pointer now.
            StickyNotePointerExited?.Invoke(this, new AnnotationEventArgs(hoveredStickyNote));
        }

        /// <summary>
        /// Triggers when FreeText annotation is double tapped by the user.
        /// </summary>
        /// <param name="freeTextAnnotation">AnnotationEventArgs instance.</param>
        internal void OnFreeTextDoubleTapped(Annotation freeTextAnnotation)
        {
            FreeTextAnnotationDoubleTapped?.Invoke(this, new AnnotationEventArgs(freeTextAnnotation));
        }

        internal List<LinkView> GetLinkViews(int pageIndex)
        {
            List<LinkView> linkViews = new List<LinkView>();
            var page = documentManager?.LoadedDocument?.Pages[pageIndex] as PdfLoadedPage;
            if (page != null)
            {
                foreach (PdfAnnotation? annot in page.Annotations)
                {
                    if (annot is PdfUriAnnotation || annot is PdfLoadedUriAnnotation || annot is PdfLoadedTextWebLinkAnnotation || annot is PdfLoadedDocumentLinkAnnotation)
                    {
                        var bounds = annot.Bounds;
                        var unAdjustedRect = new Microsoft.Maui.Graphics.Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
                        // Bounds are clipped vertically to the page: on a 792-high page, a link at
                        // y 780 with height 30 ends at 810, so its height becomes 12. A link
                        // starting above 0 is moved to 0 and loses the part above.
                        if (bounds.Bottom > page.Size.Height)
                        {
                            unAdjustedRect.Height = unAdjustedRect.Height - (bounds.Bottom - page.Size.Height);
                        }
                        else if (bounds.Top < 0)
                        {
                            unAdjustedRect = new Microsoft.Maui.Graphics.Rect(bounds.X, 0, bounds.Width, bounds.Height + bounds.Top);
                        }

                        LinkView linkView = new LinkView();
                        // The overlay is transparent with 0.25 opacity; only its bounds and target
                        // data matter here.
                        linkView.BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
                        linkView.Opacity = 0.25;
                        linkView.PageNumber = pageIndex + 1;
                        // PdfUriAnnotation bounds are used as they are. The other kinds are mapped
                        // into the page's rotated orientation.
                        linkView.UnscaledBounds = annot is PdfUriAnnotation ? unAdjustedRect : ConversionUtil.AdjustForRotation(page.Size.Width, page.Size.Height, page.Rotation, unAdjustedRect);
                        switch (annot)
                        {
                            // Document links get a one-based destination page and a destination
                            // point mapped for that page's rotation. Links without a destination
                            // get neither.
                            case PdfLoadedDocumentLinkAnnotation documentlink when documentlink.Destination != null:
                                var destinationPage = (PdfLoadedPage)documentlink.Destination.Page;
                                linkView.DestinationPageNumber = documentManager.LoadedDocument.Pages.IndexOf(destinationPage) + 1;
                                var point = ConversionUtil.AdjustForRotation(destinationPage.Size.Width, destinationPage.Size.Height, destinationPage.Rotation, documentlink.Destination.Location.X, documentlink.Destination.Location.Y);
                                linkView.Destination = new Point(point.X, point.Y);
                                break;

                            case PdfLoadedUriAnnotation hyperlink:
                                linkView.Uri = hyperlink.Uri;
                                break;

                            case PdfUriAnnotation uriAnnotation:
                                linkView.Uri = uriAnnotation.Uri;
                                break;

                            case PdfLoadedTextWebLinkAnnotation uri:
                                linkView.Uri = uri.Url;
                                break;
                        }

                        linkViews.Add(linkView);
                    }
                }
            }

            return linkViews;
        }

        private Rectangle AdjustForStickyRotation(double pageWidth, double pageHeight, PdfPageRotateAngle pageRotationAngle, Rectangle bounds)
        {
            // Only the position moves and the size is kept: on a 612 by 792 page, bounds
            // (50,100,20,20) become (692,50) at 90 degrees, (562,692) at 180 and (100,562) at 270.
            if (pageRotationAngle == PdfPageRotateAngle.RotateAngle90)
            {
                var x = pageHeight - bounds.Y;
                var y = bounds.X;
                return new Rectangle(x, y, bounds.Width, bounds.Height);
            }
            else if (pageRotationAngle == PdfPageRotateAngle.RotateAngle180)
            {
                var x = pageWidth - bounds.X;
                var y = pageHeight - bounds.Y;
                return new Rectangle(x, y, bounds.Width, bounds.Height);
            }
            else if (pageRotationAngle == PdfPageRotateAngle.RotateAngle270)
            {
                var x = bounds.Y;
                var y = pageWidth - bounds.X;
                return new Rectangle(x, y, bounds.Width, bounds.Height);
            }
            else
            {
                // No adjustment needed for 0-degree rotation
                return bounds;
            }
        }

        private Rectangle AdjustForFreeTextRotation(double pageWidth, double pageHeight, PdfPageRotateAngle pageRotationAngle, Rectangle bounds)
        {
            // Uses the far edge of the box and swaps width and height at 90 and 270 degrees: on a
            // 612 by 792 page, (50,100,200,40) becomes (652,50,40,200) at 90, (362,652,200,40) at
            // 180 and (100,362,40,200) at 270.
            if (pageRotationAngle == PdfPageRotateAngle.RotateAngle90)
            {
                var x = bounds.Y + bounds.Height;
                var y = pageHeight - x; // Adjust for freetext flipping
                var x1 = bounds.X;
                return new Rectangle(y, x1, bounds.Height, bounds.Width);
            }
            else if (pageRotationAngle == PdfPageRotateAngle.RotateAngle180)
            {
                var x = bounds.X + bounds.Width;
                var y = bounds.Y + bounds.Height;
                var newx = pageWidth - x; // Adjust for freetext flipping
                var newy = pageHeight - y; // Adjust for freetext flipping
                return new Rectangle(newx, newy, bounds.Width, bounds.Height);
            }
            else if (pageRotationAngle == PdfPageRotateAngle.RotateAngle270)
            {
                var x = bounds.X + bounds.Width;
                var y = bounds.Y;
                var newx = pageWidth - x; // Adjust for freetext flipping
                return new Rectangle(y, newx, bounds.Height, bounds.Width);
            }
            else
            {
                // No adjustment needed for 0-degree rotation
                return bounds;
            }
        }

        private Rectangle AdjustForCropBox(Rectangle bounds)
        {
            Rectangle cropBox = Rectangle.Zero;

            return cropBox;
        }
        #endregion
        internal void Dispose()
        {
            // Unlike Unload, sets the collections to null and drops the document manager, settings
            // and every event subscriber. Afterwards the null-guarded members do nothing.
            parsedAnnotationPageNumbers?.Clear();
            parsedAnnotationPageNumbers = null;
            parsingAnnotationPageNumbers?.Clear();
            parsingAnnotationPageNumbers = null;
            this.Annotations?.Clear();
            this.Annotations = null;
            FormFields?.Clear();
            FormFields = null;
            FormWidgets?.Clear();
            FormWidgets = null;
            CustomBookmarks?.Clear();
            CustomBookmarks = null;
            PdfAnnotationMap?.Clear();
            PdfAnnotationMap = null;
            removedPdfAnnotations?.Clear();
            removedPdfAnnotations = null;
            unsupportedPdfAnnotations?.Clear();
            unsupportedPdfAnnotations = null;
            UnconfirmedInks?.Clear();
            UnconfirmedInks = null;
            BackupAnnotation?.Clear();
            BackupAnnotation = null;
            Bookmarks?.Clear();
            Bookmarks = null;
            this.isFlattenRequiredOnSave = false;
            if (documentManager != null)
                this.documentManager = null;
            if (this.Settings != null)
                this.Settings = null;

            this.LinkTapped = null;
            this.AnnotationContainerTapped = null;
            this.FormFieldTapped = null;
            this.PropertyChanged = null;
            this.PanModeChangeRequested = null;
            this.AnnotationSelected = null;
            this.AnnotationDeselected = null;
            this.AnnotationAdded = null;
            this.InkSessionEnded = null;
            this.AnnotationPropertyChanging = null;
            this.AnnotationPropertyChanged = null;
            this.FormFieldPropertyChanged = null;
            this.FormFieldFocusChanged = null;
            this.InkErased = null;
            this.PageTapped = null;
            this.PageTappedToAddSignature = null;
            this.StickyNoteDoubleTapped = null;
            this.StickyNoteSelected = null;
            this.StickyNotePointerEntered = null;
            this.StickyNotePointerExited = null;
            this.FreeTextAnnotationDoubleTapped = null;
        }
    }
}
