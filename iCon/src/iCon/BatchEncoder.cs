/*
 * Queues file and DVD conversion jobs on a COM batch encoder, then runs or stops them, and keeps
 * flags a caller can read for abort and error. AddVideoFile and AddVideoDVD each pick an unused
 * output name, build a job from a profile string and an optional cut range, and add it to the
 * encoder. Run starts the encoder and Abort stops it. Output names taken by queued jobs are kept
 * in oQueuedFiles until the next Run clears them. The COM declarations describe class-object
 * creation through ole32.
 */
using System;
using System.IO;
using System.Windows;
using System.Runtime.InteropServices;

using HDX4MediaConverter2;



namespace iCon
{
    public partial class BatchEncoder
    {

        /// <summary>
        /// Holds the control passed to the latest AddVideoFile or AddVideoDVD call; each call
        /// replaces it.
        /// </summary>
        private ctrlConvertVideo convertTab;

        /// <summary>
        /// Receives each job through AddJob, runs the queue on EncRun and stops it on EncStop.
        /// </summary>
        private CHDX4MediaConverterImpl oBatchEncoder;

        /// <summary>
        /// Bit flags for the class context argument of CoGetClassObject; the combined values are
        /// ORs of single bits, e.g. CLSCTX_INPROC 3 = 1|2, CLSCTX_SERVER 21 = 1|4|16, CLSCTX_ALL 23
        /// = 1|2|4|16.
        /// </summary>
        [Flags]
        private enum CLSCTX : uint
        {
            CLSCTX_INPROC_SERVER = 1u,
            CLSCTX_INPROC_HANDLER = 2u,
            CLSCTX_LOCAL_SERVER = 4u,
            CLSCTX_INPROC_SERVER16 = 8u,
            CLSCTX_REMOTE_SERVER = 16u,
            CLSCTX_INPROC_HANDLER16 = 32u,
            CLSCTX_RESERVED1 = 64u,
            CLSCTX_RESERVED2 = 128u,
            CLSCTX_RESERVED3 = 256u,
            CLSCTX_RESERVED4 = 512u,
            CLSCTX_NO_CODE_DOWNLOAD = 1024u,
            CLSCTX_RESERVED5 = 2048u,
            CLSCTX_NO_CUSTOM_MARSHAL = 4096u,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 8192u,
            CLSCTX_NO_FAILURE_LOG = 16384u,
            CLSCTX_DISABLE_AAA = 32768u,
            CLSCTX_ENABLE_AAA = 65536u,
            CLSCTX_FROM_DEFAULT_CONTEXT = 131072u,
            CLSCTX_INPROC = 3u,
            CLSCTX_SERVER = 21u,
            CLSCTX_ALL = 23u,
        }


        /// <summary>
        /// COM calls these members through the vtable in declaration order after the IUnknown
        /// methods, so their order must not change.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        private interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance(
                                [In, MarshalAs(UnmanagedType.Interface)] object unused,
                                [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);

            void LockServer(int fLock);

