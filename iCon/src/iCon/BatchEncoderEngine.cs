using System;
using System.Windows.Threading;

using HDX4MediaConverter2;

namespace iCon
{
    public partial class BatchEncoder
    {
        /// <summary>
        /// Creates the licensed engine through its class factory: the factory's own runtime key is
        /// requested and handed back. Where the component is not registered (or refuses the
        /// licence) this throws, and the exception goes to whoever creates the BatchEncoder.
        /// </summary>
        private void InitializeBatchEncoder()
        {
            IClassFactory2 CF2 = CoGetClassObject(typeof(CHDX4MediaConverterImplClass).GUID, CLSCTX.CLSCTX_INPROC_SERVER, IntPtr.Zero, typeof(IClassFactory2).GUID) as IClassFactory2;
            string sRequest = CF2.RequestLicKey(0);
            oBatchEncoder = (CHDX4MediaConverterImpl)CF2.CreateInstanceLic(null, null, typeof(CHDX4MediaConverterImpl).GUID, sRequest);

            oBatchEncoder.OnEncStart += new EncStartEventHandler(OnBatchEncoderStart);
            oBatchEncoder.OnEncError += new EncErrorEventHandler(OnBatchEncoderError);
            oBatchEncoder.OnEncProgress += new EncProgressEventHandler(OnBatchEncoderProgress);
            oBatchEncoder.OnEncStop += new EncStopEventHandler(OnBatchEncoderStop);
        }

        /// <summary>
        /// The engine may raise its events on its own thread, so each call is re-posted to the
        /// tab's dispatcher, as PicConverter does for the photo tab.
        /// </summary>
        public void OnBatchEncoderProgress(int percent)
        {
            if (!convertTab.CheckAccess())
            {
                convertTab.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EncProgressEventHandler(OnBatchEncoderProgress), percent);
                return;
            }
            convertTab.OnConvertProgress(percent);
        }

        public void OnBatchEncoderStop()
        {
            if (!convertTab.CheckAccess())
            {
                convertTab.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EncStopEventHandler(OnBatchEncoderStop));
                return;
            }
            convertTab.OnConvertStop();
        }
    }
}
