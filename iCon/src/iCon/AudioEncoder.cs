/*
 * Queues audio conversion jobs from files, audio CD tracks and DVD titles on a COM media
 * converter, and starts or stops the run. Each Add method picks an output name that clashes
 * neither with a file on disk nor with a job queued since the last Run, narrows the range to the
 * user's cut and to 30 for m4r output, builds a job object and hands it to the converter, ignoring
 * any error from AddJob. Run clears the abort and error flags and the set of queued names before
 * it starts the encoder. Abort and the error callback set the flags. The interop declarations give
 * access to COM class factories through ole32.
 */
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Threading;
using System;

namespace iCon
{
    public partial class AudioEncoder
    {
        /// <summary>
        /// Replaced by the control passed to each Add call, so the last caller's control is the one
        /// held.
        /// </summary>
        private ctrlConvertAudio convertTab;
        private HDX4MediaConverter2.CHDX4MediaConverterImpl oAudioEncoder;

        /// <summary>
        /// Run clears both flags. Abort sets the first; a failed start or the error callback sets
        /// the second.
        /// </summary>
        public bool bAbortConvert = false;
        public bool bErrorConvert = false;

        public string sCurrentInputFile;
        public int iCurrentConvertIndex = 0;
        // Output files of the jobs queued since the last run, which are not on disk yet; names
        // compare as Windows file names do, without regard to case.
        private System.Collections.Generic.HashSet<string> oQueuedFiles = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);


