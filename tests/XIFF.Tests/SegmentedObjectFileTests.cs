/*
 * Covers the segmented file class CSODFile. WriteFromRaw builds one from a read raw file: a header
 * with a crosstalk matrix, one object's image and statistics, then a patch of the on-disk object
 * count before finalize. Open reopens it and requires ReadHeader to succeed. The tests check the
 * header and object round trip, loading only the matrix, a compensated raw file and a merged
 * header made from a segmented file, PrintHeader output captured from Console, and the static
 * Segment thresholding.
 */
using System;
using System.IO;
using Xunit;

namespace XIFF.Tests
{
    public class SegmentedObjectFileTests
    {
        /// <summary>
        /// Builds a Channels × Channels matrix with 1 on the diagonal (every Channels + 1 entries)
        /// and 0.01 × index elsewhere. For six channels, entry 1 is 0.01 and entry 35 is 1.
        /// </summary>
        static double[] Matrix()
        {
            double[] matrix = new double[Host.Channels * Host.Channels];
            for (int i = 0; i < matrix.Length; i++)
            {
                matrix[i] = i % (Host.Channels + 1) == 0 ? 1 : 0.01 * i;
            }
            return matrix;
        }

        /// <summary>
        /// A segmented file made from a raw one, the way the analysis makes it: header with the
        /// crosstalk matrix, then one object with its statistics.
        /// </summary>
        static string WriteFromRaw(CRODFile rod, string matrixName)
        {
            string path = Host.NewFile(".cif");
            CSODFile cif = new CSODFile(path, FileMode.Create, false);
            // The raw file supplies header fields, such as the object count later read as
            // RifObjectCount.
            cif.WriteHeader(matrixName, Matrix(), rod);
            cif.ImageDataBytes = Host.ObjectImage(3);
            cif.Width = Host.Width;
            cif.Height = Host.Rows;
            cif.ObjectID = 3;
            cif.RawObjectID = 103;
            cif.BackgroundMeans = new double[] { 5, 6, 7, 8, 9, 10 };
            cif.BackgroundStds = new double[] { 1, 2, 1, 2, 1, 2 };
            cif.SaturationCounts = new double[] { 0, 1, 0, 0, 0, 0 };
            cif.SaturationPercents = new double[] { 0, 0.25, 0, 0, 0, 0 };
            cif.RawCentroidX = 12.5;
            cif.RawCentroidY = 7.75;
            // The file passes itself, so the properties just set are what the object directory
            // stores.
            cif.WriteImageIFD(cif);
            // Patches the written header to one object; ObjectCount reads 1 afterwards.
            cif.UpdateIIFDOnDisk(Host.ChannelWidth, 1);
            cif.finalize();
            return path;
        }

        static CSODFile Open(string path)
        {
            CSODFile sod = new CSODFile(path, FileMode.Open, false);
            Assert.True(sod.ReadHeader());
            return sod;
        }

        [Theory]
        [InlineData("abc")]
        [InlineData("none")]
        [InlineData("crosstalk 2026-12")]
        public void HeaderFromRawFileKeepsMatrixAndObjectStatistics(string matrixName)
        {
            Host.Configure();
            CRODFile rod = Host.ReadRawFile(Host.WriteRawFile(2));
            CSODFile sod = Open(WriteFromRaw(rod, matrixName));
            // The raw reader is finalized only after the segmented file has been written from it.
            rod.finalize();

            Assert.Equal(matrixName, sod.CrossTalkMatrixName);
            Assert.Equal(Matrix(), sod.CrossTalkMatrix);
            // The raw object count 2 is kept apart from the segmented count 1.
            Assert.Equal(2u, sod.RifObjectCount);
            Assert.Equal(1u, sod.ObjectCount);
            Assert.Equal("6.2.64.0", sod.InspireVersion);
            Assert.Equal(0, sod.MergedCIFFlag);

            CSODFile matrixOnly = new CSODFile(Host.NewFile(".cif"), FileMode.Create, false);
            // A freshly created file loads name and matrix from another file's first directory
            // without reading that file's header.
            matrixOnly.GetCrossTalkMatrix(sod.GetIFD((long)sod.GetIFDList()[0]));
            Assert.Equal(matrixName, matrixOnly.CrossTalkMatrixName);
            Assert.Equal(Matrix(), matrixOnly.CrossTalkMatrix);

            CImageStreamTIFF.ImageFileDirectory ifd = null;
            sod.MoveFirst();
            Assert.True(sod.MoveToNextImageIFD(ref ifd));
            sod.ReadImageIFD(ifd, CImageStreamTIFF.DECOMPRESS);
            Assert.Equal(Host.ObjectImage(3), sod.ImageDataBytes);
            Assert.Equal(103, sod.RawObjectID);
            Assert.Equal(new double[] { 5, 6, 7, 8, 9, 10 }, sod.BackgroundMeans);
            Assert.Equal(new double[] { 1, 2, 1, 2, 1, 2 }, sod.BackgroundStds);
            Assert.Equal(new double[] { 0, 1, 0, 0, 0, 0 }, sod.SaturationCounts);
            Assert.Equal(new double[] { 0, 0.25, 0, 0, 0, 0 }, sod.SaturationPercents);
            Assert.Equal(12.5, sod.RawCentroidX);
            Assert.Equal(7.75, sod.RawCentroidY);
            sod.finalize();
        }

