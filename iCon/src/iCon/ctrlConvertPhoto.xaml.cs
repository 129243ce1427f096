/*
 * A WPF user control that collects image files into a list, shows one of them at a time as a
 * slideshow, and converts the checked ones to a chosen format, resolution and border mode. The
 * constructor reads column captions from iCon.xml beside the executable, and InitControl must run
 * next: it creates the licensed imaging objects, fills the resolution list and loads the registry
 * settings that CloseControl later saves. A conversion is a chain of single steps.
 * btnStartPhotoConvert_Click resets the shared counters (iCurConvertIndex, iSelectedCur,
 * iSelectedAll, sCurConvertPath, bConverting, bConvertCanceled) and calls ConvertFileList, which
 * hands the next checked item to a PicConverter created with this control. OnConvertProgress
 * records the output path and updates the progress display. OnConvertStop optionally enhances the
 * saved file, then advances the index and calls ConvertFileList again until the list ends or the
 * run is cancelled.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Xml;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.Win32;

using LibPPImageProcessor;

namespace iCon
{
    /// <summary>
    /// Interaction logic for ctrlConvertPhoto.xaml
    /// </summary>
    public partial class ctrlConvertPhoto : UserControl
    {
        // PhotoPlus-SDK
        private CPPImageProcessor oImgProcessor;
        /// <summary>
        /// The enhancer filter and the image object are created once in InitControl and reused for
        /// every file that OnConvertStop enhances, so they are null until InitControl has run.
        /// </summary>
        private IPPImageNaturalEnhancer oImgEnhancer;
        private IPPImage oImgImage;

        // Photo-Converter
        private Window1 mainWindow;
        /// <summary>
        /// Serves as the OpenFileDialog filter and also as a plain substring test for extensions in
        /// the folder and drop loaders. For example, ".png" or "png" is accepted because the filter
        /// text contains it.
        /// </summary>
        private String stdFileFilter = "*.bmp, *.jpg, *.jpeg, *.gif, *.png|*.bmp;*.jpg;*.jpeg;*.gif;*.png|*.*|*.*";
        /// <summary>
        /// Cycles 0, 50, 100, 0, ... with each file ConvertFileList starts, and is passed to
        /// PicConverter for that file.
        /// </summary>
        private int m_nPseudoProgress = 0;
        /// <summary>
        /// The user's My Pictures folder, always ending in a backslash, used as the initial output
        /// folder and as the start folder of the target-path dialog.
        /// </summary>
        private string stdUserFolder;
        /// <summary>
        /// bConverting blocks a second start while a chain runs. bConvertCanceled is set by the
        /// cancel button and read by ConvertFileList and OnConvertStop. sCurConvertPath is the
        /// output path last reported by OnConvertProgress.
        /// </summary>
        private bool bConverting = false;
        private bool bConvertCanceled = false;
        private string sCurConvertPath = null;
        /// <summary>
        /// iCurConvertIndex indexes the item source, not the sorted view, and marks the next item
        /// ConvertFileList examines.
        /// </summary>
        private int iCurConvertIndex = 0;
        private int iListFileCount = 0;
        /// <summary>
        /// iSelectedAll is the number of checked items counted at start. iSelectedCur is the
        /// 1-based number of the file being converted; both feed the progress text and bars.
        /// </summary>
        private int iSelectedAll = 0;
        private int iSelectedCur = 0;
        /// <summary>
        /// Receives the output path of each file OnConvertStop accepts, and is recreated empty at
        /// every start.
        /// </summary>
        private ArrayList icloudArray;

        // other stuff
        bool bItemClick = false;

        // Cut, Stretch Image
        public int iSetCutBorder = 1;
        /// <summary>
        /// Border mode flags where 1 means on. FillPhotoInfo and ConvertFileList test them in the
        /// order BlackBorder, CutBorder, StretchBorder and use the first that is 1.
        /// </summary>
        public int iSetStretchBorder;
        public int iSetBlackBorder;

        // resolution
        public int iSetComboResolution = 4;
        /// <summary>
        /// Filled in InitControl with "W x H" strings. iSetComboResolution is an index into it, so
        /// the default 4 selects "960 x 640" once the list is filled.
        /// </summary>
        public ArrayList resolutionArray = new ArrayList();

        // optimize
        public int iSetComboOptimize = 1;
        /// <summary>
        /// Enhancement runs only when iSetComboOptimize is 0 (see OnConvertStop). iSetOptimizeValue
        /// is cast to uint and passed as the enhancer's first parameter.
        /// </summary>
        public int iSetOptimizeValue = 80;

        // autocolor
        public int iSetAutoColor = 1;

        // LastPath
        private string sLastFilesDir;
        /// <summary>
        /// Start folders for the file and folder dialogs. LoadSettings reads them, the dialogs
        /// update them, and SaveSettings writes each only when it is not null.
        /// </summary>
        private string sLastFolderDir;

        // timer vars
        DateTime dtConStartTime;
        /// <summary>
        /// dtConStartTime is set when a run starts and dtConCurTime on every progress callback;
        /// their difference drives the remaining-time estimate.
        /// </summary>
        DateTime dtConCurTime;

        /// <summary>
        /// Reads the main window reference, sets the default output folder, loads column captions
        /// and hooks the list's mouse events. Settings and imaging objects come later, in
        /// InitControl.
        /// </summary>
        public ctrlConvertPhoto()
        {
            InitializeComponent();
            mainWindow = Application.Current.MainWindow as Window1;

            stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            // Removing all but the last character leaves only the final character, so the path
            // gets a trailing backslash exactly once; ConvertFileList appends file names to this
            // text directly.
            string sLastChar = stdUserFolder.Remove(0, stdUserFolder.Length - 1);
            if (sLastChar == "\\")
            {
                stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
            else
            {

                stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + @"\";
            }
            TextboxConvertPath.Text = stdUserFolder;

            // iCon.xml load
            string sExecPath = System.AppDomain.CurrentDomain.BaseDirectory;
            // iCon.xml in the application base folder holds every user-visible text.
            // SelectSingleNode returns null for a missing attribute, so reading .Value then
            // throws, here out of the constructor.
            sExecPath = sExecPath + @"iCon.xml";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(sExecPath);
            XmlElement iCon = xmlDoc.DocumentElement;
            XmlNode nodeAttributeRet;

            // columns
            nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/Convert/List/@HEADER_NAME");
            // Each list column header takes its caption from one attribute, read from the
            // Convert/List node or the V6 node.
            lvNameHeader.Header = nodeAttributeRet.Value;
            nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/V6/@LIST_RESOLUTION");
            lvResolutionHeader.Header = nodeAttributeRet.Value;
            nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/Convert/List/@HEADER_FORMAT");
            lvFormatHeader.Header = nodeAttributeRet.Value;
            nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/V6/@LIST_FILESIZE");
            lvSizeHeader.Header = nodeAttributeRet.Value;
            nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/V6/@LIST_CAPTURED");
            lvCapturedHeader.Header = nodeAttributeRet.Value;
            nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/V6/@LIST_CHANGED");
            lvChangedHeader.Header = nodeAttributeRet.Value;
            nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/V6/@LIST_CAMERA");
            lvCameraHeader.Header = nodeAttributeRet.Value;
            nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/V6/@LIST_SOFTWARE");
            lvSoftwareHeader.Header = nodeAttributeRet.Value;

            // mouse events for on playlist item
            listViewPhoto.AddHandler(ListViewItem.MouseLeftButtonUpEvent, new MouseButtonEventHandler(listItem_MouseLeftButtonUp));
            // The preview handler runs before the bubbling one for the same release, so each
            // release first clears bItemClick and listItem_MouseLeftButtonUp may set it again. The
            // double-click and column-header handlers read and reset it.
            listViewPhoto.AddHandler(ListViewItem.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(listScroll_PreviewMouseLeftButtonUp));
        }

        /// <summary>
        /// Must be called once after construction and before any conversion or enhancement. It
        /// creates the imaging processor through its licensing class factory, then fills
        /// resolutionArray, loads settings and refreshes the summary text.
        /// </summary>
        public void InitControl()
        {
            string sRequest = null;
            string sKeyFull = null;
            string sKeySource = null;
            int iSubKeyLen = 0;
            int iSeedKeyLen = 0;
            int iPosSeedKey = 0;

            // PhotoPlus - LicKey
            {
                // Asks COM for the in-process class factory of the processor class, requesting the
                // IClassFactory2 interface so a licensed instance can be created.
                Guid mycls = (typeof(CPPImageProcessorClass)).GUID;
                IClassFactory2 CF2 = CoGetClassObject(mycls, CLSCTX.CLSCTX_INPROC_SERVER, IntPtr.Zero, (typeof(IClassFactory2)).GUID) as IClassFactory2;

                // The component returns a runtime key string, which is combined with sKeySource
                // below.
                sRequest = CF2.RequestLicKey(0);

                sKeySource = "PHOTOPLUS_LICENSE_KEY_PLACEHOLDER";
                iSubKeyLen = sKeySource.Length;
                iSeedKeyLen = sRequest.Length;

                sKeyFull = "";
                iPosSeedKey = 0;
                // Interleaves the two strings: each character of sKeySource is followed by one
                // character of sRequest, and the sRequest position wraps to 0 when it runs out.
                // With "ABC" and "xy" this gives "AxByCx", so the result is always twice as long
                // as sKeySource. An empty sRequest makes Substring throw.
                for (int i = 0; i < iSubKeyLen; i++)
                {
                    sKeyFull += sKeySource.Substring(i, 1);
                    if (iPosSeedKey >= iSeedKeyLen)
                    {
                        iPosSeedKey = 0;
                    }
                    sKeyFull += sRequest.Substring(iPosSeedKey, 1);
                    iPosSeedKey++;
                }

                // The combined key is passed to CreateInstanceLic, which is asked for
                // IPPImageProcessor; the result is cast to the processor class used by the rest of
                // the control.
                oImgProcessor = (CPPImageProcessor)CF2.CreateInstanceLic(null, null, (typeof(IPPImageProcessor)).GUID, sKeyFull);
                IntPtr filterPtr;
                // CreateFilter returns a raw interface pointer. Marshal.GetObjectForIUnknown wraps
                // it in a runtime callable wrapper so it can be cast to the enhancer interface.
                oImgProcessor.CreateFilter((typeof(IPPImageNaturalEnhancer).GUID), out filterPtr);
                oImgEnhancer = (IPPImageNaturalEnhancer)Marshal.GetObjectForIUnknown(filterPtr);
                // A single image object is created here and reloaded for each file in
                // OnConvertStop.
                oImgProcessor.CreateImage(out oImgImage);
            }

            // Resolution
            resolutionArray.Add("320 x 240");
            // The position of each entry is what the registry stores as "Resolution", so
            // reordering or inserting entries changes what saved values mean. LoadSettings and
            // FillPhotoInfo follow the last entry, so the summary text reflects the loaded format,
            // resolution and mode.
            resolutionArray.Add("480 x 320");
            resolutionArray.Add("640 x 360");
            resolutionArray.Add("640 x 480");
            resolutionArray.Add("960 x 640");
            resolutionArray.Add("1024 x 768");
            resolutionArray.Add("1280 x 720");
            resolutionArray.Add("1440 x 1080");
            resolutionArray.Add("1920 x 1080");

            // load settings
            LoadSettings();

            // info
            FillPhotoInfo();
        }

        /// <summary>
        /// The only teardown is persisting settings; the imaging objects are left as they are.
        /// </summary>
        public void CloseControl()
        {
            // save setting
            SaveSettings();
        }

        private void comboFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception from FillPhotoInfo is dropped here, including a missing iCon.xml or
            // attribute read outside FillPhotoInfo's own try, so a format change never throws out
            // of the event.
            try
            {
                FillPhotoInfo();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes a summary into the main window of the form "&lt;format item&gt;
        /// (&lt;resolution&gt;, &lt;mode text&gt;)", for example "&lt;item&gt; (960 x 640, &lt;cut
        /// text&gt;)" for index 4 in cut mode. When no mode flag is 1 the text is left unchanged.
        /// An invalid combo index or resolution index throws inside the try and is ignored.
        /// </summary>
        public void FillPhotoInfo()
        {
            // iCon.xml load
            string sExecPath = System.AppDomain.CurrentDomain.BaseDirectory;
            sExecPath = sExecPath + @"iCon.xml";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(sExecPath);
            XmlElement iCon = xmlDoc.DocumentElement;
            XmlNode nodeAttributeRet;

            string sTextImageStretch;
            string sTextImageCut;
            string sTextImageFill;

            // constant texts
            nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/Convert/Photo/@TXT_IMAGE_STRETCH");
            // The three mode captions come from Convert/Photo in iCon.xml. These reads are outside
            // the try, so a missing attribute throws to the caller.
            sTextImageStretch = nodeAttributeRet.Value;
            nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/Convert/Photo/@TXT_IMAGE_CUT");
            sTextImageCut = nodeAttributeRet.Value;
            nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/Convert/Photo/@TXT_IMAGE_FILL");
            sTextImageFill = nodeAttributeRet.Value;
            try
            {
                // Same precedence as ConvertFileList: fill wins over cut, and cut wins over
                // stretch, so the text names the mode the conversion will really use.
                if (iSetBlackBorder == 1)
                {
                    mainWindow.txtPhotoOutputFormat.Text = ((System.Windows.Controls.ComboBoxItem)comboFormat.Items[comboFormat.SelectedIndex]).Content + " (" + resolutionArray[iSetComboResolution] + ", " + sTextImageFill + ")";
                }
                else if (iSetCutBorder == 1)
                {
                    mainWindow.txtPhotoOutputFormat.Text = ((System.Windows.Controls.ComboBoxItem)comboFormat.Items[comboFormat.SelectedIndex]).Content + " (" + resolutionArray[iSetComboResolution] + ", " + sTextImageCut + ")";
                }
                else if (iSetStretchBorder == 1)
                {
                    mainWindow.txtPhotoOutputFormat.Text = ((System.Windows.Controls.ComboBoxItem)comboFormat.Items[comboFormat.SelectedIndex]).Content + " (" + resolutionArray[iSetComboResolution] + ", " + sTextImageStretch + ")";
                }
            }
            catch 
            { 
            }
        }

        /// <summary>
        /// Loads the format, path, resolution, border mode and optimize settings from HKCU, then
        /// the last dialog folders in a separate pass. Fields assigned before a failing read keep
        /// the loaded values. The catch writes Format, Path and the optimize values from the
        /// current control and field values, not from constants.
        /// </summary>
        private void LoadSettings()
        {
            // settings
            string sRegKey;
            // The settings live in a "Photo" subkey under the main window's application key;
            // SaveSettings uses the same path.
            sRegKey = mainWindow.g_sAppRegKey + @"\" + "Photo";
            try
            {
                RegistryKey ourKey;
                // OpenSubKey opens read-only and returns null when the key is absent, in which
                // case the first GetValue call throws and the catch creates the key.
                ourKey = Registry.CurrentUser.OpenSubKey(sRegKey);
                // A missing value makes the unboxing cast throw. The catch then writes defaults
                // for every setting, with Resolution 4 and CutBorder as the active mode.
                comboFormat.SelectedIndex = (int)ourKey.GetValue("Format");
                TextboxConvertPath.Text = (String)ourKey.GetValue("Path");
                iSetComboResolution = (int)ourKey.GetValue("Resolution");
                iSetBlackBorder = (int)ourKey.GetValue("BlackBorder");
                iSetCutBorder = (int)ourKey.GetValue("CutBorder");
                iSetStretchBorder = (int)ourKey.GetValue("StretchBorder");
                iSetComboOptimize = (int)ourKey.GetValue("UseOptimize");
                iSetOptimizeValue = (int)ourKey.GetValue("OptimizeValue");
                iSetAutoColor = (int)ourKey.GetValue("AutoColor");
                ourKey.Close();
            }
            catch
            {
                RegistryKey ourKey;
                ourKey = Registry.CurrentUser.CreateSubKey(sRegKey);
                ourKey.SetValue("Format", comboFormat.SelectedIndex, RegistryValueKind.DWord);
                ourKey.SetValue("Path", TextboxConvertPath.Text);
                ourKey.SetValue("Resolution", 4, RegistryValueKind.DWord);
                ourKey.SetValue("BlackBorder", 0, RegistryValueKind.DWord);
                ourKey.SetValue("CutBorder", 1, RegistryValueKind.DWord);
                ourKey.SetValue("StretchBorder", 0, RegistryValueKind.DWord);
                ourKey.SetValue("UseOptimize", iSetComboOptimize, RegistryValueKind.DWord);
                ourKey.SetValue("OptimizeValue", iSetOptimizeValue, RegistryValueKind.DWord);
                ourKey.SetValue("AutoColor", iSetAutoColor, RegistryValueKind.DWord);
                ourKey.Close();
            }
            // LastPath
            try
            {
                RegistryKey ourKey;
                ourKey = Registry.CurrentUser.OpenSubKey(sRegKey);
                // A missing string value comes back as null, and the cast to string passes null
                // through without throwing. This catch therefore runs only when the key itself
                // cannot be opened, and a null last path simply leaves the dialogs at their
                // default folders.
                sLastFilesDir = (string)ourKey.GetValue("LastPhotoFilePath");
                sLastFolderDir = (string)ourKey.GetValue("LastPhotoFolderPath");
                ourKey.Close();
            }
            catch
            {
                RegistryKey ourKey;
                ourKey = Registry.CurrentUser.CreateSubKey(sRegKey);
                if (sLastFilesDir != null) { ourKey.SetValue("LastPhotoFilePath", sLastFilesDir); }
                if (sLastFolderDir != null) { ourKey.SetValue("LastPhotoFolderPath", sLastFolderDir); }
                ourKey.Close();
            }
        }

        /// <summary>
        /// CreateSubKey opens the key for writing, creating it if needed, so saving works even when
        /// LoadSettings never created it. Every numeric setting is stored as a DWord.
        /// </summary>
        private void SaveSettings()
        {
            string sRegKey;
            sRegKey = mainWindow.g_sAppRegKey + @"\" + "Photo";
            RegistryKey ourKey;
            ourKey = Registry.CurrentUser.CreateSubKey(sRegKey);
            ourKey.SetValue("Format", comboFormat.SelectedIndex, RegistryValueKind.DWord);
            ourKey.SetValue("Path", TextboxConvertPath.Text);
            ourKey.SetValue("Resolution", iSetComboResolution, RegistryValueKind.DWord);
            ourKey.SetValue("BlackBorder", iSetBlackBorder, RegistryValueKind.DWord);
            ourKey.SetValue("CutBorder", iSetCutBorder, RegistryValueKind.DWord);
            ourKey.SetValue("StretchBorder", iSetStretchBorder, RegistryValueKind.DWord);
            if (sLastFilesDir != null){ourKey.SetValue("LastPhotoFilePath", sLastFilesDir);}
            if (sLastFolderDir != null){ourKey.SetValue("LastPhotoFolderPath", sLastFolderDir);}
            ourKey.SetValue("UseOptimize", iSetComboOptimize, RegistryValueKind.DWord);
            ourKey.SetValue("OptimizeValue", iSetOptimizeValue, RegistryValueKind.DWord);
            ourKey.SetValue("AutoColor", iSetAutoColor, RegistryValueKind.DWord);
            ourKey.Close();
        }

        /// <summary>
        /// Walks the image's property items and copies three EXIF tags into the list item. Text
        /// values are decoded with the system default code page and NUL characters are stripped,
        /// since EXIF ASCII values end in NUL. Other tags are ignored.
        /// </summary>
        private void ReadExifData(PropertyItem[] items, PhotoFileListData.PhotoFileListItem photoItem)
        {
            foreach (var item in items)
            {
                switch ((ExifData)item.Id)
                {
                    case ExifData.DateTime:
                        
                        try
                        {
                            string tempCaptureDate = Encoding.Default.GetString(item.Value).Replace("\0", "");

                            // EXIF stores the date as "YYYY:MM:DD HH:MM:SS", so splitting on ':'
                            // and ' ' puts year, month and day in the first three slots. Only the
                            // date part is kept, shown in the short date format of the current
                            // culture.
                            string[] dateArray = tempCaptureDate.Split(':', ' ');

                            DateTime tempDate = new DateTime(Convert.ToInt32(dateArray[0]), Convert.ToInt32(dateArray[1]), Convert.ToInt32(dateArray[2]));
                            photoItem.FileCaptureDate = tempDate.ToShortDateString();  
                        }
                        catch
                        {
                            // If the parts are not valid numbers or form no valid date, the raw
                            // tag text is shown instead.
                            photoItem.FileCaptureDate = Encoding.Default.GetString(item.Value).Replace("\0", "");
                        }

                        break;
                    case ExifData.Camera:
                        photoItem.FileCamera = Encoding.Default.GetString(item.Value).Replace("\0", "");
                        break;
                    case ExifData.Software:
                        photoItem.FileSoftware = Encoding.Default.GetString(item.Value).Replace("\0", "");
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a checked list item from a path: the name without folder and extension, the
        /// upper-cased extension as format, the size in whole KB and the last-write date. For
        /// "...\a.b.jpg" this gives name "a.b" and format "JPG"; 1500 bytes shows as "1 KB" and
        /// anything under 1024 bytes as "0 KB".
        /// </summary>
        private PhotoFileListData.PhotoFileListItem addImageFile(string sInputFile)
        {
            // get name of file
            string strFileNameTemp = sInputFile.Remove(0, sInputFile.LastIndexOf("\\") + 1);
            // A file without an extension is skipped, as the folder and drop paths do; the callers
            // leave out a null item.
            if (strFileNameTemp.LastIndexOf(".") < 0) { return null; }
            string strFileName = strFileNameTemp.Remove(strFileNameTemp.LastIndexOf("."));
            // The extension comes from the last dot of the full path, which is also the file
            // name's last dot, because the name check above guarantees that one exists.
            string strFileFormat = sInputFile.Remove(0, sInputFile.LastIndexOf(".") + 1);

            // FileInfo.Length throws for a file that no longer exists. That read is outside any
            // try here, so the exception reaches the loading method.
            FileInfo fInfo = new FileInfo(sInputFile);
            long sTempFileSize = fInfo.Length;
            sTempFileSize = sTempFileSize / 1024;

            // create list item
            PhotoFileListData.PhotoFileListItem photoItem = new PhotoFileListData.PhotoFileListItem();
            photoItem.FileFormat = strFileFormat.ToUpper();
            photoItem.FileSize = sTempFileSize.ToString() + " KB";
            photoItem.FileDateLastChanged = fInfo.LastWriteTime.ToShortDateString();
            photoItem.FileName = strFileName;
            photoItem.FileLink = sInputFile;
            // Opening the image yields its pixel size and EXIF data. On success ExifLoaded is set,
            // so menuPhotoInformation_Click does not read the file again. An unreadable image
            // leaves those fields empty but is still added.
            if (!photoItem.ExifLoaded)
            {
                try
                {
                    using (System.Drawing.Image tempImage = System.Drawing.Image.FromFile(photoItem.FileLink))
                    {
                        photoItem.FileResolution = tempImage.Width.ToString() + " x " + tempImage.Height.ToString();
                        ReadExifData(tempImage.PropertyItems, photoItem);
                        photoItem.ExifLoaded = true;
                    }
                }
                catch { }
            }
            // New items start checked for conversion with an empty per-item progress.
            photoItem.IsSelected = true;
            photoItem.ProgressValue = 0;
            return photoItem;
        }

        /// <summary>
        /// Adds every matching file in the chosen folder and all its subfolders, and remembers the
        /// folder as the next start folder.
        /// </summary>
        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog openFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            openFolderDialog.ShowNewFolderButton = false;
            // LastPath
            if (sLastFolderDir != null) { openFolderDialog.SelectedPath = sLastFolderDir; }
            if (openFolderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                sLastFolderDir = openFolderDialog.SelectedPath;
                string sPath = openFolderDialog.SelectedPath;
                // Ensures a trailing backslash, as in the constructor, before building the
                // DirectoryInfo.
                String sPathTemp = sPath.Remove(0, sPath.Length - 1);
                if (sPathTemp != "\\")
                {
                    sPath += @"\";
                }
                DirectoryInfo dirInfo = new DirectoryInfo(sPath);

                if (!dirInfo.Exists) { return; }

                FileInfo[] aFileInfo = null;
                try
                {
                    // A recursive listing throws if any subfolder cannot be read; the whole folder
                    // is then skipped rather than partly loaded.
                    aFileInfo = dirInfo.GetFiles("*.*", SearchOption.AllDirectories);
                }
                catch { }

                if (aFileInfo == null) { return; }

                // iCon.xml load
                string sExecPath = System.AppDomain.CurrentDomain.BaseDirectory;
                sExecPath = sExecPath + @"iCon.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(sExecPath);
                XmlElement iCon = xmlDoc.DocumentElement;
                XmlNode nodeAttributeRet;

                nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/V6/@TXT_LOADING_FILES");
                // A non-modal message window with its buttons hidden stays on screen while the
                // files are read, and is closed after the loop.
                wndMessage msg_status = new wndMessage(nodeAttributeRet.Value);
                msg_status.HideButtons();
                msg_status.Show();

                foreach (FileInfo iItem in aFileInfo)
                {
                    // FileInfo.Extension includes the dot, so ".JPG" becomes ".jpg" and is matched
                    // against the filter text; files without an extension are skipped.
                    if (iItem.Extension.Length > 0 && this.stdFileFilter.Contains(iItem.Extension.ToLower()))
                    {
                        string sInputFile = iItem.FullName;
                        PhotoFileListData.PhotoFileListItem photoItem = addImageFile(sInputFile);
                        (listViewPhoto.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PhotoFileListData.PhotoFileListItem>).Add(photoItem);
                    }
                }

                msg_status.Close();

                // After loading, the first row is selected and the player and convert buttons are
                // re-evaluated for the new count.
                listViewPhoto.SelectedIndex = 0;
                PlayerButtonCheck();
            }
        }

        /// <summary>
        /// Adds the chosen files. The filter limits what the dialog shows, but the extension is not
        /// checked again here. Items for which addImageFile returns null are left out.
        /// </summary>
        public void btnOpenPhoto_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Multiselect = true;
            // LastPath
            if (sLastFilesDir != null) { openFileDialog.InitialDirectory = sLastFilesDir; }
            openFileDialog.Filter = stdFileFilter;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // get last pathes
                DirectoryInfo dirFileInfo = new DirectoryInfo(openFileDialog.FileName);
                // A DirectoryInfo built on the first file's path has the containing folder as its
                // Parent, and that folder becomes the next start directory.
                sLastFilesDir = dirFileInfo.Parent.FullName;

                // iCon.xml load
                string sExecPath = System.AppDomain.CurrentDomain.BaseDirectory;
                sExecPath = sExecPath + @"iCon.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(sExecPath);
                XmlElement iCon = xmlDoc.DocumentElement;
                XmlNode nodeAttributeRet;

                nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/V6/@TXT_LOADING_FILES");
                wndMessage msg_status = new wndMessage(nodeAttributeRet.Value);
                msg_status.HideButtons();
                msg_status.Show();

                String[] pInFiles = openFileDialog.FileNames;
                for (int i = 0; i < openFileDialog.FileNames.Length; i++)
                {
                    String file = pInFiles[i];
                    PhotoFileListData.PhotoFileListItem photoItem = addImageFile(file);
                    if (photoItem != null)
                    {
                        (listViewPhoto.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PhotoFileListData.PhotoFileListItem>).Add(photoItem);
                    }
                }

                msg_status.Close();

                listViewPhoto.SelectedIndex = 0;
                PlayerButtonCheck();
            }
        }

        // LIST METHODS //
        private void listViewPhotoFiles_Drop(object sender, DragEventArgs de)
        {
            // Accepts only file drops from the shell. Other data formats are ignored without any
            // message.
            if (de.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Lade DropFiles ein
                string[] pInFiles = (string[])de.Data.GetData(DataFormats.FileDrop);

                // iCon.xml load
                string sExecPath = System.AppDomain.CurrentDomain.BaseDirectory;
                sExecPath = sExecPath + @"iCon.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(sExecPath);
                XmlElement iCon = xmlDoc.DocumentElement;
                XmlNode nodeAttributeRet;

                nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/V6/@TXT_LOADING_FILES");
                wndMessage msg_status = new wndMessage(nodeAttributeRet.Value);
                msg_status.HideButtons();
                msg_status.Show();


                for (int i = 0; i < pInFiles.Length; i++)
                {
                    string sInputFile = pInFiles[i];

                    // Takes the text after the last dot, for example "png" from "photo.png". A
                    // path without a dot keeps its whole text, and addImageFile then returns null
                    // for it.
                    string strAufbereitet = sInputFile;
                    int iPos = strAufbereitet.LastIndexOf(".");
                    strAufbereitet = strAufbereitet.Remove(0, iPos + 1);

                    if (this.stdFileFilter.Contains(strAufbereitet.ToLower()))
                    {
                        PhotoFileListData.PhotoFileListItem photoItem = addImageFile(sInputFile);
                        if (photoItem != null)
                        {
                            (listViewPhoto.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PhotoFileListData.PhotoFileListItem>).Add(photoItem);
                        }
                    }
                }

                msg_status.Close();

                listViewPhoto.SelectedIndex = 0;
                PlayerButtonCheck();
            }

        }

        /// <summary>
        /// Only a double-click whose last release reached the item handler starts the slideshow, so
        /// double-clicks on headers or the scroll bar do nothing.
        /// </summary>
        private void listViewPhoto_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (bItemClick)
            {
                bItemClick = false;
                // start slideshow
                PlayerPlay();
            }
        }

        private void listViewPhoto_KeyDown(object sender, KeyEventArgs e)
        {
            if (listViewPhoto.Items.Count <= 0)
            {
                return;
            }
            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
            {
                return;
            }

            int iCountPhoto = listViewPhoto.Items.Count;
            if (iCountPhoto == 0)
            {
                return;
            }

            if (e.Key == Key.I && Keyboard.Modifiers == ModifierKeys.Control)
            {
                menuPhotoInformation_Click(null, null);
            }
            if (e.Key == Key.F && Keyboard.Modifiers == ModifierKeys.Control)
            {
                menuOpenPath_Click(null, null);
            }
            if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control)
            {
                menuCheckItem_Click(null, null);
            }
            if (e.Key == Key.D && Keyboard.Modifiers == ModifierKeys.Control)
            {
                menuUncheckItem_Click(null, null);
            }
            if (e.Key == Key.S && Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control))
            {
                menuCheckAll_Click(null, null);
            }
            if (e.Key == Key.D && Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control))
            {
                menuUncheckAll_Click(null, null);
            }
            if (e.Key == Key.Delete)
            {
                menuDeleteItem_Click(null, null);
            }
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Control)
            {
                menuDeleteAll_Click(null, null);
            }
        }

        private void listViewPhoto_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (listViewPhoto.IsVisible == true)
            {
                PlayerButtonCheck();
            }
        }

        /// <summary>
        /// Info and open-folder act on one item only, so they are disabled while more than one row
        /// is selected.
        /// </summary>
        private void listViewPhoto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            menuItemInfo.IsEnabled = true;
            menuItemOpenPath.IsEnabled = true;
            if (listViewPhoto.SelectedItems.Count > 1)
            {
                menuItemInfo.IsEnabled = false;
                menuItemOpenPath.IsEnabled = false;
            }
        }

        /// <summary>
        /// Shows a modal information window for the first selected item, loading its resolution and
        /// EXIF data first if that has not been done yet.
        /// </summary>
        private void menuPhotoInformation_Click(object sender, RoutedEventArgs e)
        {
            // validate
            if (listViewPhoto.Items.Count <= 0)
            {
                return;
            }
            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
            {
                return;
            }

            int iCountPhoto = listViewPhoto.Items.Count;
            if (iCountPhoto == 0)
            {
                return;
            }

            // SelectedItems[0] is looked up in Items, the sorted view, so the index matches the
            // visible order and the item is read back from the same view.
            int iIndex = listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItems[0]);
            PhotoFileListData.PhotoFileListItem photoItem = listViewPhoto.Items[iIndex] as PhotoFileListData.PhotoFileListItem;
            if (!photoItem.ExifLoaded)
            {
                try
                {
                    using (System.Drawing.Image tempImage = System.Drawing.Image.FromFile(photoItem.FileLink))
                    {
                        photoItem.FileResolution = tempImage.Width.ToString() + " x " + tempImage.Height.ToString();
                        ReadExifData(tempImage.PropertyItems, photoItem);
                        photoItem.ExifLoaded = true;
                    }
                }
                catch { }
            }

            wndPhotoInformation tempView = new wndPhotoInformation(photoItem);
            tempView.ShowDialog();            
        }

        private void menuOpenPath_Click(object sender, RoutedEventArgs e)
        {

            // validate
            if (listViewPhoto.Items.Count <= 0)
            {
                return;
            }
            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
            {
                return;
            }

            int iCountPhoto = listViewPhoto.Items.Count;
            if (iCountPhoto == 0)
            {
                return;
            }

            int iIndex = listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItems[0]);
            PhotoFileListData.PhotoFileListItem photoItem = listViewPhoto.Items[iIndex] as PhotoFileListData.PhotoFileListItem;
            String sFileLink = photoItem.FileLink;
            // Cutting at the last backslash leaves the containing folder, and Process.Start on a
            // folder path opens it in the shell.
            String sFolderLink = sFileLink.Remove(sFileLink.LastIndexOf("\\"));
            System.Diagnostics.Process.Start(sFolderLink);
        }

        /// <summary>
        /// IsSelected is the per-item conversion check, separate from list row selection; this sets
        /// it for every highlighted row.
        /// </summary>
        private void menuCheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewPhoto.SelectedItems.Count <= 0)
            {
                ;
            }
            else
            {
                int iSelCount = listViewPhoto.SelectedItems.Count;
                for (int i = 0; i < iSelCount; i++)
                {
                    int iIndex = listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItems[i]);
                    PhotoFileListData.PhotoFileListItem photoItem = listViewPhoto.Items[iIndex] as PhotoFileListData.PhotoFileListItem;
                    photoItem.IsSelected = true;
                }
            }
        }

        private void menuUncheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewPhoto.SelectedItems.Count <= 0)
            {
                ;
            }
            else
            {
                int iSelCount = listViewPhoto.SelectedItems.Count;
                for (int i = 0; i < iSelCount; i++)
                {
                    int iIndex = listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItems[i]);
                    PhotoFileListData.PhotoFileListItem photoItem = listViewPhoto.Items[iIndex] as PhotoFileListData.PhotoFileListItem;
                    photoItem.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// The count comes from the view, but items are read from the source by index; every item
        /// gets the same value, so the order does not matter.
        /// </summary>
        private void menuCheckAll_Click(object sender, RoutedEventArgs e)
        {
            int iCountLogs = listViewPhoto.Items.Count;
            if (iCountLogs <= 0)
            {
                ;
            }
            else
            {
                for (int i = 0; i < iCountLogs; i++)
                {
                    PhotoFileListData.PhotoFileListItem photoItem = (listViewPhoto.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PhotoFileListData.PhotoFileListItem>)[i];
                    photoItem.IsSelected = true;
                }
            }
        }

        private void menuUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            int iCountLogs = listViewPhoto.Items.Count;
            if (iCountLogs <= 0)
            {
                ;
            }
            else
            {

                for (int i = 0; i < iCountLogs; i++)
                {
                    PhotoFileListData.PhotoFileListItem photoItem = (listViewPhoto.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PhotoFileListData.PhotoFileListItem>)[i];
                    photoItem.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Each pass removes the current SelectedItems[0]. Removing an item from the source also
        /// drops it from the selection, so iSelCount passes remove every highlighted row. The view
        /// is then refreshed and row 0 selected.
        /// </summary>
        private void menuDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewPhoto.SelectedItems.Count <= 0)
            {
                return;
            }
            else
            {
                int iSelCount = listViewPhoto.SelectedItems.Count;
                for (int i = 0; i < iSelCount; i++)
                {
                    int iIndex = listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItems[0]);
                    PhotoFileListData.PhotoFileListItem photoItem = listViewPhoto.Items[iIndex] as PhotoFileListData.PhotoFileListItem;

                    (listViewPhoto.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PhotoFileListData.PhotoFileListItem>).Remove(photoItem);
                    ICollectionView view = CollectionViewSource.GetDefaultView(listViewPhoto.ItemsSource);
                    view.Refresh();
                }
            }
            listViewPhoto.SelectedIndex = 0;
            PlayerButtonCheck();
        }

        /// <summary>
        /// Clears the bound collection in one step and updates the counters and buttons.
        /// </summary>
        private void menuDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            int iCountLogs = listViewPhoto.Items.Count;
            if (iCountLogs <= 0)
            {
                return;
            }
            else
            {
                (listViewPhoto.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PhotoFileListData.PhotoFileListItem>).Clear();
            }
            PlayerButtonCheck();
        }

        private void menuItemSelectAll_Click(object sender, RoutedEventArgs e)
        {
            listViewPhoto.SelectAll();
        }

        /// <summary>
        /// Remember the header last sorted and its direction, so a second click on the same header
        /// reverses the order and the arrow can be removed from the old header.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        /// <summary>
        /// A click on the same header toggles the direction, while a new header starts ascending.
        /// The column is mapped to the item property of the same data, and the view is sorted on
        /// it. Padding headers and unknown columns are ignored.
        /// </summary>
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            bItemClick = false;
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (_lastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }

                string header = null;
                if (headerClicked.Column == lvNameHeader)
                {
                    header = "FileName";
                }
                else if (headerClicked.Column == lvFormatHeader)
                {
                    header = "FileFormat";
                }
                else if (headerClicked.Column == lvResolutionHeader)
                {
                    header = "FileResolution";
                }
                else if (headerClicked.Column == lvSizeHeader)
                {
                    header = "FileSize";
                }
                else if (headerClicked.Column == lvCapturedHeader)
                {
                    header = "FileCaptureDate";
                }
                else if (headerClicked.Column == lvChangedHeader)
                {
                    header = "FileDateLastChanged";
                }
                else if (headerClicked.Column == lvCameraHeader)
                {
                    header = "FileCamera";
                }
                else if (headerClicked.Column == lvSoftwareHeader)
                {
                    header = "FileSoftware";
                }
                else { return; }

                Sort(header, direction);

                if (direction == ListSortDirection.Ascending)
                {
                    // The arrow templates come from this control's resources; only the current
                    // sort column shows one.
                    headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                }
                else
                {
                    headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
                }

                // Remove arrow from previously sorted header
                if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                {
                    _lastHeaderClicked.Column.HeaderTemplate = null;
                }

                PlayerButtonCheck();

                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }

        /// <summary>
        /// Any earlier sort is removed first, so the view is always sorted on exactly one property.
        /// </summary>
        private void Sort(string sortBy, ListSortDirection direction)
        {
            listViewPhoto.Items.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            listViewPhoto.Items.SortDescriptions.Add(sd);
            listViewPhoto.Items.Refresh();
        }
        // LIST METHODS - END //

        private void listItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marks that the release landed on a list item, for the double-click handler, and
            // updates the Back and Next buttons for the new selection.
            bItemClick = true;
            PlayerButtonCheck();
        }

        private void listScroll_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bItemClick = false;
        }

        // start photo convert
        private void btnStartPhotoConvert_Click(object sender, RoutedEventArgs e)
        {
            // validate
            if (bConverting == true) { return; }

            // Checks run in order: the list must not be empty, the output folder must exist, and
            // at least one item must be checked. Each failure shows a modal message and returns
            // before bConverting is set.
            int iCountPhoto = listViewPhoto.Items.Count;
            // iCon.xml load
            string sExecPath = System.AppDomain.CurrentDomain.BaseDirectory;
            sExecPath = sExecPath + @"iCon.xml";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(sExecPath);
            XmlElement iCon = xmlDoc.DocumentElement;
            XmlNode nodeAttributeRet;

            if (iCountPhoto <= 0)
            {
                nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/Messages/@TXT_NO_ENTRYS");
                wndMessage tempView = new wndMessage(nodeAttributeRet.Value);
                tempView.ShowDialog();
                return;
            }
            var dir = new DirectoryInfo(TextboxConvertPath.Text);
            if (!dir.Exists)
            {
                nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/Messages/@TXT_INVALID_PATH");
                wndMessage tempView = new wndMessage(nodeAttributeRet.Value);
                tempView.ShowDialog();
                return;
            }

            btnConvertDone.Visibility = Visibility.Hidden;
            btnCancelConvert.Visibility = Visibility.Visible;

            // prepare timer
            txtConvertStartTime.Text = "00:00:00";
            txtConvertStopTime.Text = "00:00:00";
            // The start time is both shown and kept, because OnConvertProgress measures the
            // remaining time from it.
            this.dtConStartTime = DateTime.Now;
            txtConvertStartTime.Text = DateTime.Now.ToLongTimeString();

            //clear infos
            txtInfoFile.Text = "";
            txtInfoFormat.Text = "";
            txtInfoQuality.Text = "";
            progConvertCurrent.Value = 0;
            progConvertAll.Value = 0;
            txtConvertAll.Text = "0%";

            // prepare
            nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/Convert/Progress/@TXT_INFO_WORKING");
            txtConvertStatus.Text = nodeAttributeRet.Value;
            iSelectedAll = 0;
            iSelectedCur = 0;
            sCurConvertPath = null;
            // All counters start from zero so the first ConvertFileList call searches from the
            // first item.
            iListFileCount = iCountPhoto;
            iCurConvertIndex = 0;

            // Counts the checked items in the source. This total fixes the progress bar range for
            // the whole run.
            for (int i = 0; i < listViewPhoto.Items.Count; i++)
            {
                if ((listViewPhoto.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PhotoFileListData.PhotoFileListItem>)[i].IsSelected)
                {
                    iSelectedAll++;
                }
            }

            if (iSelectedAll <= 0)
            {
                nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/Messages/@TXT_NO_ENTRYS_SEL");
                wndMessage tempView = new wndMessage(nodeAttributeRet.Value);
                tempView.ShowDialog();
                return;
            }

            // From here the run counts as active. The main window's g_bConvertPhoto flag is set
            // until ConvertFileList reaches its finish branch.
            bConverting = true;
            bConvertCanceled = false;
            icloudArray = null;
            icloudArray = new ArrayList();

            // mode
            mainWindow.g_bConvertPhoto = true;

            // view
            gridList.Visibility = Visibility.Hidden;
            gridConvert.Visibility = Visibility.Visible;

            // Only the first file is started here; later files are started by OnConvertStop.
            ConvertFileList();
        }

        /// <summary>
        /// Each call starts at most one file. It first skips unchecked items: with checks [no, yes,
        /// no, yes] and index 0 it stops at 1; after that file the index is 2, the search stops at
        /// 3, and the next call finds 4, which is at or past the count, and finishes.
        /// </summary>
        private void ConvertFileList()
        {
            // search file
            bool bFound = false;
            while (bFound == false)
            {
                if (listViewPhoto.Items.Count <= iCurConvertIndex)
                {
                    break;
                }
                if ((listViewPhoto.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PhotoFileListData.PhotoFileListItem>)[iCurConvertIndex].IsSelected == true)
                {
                    break;
                }
                iCurConvertIndex++;
            }

            // found file
            if (listViewPhoto.Items.Count > iCurConvertIndex && bConvertCanceled == false)
            {
                bConvertCanceled = false;
                iSelectedCur = iSelectedCur + 1;

                // item
                PhotoFileListData.PhotoFileListItem tempConvItem = (listViewPhoto.ItemsSource as System.Collections.ObjectModel.ObservableCollection<PhotoFileListData.PhotoFileListItem>)[iCurConvertIndex];

                // create outputfile
                string sOutputExtension;
                // The output name is the input name plus the lower-cased combo text as extension.
                // Because the output folder text ends in a backslash, it can be prefixed directly.
                sOutputExtension = comboFormat.Text;
                String strOutputFile = TextboxConvertPath.Text + tempConvItem.FileName + @"." + sOutputExtension.ToLower();

                // get output res
                string sOutputRes = (String)resolutionArray[iSetComboResolution];
                // "960 x 640" gives width 960 by cutting at " x ", and height 640 by removing
                // everything up to three characters past that position.
                int iOutputWidth = Convert.ToInt32(sOutputRes.Remove(sOutputRes.IndexOf(@" x ")));
                int iOutputHeight = Convert.ToInt32(sOutputRes.Remove(0, (sOutputRes.IndexOf(@" x ") + 3)));

                // get output format
                ImageFormat outputFormat;
                int iIndex = comboFormat.SelectedIndex;
                // The combo's item order must match this mapping: 0 JPEG, 1 PNG, 2 BMP, with
                // anything else falling back to JPEG.
                switch (iIndex)
                {
                    case 0:
                        outputFormat = ImageFormat.Jpeg;
                        break;
                    case 1:
                        outputFormat = ImageFormat.Png;
                        break;
                    case 2:
                        outputFormat = ImageFormat.Bmp;
                        break;
                    default:
                        outputFormat = ImageFormat.Jpeg;
                        break;
                }

                // pseudo progress
                switch (this.m_nPseudoProgress)
                {
                    // The value steps 0 to 50 to 100 and back to 0 with each file, so consecutive
                    // files receive different values.
                    case 0:
                        this.m_nPseudoProgress = 50;
                        break;
                    case 50:
                        this.m_nPseudoProgress = 100;
                        break;
                    default:
                        this.m_nPseudoProgress = 0;
                        break;
                }

                bool bKeepSize = false;
                bool bStretch = false;
                bool bCut = false;
                bool bFill = false;

                // Only the first mode flag that is set is used, in the order BlackBorder (bFill),
                // CutBorder (bCut), StretchBorder (bStretch).
                if (this.iSetBlackBorder == 1)
                {
                    bFill = true;
                }
                else if (this.iSetCutBorder == 1)
                {
                    bCut = true;
                }
                else if (this.iSetStretchBorder == 1)
                {
                    bStretch = true;
                }

                // bKeepSize is always false here.
                PicConverter tempPicConvert = new PicConverter(this, tempConvItem.FileLink, strOutputFile, iOutputWidth, iOutputHeight, outputFormat, this.m_nPseudoProgress, bKeepSize, bFill, bCut, bStretch);
                // The item's path, the output path, the target size, the format and the mode flags
                // go to a new PicConverter, which also receives this control.
                tempPicConvert.convertFile();
            }
            else
            {
                // check cancel
                iCurConvertIndex = 0;
                // Finish branch: counters and bars are reset, the done text and button are shown,
                // and the run is marked inactive.
                iSelectedAll = 0;
                iSelectedCur = 0;
                progConvertCurrent.Value = 0;
                progConvertAll.Value = 0;

                // iCon.xml load
                string sExecPath = System.AppDomain.CurrentDomain.BaseDirectory;
                sExecPath = sExecPath + @"iCon.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(sExecPath);
                XmlElement iCon = xmlDoc.DocumentElement;
                XmlNode nodeAttributeRet;

                // prepare
                nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/Convert/Progress/@TXT_INFO_DONE");
                txtConvertStatus.Text = nodeAttributeRet.Value;
                txtInfoFile.Text = "";
                txtInfoFormat.Text = "";
                txtInfoQuality.Text = "";
                txtConvertAll.Text = "100%";
                btnConvertDone.Visibility = Visibility.Visible;
                btnCancelConvert.Visibility = Visibility.Hidden;
                bConverting = false;
                mainWindow.g_bConvertPhoto = false;

                // cancel clicked
                if (bConvertCanceled == true)
                {
                    // On cancel, the last output path reported by OnConvertProgress is deleted.
                    // This needs at least one progress call first, since File.Delete throws for a
                    // null path.
                    bConvertCanceled = false;
                    File.Delete(sCurConvertPath);
                }
                sCurConvertPath = null;
            }
        }

        /// <summary>
        /// Reports progress for the current file. The overall bar spans 100 units per checked file:
        /// with 3 files, the second at 40 gives Maximum 300, Value 140 and 46%. The output path is
        /// stored for OnConvertStop and cancel.
        /// </summary>
        public void OnConvertProgress(int iProgressValue, string outputfile)
        {
            this.sCurConvertPath = outputfile;

            // iCon.xml load
            string sExecPath = System.AppDomain.CurrentDomain.BaseDirectory;
            sExecPath = sExecPath + @"iCon.xml";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(sExecPath);
            XmlElement iCon = xmlDoc.DocumentElement;
            String sOutputPath = outputfile.Remove(0, (outputfile.LastIndexOf("\\") + 1));

            // Shows "<current> / <total>, <output file name>", using only the name after the last
            // backslash.
            txtInfoFile.Text = iSelectedCur + " / " + iSelectedAll + ", " + sOutputPath;


            txtInfoFormat.Text = comboFormat.Text;
            XmlNode nodeAttributeRet;
            nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/Convert/Information/@TXT_RESOLUTION");
            txtInfoQuality.Text = nodeAttributeRet.Value + " " + resolutionArray[iSetComboResolution];
            progConvertCurrent.Value = iProgressValue;
            progConvertAll.Minimum = 0;
            progConvertAll.Maximum = (iSelectedAll * 100);
            progConvertAll.Value = (((iSelectedCur - 1) * 100) + iProgressValue);

            // time count
            int iOverall = (int)((progConvertAll.Value / iSelectedAll));
            txtConvertAll.Text = iOverall + "%";
            this.dtConCurTime = DateTime.Now;
            // Start minus now is negative. For example, elapsed -60 s at 46.67% gives -60 / 46.67
            // * 53.33, about -68.6, which the sign flip below turns into 68 s, shown as 00:01:08.
            TimeSpan tsDifference = dtConStartTime - dtConCurTime;
            double fSecElapsed = tsDifference.TotalSeconds;
            double iOverallProgress = (progConvertAll.Value / iSelectedAll);
            if (iOverallProgress > 0)
            {
                double fSecRemaining = fSecElapsed / iOverallProgress * (100.0 - iOverallProgress);
                int iSecRemaining = (int)(fSecRemaining * (-1));
                // Whole seconds are split into hours, minutes and seconds, each printed with at
                // least two digits.
                int iMinRemaining = iSecRemaining / 60;
                iSecRemaining = iSecRemaining % 60;
                int iHourRemaining = iMinRemaining / 60;
                iMinRemaining = iMinRemaining % 60;
                String strHour = String.Format("{0:D2}", iHourRemaining);
                String strMin = String.Format("{0:D2}", iMinRemaining);
                String strSec = String.Format("{0:D2}", iSecRemaining);
                String strRunnigTime = strHour + ":" + strMin + ":" + strSec;
                txtConvertStopTime.Text = strRunnigTime;
            }
        }

        /// <summary>
        /// Called once per file after its save attempt. It optionally enhances the written file,
        /// records it, then always moves the index on and calls ConvertFileList, which starts the
        /// next file or finishes.
        /// </summary>
        public void OnConvertStop(bool bSaved)
        {
            // A file whose save failed, or whose conversion finishes after cancel, is neither
            // enhanced nor recorded.
            if (bConvertCanceled == false && bSaved)
            {
                // optimize
                if (this.iSetComboOptimize == 0)
                {
                    // image load / save
                    try
                    {
                        EVPLImageFileFormat loadedFormat;
                        // The detected format is kept in loadedFormat so the file is saved back
                        // in the same format.
                        oImgImage.LoadFromFile(sCurConvertPath, out loadedFormat);

                        // transform auto color to natural color correction
                        uint natural_contrast = 16;
                        uint natural_colorcorrection = 32;
                        if (this.iSetAutoColor == 0 )
                        {
                            natural_colorcorrection = 0;
                        }

                        // The optimize value is the first enhancer parameter and the combined
                        // flags the second; the remaining four parameters are 0.
                        oImgEnhancer.SetParams((uint)this.iSetOptimizeValue, natural_contrast | natural_colorcorrection, 0, 0, 0, 0);
                        oImgEnhancer.Process(oImgImage);
                        uint quality = 100;
                        // The enhanced image overwrites the converted file in place, at quality
                        // 100 and in the format detected on load. Any failure here is ignored and
                        // the unenhanced file stays.
                        oImgImage.SaveToFile(sCurConvertPath, loadedFormat, quality);
                    }
                    catch { }
                }
                // ready
                icloudArray.Add(sCurConvertPath);
                // The path is recorded and the current bar filled even when enhancement failed or
                // was skipped.
                progConvertCurrent.Value = 100;
            }
            else
            {
                progConvertCurrent.Value = 0;
            }
            // This step runs for saved, failed and cancelled files alike, so the chain always
            // advances.
            iCurConvertIndex++;
            ConvertFileList();
        }

        /// <summary>
        /// Only sets the flag and switches back to the list. The current file finishes on its own,
        /// and the next ConvertFileList call takes the finish branch and deletes its output.
        /// </summary>
        private void btnCancelConvert_Click(object sender, RoutedEventArgs e)
        {
            bConvertCanceled = true;
            gridList.Visibility = Visibility.Visible;
            gridConvert.Visibility = Visibility.Hidden;
        }

        private void btnOpenOutputPath_Click(object sender, RoutedEventArgs e)
        {
            // Opens the output folder in the shell.
            System.Diagnostics.Process.Start(TextboxConvertPath.Text);
        }

        /// <summary>
        /// Returns from the progress view to the list after a finished run.
        /// </summary>
        private void btnConvertDone_Click(object sender, RoutedEventArgs e)
        {
            gridList.Visibility = Visibility.Visible;
            gridConvert.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// EXIF tag ids as stored in the image properties: 0x0110 is the camera model, 0x0131 the
        /// software and 0x0132 the date and time.
        /// </summary>
        private enum ExifData
        {
            Software = 0x0131,
            DateTime = 0x0132,
            Camera = 0x0110,
        }

        // Slideshow

        public bool PlayerPlay()
        {
            // validate
            if (listViewPhoto.Items.Count <= 0)
            {
                return false;
            }
            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
            {
                return false;
            }

            int iCountPhoto = listViewPhoto.Items.Count;
            if (iCountPhoto == 0)
            {
                return false;
            }

            // go
            int iIndex = listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItems[0]);
            // Shows the first selected item's file in imgSlideshow and swaps the list for the
            // slideshow, with the main window's duration and slider hidden. Returns false without
            // changes when the list is empty or nothing is selected.
            PhotoFileListData.PhotoFileListItem photoItem = listViewPhoto.Items[iIndex] as PhotoFileListData.PhotoFileListItem;

            mainWindow.playerInfoTitle.Text = photoItem.FileName;
            mainWindow.stackPlayerDuration.Visibility = Visibility.Hidden;
            mainWindow.stackPlayerSlider.Visibility = Visibility.Hidden;

            // show image
            imgSlideshow.Source = new BitmapImage(new Uri(photoItem.FileLink));

            gridList.Visibility = Visibility.Hidden;
            gridSlideshow.Visibility = Visibility.Visible;

            // Buttons
            mainWindow.btnPlayer_Play.Visibility = Visibility.Hidden;
            mainWindow.btnPlayer_Stop.Visibility = Visibility.Visible;

            // mainview
            mainWindow.mainGridLogo.Visibility = Visibility.Hidden;
            mainWindow.mainGridPlayer.Visibility = Visibility.Visible;

            return true;
        }

        /// <summary>
        /// Reverses every visibility change made by PlayerPlay, bringing back the list, the main
        /// window's duration and slider, the play button and the logo view.
        /// </summary>
        public void PlayerStop()
        {
            gridList.Visibility = Visibility.Visible;
            gridSlideshow.Visibility = Visibility.Hidden;
            mainWindow.stackPlayerDuration.Visibility = Visibility.Visible;
            mainWindow.stackPlayerSlider.Visibility = Visibility.Visible;

            // Buttons
            mainWindow.btnPlayer_Play.Visibility = Visibility.Visible;
            mainWindow.btnPlayer_Stop.Visibility = Visibility.Hidden;

            // mainview
            mainWindow.mainGridLogo.Visibility = Visibility.Visible;
            mainWindow.mainGridPlayer.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Moves the selection one row back in the sorted view and shows that image. On the first
        /// row the index -1 throws, the catch leaves the image as it was, and the buttons are
        /// re-evaluated.
        /// </summary>
        public void PlayerBack()
        {
            // validate
            if (listViewPhoto.Items.Count <= 0)
            {
                return;
            }
            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
            {
                return;
            }

            int iCountPhoto = listViewPhoto.Items.Count;
            if (iCountPhoto == 0)
            {
                return;
            }

            // back
            try
            {
                // The new position is computed from the current item's index in the view, so the
                // order follows the active sort.
                listViewPhoto.SelectedItem = listViewPhoto.Items[listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItem) - 1] as PhotoFileListData.PhotoFileListItem;
                int iIndex = listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItems[0]);
                PhotoFileListData.PhotoFileListItem photoItem = listViewPhoto.Items[iIndex] as PhotoFileListData.PhotoFileListItem;
                // show image
                imgSlideshow.Source = new BitmapImage(new Uri(photoItem.FileLink));
            }
            catch
            {
            }
            PlayerButtonCheck();
        }

        /// <summary>
        /// Moves the selection one row forward and shows that image. Past the last row the index
        /// throws and is ignored.
        /// </summary>
        public void PlayerNext()
        {
            // validate
            if (listViewPhoto.Items.Count <= 0)
            {
                return;
            }
            if (listViewPhoto.SelectedIndex < 0 || listViewPhoto.SelectedIndex >= listViewPhoto.Items.Count)
            {
                return;
            }

            int iCountPhoto = listViewPhoto.Items.Count;
            if (iCountPhoto == 0)
            {
                return;
            }

            // next
            try
            {
                listViewPhoto.SelectedItem = listViewPhoto.Items[listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItem) + 1] as PhotoFileListData.PhotoFileListItem;
                int iIndex = listViewPhoto.Items.IndexOf(listViewPhoto.SelectedItems[0]);
                PhotoFileListData.PhotoFileListItem photoItem = listViewPhoto.Items[iIndex] as PhotoFileListData.PhotoFileListItem;
                // show image
                imgSlideshow.Source = new BitmapImage(new Uri(photoItem.FileLink));
            }
            catch
            {
            }

            PlayerButtonCheck();
        }

        /// <summary>
        /// Lets the user pick the output folder, starting at My Pictures, and stores it with a
        /// trailing backslash in the path box and the tooltip.
        /// </summary>
        private void btnTargetPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.SelectedPath = stdUserFolder;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                String sConvertPath = dialog.SelectedPath;
                String sPathTemp = sConvertPath.Remove(0, sConvertPath.Length - 1);
                if (sPathTemp != "\\")
                {
                    sConvertPath += @"\";
                }
                TextboxConvertPath.Text = sConvertPath;
                btnTargetPath.ToolTip = sConvertPath;
            }
        }

        private void btnClosePlayer_Click(object sender, RoutedEventArgs e)
        {
            PlayerStop();
        }

        /// <summary>
        /// After the modal settings dialog closes, the summary text is rebuilt from the current
        /// field values.
        /// </summary>
        private void btnPhotoSettings_Click(object sender, RoutedEventArgs e)
        {
            wndPhotoSettings dlgPhotoSettings = new wndPhotoSettings();
            dlgPhotoSettings.ShowDialog();

            // change info
            FillPhotoInfo();
        }

        /// <summary>
        /// buttons and counter
        /// </summary>
        private int CountItems()
        {
            // Updates the main window's count badge and hides the context menu when the list is
            // empty. It returns 0 while this control is hidden, so PlayerButtonCheck disables
            // everything then.
            int iCountPhoto = listViewPhoto.Items.Count;
            if (iCountPhoto <= 0)
            {
                mainWindow.gridCountPhoto.Visibility = Visibility.Hidden;
                mainWindow.txtPhotoListCount.Text = "0";
                listViewPhoto.ContextMenu.Visibility = Visibility.Hidden;
            }
            else
            {
                mainWindow.gridCountPhoto.Visibility = Visibility.Visible;
                mainWindow.txtPhotoListCount.Text = iCountPhoto.ToString();
                listViewPhoto.ContextMenu.Visibility = Visibility.Visible;
            }
            if (this.IsVisible == false) { return 0; }
            return iCountPhoto;
        }
        /// <summary>
        /// Returns the selected row, or 0 while the list is hidden, for example during the
        /// slideshow.
        /// </summary>
        private int SelectedItem()
        {
            if (listViewPhoto.Visibility == Visibility.Visible)
            {
                return listViewPhoto.SelectedIndex;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Sets the Back, Next and Play controls in both the player and the main menu, and the
        /// convert button. With 5 items and row 0 selected, Back is off and Next is on; on row 4
        /// Next is off. With a count of 0 everything is off, and -1 with no selection disables
        /// Back.
        /// </summary>
        private void PlayerButtonCheck()
        {
            int iCount = CountItems();
            int iIndex = SelectedItem();

            mainWindow.btnPlayer_Back.IsEnabled = true;
            mainWindow.btnPlayer_Next.IsEnabled = true;
            mainWindow.btnPlayer_Play.IsEnabled = true;

            mainWindow.mainMenu_Back.IsEnabled = true;
            mainWindow.mainMenu_Next.IsEnabled = true;
            mainWindow.mainMenu_Play.IsEnabled = true;

            btnStartPhotoConvert.IsEnabled = true;

            if (iCount == 0)
            {
                mainWindow.btnPlayer_Back.IsEnabled = false;
                mainWindow.btnPlayer_Next.IsEnabled = false;
                mainWindow.btnPlayer_Play.IsEnabled = false;

                mainWindow.mainMenu_Back.IsEnabled = false;
                mainWindow.mainMenu_Next.IsEnabled = false;
                mainWindow.mainMenu_Play.IsEnabled = false;

                btnStartPhotoConvert.IsEnabled = false;
            }
            if (iCount >= 1)
            {
                mainWindow.btnPlayer_Back.IsEnabled = false;
                mainWindow.btnPlayer_Next.IsEnabled = false;
                mainWindow.btnPlayer_Play.IsEnabled = true;

                mainWindow.mainMenu_Back.IsEnabled = false;
                mainWindow.mainMenu_Next.IsEnabled = false;
                mainWindow.mainMenu_Play.IsEnabled = true;
            }

            if (iIndex > 0)
            {
                mainWindow.btnPlayer_Back.IsEnabled = true;
                mainWindow.mainMenu_Back.IsEnabled = true;
            }
            else
            {
                mainWindow.btnPlayer_Back.IsEnabled = false;
                mainWindow.mainMenu_Back.IsEnabled = false;
            }

            if (iIndex < iCount - 1)
            {
                mainWindow.btnPlayer_Next.IsEnabled = true;
                mainWindow.mainMenu_Next.IsEnabled = true;
            }
            else
            {
                mainWindow.btnPlayer_Next.IsEnabled = false;
                mainWindow.mainMenu_Next.IsEnabled = false;
            }

        }
        // buttons and counter - END //

        // IComObject stuff
        [Flags]
        private enum CLSCTX : uint
        {
            /// <summary>
            /// Values of the Windows CLSCTX flags; only CLSCTX_INPROC_SERVER is passed, so the
            /// class is loaded in-process.
            /// </summary>
            CLSCTX_INPROC_SERVER = 0x1,
            CLSCTX_INPROC_HANDLER = 0x2,
            CLSCTX_LOCAL_SERVER = 0x4,
            CLSCTX_INPROC_SERVER16 = 0x8,
            CLSCTX_REMOTE_SERVER = 0x10,
            CLSCTX_INPROC_HANDLER16 = 0x20,
            CLSCTX_RESERVED1 = 0x40,
            CLSCTX_RESERVED2 = 0x80,
            CLSCTX_RESERVED3 = 0x100,
            CLSCTX_RESERVED4 = 0x200,
            CLSCTX_NO_CODE_DOWNLOAD = 0x400,
            CLSCTX_RESERVED5 = 0x800,
            CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
            CLSCTX_NO_FAILURE_LOG = 0x4000,
            CLSCTX_DISABLE_AAA = 0x8000,
            CLSCTX_ENABLE_AAA = 0x10000,
            CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
            CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
            CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
            CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
        }
        /// <summary>
        /// With PreserveSig false, a failing HRESULT from CoGetClassObject is thrown as an
        /// exception instead of returned. The interface comes back as an object and is cast with
        /// as.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Unicode, PreserveSig = false, EntryPoint = "CoGetClassObject", ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private extern static object CoGetClassObject([MarshalAs(UnmanagedType.LPStruct)][In] Guid rclsid, CLSCTX dwClsContext, [In] IntPtr pServerInfo, [MarshalAs(UnmanagedType.LPStruct)][In] Guid riid);

        /// <summary>
        /// The methods must stay in vtable order, with IClassFactory's CreateInstance and
        /// LockServer first, followed by the IClassFactory2 additions, because COM calls them by
        /// position.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")] // IID_IClassFactory2  
        private interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance([MarshalAs(UnmanagedType.Interface)][In] object unused, [MarshalAs(UnmanagedType.LPStruct)][In] Guid iid);
            void LockServer(int fLock);
            IntPtr GetLicInfo();
            /// <summary>
            /// RequestLicKey returns a BSTR, marshalled here as a managed string; the reserved
            /// argument must be 0.
            /// </summary>
            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([MarshalAs(UnmanagedType.U4)][In] int reserved);
            /// <summary>
            /// CreateInstanceLic takes the key as a BSTR and returns the requested interface. It is
            /// called in InitControl with null for both outer and reserved objects.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic([MarshalAs(UnmanagedType.Interface)][In] object pUnkOuter, [MarshalAs(UnmanagedType.Interface)][In] object pUnkReserved, [MarshalAs(UnmanagedType.LPStruct)][In] Guid iid, [MarshalAs(UnmanagedType.BStr)][In] string bstrKey);
        }

    }
}