        #region COM Interop
        /// <summary>
        /// Bit values of the COM class context flags. The combined members are ORs of the others,
        /// e.g. CLSCTX_ALL = 0x1 | 0x4 | 0x10 | 0x2 = 0x17.
        /// </summary>
        [Flags]
        private enum CLSCTX : uint
        {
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
        /// Managed view of the COM IClassFactory2 interface, which adds license queries and
        /// licensed creation to IClassFactory. As an IUnknown-based interface its methods map to
        /// vtable slots in declaration order, so they must not be reordered.
        /// </summary>
        [ComImportAttribute()]
        [GuidAttribute("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance(
            [In, MarshalAs(UnmanagedType.Interface)]
             object unused,
            [In, MarshalAs(UnmanagedType.LPStruct)]
             Guid iid
            );

            void LockServer(int fLock);

            IntPtr GetLicInfo();
            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In, MarshalAs(UnmanagedType.U4)]
            int reserved);

            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic(
            [In, MarshalAs(UnmanagedType.Interface)]
             object pUnkOuter,
            [In, MarshalAs(UnmanagedType.Interface)]
             object pUnkReserved,
            [In, MarshalAs(UnmanagedType.LPStruct)]
             Guid iid,
            [In, MarshalAs(UnmanagedType.BStr)]
             string bstrKey
            );
        }

        /// <summary>
        /// With PreserveSig = false, a failing HRESULT becomes an exception, and the interface that
        /// the native call writes to its out parameter is returned. riid picks which interface that
        /// is.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CoGetClassObject", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject(    //.NET doesn't support out interface
            [In, MarshalAs(UnmanagedType.LPStruct)]
            Guid rclsid,
            CLSCTX dwClsContext,
            IntPtr pServerInfo,
            [In, MarshalAs(UnmanagedType.LPStruct)]
            Guid riid
        );
        #endregion

        public AudioEncoder()
        {
            InitializeAudioEncoder();
        }

        public void AddAudioFile(ctrlConvertAudio ctrl, string inputfile, string filename, string outputpath, string fileextension, string profilestring, string metatitle, string metaartist, string metaalbum, string metacomment, double cutstart, double cutstop)
        {
            this.convertTab = ctrl;

            string filepath = outputpath + filename + "." + fileextension;
            System.IO.FileInfo outputfile = new System.IO.FileInfo(filepath);
            int n = 0;
            // Existing files are never overwritten. The loop tries "song 1.mp3", "song 2.mp3" and
            // so on until a name is free, also skipping names of jobs already queued. The check and
            // the later write are separate steps, so a file created in between is not detected.
            while (outputfile.Exists || oQueuedFiles.Contains(filepath))
            {
                n++;
                filepath = outputpath + filename + " " + n + "." + fileextension;
                outputfile = new System.IO.FileInfo(filepath);
            }
            // The name is recorded before the job is built, so it stays reserved until Run even if
            // AddJob below fails.
            oQueuedFiles.Add(filepath);

            HDX4MediaConverter2.CHDX4MediaConverterJobImpl oJob = new HDX4MediaConverter2.CHDX4MediaConverterJobImplClass();
            oJob.SetProfile(profilestring);
            // 0 and -1 ask for the whole input. A cut is used only when cutstop is positive and
            // lies after cutstart: 12.5 to 50 becomes the range, while 50 to 12.5 keeps the whole
            // input.
            double startframe = 0, stopframe = -1;
            if ((cutstop > 0) && ((cutstop - cutstart) > 0))
            {
                startframe = cutstart;
                stopframe = cutstop;
            }
            // m4r output is capped at 30 past the start, so 10 to 50 becomes 10 to 40. The uncut
            // range 0 to -1 has a negative span and is left as is.
            if ((fileextension.Contains("m4r")) && ((stopframe - startframe) > 30))
            {
                stopframe = startframe + 30;
            }

            System.IO.FileInfo fi = new System.IO.FileInfo(inputfile);
            if (fi.Extension.Contains("cda"))
            {
                string track_number = inputfile;
                // The track number is the text between the last "Track" and the last dot:
                // "D:\Track07.cda" gives "07", which is parsed as decimal 7. ToInt32 throws if
                // that text is not a number, and the exception leaves this method.
                track_number = track_number.Remove(0, track_number.LastIndexOf("Track") + "Track".Length);
                track_number = track_number.Remove(track_number.LastIndexOf("."));
                int cdtrackindex = System.Convert.ToInt32(track_number, 10);
                // Track names count from 1 and the job index counts from 0, so "Track07" becomes
                // index 6.
                oJob.CreateAudioCDJob(filepath, inputfile, cdtrackindex - 1, startframe, stopframe);
            }
            else
            {
                oJob.CreateFileJob(filepath, inputfile, startframe, stopframe);
            }

            oJob.AddAudioStream(0, 0); // HAAC-48 DualMono Hack
            try { oAudioEncoder.AddJob(oJob); }
            catch { }
        }

        public void AddAudioDVD(ctrlConvertAudio ctrl, string inputpath, int title, string outputpath, double start, double stop, int langIndex, int subpicIndex, string filename, string fileextension, string profilestring, double cutstart, double cutstop)
        {
            this.convertTab = ctrl;

            string filepath = outputpath + filename + "." + fileextension;
            System.IO.FileInfo outputfile = new System.IO.FileInfo(filepath);
            int n = 0;
            while (outputfile.Exists || oQueuedFiles.Contains(filepath))
            {
                n++;
                filepath = outputpath + filename + " " + n + "." + fileextension;
                outputfile = new System.IO.FileInfo(filepath);
            }
            oQueuedFiles.Add(filepath);

            HDX4MediaConverter2.CHDX4MediaConverterJobImpl oJob = new HDX4MediaConverter2.CHDX4MediaConverterJobImplClass();
            oJob.SetProfile(profilestring);
            // DVD jobs start from the range the caller passes for the title; a valid cut replaces
            // it, and then the m4r cap applies as it does for files.
            double startframe = start, stopframe = stop;
            if ((cutstop > 0) && ((cutstop - cutstart) > 0))
            {
                startframe = cutstart;
                stopframe = cutstop;
            }
            if ((fileextension.Contains("m4r")) && ((stopframe - startframe) > 30))
            {
                stopframe = startframe + 30;
            }
            oJob.CreateDVDJob(filepath, inputpath, title, startframe, stopframe);
            // A negative index adds no audio stream to the job; a negative subpicture index
            // likewise adds no subpicture stream.
            if (langIndex >= 0)
            {
                oJob.AddAudioStream(langIndex, 0);
            }
            if (subpicIndex >= 0)
            {
                oJob.AddSubpictureStream(subpicIndex, 0);
            }

            // As with files, a job the converter rejects is dropped without notice.
            try { oAudioEncoder.AddJob(oJob); }
            catch { }
        }

        public void Run()
        {
            bAbortConvert = false;
            bErrorConvert = false;
            // Names reserved by earlier Add calls are released here, as their jobs go to the
            // encoder; after this, later Add calls find those outputs only through
            // FileInfo.Exists.
            oQueuedFiles.Clear();
            // A failure to start is reported only through bErrorConvert, not as an exception.
            try { oAudioEncoder.EncRun(); }
            catch { bErrorConvert = true; }
        }
        public void Abort()
        {
            // The flag is set before EncStop, so the abort is recorded even when stopping throws.
            bAbortConvert = true;
            try { oAudioEncoder.EncStop(); }
            catch { }
        }

        /// <summary>
        /// The code and description are not kept; only the flag is set, and Run clears it at the
        /// next start.
        /// </summary>
        public void OnAudioEncoderError(int hrCode, string strDescription)
        {
            bErrorConvert = true;
        }
        public void OnAudioEncoderStart()
        {
        }

    }
}
