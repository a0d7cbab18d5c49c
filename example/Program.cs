/*
 * Runs the XIFF file classes end to end on generated data. It sets configuration values, writes a
 * raw object file holding two generated images with masks, reopens it and walks its image
 * directories, and saves the first image as a PNG. It then copies the last object read into a
 * segmented object file, reopens that file and runs Segment on its image. The raw file stays open
 * until the segmented header has been built from it. Main returns 2 on a bad argument count and 0
 * after the last step.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ConfigDBMC;
using XIFF;

/// <summary>
/// Plays the acquisition and analysis host: writes a raw object file, reads it back, saves one
/// object as PNG, then writes and reads a segmented object file and segments one object.
/// </summary>
class Program
{
    /// <summary>
    /// Six channels of 32 columns each sit side by side, so every image is 192 by 24 pixels, and at
    /// two bytes a pixel that is 9216 bytes.
    /// </summary>
    const int Channels = 6;
    const int ChannelWidth = 32;
    const int Rows = 24;

    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.WriteLine("usage: Example.exe OUTPUT_FOLDER");
            return 2;
        }
        // CreateDirectory also returns a folder that already exists, and FullName gives the
        // absolute path that the output paths are built on.
        string folder = Directory.CreateDirectory(args[0]).FullName;

        // What the host program sets up before it writes files.
        CImageStreamTIFF.IDEASVersion = "6.2.64.0";
        IConfigDB.InspireDB.Instrument.InstrumentVersion.Set(3);
        IConfigDB.InspireDB.Imaging.CameraVersion.Set(2);
        IConfigDB.InspireDB.Imaging.Width.Set(new int[] { ChannelWidth, ChannelWidth });
        IConfigDB.AssayDB.Imaging.Magnification.Set(40);
        IConfigDB.AssayDB.Fluidics.CoreVelocity.Set(40.5);
        IConfigDB.AssayDB.Display.Channel1Name.Set("Brightfield");

        // 1. A raw object file: header, two objects with masks, then the counts patched in.
        string rifPath = Path.Combine(folder, "objects.rif");
        CRODFile rif = new CRODFile(rifPath, FileMode.Create, false);
        rif.UserID = "example";
        rif.ChannelWidth = ChannelWidth;
        rif.FlowSpeed = 40.5;
        rif.InspireDBInformation = CRODFile.GetInfoStringFromConfigDB(CRODFile.DbType.Inspire);
        rif.CollectionInformation = CRODFile.GetInfoStringFromConfigDB(CRODFile.DbType.Assay);
        rif.writeHeader(rif);
        for (int id = 0; id < 2; id++)
        {
            rif.ObjectID = id;
            rif.RawObjectID = 100 + id;
            // The width covers all six channel strips, matching the layout MakeImage produces.
            rif.Width = Channels * ChannelWidth;
            rif.Height = Rows;
            rif.ImageDataBytes = MakeImage(id);
            rif.BackgroundMeans = new double[] { 10, 11, 12, 13, 14, 15 };
            rif.BackgroundStds = new double[Channels];
            rif.SaturationCounts = new double[Channels];
            rif.SaturationPercents = new double[Channels];
            rif.WriteImageIFD(rif);
            // The mask is built from the bytes just assigned, so each mask matches its own object,
            // with one byte per pixel.
            byte[] mask = MakeMask(rif.ImageDataBytes);
            rif.AddIFD(CImageStreamTIFF.CreateMaskIFD(mask, (uint)mask.Length, rif.Width, rif.Height, CImageStreamTIFF.TIFF_COMPRESSION_NONE));
        }
        // The object count passed here must match the two objects written by the loop above.
        rif.UpdateIIFDOnDisk(ChannelWidth, 2);
        rif.UpdateSampleVolumeIIFDOnDisk(12.5);
        rif.finalize();
        Console.WriteLine("wrote {0}", rifPath);

        // 2. Read it back.
        CRODFile rod = new CRODFile(rifPath, FileMode.Open, false);
        rod.ReadHeader();
        Console.WriteLine("user {0}, version {1}, objects {2}, channel width {3}, sample volume {4}, channels {5}",
            rod.UserID, rod.Version, rod.ObjectCount, rod.ChannelWidth, rod.SampleVolume, rod.ChannelCount);
        CImageStreamTIFF.ImageFileDirectory ifd = null;
        // -1 marks that no image has been read yet; only the first directory's offset is kept.
        long firstImage = -1;
        rod.MoveFirst();
        // ifd is passed by ref and refilled on each call; the loop ends when the call returns
        // false.
        while (rod.MoveToNextImageIFD(ref ifd))
        {
            rod.ReadImageIFD(ifd, CImageStreamTIFF.DECOMPRESS);
            if (firstImage < 0)
            {
                firstImage = ifd.Offset;
            }
            // Bytes 0, 2 and 4 hold the first three pixels. For object 0, pixel (0,0) has dx=-16
            // and dy=-12, so it falls outside the disc and prints 20 21 22, given the
            // low-byte-first order MakeImage writes.
            Console.WriteLine("object {0} (raw {1}): {2} x {3}, first pixels {4} {5} {6}, background means {7}",
                rod.ObjectID, rod.RawObjectID, rod.Width, rod.Height,
                BitConverter.ToUInt16(rod.ImageDataBytes, 0), BitConverter.ToUInt16(rod.ImageDataBytes, 2),
                BitConverter.ToUInt16(rod.ImageDataBytes, 4), string.Join(" ", rod.BackgroundMeans));
        }

        // 3. One object as a picture.
        string pngPath = Path.Combine(folder, "object0.png");
        using (Bitmap picture = rod.GetImage((uint)firstImage))
        {
            picture.Save(pngPath, ImageFormat.Png);
        }
        Console.WriteLine("saved {0}", pngPath);

        // 4. A segmented object file made from the raw one, with a crosstalk matrix.
        string cifPath = Path.Combine(folder, "objects.cif");
        double[] matrix = new double[Channels * Channels];
        for (int i = 0; i < matrix.Length; i++)
        {
            // In a 6x6 row-major matrix the diagonal index r*6+r is a multiple of 7, so indices 0,
            // 7, …, 35 get 1.0 and all other entries get 0.05.
            matrix[i] = i % (Channels + 1) == 0 ? 1.0 : 0.05;
        }
        CSODFile cif = new CSODFile(cifPath, FileMode.Create, false);
        // The header is built from the raw file, which is why rod.finalize is called only after
        // cif is finished.
        cif.WriteHeader("example matrix", matrix, rod);
        // After the read loop, rod still holds the last object read (ObjectID 1), so that object
        // is the one copied.
        cif.ImageDataBytes = rod.ImageDataBytes;
        cif.Width = rod.Width;
        cif.Height = rod.Height;
        cif.ObjectID = rod.ObjectID;
        cif.RawObjectID = rod.RawObjectID;
        cif.BackgroundMeans = rod.BackgroundMeans;
        cif.BackgroundStds = rod.BackgroundStds;
        cif.SaturationCounts = rod.SaturationCounts;
        cif.SaturationPercents = rod.SaturationPercents;
        cif.WriteImageIFD(cif);
        // One object is written here, matching the single WriteImageIFD call.
        cif.UpdateIIFDOnDisk(ChannelWidth, 1);
        cif.finalize();
        rod.finalize();

        CSODFile sod = new CSODFile(cifPath, FileMode.Open, false);
        sod.ReadHeader();
        Console.WriteLine("wrote {0}: matrix {1}: {2}", cifPath, sod.CrossTalkMatrixName, string.Join(" ", sod.CrossTalkMatrix));
        sod.MoveFirst();
        // The return value is ignored because the file was just written with exactly one object.
        sod.MoveToNextImageIFD(ref ifd);
        sod.ReadImageIFD(ifd, CImageStreamTIFF.DECOMPRESS);
        byte[] segments;
        CSODFile.Segment(sod.ImageDataBytes, Channels, sod.Width, sod.Height, out segments, 200, 4095, null, 0);
        int set = 0;
        foreach (byte b in segments)
        {
            set += b;
        }
        Console.WriteLine("segmented object {0}: {1} of {2} pixels set", sod.ObjectID, set, segments.Length);
        sod.finalize();
        return 0;
    }

    /// <summary>
    /// A bright disc on a dark background in each channel, brighter for each later object.
    /// </summary>
    static byte[] MakeImage(int id)
    {
        byte[] image = new byte[2 * Channels * ChannelWidth * Rows];
        for (int row = 0; row < Rows; row++)
        {
            for (int x = 0; x < Channels * ChannelWidth; x++)
            {
                // dx and dy measure from the centre of each channel strip (column 16, row 12).
                // Pixels with dx²+dy² < 36 form a 109-pixel disc and get 400 for object 0 or 450
                // for object 1; all other pixels get 20 to 22.
                int dx = x % ChannelWidth - ChannelWidth / 2, dy = row - Rows / 2;
                int value = dx * dx + dy * dy < 36 ? 400 + 50 * id : 20 + x % 3;
                int index = 2 * (row * Channels * ChannelWidth + x);
                // The pixel is stored low byte first; 450, for example, becomes bytes 194 and 1.
                image[index] = (byte)value;
                image[index + 1] = (byte)(value >> 8);
            }
        }
        return image;
    }

    static byte[] MakeMask(byte[] image)
    {
        byte[] mask = new byte[image.Length / 2];
        for (int i = 0; i < mask.Length; i++)
        {
            // The cutoff of 200 lies between the background (at most 22) and the disc (at least
            // 400), so exactly 6 × 109 = 654 of the 4608 mask bytes are 1.
            mask[i] = (byte)(BitConverter.ToUInt16(image, 2 * i) > 200 ? 1 : 0);
        }
        return mask;
    }
}