            IntPtr GetLicInfo();

            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey(
                [In, MarshalAs(UnmanagedType.U4)] int reserved);

            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic(
                [In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter,
                [In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved,
                [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid,
                [In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }



        
        /// <summary>
        /// PreserveSig = false makes the runtime throw on a failing HRESULT and return the
        /// interface as the method result.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true, PreserveSig = false, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject(
                [In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
                CLSCTX dwClsContext,
                IntPtr pServerInfo,
                [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        public bool bAbortConvert = false;
        /// <summary>
        /// Set when EncRun throws or OnBatchEncoderError is called, and cleared at the start of
        /// Run.
        /// </summary>
        public bool bErrorConvert = false;
        public string sCurrentInputFile;
        public int iCurrentConvertIndex;
        // Output files of the jobs queued since the last run, which are not on disk yet; names
        // compare as Windows file names do, without regard to case.
        private System.Collections.Generic.HashSet<string> oQueuedFiles = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public BatchEncoder()
        {
            this.InitializeBatchEncoder();
        }

        public void AddVideoFile(ctrlConvertVideo ctrl, string inputfile, string filename, string outputpath, string fileextension,  string profilestring, 
            double cutstart, double cutstop)
        {
            this.convertTab = ctrl;		

            // outputpath is joined as is, so it must end with a separator: "C:\out" with "clip"
            // and "mp4" gives "C:\outclip.mp4".
            string outputfile = outputpath + filename + "." + fileextension;
            System.IO.FileInfo file = new System.IO.FileInfo(outputfile); 
            // Tries the plain name first, then appends " 1", " 2" and so on until no file of that
            // name exists; for "clip" and "mp4" the candidates are "clip.mp4", "clip 1.mp4", "clip
            // 2.mp4". Files already on disk and the outputs of jobs queued before this one count,
            // so two jobs queued for the same name get different output files.
            int counter = 0;
            while (file.Exists || oQueuedFiles.Contains(outputfile))
            {
                counter++;
                outputfile = outputpath + filename + " " + counter + "." + fileextension;
                file = new System.IO.FileInfo(outputfile); 		
            }
            oQueuedFiles.Add(outputfile);

            HDX4MediaConverter2.CHDX4MediaConverterJobImpl oJob = new CHDX4MediaConverterJobImplClass();
            oJob.SetProfile(profilestring);

            double start = 0;
            double stop = -1;

            // A cut is used only when cutstop is positive and later than cutstart: 10 and 25 give
            // start 10 and stop 25, while cutstop 0, or 10 and 5, keep start 0 and stop -1.
            if (cutstop > 0 && (cutstop-cutstart) > 0)
            {
                start = cutstart;
                stop = cutstop;
            }

            oJob.CreateFileJob(outputfile, inputfile, start, stop);
            oJob.AddVideoStream(0,0);
            oJob.AddAudioStream(0,0);

            try
            {
                oBatchEncoder.AddJob(oJob);
            }
            catch {}
      
        }


        public void AddVideoDVD(ctrlConvertVideo ctrl, string inputpath, int title, string outputpath, double start, double stop, 
            int langIndex, int subpicIndex, string filename, string fileextension,  string profilestring, double cutstart, double cutstop)
        {
            this.convertTab = ctrl;		

            string outputfile = outputpath + filename + "." + fileextension;
            System.IO.FileInfo file = new System.IO.FileInfo(outputfile); 
            int counter = 0;
            // Uses the same naming and the same reserved-name set as AddVideoFile, so a file job
            // and a DVD job cannot get the same output name.
            while (file.Exists || oQueuedFiles.Contains(outputfile))
            {
                counter++;
                outputfile = outputpath +filename + " " + counter + "." + fileextension;
                file = new System.IO.FileInfo(outputfile); 		
            }
            oQueuedFiles.Add(outputfile);

            HDX4MediaConverter2.CHDX4MediaConverterJobImpl oJob = new CHDX4MediaConverterJobImplClass();
            oJob.SetProfile(profilestring);

            double newstart = start;
            double newstop = stop;

            // A valid cut range, with the same test as in AddVideoFile, replaces the start and
            // stop passed by the caller; otherwise those pass through unchanged.
            if (cutstop > 0 && (cutstop-cutstart) > 0)
            {
                newstart = cutstart;
                newstop = cutstop;
            }

         	oJob.CreateDVDJob(outputfile, inputpath, title, newstart, newstop);
      
            // add streams
            oJob.AddVideoStream(0,0);
            // A negative langIndex adds no audio stream; likewise a negative subpicIndex adds no
            // subpicture stream.
            if (langIndex >= 0)
                oJob.AddAudioStream(langIndex, 0);
            if (subpicIndex >= 0)
                oJob.AddSubpictureStream(subpicIndex, 0);

            try
            {
                oBatchEncoder.AddJob(oJob);
            }
            catch {}        
      
        }

        public void Run()
        {
            bAbortConvert = false;
            bErrorConvert = false;
            // Once the reserved names are cleared, name checks for the next batch rely on files on
            // disk alone.
            oQueuedFiles.Clear();

            try
            {
                oBatchEncoder.EncRun();
            }
            catch {
                bErrorConvert = true;
            }


        }

        public void Abort()
        {
            // The flag is set before EncStop, so it holds even if EncStop throws.
            this.bAbortConvert = true;

            try
            {
                oBatchEncoder.EncStop();
            }
            catch {
            }
        }
       
        /// <summary>
        /// The code and description are not kept; only the flag records that an error happened.
        /// </summary>
        public void OnBatchEncoderError(int hrCode, string strDescription)
        {
            bErrorConvert = true;
        }

        public void OnBatchEncoderStart()
        {
        }
    }
}
