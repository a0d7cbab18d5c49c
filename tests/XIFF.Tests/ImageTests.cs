/*
 * Exercises writing and reading image and mask directories in image-stream TIFF files. Each test
 * builds pixel or mask bytes with Host helpers, adds directories through a CImageStreamTIFF writer
 * and finalizes it. It then reopens the path with CImageStreamTIFF or CRODFile and compares bytes,
 * stored compression tags, a rendered Bitmap and channel slices. The offsets returned by AddIFD
 * are kept and passed back to GetIFD and GetImageBytes after the reopen. A static output switch is
 * restored in a finally block so other tests see normal behaviour.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace XIFF.Tests
{
    public class ImageTests
    {
        /// <summary>
        /// Test image size. W is a multiple of 3 so GetChannelBytes can split it into three
        /// channels 8 columns wide.
        /// </summary>
        const uint W = 24, H = 10;

        /// <summary>
        /// Reads the compression a directory actually stored: the 16-bit value at byte 8 of the raw
        /// entry returned for the compression tag. This lets the tests see when the writer chose a
        /// different coding than the one requested.
        /// </summary>
        static ushort Compression(CImageStreamTIFF tiff, long offset)
        {
            return BitConverter.ToUInt16(tiff.GetIFD(offset).GetDirEntry(CImageStreamTIFF.TIFF_COMPRESSION), 8);
        }

        [Fact]
        public void MasksReadBackCompressedAndUncompressed()
        {
            // Long runs compress; a mask that changes at every byte does not and is stored raw.
            byte[] runs = Host.Mask(W, H, i => (byte)(i < 100 ? 0 : i < 200 ? 1 : 2));
            // Cycles 0, 1, 2, so no two neighbouring bytes match.
            byte[] noisy = Host.Mask(W, H, i => (byte)(i % 3));
            // A blank mask codes to a couple of bytes, too few to be kept outside the directory entry.
            byte[] blank = new byte[12 * 12];
            string path = Host.NewFile(".msk");
            CImageStreamTIFF writer = new CImageStreamTIFF(path, FileMode.Create, false);
            // All three masks ask for no compression. The assertions below expect the writer to
            // switch the run mask to RLE anyway and keep the noisy one raw.
            long runsAt = writer.AddIFD(CImageStreamTIFF.CreateMaskIFD(runs, (uint)runs.Length, W, H, CImageStreamTIFF.TIFF_COMPRESSION_NONE));
            long noisyAt = writer.AddIFD(CImageStreamTIFF.CreateMaskIFD(noisy, (uint)noisy.Length, W, H, CImageStreamTIFF.TIFF_COMPRESSION_NONE));
            long blankAt = writer.AddIFD(CImageStreamTIFF.CreateMaskIFD(blank, (uint)blank.Length, 12, 12, CImageStreamTIFF.TIFF_COMPRESSION_NONE));
            writer.finalize();

            // Reopened as CRODFile because ReadMaskIFD and MaskDataBytes belong to it.
            CRODFile rod = new CRODFile(path, FileMode.Open, false);
            Assert.Equal(CImageStreamTIFF.COMPRESSION_TYPE_RLE, Compression(rod, runsAt));
            Assert.Equal(CImageStreamTIFF.TIFF_COMPRESSION_NONE, Compression(rod, noisyAt));
            // ReadMaskIFD leaves the decoded mask in MaskDataBytes, which the next call
            // overwrites, so each check must follow its own read.
            rod.ReadMaskIFD(rod.GetIFD(runsAt), 1);
            Assert.Equal(runs, rod.MaskDataBytes);
            rod.ReadMaskIFD(rod.GetIFD(noisyAt), 1);
            Assert.Equal(noisy, rod.MaskDataBytes);

            Assert.Equal(runs, rod.GetImageBytes(runsAt, false));
            // With the flag true, mask value 2 is expected back as 0, while 0 and 1 are kept. Byte
            // 5 (5 % 3 = 2) reads as 0; byte 4 reads as 1.
            Assert.Equal(Host.Mask(W, H, i => (byte)(i % 3 == 2 ? 0 : i % 3)), rod.GetImageBytes(noisyAt, true));
            Assert.Equal(blank, rod.GetImageBytes(blankAt, false));
            rod.finalize();
        }

        [Fact]
        public void ImagesReadBackAsBytesBitmapAndChannels()
        {
            // Values rise by 1 per column and 4 per row, a gradient the writer is expected to
            // compress (XGS, asserted below).
            byte[] smooth = Host.Image(W, H, (x, y) => 400 + x + 4 * y);
            // Scattered values that the test expects to be stored uncompressed.
            byte[] noisy = Host.Image(W, H, (x, y) => (x * 7919 + y * 104729) % 4096 * 16);
            byte[] flat = Host.Image(12, 12, (x, y) => 50);
            string path = Host.NewFile(".img");
            CImageStreamTIFF writer = new CImageStreamTIFF(path, FileMode.Create, false);
            long smoothAt = writer.AddIFD(CImageStreamTIFF.CreateCifImageIFD(smooth, W, H, 1, 40, 0, 0, 1, new double[3], new double[3], new double[3], new double[3], 5, 5));
            long noisyAt = writer.AddIFD(CImageStreamTIFF.CreateCifImageIFD(noisy, W, H, 2, 40, 0, 0, 2, new double[3], new double[3], new double[3], new double[3], 5, 5));
            // The same smooth pixels, forced to UNCOMPRESSED, so the stored tag must read NONE
            // even though they compress well.
            long rawAt = writer.AddIFD(new CImageStreamTIFF.Grayscale16IFD(smooth, W, H, 3, 40, 0, 0, 3, CImageStreamTIFF.UNCOMPRESSED));
            // No compression argument here; only the read-back bytes are checked, not the coding
            // chosen.
            long flatAt = writer.AddIFD(new CImageStreamTIFF.Grayscale16IFD(flat, 12, 12, 4, 40, 0, 0, 4));
            writer.finalize();

            CImageStreamTIFF tiff = new CImageStreamTIFF(path, FileMode.Open, false);
            // Four AddIFD calls, so exactly four directories are expected after finalize.
            Assert.Equal(4, tiff.GetIFDList().Count);
            Assert.Equal(CImageStreamTIFF.COMPRESSION_TYPE_XGS, Compression(tiff, smoothAt));
            Assert.Equal(CImageStreamTIFF.TIFF_COMPRESSION_NONE, Compression(tiff, noisyAt));
            Assert.Equal(CImageStreamTIFF.TIFF_COMPRESSION_NONE, Compression(tiff, rawAt));
            Assert.Equal(smooth, tiff.GetImageBytes(smoothAt, false));
            Assert.Equal(noisy, tiff.GetImageBytes(noisyAt, false));
            Assert.Equal(smooth, tiff.GetImageBytes(rawAt, false));
            Assert.Equal(flat, tiff.GetImageBytes(flatAt, false));

            // 16-bit pixels are shown as 10-bit data: grey level = value * 64 / 256.
            using (Bitmap bitmap = tiff.GetImage((uint)smoothAt))
            {
                Assert.Equal((int)W, bitmap.Width);
                // Pixel (3, 2) holds 400 + 3 + 4 * 2 = 411, and 411 * 64 / 256 = 102 with integer
                // division.
                Color pixel = bitmap.GetPixel(3, 2);
                Assert.Equal((400 + 3 + 8) / 4, pixel.R);
                // Grey is drawn with equal red, green and blue and full opacity.
                Assert.Equal(pixel.R, pixel.G);
                Assert.Equal(pixel.R, pixel.B);
                Assert.Equal(255, pixel.A);
            }

            byte[] channel;
            // Takes channel 2 of 3 across the width. Each channel is 24 / 3 = 8 columns, so
            // channel 2 starts at column 16 and its pixel (0, 0) is 400 + 16 = 416.
            CImageStreamTIFF.GetChannelBytes(smooth, (int)W, (int)H, 2, 3, out channel);
            Assert.Equal(Host.Image(W / 3, H, (x, y) => 400 + 16 + x + 4 * y), channel);
            tiff.finalize();
        }

        [Fact]
        public void HeaderOnlyOpenFindsTheInformationDirectory()
        {
            // Configure comes before writing a raw file. The header-only open (last argument true)
            // is expected to list just the information directory.
            Host.Configure();
            string path = Host.WriteRawFile(1);
            CImageStreamTIFF header = new CImageStreamTIFF(path, FileMode.Open, true);
            long offset = (long)Assert.Single(header.GetIFDList());
            byte[] type = header.GetIFD(offset).GetDirEntry(CImageStreamTIFF.TIFF_IMAGESTREAM_IFDTYPE);
            Assert.Equal(CImageStreamTIFF.INFORMATION_IFD, BitConverter.ToUInt16(type, 8));
            header.finalize();
        }

        [Fact]
        public void DamagedStripLengthGivesNoImage()
        {
            byte[] image = Host.Image(W, H, (x, y) => 400 + x);
            CImageStreamTIFF.ImageFileDirectory ifd = new CImageStreamTIFF.Grayscale16IFD(image, W, H, 1, 40, 0, 0, 1, CImageStreamTIFF.UNCOMPRESSED);
            // Replaces the true strip byte count with 1000000, far beyond the data written, to
            // damage the directory.
            ifd.GetDirEntryList().Remove(CImageStreamTIFF.TIFF_STRIP_BYTES);
            ifd.AddUnsignedLongEntry(CImageStreamTIFF.TIFF_STRIP_BYTES, CImageStreamTIFF.TIFF_LONG, 1000000);
            string path = Host.NewFile(".img");
            // CTIFFile writes the single directory and is finalized at once, so the file is
            // complete before it is read.
            new CTIFFile(path, FileMode.Create, ifd, false).finalize();

            CRODFile rod = new CRODFile(path, FileMode.Open, false);
            rod.ReadImageIFD(rod.GetIFD((long)rod.GetIFDList()[0]), CImageStreamTIFF.DECOMPRESS);
            // Reading does not throw; it yields a zero-filled buffer of the full image size.
            Assert.Equal(new byte[image.Length], rod.ImageDataBytes);
            rod.finalize();
        }

        [Fact]
        public void CTIFFileCreatesFileWithOneDirectory()
        {
            // Mask bytes flip between 0 and 1 every 40 bytes.
            byte[] mask = Host.Mask(W, H, i => (byte)(i / 40 % 2));
            string path = Host.NewFile(".tif");
            new CTIFFile(path, FileMode.Create, CImageStreamTIFF.CreateMaskIFD(mask, (uint)mask.Length, W, H, CImageStreamTIFF.TIFF_COMPRESSION_NONE), false).finalize();
            string empty = Host.NewFile(".tif");
            // A null directory still produces a file, one that lists no directories.
            new CTIFFile(empty, FileMode.Create, null, false).finalize();

            CImageStreamTIFF tiff = new CImageStreamTIFF(path, FileMode.Open, false);
            Assert.Equal(mask, tiff.GetImageBytes((long)Assert.Single(tiff.GetIFDList()), false));
            tiff.finalize();
            CImageStreamTIFF nothing = new CImageStreamTIFF(empty, FileMode.Open, false);
            Assert.Empty(nothing.GetIFDList());
            nothing.finalize();
        }

        [Fact]
        public void ConstantOutputFixesTheDateTimeOfImagesAndMasks()
        {
            try
            {
                // A static switch shared by all tests. It is reset in finally so later tests, and
                // the check below, see the real clock.
                Test.ConstantOutput = true;
                CImageStreamTIFF.ImageFileDirectory image = new CImageStreamTIFF.Grayscale16IFD(new byte[2 * W * H], W, H, 1, 40, 0, 0, 1);
                CImageStreamTIFF.ImageFileDirectory mask = CImageStreamTIFF.CreateMaskIFD(Host.Mask(W, H, i => (byte)(i % 2)), W * H, W, H, CImageStreamTIFF.TIFF_COMPRESSION_NONE);
                // While the switch is on, image and mask directories both carry the constant as
                // their date-time entry.
                Assert.Equal(Test.ConstantTime, CRODFile.ConvertByteArrayToString(image.GetEntryData(CImageStreamTIFF.TIFF_DATE_TIME)));
                Assert.Equal(Test.ConstantTime, CRODFile.ConvertByteArrayToString(mask.GetEntryData(CImageStreamTIFF.TIFF_DATE_TIME)));
            }
            finally
            {
                Test.ConstantOutput = false;
            }
            // Built after the switch is off, so its date-time must differ from the constant.
            CImageStreamTIFF.ImageFileDirectory now = new CImageStreamTIFF.Grayscale16IFD(new byte[2 * W * H], W, H, 1, 40, 0, 0, 1);
            Assert.NotEqual(Test.ConstantTime, CRODFile.ConvertByteArrayToString(now.GetEntryData(CImageStreamTIFF.TIFF_DATE_TIME)));
        }
    }
}
