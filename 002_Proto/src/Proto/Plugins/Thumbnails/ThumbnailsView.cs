/*
 * Shows the image files of one folder as a grid of thumbnails inside a tab. Setting Path lists the
 * folder's image files and adds a "loading" placeholder for each. A background job then replaces
 * each placeholder, in list order, with a scaled bitmap or an error bitmap. DrawView pages through
 * the grid around the highlighted index, and ProcessKey moves that index with the arrow keys and
 * toggles stars with Space. File commands send the starred paths, or the highlighted one when none
 * are starred, to other modules by name.
 */
namespace Proto.Plugins.Thumbnails {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Proto.Core;
    using Proto.Core.Controls;
    using Proto.Core.Utilities;
    using Proto.libs.FileSearcher;

    class ThumbnailsView : Tab {
        /// <summary>
        /// Holds one entry per listed file, in the order the search returned them; the loading job
        /// writes into it by that same position.
        /// </summary>
        private readonly List<Thumbnail> images = new List<Thumbnail>();
        private string path;
        private int thumbnailSize = 40;
        /// <summary>
        /// Set to -1 when the folder has no images; SetActiveImage and GetSelectedImages check for
        /// this.
        /// </summary>
        private int highlightedIndex = -1;
        private Bitmap errorImage;
        private Bitmap loadingImage;
        private volatile int rows;
        private int startX = 20, startY = 40, space = 10;
        private Bitmap star;
        private CommandLine cmdLine;
        private Job loadingImages;
        private int columns;

        /// <summary>
        /// First row of the page that holds the highlight: the page number times rows. With columns
        /// 5, rows 3 and highlight 17, this gives 17/15*3 = 3, so DrawView starts at image 3*5 =
        /// 15.
        /// </summary>
        private int offset {
            get {
                // Math.Max keeps the divisor at least 1 when columns or rows is zero.
                return (highlightedIndex / Math.Max(1, columns * rows)) * rows;
            }
        }

        public ThumbnailsView() {
            // The placeholder and error bitmaps are made at the starting size of 40 and are shared
            // by every entry that shows them.
            loadingImage = CreateLoadingImage();
            errorImage = CreateErrorImage();
            star = CreateStarImage();
            cmdLine = new CommandLine();
            // Reads the main window size, so GuiManager.MainWindow must exist before a view is
            // built.
            RecalculateColumnSize();
        }

        public string Path {
            get
            {
                return path;
            }
            set
            {
                path = value;
                // Setting the path is what starts listing and loading.
                GetThumbnails(Path);
            }
        }

        public override string Name {
            get {
                return string.Format("Thumbnails '{0}'", PathOperator.GetName(Path));
            }
        }

        public override bool SavesSession {
            get {
                return false;
            }
        }

        public override bool GoBackToPrevTab {
            get {
                return true;
            }
        }

        private void GetThumbnails(string path) {
            var searcher = FileSearcher.Create();
            var formats = ProtoImage.ImageFormats;
            var imagesToLoad = searcher.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly).Where(
                file => formats.Contains(PathOperator.GetExtension(file).ToLower())).ToArray();
            // The first image is highlighted so the status message and commands have a target at
            // once.
            highlightedIndex = (imagesToLoad.Length > 0 ? 0 : -1);
            for (int i = 0; i < imagesToLoad.Length; i++) {
                images.Add(new Thumbnail { ThumbnailImage = loadingImage, Item = new DriveElement(imagesToLoad[i])});
            }
            // Runs before any bitmap loads, so the first file's name shows while placeholders are
            // still drawn.
            SetActiveImage();
            // Counter i pairs each path with the entry added for it above, because both follow the
            // imagesToLoad order.
            loadingImages = new Job(Module.Name, "Load images", "", job => {
                int i = 0;
                foreach (var imagePath in imagesToLoad) {
                    try {
                        images[i].ThumbnailImage = LoadImage(imagePath);
                    } catch (Exception e) {
                        images[i].ThumbnailImage = errorImage;
                    }
                    i++;
                }
            });
            JobManager.StartNewJob(loadingImages);
        }

