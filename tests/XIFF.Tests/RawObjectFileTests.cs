/*
 * Writes a two-object raw file through Host.WriteRawFile and reads it back with CRODFile. The test
 * checks the header fields, then each image directory in order through MoveFirst and
 * MoveToNextImageIFD. It also checks the object-number fallback on a mask directory and that a
 * read-only open refuses AddIFD.
 */
using System.IO;
using Xunit;

namespace XIFF.Tests
{
    public class RawObjectFileTests
    {
        [Fact]
        public void WrittenFileReadsBackHeaderObjectsAndPatchedCounts()
        {
            Host.Configure();
            string path = Host.WriteRawFile(2);

            CRODFile rod = Host.ReadRawFile(path);
            Assert.Equal("tester", rod.UserID);
            Assert.Equal("unit 7", rod.InstrumentID);
            Assert.Equal("2026-12-14 08:00", rod.AcqTime);
            Assert.Equal("6.2.64.0", rod.Version);
            Assert.Equal(41.25, rod.FlowSpeed);
            Assert.Equal(2u, rod.ObjectCount);
            Assert.Equal(8.5, rod.SampleVolume);
            Assert.Equal(Host.ChannelWidth, rod.ChannelWidth);
            Assert.Equal(Host.Channels, rod.ChannelCount);
            // ReadHeader is expected to return false on this reader.
            Assert.False(rod.ReadHeader());

            CImageStreamTIFF.ImageFileDirectory ifd = null;
            // MoveFirst restarts the walk. MoveToNextImageIFD fills ifd through ref and returns
            // false once both objects are read.
            rod.MoveFirst();
            for (int id = 0; id < 2; id++)
            {
                Assert.True(rod.MoveToNextImageIFD(ref ifd));
                rod.ReadImageIFD(ifd, CImageStreamTIFF.DECOMPRESS);
                Assert.Equal(id, rod.ObjectID);
                Assert.Equal(100 + id, rod.RawObjectID);
                Assert.Equal(1000u + (uint)id, rod.CameraLine);
                Assert.Equal(Host.Width, rod.Width);
                Assert.Equal(Host.ObjectImage(id), rod.ImageDataBytes);
                // Only the last channel's statistics change from object to object.
                Assert.Equal(new double[] { 30, 31, 32, 33, 34, 35 + id }, rod.BackgroundMeans);
                Assert.Equal(new double[] { 1, 1, 1, 1, 1, 2 }, rod.BackgroundStds);
                Assert.Equal(new double[] { 0, 0, 0, 0, 0, 3 }, rod.SaturationCounts);
                Assert.Equal(new double[] { 0, 0, 0, 0, 0, 0.5 }, rod.SaturationPercents);
                Assert.Equal(16.5, rod.RawCentroidX);
                Assert.Equal(10.25, rod.RawCentroidY);
            }
            Assert.False(rod.MoveToNextImageIFD(ref ifd));

            // The mask of object 1 carries an object number but no raw object number.
            rod.ReadRawObjectID(rod.GetIFD((long)rod.GetIFDList()[4]));
            Assert.Equal(1, rod.ObjectID);
            Assert.Equal(1, rod.RawObjectID);
            rod.finalize();

            // Appending to a file opened for reading fails instead of retrying for ever.
            CRODFile reader = new CRODFile(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // The stream is read-only, so the write surfaces as NotSupportedException.
            Assert.Throws<System.NotSupportedException>(() => reader.AddIFD(CImageStreamTIFF.CreateMaskIFD(new byte[8], 8, 4, 2, CImageStreamTIFF.TIFF_COMPRESSION_NONE)));
            reader.finalize();
        }
    }
}
