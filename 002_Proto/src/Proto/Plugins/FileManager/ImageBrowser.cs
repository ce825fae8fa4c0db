/*
 * Shows one image file in its own window and lets the keyboard and mouse browse the other images
 * in the same directory, zoom, rotate, rename, delete, copy paths and set the wallpaper. The path
 * constructor builds the sorted sibling list with FindImageFiles and then calls LoadImage, which
 * replaces the displayed image, updates the current FileInfo and refreshes the caption and the
 * info line from GetInfoForImage. Navigation, deletion and refresh all find the current file by
 * looking up nfo.FullName in imageFiles, so those two fields must agree. The window adds itself to
 * Engine.ProtoForms when it opens and removes itself when it closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using SettingWallpaper;



using Proto.Core;
using Proto.Core.Utilities;
using Proto.Plugins.FileManager.FileViewers;
using Proto.libs.NumericStringComparer;
using System.Linq;
using Message = Proto.Core.Message;

namespace Proto.Plugins.FileManager
{
    public class ImageBrowser : ViewFile
    {
        private ProtoPictureBox imagePreview;
        private System.Windows.Forms.Label errorLoadingImageLabel;
        private IContainer components;

        /// <summary>
        /// Current file. LoadImage sets it even when loading fails, so Left and Right can still
        /// move on from an unreadable image.
        /// </summary>
        private FileInfo nfo;
        /// <summary>
        /// Full paths of the image files in the current file's directory, sorted by FindImageFiles.
        /// The position of nfo.FullName in this list drives navigation and the [n/N] counter. Only
        /// the path constructor creates it.
        /// </summary>
        private List<string> imageFiles;

        #region Constructors
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageBrowser));
            this.imagePreview = new Proto.Plugins.FileManager.FileViewers.ProtoPictureBox();
            this.errorLoadingImageLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // imagePreview
            // 
            this.imagePreview.AdditionalInfo = null;
            this.imagePreview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.imagePreview.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.imagePreview.Image = null;
            this.imagePreview.Location = new System.Drawing.Point(0, 0);
            this.imagePreview.Margin = new System.Windows.Forms.Padding(0);
            this.imagePreview.Name = "imagePreview";
            this.imagePreview.Size = new System.Drawing.Size(900, 621);
            this.imagePreview.TabIndex = 4;
            this.imagePreview.TabStop = false;
            this.imagePreview.Visible = false;
            this.imagePreview.Zoom = 100;
            // 
            // errorLoadingImageLabel
            // 
            this.errorLoadingImageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.errorLoadingImageLabel.Location = new System.Drawing.Point(1, 191);
            this.errorLoadingImageLabel.Name = "errorLoadingImageLabel";
            this.errorLoadingImageLabel.Size = new System.Drawing.Size(898, 129);
            this.errorLoadingImageLabel.TabIndex = 5;
            this.errorLoadingImageLabel.Text = "Error loading image";
            this.errorLoadingImageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.errorLoadingImageLabel.Visible = false;
            // 
            // ImageBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 624);
            this.Controls.Add(this.errorLoadingImageLabel);
            this.Controls.Add(this.imagePreview);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ImageBrowser";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.imagePreview_MouseDoubleClick);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Builds the controls but leaves imageFiles and nfo null, so the browsing methods cannot
        /// be used on an instance made this way.
        /// </summary>
        public ImageBrowser()
            : base()
        {
            InitializeComponent();
            this.KeyPreview = true;
        }

        /// <summary>
        /// Opens the first entry of paths and throws when ProtoImage cannot handle its format. If
        /// listing the directory or loading the image fails, it reports the error through
        /// Engine.Message and closes the window.
        /// </summary>
        public ImageBrowser(string[] paths)
            : base(paths)
        {
            string path = paths[0];

            imageFiles = new List<string>();

            InitializeComponent();

            // Wheel events on the picture box and on the form both end in OnMouseWheel, so zoom
            // works wherever the cursor is.
            imagePreview.MouseWheel += new MouseEventHandler(imagePreview_MouseWheel);
            this.MouseWheel += new MouseEventHandler(imagePreview_MouseWheel);

            imagePreview.MouseDoubleClick += new MouseEventHandler(imagePreview_MouseDoubleClick);

            Color foreground = ((SolidBrush)GuiManager.Theme.Brushes["foreground"]).Color;
            Color background = ((SolidBrush)GuiManager.Theme.Brushes["background"]).Color;
            Color highlighted = ((SolidBrush)GuiManager.Theme.Brushes["highlighted"]).Color;

            this.BackColor = background;

            Icon = GuiManager.MainWindow.Icon;

            this.Font = GuiManager.Theme.Fonts["tab"];

            this.CenterToScreen();

            if (ProtoImage.CanHandleImageFormat(path) == true)
            {
                imagePreview.Visible = true;
                // nfo must be set before FindImageFiles runs, because that method lists nfo's
                // directory.
                nfo = new FileInfo(path);

                try
                {
                    FindImageFiles();
                    LoadImage(path);
                }
                catch (Exception ex)
                {
                    Engine.Message = string.Format("Couldn't open file: {0}", ex.Message);
                    this.Close();
                }

                this.CenterToScreen();

                // Matched by the removal in OnClosed.
                Engine.ProtoForms.Add(this);
                return;
            }
            else
            {
                throw new Exception(string.Format("Couldn't open file: {0}", "Image format not recognized"));
            }

    
        }
        #endregion

        #region Events handlers

        /// <summary>
        /// Toggles between 100% zoom and fit-to-window. Any zoom other than 100 resets to 100, and
        /// at exactly 100 the image is scaled to the preview's size. The info line is rebuilt
        /// afterwards so it shows the new zoom.
        /// </summary>
        private void imagePreview_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (imagePreview.Zoom != 100)
            {
                imagePreview.Zoom = 100;
            }
            else if (imagePreview.Image != null)
            {
                imagePreview.ZoomImageToRectangle(imagePreview.Size);
            }

            GetInfoForImage(nfo.FullName);
        }
        private void imagePreview_MouseWheel(object sender, MouseEventArgs e)
        {
            this.OnMouseWheel(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            ReleaseImage();
            base.OnClosing(e);
        }

        /// <summary>
        /// Each wheel event changes zoom by 10 points. A positive delta zooms in; a zero or
        /// negative delta zooms out.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (e.Delta > 0)
            {
                ZoomImage(10);
            }
            else
            {
                ZoomImage(-10);
            }
        }

        private void ZoomImage(int delta)
        {
            imagePreview.Zoom += delta;
            GetInfoForImage(nfo.FullName);
        }

        /// <summary>
        /// Keys are matched on the text form of ProtoKey, such as "ctrl shift C". Plain R rotates
        /// clockwise and shift R counterclockwise. Returning true for every key means the form
        /// consumes all dialog keys, including ones with no action here.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            ProtoKey key = new ProtoKey(keyData);
            if (key.ToString() == "ctrl Q")
            {
                this.Close();
            }
            else if (key.ToString() == "Left")
            {
                GoLeft();
            }
            else if (key.ToString() == "Right")
            {
                GoRight();
            }
            else if (key.ToString() == "ctrl C")
            {
                Engine.OS.ClipboardSetText(nfo.FullName);
            }
            else if (key.ToString() == "ctrl shift C")
            {
                Engine.OS.ClipboardSetText(nfo.Name);
            }
            else if (key.ToString() == "W")
            {
                SelectWallpaperStyleShow();
            }
            else if (key.ToString() == "ctrl R")
            {
                RenameFile();
            }
            else if (key.ToString() == "shift R")
            {
                RotateLeft();
            }
            else if (key.ToString() == "R")
            {
                RotateRight();
            }
            else if (key.ToString() == "Up")
            {
                ZoomImage(10);
            }
            else if (key.ToString() == "Down")
            {
                ZoomImage(-10);
            }
            else if (key.ToString() == "B")
            {
                Color[] backColors = new Color[]
                {
                    Color.DarkGray,
                    Color.Black,
                    Color.Gray,
                    Color.DarkGreen,
                };
                // Cycles through the four colors. IndexOf returns -1 when the current color is not
                // in the array, as with the theme background on the first press, and (-1 + 1) % 4
                // = 0 picks DarkGray.
                this.BackColor = backColors[(Array.IndexOf(backColors, this.BackColor) + 1) % backColors.Length];
            }
            else if (key.ToString() == "F5")
            {
                // F5 rescans the directory and reloads the current file. A failure only shows a
                // note in the info line.
                try
                {
                    FindImageFiles();
                    LoadImage(nfo.FullName);
                }
                catch
                {
                    imagePreview.AdditionalInfo = "Can't refresh";
                }
            }
            else if (key.ToString() == "Escape")
            {
                this.Close();
            }
            else if (key.Key == Keys.Delete)
            {
                if (key.Shift)
                {
                    DeleteSelectedImage("DeleteForever");
                }
                else if (key.Alt)
                {
                    DeleteSelectedImage("SecureDelete");
                }
                else
                {
                    DeleteSelectedImage("DeleteToRecycleBin");
                }
            }
            return true;
        }

        /// <summary>
        /// The displayed image is released before the request, so the form holds no image of the
        /// file while FileManager removes it. When the module answers, the callback first moves
        /// right while the deleted path is still in imageFiles, so its index can still be found,
        /// and only then drops the path. An empty list closes the window. deleteType is the
        /// FileManager command name chosen by the Delete key's modifiers.
        /// </summary>
        private bool DeleteSelectedImage(string deleteType)
        {
            string[] filePaths = new string[] { nfo.FullName};
            int lastIndex = imageFiles.IndexOf(nfo.FullName);
            ReleaseImage();
            Action<Message> callback = delegate(Message m)
            {
                GoRight();
                imageFiles.Remove(filePaths[0]);

                if (imageFiles.Count == 0)
                {
                    Close();
                }
                else
                {
                    GetInfoForImage(nfo.FullName);
                }
            };

            Engine.SendMessageToModule("FileManager", deleteType, filePaths, callback);

            return true;
        }

        /// <summary>
        /// Sends BringToTop to the Proto module, then asks FileManager to rename the current file.
        /// The callback reads the new path from the third message parameter and loads the parent
        /// path plus the new name. That concatenation relies on GetParentDirPath returning a path
        /// that ends in a separator.
        /// </summary>
        private void RenameFile()
        {
            string path = nfo.FullName;
            ReleaseImage();

            Engine.SendMessageToModule("Proto", "BringToTop", null);
            Message renameMsg = new Message("Rename", new string[] { path }, delegate(Message msg)
            {
                string name = PathOperator.GetName(msg.Parameters[2] as string);
                string parent = PathOperator.GetParentDirPath(path);

                LoadImage(parent + name);
            });
            Engine.SendMessageToModule("FileManager", renameMsg);
        }

        /// <summary>
        /// After the style dialog returns OK, a background job sets the wallpaper. A file not
        /// ending in .bmp is copied to the temp directory under its own name, replacing any earlier
        /// copy, and converted there to bmp; the conversion reassigns path to the converted file.
        /// Option 0 selects Stretched, 1 selects Centered and any other value selects Tiled.
        /// </summary>
        private void SelectWallpaperStyleShow()
        {
            SelectWallpaperStyle wps = new SelectWallpaperStyle();
            if (wps.ShowDialog() == DialogResult.OK)
            {
                // Lowercased so the extension test below also matches ".BMP".
                string src = nfo.FullName.ToLower();
                string path = src;

                JobDelegate SetWallpaper = delegate(Job job)
                {

                    if (path.EndsWith(".bmp") == false)
                    {
                        path = Path.GetTempPath() + PathOperator.GetName(path);
                        if (File.Exists(path) == true)
                        {
                            FileOperations.Instance.Delete(path, true);
                        }

                        File.Copy(src, path, true);
                        FileOperations.Instance.Convert(ref path, "bmp");
                    }

                    SettingWallpaper.Wallpaper.Style style = Wallpaper.Style.Tiled;

                    if (wps.SelectedOption == 0)
                    {
                        style = Wallpaper.Style.Stretched;
                    }
                    else if (wps.SelectedOption == 1)
                    {
                        style = Wallpaper.Style.Centered;
                    }

                    Wallpaper wallpaper = new Wallpaper();
                    wallpaper.SetWallpaper(path, style);

                    Engine.Message = "Wallpaper set";
                };
                Job j = new Job("FileManager", "Setting wallpaper", "", false, SetWallpaper);
                JobManager.StartNewJob(j);
            }
        }

        /// <summary>
        /// RotateFlip changes the in-memory Image only and nothing is written to the file; Refresh
        /// then redraws the box.
        /// </summary>
        private void RotateLeft()
        {
            if (imagePreview.Image != null)
                imagePreview.Image.RotateFlip(RotateFlipType.Rotate270FlipNone);
            imagePreview.Refresh();
        }

        private void RotateRight()
        {
            if (imagePreview.Image != null)
                imagePreview.Image.RotateFlip(RotateFlipType.Rotate90FlipNone);
            imagePreview.Refresh();
        }

        /// <summary>
        /// Disposes and detaches the displayed image, and does nothing when no image is shown.
        /// </summary>
        private void ReleaseImage()
        {
            if (imagePreview.Image != null)
            {
                imagePreview.Image.Dispose();
                imagePreview.Image = null;
            }
        }
        /// <summary>
        /// Moves to the previous image. At the first image (index 0) it only rescans the directory
        /// and stays put. When the current file is not in the list (index -1), nothing happens.
        /// Errors are shown in the info line instead of being thrown.
        /// </summary>
        private void GoLeft()
        {
            try
            {
                int index = imageFiles.IndexOf(nfo.FullName);
                if (imageFiles.Count == 0 || index == 0)
                {
                    FindImageFiles();
                }

                if (index > 0)
                {
                    LoadImage(imageFiles[index - 1]);
                }
            }
            catch (Exception ex)
            {
                imagePreview.AdditionalInfo = "Can't go left: " + ex.Message;
            }
        }

        /// <summary>
        /// Moves to the next image. Example with 5 files: at index 4 the incremented index is 5, so
        /// the directory is rescanned and the index is clamped to the last entry, which reloads the
        /// same image. If the current file is missing from the list, the index becomes 0 and the
        /// first image loads.
        /// </summary>
        private void GoRight()
        {
            try
            {
                int index = imageFiles.IndexOf(nfo.FullName);
                index++;
                if (imageFiles.Count == 0 || index >= imageFiles.Count)
                {
                    FindImageFiles();
                }

                if (index >= imageFiles.Count)
                {
                    index = imageFiles.Count - 1;
                }

                if (imageFiles.Count != 0)
                {
                    LoadImage(imageFiles[index]);
                }

            }
            catch (Exception ex)
            {
                imagePreview.AdditionalInfo = "Can't go right: " + ex.Message;
            }
        }

        /// <summary>
        /// When called from another thread, the work runs on the UI thread through Invoke, so
        /// callbacks can load images. On failure the preview is hidden and the error label shows
        /// the file name. In both cases nfo, the caption and the info line are updated.
        /// </summary>
        private void LoadImage(string path)
        {
            Action action = new Action(
            delegate
            {
                try
                {
                    errorLoadingImageLabel.Visible = false;
                    this.imagePreview.Visible = true;
                    ReleaseImage();
                    Image image = ProtoImage.LoadFromFile(path);
                    if (this.imagePreview.Image != null)
                    {
                        this.imagePreview.Image.Dispose();
                    }
                    this.imagePreview.Image = image;
                    this.imagePreview.ZoomImageToRectangle(this.imagePreview.Size);

                    this.nfo = new FileInfo(path);
                }
                catch
                {
                    this.nfo = new FileInfo(path);
                    this.errorLoadingImageLabel.Visible = true;
                    this.imagePreview.Visible = false;
                    errorLoadingImageLabel.Text = "Can't load image:" + Environment.NewLine + PathOperator.GetName(path);
                }

                GetInfoForImage(path);
                GetPathAndIndexInfo(path);
            });

            if (this.InvokeRequired == true)
            {
                this.Invoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Builds the info line, for example "[3/10]", a line break, then "zoom: 100%   |
        /// 1920x1080px", with " (readonly)" appended when nfo has that attribute. Without an image
        /// only "[3/10]" is shown. A path missing from imageFiles gives IndexOf -1 and so shows
        /// "[0/N]".
        /// </summary>
        private void GetInfoForImage(string path)
        {
            Action action = new Action(
            delegate
            {
                string format = "[{0}/{1}]{2}zoom: {3}%   |   {4}x{5}px";
                if ((this.nfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    format += " (readonly)";
                }

                Image image = imagePreview.Image;
                int index = imageFiles.IndexOf(path);
                string info;
                if (image != null)
                {

                    info = String.Format(format, index + 1, imageFiles.Count,
                                                                           Environment.NewLine,
                                                                           imagePreview.Zoom,
                                                                           image.Width, image.Height);
                }
                else
                {
                    format = "[{0}/{1}]";
                    info = String.Format(format, index + 1, imageFiles.Count);
                }
                imagePreview.AdditionalInfo = info;
            });

            if (this.InvokeRequired)
            {
                this.Invoke(action);
            }
            else
            {
                action();
            }
        }

        private void GetPathAndIndexInfo(string path)
        {
            this.Text = Path.GetFileName(path) + " - " + path;
        }

        /// <summary>
        /// Rebuilds imageFiles from nfo's directory, keeping files whose lowercased extension is in
        /// ProtoImage.ImageFormats, then sorts them with StringLogicalComparer. Directory.GetFiles
        /// throws if the directory no longer exists; every caller here catches that.
        /// </summary>
        protected void FindImageFiles()
        {
            imageFiles.Clear();

            var dir = nfo.Directory;
            foreach (string file in Directory.GetFiles(dir.FullName))
            {
                if (ProtoImage.ImageFormats.Contains(PathOperator.GetExtension(file).ToLower()) == true)
                {
                    imageFiles.Add(file);
                }
            }

            Comparison<string> comparer = StringLogicalComparer.Compare;
            imageFiles.Sort(comparer);
        }

        /// <summary>
        /// Undoes the registration made in the path constructor and returns focus to the main
        /// window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Engine.ProtoForms.Remove(this);
            GuiManager.MainWindow.Focus();
            base.OnClosed(e);
        }
        #endregion
    }
}