        [Fact]
        public void CompensatedImageAndMergedHeaderFromSegmentedFile()
        {
            Host.Configure();
            CRODFile rod = Host.ReadRawFile(Host.WriteRawFile(1));
            CSODFile sod = Open(WriteFromRaw(rod, "merge me"));
            CImageStreamTIFF.ImageFileDirectory ifd = null;
            sod.MoveFirst();
            sod.MoveToNextImageIFD(ref ifd);
            sod.ReadImageIFD(ifd, CImageStreamTIFF.DECOMPRESS);

            string compensatedPath = Host.NewFile(".rif");
            CRODFile compensated = new CRODFile(compensatedPath, FileMode.Create, false);
            // Header from the raw file, then the segmented file's current object written under
            // number 42.
            compensated.writeHeader(rod);
            compensated.WriteCompensatedImageIFD(sod, 42);
            compensated.finalize();
            rod.finalize();
            CRODFile check = new CRODFile(compensatedPath, FileMode.Open, false);
            // No ReadHeader is called on this reader, so the channel count is set by hand before
            // reading the directory.
            check.ChannelCount = Host.Channels;
            check.MoveFirst();
            Assert.True(check.MoveToNextImageIFD(ref ifd));
            check.ReadImageIFD(ifd, CImageStreamTIFF.DECOMPRESS);
            Assert.Equal(42, check.ObjectID);
            // Both object numbers take the value passed in.
            Assert.Equal(42, check.RawObjectID);
            Assert.Equal(sod.ImageDataBytes, check.ImageDataBytes);
            Assert.Equal(sod.BackgroundMeans, check.BackgroundMeans);
            check.finalize();

            foreach (bool merge in new[] { true, false })
            {
                string mergedPath = Host.NewFile(".cif");
                CSODFile merged = new CSODFile(mergedPath, FileMode.Create, false);
                // The merge flag becomes MergedCIFFlag 1 or 0; the matrix name and user come from
                // sod either way.
                merged.WriteHeader(sod, merge);
                merged.finalize();
                CSODFile back = Open(mergedPath);
                Assert.Equal(merge ? 1 : 0, back.MergedCIFFlag);
                Assert.Equal("merge me", back.CrossTalkMatrixName);
                Assert.Equal(sod.UserID, back.UserID);
                back.finalize();
            }
            sod.finalize();
        }

        [Fact]
        public void PrintHeaderShowsFieldsOfBothFileClasses()
        {
            Host.Configure();
            CRODFile rod = Host.ReadRawFile(Host.WriteRawFile(1));
            CSODFile sod = Open(WriteFromRaw(rod, "print"));
            // Console output is redirected to capture PrintHeader and restored in finally, so a
            // failure does not leave it redirected.
            TextWriter console = Console.Out;
            StringWriter raw = new StringWriter(), segmented = new StringWriter();
            try
            {
                Console.SetOut(raw);
                rod.PrintHeader();
                Console.SetOut(segmented);
                sod.PrintHeader();
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("User ID\t\t\ttester", raw.ToString());
            Assert.Contains("Chan Width\t\t32", raw.ToString());
            Assert.Contains("CollectionInformation\t\t<?xml", raw.ToString());
            Assert.Contains("ObjectCount\t\t1", segmented.ToString());
            Assert.Contains("MergedCIFFlag\t\t0", segmented.ToString());
            // The segmented print ends with the last matrix row: for six channels, entries 30 to
            // 34 are 0.3 to 0.34 and entry 35 is the diagonal 1.
            Assert.EndsWith("0.3 0.31 0.32 0.33 0.34 1 " + Environment.NewLine, segmented.ToString());
            rod.finalize();
            sod.finalize();
        }

        [Fact]
        public void SegmentMarksPixelsAboveThresholdInsideTheMask()
        {
            // Three channels of four columns each, six rows.
            const uint width = 3 * 4, height = 6;
            // Diagonal pixels are 300, the last column is 200 and the rest are 10.
            byte[] image = Host.Image(width, height, (x, y) => x == y ? 300 : x == 11 ? 200 : 10);
            byte[] segments;
            // Threshold 150 with no mask marks both the diagonal and column 11.
            CSODFile.Segment(image, 3, width, height, out segments, 150, 4095, null, 0);
            Assert.Equal(Host.Mask(width, height, i => (byte)(i % 12 == i / 12 || i % 12 == 11 ? 1 : 0)), segments);

            byte[] mask = Host.Mask(width, height, i => (byte)(i % 12 < 4 ? 1 : 0));
            // Threshold 250 drops column 11, and the mask limits marking to columns 0 to 3,
            // leaving (0, 0) to (3, 3).
            CSODFile.Segment(image, 3, width, height, out segments, 250, 4095, mask, 0);
            Assert.Equal(Host.Mask(width, height, i => (byte)(i % 12 == i / 12 && i % 12 < 4 ? 1 : 0)), segments);

            // A uniformly bright image, all above threshold, is expected to give an all-zero
            // result.
            CSODFile.Segment(Host.Image(width, 4, (x, y) => 300), 3, width, 4, out segments, 150, 4095, null, 0);
            Assert.Equal(new byte[width * 4], segments);
        }
    }
}
