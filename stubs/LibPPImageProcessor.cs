// Stand-in for LibPPImageProcessor, the licensed photo enhancement SDK (a COM component that no
// registry serves). The image loads and saves through System.Drawing in the format it was loaded
// in, and the natural enhancer leaves the pixels as they are. It has no class factory: the program
// creates the processor through ole32's CoGetClassObject and IClassFactory2, which fails where the
// licensed component is not registered. That licence check stays.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace LibPPImageProcessor
{
    public enum EVPLImageFileFormat
    {
        Unknown,
        Bmp,
        Jpeg,
        Png,
        Gif,
        Tiff
    }

    [Guid("008C8C4B-DF0B-46DE-AFA2-D20A2534605E")]
    public interface IPPImage
    {
        void LoadFromFile(string path, out EVPLImageFileFormat format);
        void SaveToFile(string path, EVPLImageFileFormat format, uint quality);
    }

    [Guid("8926C17B-A411-476A-847B-1DA021BD2F8F")]
    public interface IPPImageNaturalEnhancer
    {
        void SetParams(uint strength, uint flags, uint param3, uint param4, uint param5, uint param6);
        void Process(IPPImage image);
    }

    [Guid("F14C6E1B-6B4A-4FEF-B6C9-F2E1D34428E4")]
    public interface IPPImageProcessor
    {
        /// <summary>Gives the filter whose interface id is filterId as an IUnknown pointer.</summary>
        void CreateFilter(Guid filterId, out IntPtr filter);
        void CreateImage(out IPPImage image);
    }

    [Guid("B864DA3B-0E85-445A-8688-C338D511E628")]
    public interface CPPImageProcessor : IPPImageProcessor
    {
    }

    [Guid("DF537A45-ECEF-4279-B03E-698391BA58A3")]
    public class CPPImageProcessorClass : CPPImageProcessor
    {
        public void CreateFilter(Guid filterId, out IntPtr filter)
        {
            if (filterId != typeof(IPPImageNaturalEnhancer).GUID)
                throw new COMException("No such filter.", unchecked((int)0x80004002));
            filter = Marshal.GetIUnknownForObject(new CPPImageNaturalEnhancerClass());
        }

        public void CreateImage(out IPPImage image)
        {
            image = new CPPImageClass();
        }
    }

    public class CPPImageNaturalEnhancerClass : IPPImageNaturalEnhancer
    {
        public void SetParams(uint strength, uint flags, uint param3, uint param4, uint param5, uint param6)
        {
        }

        /// <summary>Leaves the pixels as they are.</summary>
        public void Process(IPPImage image)
        {
        }
    }

    public class CPPImageClass : IPPImage
    {
        // The System.Drawing format of each EVPLImageFileFormat, in the enum's order.
        private static readonly ImageFormat[] formats = { null, ImageFormat.Bmp, ImageFormat.Jpeg, ImageFormat.Png, ImageFormat.Gif, ImageFormat.Tiff };

        private Image image;

        public void LoadFromFile(string path, out EVPLImageFileFormat format)
        {
            // Loaded from memory, so the file stays free to be saved over.
            Image loaded = Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
            if (image != null)
                image.Dispose();
            image = loaded;

            format = EVPLImageFileFormat.Unknown;
            for (int i = 1; i < formats.Length; i++)
                if (formats[i].Guid == image.RawFormat.Guid)
                    format = (EVPLImageFileFormat)i;
        }

        /// <summary>Saves in the given format (Unknown: the loaded one); quality applies to JPEG.</summary>
        public void SaveToFile(string path, EVPLImageFileFormat format, uint quality)
        {
            if (format == EVPLImageFileFormat.Jpeg)
            {
                ImageCodecInfo codec = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
                EncoderParameters parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                image.Save(path, codec, parameters);
            }
            else
            {
                image.Save(path, formats[(int)format] ?? image.RawFormat);
            }
        }
    }
}
