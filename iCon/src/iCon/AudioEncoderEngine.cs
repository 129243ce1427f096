using System;
using System.Windows.Threading;
using HDX4MediaConverter2;

namespace iCon
{
    public partial class AudioEncoder
    {
        /// <summary>
        /// Creates the licensed engine through its class factory with the runtime key that the
        /// factory itself hands out. Where the component is not registered or refuses the licence,
        /// this throws and no AudioEncoder is made.
        /// </summary>
        private void InitializeAudioEncoder()
        {
            IClassFactory2 CF2 = CoGetClassObject(typeof(CHDX4MediaConverterImplClass).GUID, CLSCTX.CLSCTX_INPROC_SERVER, IntPtr.Zero, typeof(IClassFactory2).GUID) as IClassFactory2;
            string sRequest = CF2.RequestLicKey(0);
            oAudioEncoder = (CHDX4MediaConverterImpl)CF2.CreateInstanceLic(null, null, typeof(CHDX4MediaConverterImpl).GUID, sRequest);

            oAudioEncoder.OnEncStart += new EncStartEventHandler(OnAudioEncoderStart);
            oAudioEncoder.OnEncError += new EncErrorEventHandler(OnAudioEncoderError);
            oAudioEncoder.OnEncProgress += new EncProgressEventHandler(OnAudioEncoderProgress);
            oAudioEncoder.OnEncStop += new EncStopEventHandler(OnAudioEncoderStop);
        }

        /// <summary>
        /// Progress in percent of the job of sCurrentInputFile. The engine may raise its events on
        /// another thread, so they are re-posted to the tab's dispatcher, as PicConverter does for
        /// the photo tab.
        /// </summary>
        public void OnAudioEncoderProgress(int percent)
        {
            if (!convertTab.CheckAccess())
            {
                convertTab.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EncProgressEventHandler(OnAudioEncoderProgress), percent);
                return;
            }
            convertTab.OnConvertProgress(percent);
        }

        /// <summary>
        /// A job has ended (or the run was stopped): the next job of the run becomes the current
        /// one. The tab sets both fields back before its run.
        /// </summary>
        public void OnAudioEncoderStop()
        {
            if (!convertTab.CheckAccess())
            {
                convertTab.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EncStopEventHandler(OnAudioEncoderStop));
                return;
            }
            iCurrentConvertIndex++;
            sCurrentInputFile = convertTab.GetConvertInputFile(iCurrentConvertIndex);
            convertTab.OnConvertStop();
        }
    }
}
