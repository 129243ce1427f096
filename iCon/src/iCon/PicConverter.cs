/*
 * Writes a resized copy of one image file to a target path in a chosen format, doing the work on a
 * BackgroundWorker and reporting to a conversion dialog. The constructor stores the paths, sizes
 * and fit flags. convertFile picks a target file name that does not exist yet, tells the dialog
 * the conversion has started and starts the worker. The worker's DoWork calls saveImageAs, which
 * either stretches the image to the exact size or keeps its aspect ratio by adding empty bands or
 * by cropping. Progress and completion events are moved onto the dialog's dispatcher thread before
 * the dialog is called.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Threading;

namespace iCon
{
    class PicConverter
    {
        string m_sTargetDirectory;
        string m_sTargetPath;
        int m_nWidth;
        int m_nHeight;
        ImageFormat m_format;
        string m_sFileExtension;
        string m_sSourcePath;
        /// <summary>
        /// Value sent to the dialog as the progress it shows when the conversion starts, before the
        /// worker runs.
        /// </summary>
        int m_nPseudoProgress;
        BackgroundWorker bgPicConverter;
        ctrlConvertPhoto m_convertDialog;
        /// <summary>
        /// When the aspects differ and neither keep-size nor stretch is set, true fits the whole
        /// image inside the target with empty bands and false crops it so that it covers the
        /// target.
        /// </summary>
        bool m_bFill;
        bool m_bCut;
        bool m_bStretch;
        bool m_bKeepSize;


        public PicConverter(ctrlConvertPhoto convertDialog, string sSourcePath, string sTargetPath, int nWidth, int nHeight, ImageFormat format, int nPseudoProgress, bool bKeepSize, bool bFill, bool bCut, bool bStretch)
        {
            m_sSourcePath = sSourcePath;
            // This keeps everything before the last backslash. A path with no backslash makes
            // LastIndexOf return -1, and Remove throws.
            m_sTargetDirectory = sTargetPath.Remove(sTargetPath.LastIndexOf('\\'));
            m_sTargetPath = sTargetPath;
            m_nWidth = nWidth;
            m_nHeight = nHeight;
            m_format = format;
            // This keeps the text after the last dot, so "C:\\out\\pic.png" gives "png". With no
            // dot, -1 + 1 removes nothing and the whole path is kept.
            m_sFileExtension = sTargetPath.Remove(0, sTargetPath.LastIndexOf('.') + 1);
            m_convertDialog = convertDialog;
            m_nPseudoProgress = nPseudoProgress;
            m_bKeepSize = bKeepSize;
            m_bFill = bFill;
            m_bCut = bCut;
            m_bStretch = bStretch;

        }

        public void saveImageAs()
        {
            // Image.FromFile keeps the source file open until orgImage is disposed at the end of
            // the method.
            Image orgImage = Image.FromFile(m_sSourcePath);
            // Keep-size and stretch both draw the whole source into the full target rectangle, so
            // the source aspect ratio is not kept.
            if (m_bKeepSize || m_bStretch)
            {
                Bitmap bmp = new Bitmap(m_nWidth, m_nHeight);
                using (Graphics gr = Graphics.FromImage(bmp))
                {
                    gr.DrawImage(orgImage, new Rectangle(0, 0, m_nWidth, m_nHeight));
                }
                bmp.Save(m_sTargetPath, m_format);
                bmp.Dispose();
            }
            else
            {
                // calculate aspect ratio
                double fImageAspect = (double)orgImage.Width / (double)orgImage.Height;
                double fTargetAspect = (double)m_nWidth / (double)m_nHeight;

                // A ratio above 1 means the source is wider than the target shape, and below 1
                // means it is taller. Equal ratios fall through to the plain scale at the end.
                if (fImageAspect / fTargetAspect > 1)
                {
                    // Areas that DrawImage does not cover stay as the new bitmap's initial
                    // transparent pixels, and these become the fill bands.
                    Bitmap bmp = new Bitmap(m_nWidth, m_nHeight);

                    if (m_bFill)
                    {
                        // Example: a 400x200 source (aspect 2) into 100x100 (aspect 1) gives
                        // height 100*(1/2)=50 and top (100-50)/2=25, leaving 25-row bands above
                        // and below.
                        int nHeightScaled = (int)((double)m_nHeight * (fTargetAspect / fImageAspect));
                        int nVerticalPosition = (m_nHeight - nHeightScaled) / 2;
                        using (Graphics gr = Graphics.FromImage(bmp))
                        {
                            gr.DrawImage(orgImage, new Rectangle(0, nVerticalPosition, m_nWidth, nHeightScaled));
                        }
                    }
                    else
                    {
                        // Same example: width 100*2=200 and offset (200-100)/2=50. Drawing at x
                        // -50 puts the middle 100 columns in the bitmap and clips the sides.
                        int nWidthScaled = (int)((double)m_nWidth * (fImageAspect / fTargetAspect));
                        int nHorizontalPosition = (nWidthScaled - m_nWidth) / 2;
                        using (Graphics gr = Graphics.FromImage(bmp))
                        {
                            gr.DrawImage(orgImage, new Rectangle(-nHorizontalPosition, 0, nWidthScaled, m_nHeight));
                        }
                    }
                    bmp.Save(m_sTargetPath, m_format);
                    bmp.Dispose();
                }
                else if (fImageAspect / fTargetAspect < 1)
                {
                    Bitmap bmp = new Bitmap(m_nWidth, m_nHeight);

                    if (m_bFill)
                    {
                        // Example: a 200x400 source (aspect 0.5) into 100x100 gives width 50 and
                        // left edge 25, leaving 25-column bands on each side. The int cast
                        // truncates.
                        int nWidthScaled = (int)((double)m_nWidth * (fImageAspect / fTargetAspect));
                        int nHorizontalPosition = (m_nWidth - nWidthScaled) / 2;
                        using (Graphics gr = Graphics.FromImage(bmp))
                        {
                            gr.DrawImage(orgImage, new Rectangle(nHorizontalPosition, 0, nWidthScaled, m_nHeight));
                        }
                    }
                    else
                    {
                        // Same example: height 100*(1/0.5)=200, drawn at y -50, so 50 rows are
                        // clipped at the top and 50 at the bottom.
                        int nHeightScaled = (int)((double)m_nHeight * (fTargetAspect / fImageAspect));
                        int nVerticalPosition = (nHeightScaled - m_nHeight) / 2;
                        using (Graphics gr = Graphics.FromImage(bmp))
                        {
                            gr.DrawImage(orgImage, new Rectangle(0, -nVerticalPosition, m_nWidth, nHeightScaled));
                        }
                    }
                    bmp.Save(m_sTargetPath, m_format);
                    bmp.Dispose();
                }
                else
                {
                    Bitmap bmp = new Bitmap(m_nWidth, m_nHeight);
                    using (Graphics gr = Graphics.FromImage(bmp))
                    {
                        gr.DrawImage(orgImage, new Rectangle(0, 0, m_nWidth, m_nHeight));
                    }
                    bmp.Save(m_sTargetPath, m_format);
                    bmp.Dispose();
                }
            }
            orgImage.Dispose();
        }

        /// <summary>
        /// Finds a free target name, stores it in m_sTargetPath and starts the conversion on a
        /// worker thread. It returns before the image is written.
        /// </summary>
        public void convertFile()
        {
            FileInfo fiSource = new FileInfo(m_sSourcePath);
            FileInfo fiTarget = new FileInfo(m_sTargetPath);

            string sTargetDirectory = fiTarget.DirectoryName;
            // DirectoryName ends in a backslash only for a drive root such as "C:\\", so one is
            // added in every other case.
            string sLastChar = sTargetDirectory.Remove(0, sTargetDirectory.Length-1);
            if (sLastChar != "\\")
                sTargetDirectory = sTargetDirectory + "\\";

            // This is the name without its last extension. A name with no dot makes Remove(-1)
            // throw.
            string sTargetName = fiTarget.Name.Remove(fiTarget.Name.LastIndexOf("."));
            string sTargetPath = sTargetDirectory + sTargetName + fiTarget.Extension;
            FileInfo fiSourceTarget = new FileInfo(sTargetPath);

            int nCounter = 0;
            // Adds " 1", " 2" and so on before the extension until the path is free. If "pic.png"
            // and "pic 1.png" both exist, the result is "pic 2.png".
            while (fiSourceTarget.Exists)
            {
                nCounter++;
                sTargetPath = sTargetDirectory + sTargetName + " " + nCounter + fiTarget.Extension;
                fiSourceTarget = new FileInfo(sTargetPath);
            }
            // This must be set before RunWorkerAsync, because saveImageAs reads m_sTargetPath on
            // the worker thread.
            m_sTargetPath = sTargetPath;

            bgPicConverter = new BackgroundWorker();
            bgPicConverter.DoWork += new DoWorkEventHandler(bgPicConverter_DoWork);
            bgPicConverter.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgPicConverter_RunWorkerCompleted);
            bgPicConverter.ProgressChanged += new ProgressChangedEventHandler(bgPicConverter_ProgressChanged);
            // Runs on the calling thread before the worker starts, so the dialog shows the pseudo
            // progress and the final file name first.
            m_convertDialog.OnConvertProgress(m_nPseudoProgress, m_sTargetPath);
            bgPicConverter.RunWorkerAsync();
        }

        private void bgPicConverter_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // CheckAccess is false off the dialog's dispatcher thread. The handler then queues
            // itself there with the same arguments and returns, so the dialog is only touched on
            // its own thread.
            if (!m_convertDialog.CheckAccess())
            {
                m_convertDialog.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal, new ProgressChangedEventHandler(bgPicConverter_ProgressChanged), sender, e);
                return;
            }
            m_convertDialog.OnConvertProgress(e.ProgressPercentage, m_sTargetPath);
        }

        private void bgPicConverter_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!m_convertDialog.CheckAccess())
            {
                m_convertDialog.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal, new RunWorkerCompletedEventHandler(bgPicConverter_RunWorkerCompleted), sender, e);
                return;
            }
            // BackgroundWorker carries an exception thrown by saveImageAs in e.Error, so the
            // dialog receives false instead of the worker thread failing.
            m_convertDialog.OnConvertStop(e.Error == null);
        }

        private void bgPicConverter_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread, so the bitmap and the source image are created and
            // disposed there.
            saveImageAs();
        }
    }
}