        /// <summary>
        /// Fits the image into a square of the current thumbnailSize, keeps its aspect ratio and
        /// centres it. For a 400×200 image at size 40, factor is 0.5, width 40 and height 20, so it
        /// is drawn at (0, 10) with size 40×20. The source image is disposed after drawing; the
        /// returned bitmap belongs to its entry until BeforeClose.
        /// </summary>
        private Bitmap LoadImage(string path) {
            using (var image = ProtoImage.LoadFromFile(path)) {

                double factor = Math.Min(image.Width, image.Height) / (double)Math.Max(image.Width, image.Height);
                bool isWider = image.Width > image.Height;
                double width = isWider ? thumbnailSize : thumbnailSize * factor;
                double height = !isWider ? thumbnailSize : thumbnailSize * factor;
                // The square is fixed at the size current when loading ran; DrawView rescales it
                // later to the current size.
                var bmp = new Bitmap(thumbnailSize, thumbnailSize);

                using (var g = Graphics.FromImage(bmp)) {
                    double diffX = thumbnailSize - width;
                    double diffY = thumbnailSize - height;
                    if (diffX != 0) diffX /= 2.0;
                    if (diffY != 0) diffY /= 2.0;

                    g.DrawImage(image, new Rectangle((int)diffX, (int)diffY, (int)width, (int)height), 
                        new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                }
                return bmp;
            }
        }

        private Bitmap CreateLoadingImage() {
            Bitmap result = new Bitmap(thumbnailSize, thumbnailSize);
            using (Graphics g = Graphics.FromImage(result)) {
                // These locals hide the grid's startX and startY fields.
                int startX = 1, startY = 1;
                g.DrawString("loading...", GuiManager.Theme.Fonts["tab"],
                    GuiManager.Theme.Brushes["foreground"], startX, startY);
            }
            return result;
        }

        /// <summary>
        /// Draws a red circle with a diagonal stroke, inset 5 px, with a 6 px pen. At size 40 the
        /// stroke runs from (30, 10) to (10, 30).
        /// </summary>
        private Bitmap CreateErrorImage() {
            Bitmap result = new Bitmap(thumbnailSize, thumbnailSize);
            using (Graphics g = Graphics.FromImage(result)) {
                using (Pen p = new Pen(Color.Red, 6)) {
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    int spaceX = 5;
                    g.DrawEllipse(p, spaceX - 1, spaceX - 1, thumbnailSize - spaceX * 2 + 1, thumbnailSize - spaceX * 2 + 1);
                    g.DrawLine(p, thumbnailSize - spaceX * 2, spaceX * 2, spaceX * 2, thumbnailSize - spaceX * 2);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the 20×20 star that marks starred thumbnails. The black copy is drawn first, one
        /// pixel right and down, and the yellow-to-red gradient star is painted over it.
        /// </summary>
        private Bitmap CreateStarImage() {
            int size = 20;
            var result = new Bitmap(size, size);
            using (var g = Graphics.FromImage(result)) {
                g.SmoothingMode = SmoothingMode.HighQuality;
                int sizeIncrease = 1;
                // With size 20 this gives a centre of (9, 9).
                int startX = (size - sizeIncrease) / 2;
                int startY = (size - sizeIncrease) / 2;
                int numberOfPoints = 5;
                double innerIndent = 3.6;
                using (var b = new LinearGradientBrush(new Rectangle(startX - size / 2, startY - size / 2, size, size), Color.Yellow, Color.Red, 90, false)) {
                    GuiManager.Layout.DrawStar(g, Brushes.Black, startX + 1, startY + 1, size, numberOfPoints, innerIndent);
                    GuiManager.Layout.DrawStar(g, b, startX, startY, size, numberOfPoints, innerIndent);
                }
            }
            return result;
        }

        /// <summary>
        /// Draws from the first image of the current page and fills rows left to right. It stops
        /// once another row would not fit in the window's height.
        /// </summary>
        public override void DrawView(System.Drawing.Graphics g) {
            int posX = startX, posY = startY;
            // Index counts the drawn images only so it can be compared with the highlight.
            int index = (offset * columns);
            foreach (var item in images.Skip(offset * columns)) {
                if (highlightedIndex == index) {
                    int margin = 3;
                    // The highlight is a filled square 3 px larger on each side, painted before
                    // the thumbnail so it shows as a frame.
                    g.FillRectangle(GuiManager.Theme.Brushes["foreground"], new Rectangle(
                        posX - margin, posY - margin, thumbnailSize + margin * 2, thumbnailSize + margin * 2));
                }

                Rectangle rec = new Rectangle(posX, posY, thumbnailSize, thumbnailSize);
                // Scaling to thumbnailSize here lets the wheel resize bitmaps that were loaded at
                // an older size.
                g.DrawImage(item.ThumbnailImage, rec, new Rectangle(0, 0, item.ThumbnailImage.Width, item.ThumbnailImage.Height), 
                    GraphicsUnit.Pixel);

                if (item.Selected) {
                    int size = 7;
                    g.DrawImage(star, new Rectangle(posX - size, posY - size, star.Width, star.Height), new Rectangle(0, 0, item.ThumbnailImage.Width, item.ThumbnailImage.Height),
                        GraphicsUnit.Pixel);
                }
            
                // Breaks the row when another thumbnail plus spacing would pass the window's
                // width. At width 800, size 40 and space 10, positions 20, 70, … 720 fit, which
                // makes 15 per row. That matches columns = (800 − 40) / 50 from
                // RecalculateColumnSize.
                if (posX + thumbnailSize * 2+ space * 2 > GuiManager.MainWindow.Width) {
                    posY += space + thumbnailSize;
                    posX = startX;
                } else {
                    posX += thumbnailSize + space;
                }

                // At height 600, size 40 and space 10, drawing stops once a row start passes 500.
                if (posY + thumbnailSize * 2 + space * 2 > GuiManager.MainWindow.Height) break;
                index++;
            }
            cmdLine.DrawCommandLine(g);
        }

        /// <summary>
        /// Each wheel step changes the size by 2 px, then the grid sizes are recomputed so paging
        /// and Up/Down follow the new size.
        /// </summary>
        public override void MouseWheelMove(int delta) {
            if (delta > 0) {
                thumbnailSize += 2;
            } else {
                thumbnailSize -= 2;
            }
            RecalculateColumnSize();
        }

        /// <summary>
        /// At 800×600 with size 40 this gives columns (800 − 40) / 50 = 15 and rows (600 − 40 − 80
        /// − 20) / 50 = 9. Math.Max keeps the divisor at least 1 when thumbnailSize plus space
        /// reaches zero or less.
        /// </summary>
        private void RecalculateColumnSize() {
            columns = ((GuiManager.MainWindow.Width - startX * 2) / Math.Max(1, (thumbnailSize + space)));
            rows = ((GuiManager.MainWindow.Height - startY - thumbnailSize * 2 - space * 2) / Math.Max(1, (thumbnailSize + space)));
        }

        public override void BeforeClose() {
            base.BeforeClose();
            // The job is stopped before bitmaps are disposed, so it cannot still be writing to
            // entries that are being freed.
            if (loadingImages != null) loadingImages.Kill(true);
            foreach (var item in images) {
                // The shared placeholder and error bitmaps are skipped here and disposed once
                // below.
                if (item.ThumbnailImage != loadingImage && item.ThumbnailImage != errorImage) {
                    item.ThumbnailImage.Dispose(); 
                }
            }
            loadingImage.Dispose();
            errorImage.Dispose();
            star.Dispose();
        }   

        public override bool ProcessKey(ProtoKey key) {
            // Keys the base tab handles are not seen by the grid.
            if (base.ProcessKey(key)) return true;
            // Arrow keys leave the index unchanged at the edges but always return true, so the key
            // is not passed to the command line.
            if (key.Key == Keys.Left) {
                if (highlightedIndex > 0) {
                    highlightedIndex--;
                }
                SetActiveImage();
                return true;
            }
            if (key.Key == Keys.Right) {
                if (highlightedIndex < images.Count - 1) {
                    highlightedIndex++;
                }
                SetActiveImage();
                return true;
            }
            if (key.Key == Keys.Up) {
                // Up and Down move by one whole row of columns. For example, with 15 columns, Down
                // from 3 goes to 18 only if at least 19 images exist.
                if (highlightedIndex - columns >= 0) {
                    highlightedIndex -= columns;
                }
                SetActiveImage();
                return true;
            }
            if (key.Key == Keys.Down) {
                if (highlightedIndex + columns < images.Count) {
                    highlightedIndex += columns;
                }
                SetActiveImage();
                return true;
            }
            // Space toggles the star on the highlighted image and leaves the highlight where it
            // is.
            if (key.Key == Keys.Space) {
                if (highlightedIndex >= 0 && highlightedIndex < images.Count) {
                    images[highlightedIndex].Selected = !images[highlightedIndex].Selected;
                }
                return true;
            }
            // Any other key goes to the command line.
            return cmdLine.ProcessKey(key);
        }

        /// <summary>
        /// Shows the highlighted file's name as the tab message; with no images, the message is not
        /// changed.
        /// </summary>
        private void SetActiveImage() {
            if (highlightedIndex >= 0 && highlightedIndex < images.Count) {
                Message = images[highlightedIndex].Item.Name;
            }
        }

        /// <summary>
        /// Starred images win; if none are starred, the highlighted one is used. When
        /// highlightedIndex is -1, the empty starred sequence is returned, so commands get an empty
        /// array.
        /// </summary>
        private IEnumerable<Thumbnail> GetSelectedImages() {
            var selected = images.Where(t => t.Selected);
            if (selected.Any() || highlightedIndex < 0) return selected;
            return new Thumbnail[] { images[highlightedIndex] };
        }

        /// <summary>
        /// Commands with empty bodies do nothing in this view.
        /// </summary>
        public virtual void CreateSymolicLink() { }
        public virtual void GoUp()  { }
        public virtual void ExecuteElm()  {
            Engine.SendMessageToModule("FileManager", "Execute", GetPathsAsArray());
        }
        public virtual void OpenFolderInExplorer()  { }
        public virtual void OpenFolderInNewTab()  { }
        public virtual void OpenWithProgram()  {
            Engine.SendMessageToModule("AppLauncher", "OpenFilesWith", GetPathsAsArray());
        }
        public virtual void CopyPath()  {
            string[] paths = GetPathsAsArray();
            Engine.SendMessageToModule("FileManager", "CopyPathToClipboard", paths);
        }

        public virtual void AddPath() {
            string[] paths = GetPathsAsArray();
            Engine.SendMessageToModule("FileManager", "AddPathToClipboard", paths);
        }

        public virtual void CopyFilename()  {
            // Only file names, not full paths, are sent.
            var paths = GetPathsAsArray().Select(p => PathOperator.GetName(p)).ToArray();
            Engine.SendMessageToModule("FileManager", "CopyFilenameToClipboard", paths);
        }

        public virtual void AddFilename() {
            var paths = GetPathsAsArray().Select(p => PathOperator.GetName(p)).ToArray();
            Engine.SendMessageToModule("FileManager", "AddFilenameToClipboard", paths);
        }

        public virtual void CopyFilesContent()  { }
        public virtual void Rename()  { }
        public virtual void RegexRename()  { }
        public virtual void CreateDir()  { }
        public virtual void CreateEmptyFile()  { }
        public virtual void CreateMassiveFolders() { }
        public virtual void CreateMassiveFiles() { }

        private string[] GetPathsAsArray() {
            // ToArray takes the selection as it is at call time.
            return GetSelectedImages().Select(t => t.Item.Path).ToArray();
        }

        public virtual void DeleteToRecycleBin()  {
            string[] paths = GetPathsAsArray();
            Engine.SendMessageToModule("FileManager", "DeleteToRecycleBin", paths);
        }

        public virtual void DeleteForever()  {
            string[] paths = GetPathsAsArray();
            Engine.SendMessageToModule("FileManager", "DeleteForever", paths);
        }

        public virtual void SecureDelete() {
            string[] paths = GetPathsAsArray();
            Engine.SendMessageToModule("FileManager", "SecureDelete", paths);
        }

        public virtual void GetElementInfo() {
            string[] paths = GetPathsAsArray();
            Engine.SendMessageToModule("FileManager", "GetElementInfo", paths);
        }

        public virtual void ModifyElementInfo() {
        }
        public virtual void DuplicateTab()  {   }
        public virtual void OpenCommandLineHere()  {   }
        public virtual void SelectFilesOrFolders()  { }
        public virtual void SelectFromClipboard()  {}
        public virtual void Find()  { }
        public virtual void FindWithRegex()  { }
        public virtual void FindInFiles()  { }

        public virtual void ViewFile() {
            string[] paths = GetPathsAsArray();
            Engine.SendMessageToModule("FileManager", "ViewFile", paths);
        }

        public virtual void CalculateChart() { }
        public virtual void OpenExplorerContextMenu() {
        }
        public virtual void OpenProtoContextMenu() { }
        public virtual void ChangeSortingDirection() { }
        public virtual void ChangeSortingType() { }
    }
}
