// Stand-in for HDX4MediaConverter2, the licensed conversion engine (a COM component that no
// registry serves). No engine is rebuilt here: the engine keeps the jobs it is given and, when run,
// reports each of them as an error because no conversion engine is installed, then as stopped. It
// has no class factory: the program creates the engine through ole32's CoGetClassObject and IClassFactory2,
// which fails where the licensed component is not registered. That licence check stays.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace HDX4MediaConverter2
{
    public delegate void EncStartEventHandler();
    public delegate void EncProgressEventHandler(int percent);
    public delegate void EncStopEventHandler();
    public delegate void EncErrorEventHandler(int hrCode, string description);

    [Guid("AD4B66C5-15A7-4FD7-822B-93899511F175")]
    public interface CHDX4MediaConverterJobImpl
    {
        void SetProfile(string profile);
        void CreateFileJob(string outputFile, string inputFile, double start, double stop);
        void CreateAudioCDJob(string outputFile, string inputFile, int trackIndex, double start, double stop);
        void CreateDVDJob(string outputFile, string inputPath, int title, double start, double stop);
        void AddAudioStream(int index, int option);
        void AddVideoStream(int index, int option);
        void AddSubpictureStream(int index, int option);
    }

    /// <summary>A job keeps what was set on it.</summary>
    [Guid("C361EA8D-D18C-45FC-B058-5B1D8145E107")]
    public class CHDX4MediaConverterJobImplClass : CHDX4MediaConverterJobImpl
    {
        public string Profile { get; private set; }
        public string OutputFile { get; private set; }
        public string InputFile { get; private set; }
        /// <summary>The CD track index or the DVD title; -1 for file jobs.</summary>
        public int Index { get; private set; } = -1;
        public double Start { get; private set; }
        public double Stop { get; private set; }
        /// <summary>Each stream as { index, option }.</summary>
        public List<int[]> AudioStreams { get; } = new List<int[]>();
        public List<int[]> VideoStreams { get; } = new List<int[]>();
        public List<int[]> SubpictureStreams { get; } = new List<int[]>();

        public void SetProfile(string profile)
        {
            Profile = profile;
        }

        public void CreateFileJob(string outputFile, string inputFile, double start, double stop)
        {
            CreateJob(outputFile, inputFile, -1, start, stop);
        }

        public void CreateAudioCDJob(string outputFile, string inputFile, int trackIndex, double start, double stop)
        {
            CreateJob(outputFile, inputFile, trackIndex, start, stop);
        }

        public void CreateDVDJob(string outputFile, string inputPath, int title, double start, double stop)
        {
            CreateJob(outputFile, inputPath, title, start, stop);
        }

        public void AddAudioStream(int index, int option)
        {
            AudioStreams.Add(new int[] { index, option });
        }

        public void AddVideoStream(int index, int option)
        {
            VideoStreams.Add(new int[] { index, option });
        }

        public void AddSubpictureStream(int index, int option)
        {
            SubpictureStreams.Add(new int[] { index, option });
        }

        private void CreateJob(string outputFile, string inputFile, int index, double start, double stop)
        {
            OutputFile = outputFile;
            InputFile = inputFile;
            Index = index;
            Start = start;
            Stop = stop;
        }
    }

    [Guid("4946700C-A96C-4341-AA4C-B3739C162DD0")]
    public interface CHDX4MediaConverterImpl
    {
        void AddJob(CHDX4MediaConverterJobImpl job);
        void EncRun();
        void EncStop();
        event EncStartEventHandler OnEncStart;
        event EncProgressEventHandler OnEncProgress;
        event EncStopEventHandler OnEncStop;
        event EncErrorEventHandler OnEncError;
    }

    [Guid("A694F988-5AD3-4BF8-9F50-970C9326929D")]
    public class CHDX4MediaConverterImplClass : CHDX4MediaConverterImpl
    {
        // REGDB_E_CLASSNOTREG: the engine is not installed.
        private const int hrNoEngine = unchecked((int)0x80040154);

        private readonly List<CHDX4MediaConverterJobImpl> jobs = new List<CHDX4MediaConverterJobImpl>();

        public event EncStartEventHandler OnEncStart;
        public event EncStopEventHandler OnEncStop;
        public event EncErrorEventHandler OnEncError;

        // Nothing is converted, so no progress is ever reported.
        public event EncProgressEventHandler OnEncProgress { add { } remove { } }

        public void AddJob(CHDX4MediaConverterJobImpl job)
        {
            jobs.Add(job);
        }

        /// <summary>
        /// Runs the kept jobs in order: each one ends in an error, then its stop; the queue is then
        /// empty.
        /// </summary>
        public void EncRun()
        {
            OnEncStart?.Invoke();
            CHDX4MediaConverterJobImpl[] run = jobs.ToArray();
            jobs.Clear();
            foreach (CHDX4MediaConverterJobImpl job in run)
            {
                CHDX4MediaConverterJobImplClass kept = job as CHDX4MediaConverterJobImplClass;
                string sInput = (kept != null) ? kept.InputFile : null;
                OnEncError?.Invoke(hrNoEngine, "No conversion engine is installed, so " + (sInput ?? "the job") + " was not converted.");
                OnEncStop?.Invoke();
            }
        }

        public void EncStop()
        {
            OnEncStop?.Invoke();
        }
    }
}
