using System;
using System.IO;
using ConfigDBMC;
using Xunit;

// The configuration store and the library's switches are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XIFF.Tests
{
    /// <summary>
    /// Does what the host program does around the library: sets up the store, writes files and
    /// makes the images and masks that go into them.
    /// </summary>
    static class Host
    {
        public const int Channels = 6;
        public const ushort ChannelWidth = 32;
        public const uint Rows = 20;
        public const uint Width = Channels * ChannelWidth;

        static readonly string Folder = Path.Combine(Path.GetTempPath(), "xiff-tests");

        /// <summary>
        /// The files of the run before are removed when a run starts.
        /// </summary>
        static Host()
        {
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
            Directory.CreateDirectory(Folder);
        }

        public static string NewFile(string name)
        {
            return Path.Combine(Folder, Guid.NewGuid().ToString("N") + name);
        }

        /// <summary>
        /// A new file opened for writing, for methods that need a CRODFile but no file contents.
        /// </summary>
        public static CRODFile Scratch()
        {
            return new CRODFile(NewFile(".rif"), FileMode.Create, false);
        }

        /// <summary>
        /// Starts the store afresh, then sets what the host sets before it writes files.
        /// </summary>
        public static void Configure()
        {
            string fresh = NewFile(".xml");
            new AssayDBMC.AssayDB().Write(fresh);
            IConfigDB.AssayDB.Read(fresh);
            new InspireDBMC.InspireDB().Write(fresh);
            IConfigDB.InspireDB.Read(fresh);
            CImageStreamTIFF.IDEASVersion = "6.2.64.0";
            IConfigDB.InspireDB.Instrument.InstrumentVersion.Set(3);
            IConfigDB.InspireDB.Imaging.CameraVersion.Set(2);
            IConfigDB.InspireDB.Imaging.ChannelCount.Set(Channels);
            IConfigDB.InspireDB.Imaging.Width.Set(new int[] { ChannelWidth, ChannelWidth });
            IConfigDB.AssayDB.Imaging.Magnification.Set(40);
            IConfigDB.AssayDB.Imaging.ChannelInUseIndicators.Set(new bool[] { true, true, true, true, true, true, false, false, false, false, false, false });
        }

        /// <summary>
        /// Each pixel's value as a function of its column and row, 16-bit little-endian.
        /// </summary>
        public static byte[] Image(uint width, uint height, Func<int, int, int> pixel)
        {
            byte[] image = new byte[2 * width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int value = pixel(x, y);
                    image[2 * (y * width + x)] = (byte)value;
                    image[2 * (y * width + x) + 1] = (byte)(value >> 8);
                }
            }
            return image;
        }

        public static byte[] ObjectImage(int id)
        {
            return Image(Width, Rows, (x, y) => Math.Abs(x % ChannelWidth - 16) < 5 && Math.Abs(y - 10) < 5 ? 500 + 10 * id : 30 + x % 4);
        }

        public static byte[] Mask(uint width, uint height, Func<int, byte> value)
        {
            byte[] mask = new byte[width * height];
            for (int i = 0; i < mask.Length; i++)
            {
                mask[i] = value(i);
            }
            return mask;
        }

        /// <summary>
        /// A raw object file as the acquisition writes it: a header from the store, the objects,
        /// each followed by its mask, then the object count and sample volume patched in.
        /// </summary>
        public static string WriteRawFile(int objects)
        {
            string path = NewFile(".rif");
            CRODFile rif = new CRODFile(path, FileMode.Create, false);
            rif.UserID = "tester";
            rif.InstrumentID = "unit 7";
            rif.AcqTime = "2026-12-14 08:00";
            rif.FlowSpeed = 41.25;
            rif.ChannelWidth = ChannelWidth;
            rif.InspireDBInformation = CRODFile.GetInfoStringFromConfigDB(CRODFile.DbType.Inspire);
            rif.CollectionInformation = CRODFile.GetInfoStringFromConfigDB(CRODFile.DbType.Assay);
            rif.writeHeader(rif);
            for (int id = 0; id < objects; id++)
            {
                rif.ObjectID = id;
                rif.RawObjectID = 100 + id;
                rif.Width = Width;
                rif.Height = Rows;
                rif.CameraLine = 1000u + (uint)id;
                rif.ImageDataBytes = ObjectImage(id);
                rif.BackgroundMeans = new double[] { 30, 31, 32, 33, 34, 35 + id };
                rif.BackgroundStds = new double[] { 1, 1, 1, 1, 1, 2 };
                rif.SaturationCounts = new double[] { 0, 0, 0, 0, 0, 3 };
                rif.SaturationPercents = new double[] { 0, 0, 0, 0, 0, 0.5 };
                rif.RawCentroidX = 16.5;
                rif.RawCentroidY = 10.25;
                rif.WriteImageIFD(rif);
                byte[] mask = Mask(Width, Rows, i => (byte)(BitConverter.ToUInt16(rif.ImageDataBytes, 2 * i) > 100 ? 1 : 0));
                rif.AddIFD(CImageStreamTIFF.CreateMaskIFD(mask, (uint)mask.Length, Width, Rows, CImageStreamTIFF.TIFF_COMPRESSION_NONE), id);
            }
            rif.UpdateIIFDOnDisk(ChannelWidth, (uint)objects);
            rif.UpdateSampleVolumeIIFDOnDisk(8.5);
            rif.finalize();
            return path;
        }

        public static CRODFile ReadRawFile(string path)
        {
            CRODFile rod = new CRODFile(path, FileMode.Open, false);
            Assert.True(rod.ReadHeader());
            return rod;
        }
    }
}

namespace XIFF.Tests
{
    static class Lists
    {
        public static T[] Head<T>(this T[] array, int count)
        {
            T[] head = new T[count];
            System.Array.Copy(array, head, count);
            return head;
        }

        public static System.Collections.Generic.IEnumerable<CClassifierItem> Cast(this CClassifierBindableList list)
        {
            return System.Linq.Enumerable.Cast<CClassifierItem>(list);
        }
    }
}
