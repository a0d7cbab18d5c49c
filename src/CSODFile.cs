/*
 * Stores segmented object data as a TIFF stream. On top of the base file type it adds per-object
 * background, saturation and centroid values, a mask image and the crosstalk matrix. Writing
 * starts with the header: either WriteHeader overload copies header fields from a source file into
 * this instance, builds a header directory from them and appends it. WriteImageIFD then appends an
 * image directory for a given object. Reading runs the other way: ReadHeader finds the header
 * directory once, sizes the per-channel arrays from the channel count and loads the crosstalk
 * matrix, and ReadImageIFD and ReadMaskIFD fill in the per-object data. Segment is a static helper
 * that runs the segmenter over pinned buffers.
 */
namespace XIFF
{
    using System;
    using System.IO;
    using CsSegmentation;

    public class CSODFile : CRODFile
    {
        public byte[] SegData = new byte[262144];
        public int SegDataLength;
        /// <summary>
        /// Filled by reference through ReadISMaskIFD in ReadMaskIFD, and set to zero when the mask
        /// uses an unsupported compression type.
        /// </summary>
        public uint MaskBytesLength;

        #region Constructors
        public CSODFile(string fileName, FileMode openMode, bool isHeaderOnly)
            : base(fileName, openMode, isHeaderOnly)
        {
        }

        public CSODFile(string fileName, FileMode openMode, FileAccess accessMode, FileShare shareMode)
            : base(fileName, openMode, accessMode, shareMode)
        {
        }
        #endregion
        /// <summary>
        /// Replaces the four per-channel arrays with new zero-filled arrays of channelCount
        /// entries. ReadHeader calls this once the base header has set ChannelCount, and the
        /// zeroing loops in ReadImageIFD then run over these lengths.
        /// </summary>
        public void InitializeArrays(int channelCount)
        {
            this.BackgroundMeans = new double[channelCount];
            this.BackgroundStds = new double[channelCount];
            this.SaturationCounts = new double[channelCount];
            this.SaturationPercents = new double[channelCount];

        }
        #region Writing Header
        /// <summary>
        /// Copies another segmented file's header into this one and appends it as a header
        /// directory, returning the location that AddIFD reports. The field copies must come before
        /// createRODIIFD, because that call builds the directory entries from this instance's
        /// fields. Unlike the other overload, ObjectCount is copied directly and the crosstalk
        /// entries come from sod's own matrix.
        /// </summary>
        public long WriteHeader(CSODFile sod, Boolean mergeFlag)
        {
            long loc = 0;
            ImageFileDirectory inspireHeaderIFD = new ImageFileDirectory();

            AcqTime = sod.AcqTime;
            UserID = sod.UserID;
            InstrumentID = sod.InstrumentID;
            FlowSpeed = sod.FlowSpeed;
            this.ObjectCount = sod.ObjectCount;
            this.NoBitsPerSample = sod.NoBitsPerSample;
            this.SamplePerPixel = sod.SamplePerPixel;
            ChannelWidth = sod.ChannelWidth;
            this.RIFFileName = sod.RIFFileName;
            this.IsNewCamera = sod.IsNewCamera;
            this.CrossTalkMatrix = sod.CrossTalkMatrix;
            this.CrossTalkMatrixName = sod.CrossTalkMatrixName;
            this.IsGen2System = sod.IsGen2System;
            Version = sod.Version;
            InspireVersion = sod.InspireVersion;
            HorizontalOffsetAverage = sod.HorizontalOffsetAverage;
            AllowPostProcessing = sod.AllowPostProcessing;
            // Specific to Version 78 (Inspire, Acquisition/Analysis Parameters reporting)
            InspireFeatureInfo = sod.InspireFeatureInfo;
            InspireAnalysisInfo = sod.InspireAnalysisInfo;
            InspireBinaryFeatureInfo = sod.InspireBinaryFeatureInfo;
            InspirePopulationStatisticsInfo = sod.InspirePopulationStatisticsInfo;
            InspireCollectedPopulations = sod.InspireCollectedPopulations;

            // These three calls run after the Inspire info copies and before the kernel copies.
            // The database information strings are then taken from sod a few lines further on.
            GetInfoFromInspireDB();
            GetInfoFromAssayDB();
            GetInfoFromAssistDB();

            // Specific to Version 51 (valid 2.0X quantation analysis types to display different LSD)
            this.KernelHeight = sod.KernelHeight;
            this.KernelWidth = sod.KernelWidth;
            this.ExcXKernelOffset = sod.ExcXKernelOffset;
            this.ExcYKernelOffset = sod.ExcYKernelOffset;
            this.ExcCh1Kernel = sod.ExcCh1Kernel;
            this.ExcCh2Kernel = sod.ExcCh2Kernel;
            this.ExcCh3Kernel = sod.ExcCh3Kernel;
            this.ExcCh4Kernel = sod.ExcCh4Kernel;
            this.ExcCh5Kernel = sod.ExcCh5Kernel;
            this.ExcCh6Kernel = sod.ExcCh6Kernel;
            this.ExcCh7Kernel = sod.ExcCh7Kernel;
            this.ExcCh8Kernel = sod.ExcCh8Kernel;
            this.ExcCh9Kernel = sod.ExcCh9Kernel;
            this.ExcCh10Kernel = sod.ExcCh10Kernel;
            this.ExcCh11Kernel = sod.ExcCh11Kernel;
            this.ExcCh12Kernel = sod.ExcCh12Kernel;
            this.BFXKernelOffset = sod.BFXKernelOffset;
            this.BFYKernelOffset = sod.BFYKernelOffset;
            this.BFCh1Kernel = sod.BFCh1Kernel;
            this.BFCh2Kernel = sod.BFCh2Kernel;
            this.BFCh3Kernel = sod.BFCh3Kernel;
            this.BFCh4Kernel = sod.BFCh4Kernel;
            this.BFCh5Kernel = sod.BFCh5Kernel;
            this.BFCh6Kernel = sod.BFCh6Kernel;
            this.BFCh7Kernel = sod.BFCh7Kernel;
            this.BFCh8Kernel = sod.BFCh8Kernel;
            this.BFCh9Kernel = sod.BFCh9Kernel;
            this.BFCh10Kernel = sod.BFCh10Kernel;
            this.BFCh11Kernel = sod.BFCh11Kernel;
            this.BFCh12Kernel = sod.BFCh12Kernel;

            this.ObjectClassifier = sod.ObjectClassifier;
            this.CollectionInformation = sod.CollectionInformation;
            this.InspireDBInformation = sod.InspireDBInformation;
            this.SampleVolume = sod.SampleVolume;
            this.UsageMonitor = sod.UsageMonitor;

            createRODIIFD(inspireHeaderIFD);
            inspireHeaderIFD.AddStringEntry((ushort)TIFFTags.CrossTalkMatrix, (ushort)TIFFType.asciiType, this.CrossTalkMatrixName);
            // The crosstalk values are written as doubles taken from CrossTalkMatrix.
            inspireHeaderIFD.AddDoubleArrayEntry((ushort)TIFFTags.CrossTalkValue, TIFF_DOUBLE, this.CrossTalkMatrix);

            if (this.RIFFileName == "")                     // If Rif File name is not present then
                inspireHeaderIFD.AddStringEntry((ushort)TIFFTags.AssociatedRIF, (ushort)TIFFType.asciiType, this.RIFFileName);

            // With mergeFlag true the stored flag is 1; otherwise the flag already held by this
            // instance is written, since MergedCIFFlag is not copied from sod.
            if (mergeFlag)
                inspireHeaderIFD.AddLongEntry((ushort)TIFFTags.MergedCIFFlag, (ushort)TIFFType.longType, 1);
            else
                inspireHeaderIFD.AddLongEntry((ushort)TIFFTags.MergedCIFFlag, (ushort)TIFFType.longType, MergedCIFFlag);

            // Write the header to the TIFF image file
            loc = this.AddIFD(inspireHeaderIFD);

            // The positions of the channel width, object count and sample volume entries are
            // recorded on this instance once AddIFD has placed the directory in the file.
            myFileLocationChannelWidth = inspireHeaderIFD.FileLocationForChannelWidthDirEntry;
            myFileLocationObjectCount = inspireHeaderIFD.FileLocationForObjectCountDirEntry;
            myFileLocationSampleVolume = inspireHeaderIFD.FileLocationForSampleVolumeDirEntry;

            return loc;
        }


        // Write OD file header, The header is written in the file without any compression
        public void WriteHeader(string xtalkMatrixName, double[] xtalkMatrix, CRODFile rod)
        {
            // Builds the header from a raw object file. rod's ObjectCount goes to RifObjectCount
            // and rod's Version goes to InspireVersion, while the crosstalk name and values come
            // from the parameters, not from rod.
            AcqTime = rod.AcqTime;
            UserID = rod.UserID;
            InstrumentID = rod.InstrumentID;
            FlowSpeed = rod.FlowSpeed;

            RifObjectCount = rod.ObjectCount;
            NoBitsPerSample = rod.NoBitsPerSample;
            SamplePerPixel = rod.SamplePerPixel;
            ChannelWidth = rod.ChannelWidth;
            RIFFileName = rod.RIFFileName;
            IsNewCamera = rod.IsNewCamera;
            IsGen2System = rod.IsGen2System;
            InspireVersion = rod.Version;
            HorizontalOffsetAverage = rod.HorizontalOffsetAverage;
            ObjectClassifier = rod.ObjectClassifier;
            AllowPostProcessing = rod.AllowPostProcessing;
            FeatureOffset = rod.FeatureOffset;
            // Specific to Version 78 (Inspire, Acquisition/Analysis Parameters reporting)
            InspireFeatureInfo = rod.InspireFeatureInfo;
            InspireBinaryFeatureInfo = rod.InspireBinaryFeatureInfo;
            InspireAnalysisInfo = rod.InspireAnalysisInfo;
            InspireFeatureInBinary = rod.InspireFeatureInBinary;
            InspirePopulationStatisticsInfo = rod.InspirePopulationStatisticsInfo;
            InspireCollectedPopulations = rod.InspireCollectedPopulations;
            // Specific to Version 51 (valid 2.0X quantation analysis types to display different LSD)
            this.KernelHeight = rod.KernelHeight;
            this.KernelWidth = rod.KernelWidth;
            this.ExcXKernelOffset = rod.ExcXKernelOffset;
            this.ExcYKernelOffset = rod.ExcYKernelOffset;
            this.ExcCh1Kernel = rod.ExcCh1Kernel;
            this.ExcCh2Kernel = rod.ExcCh2Kernel;
            this.ExcCh3Kernel = rod.ExcCh3Kernel;
            this.ExcCh4Kernel = rod.ExcCh4Kernel;
            this.ExcCh5Kernel = rod.ExcCh5Kernel;
            this.ExcCh6Kernel = rod.ExcCh6Kernel;
            this.ExcCh7Kernel = rod.ExcCh7Kernel;
            this.ExcCh8Kernel = rod.ExcCh8Kernel;
            this.ExcCh9Kernel = rod.ExcCh9Kernel;
            this.ExcCh10Kernel = rod.ExcCh10Kernel;
            this.ExcCh11Kernel = rod.ExcCh11Kernel;
            this.ExcCh12Kernel = rod.ExcCh12Kernel;
            this.BFXKernelOffset = rod.BFXKernelOffset;
            this.BFYKernelOffset = rod.BFYKernelOffset;
            this.BFCh1Kernel = rod.BFCh1Kernel;
            this.BFCh2Kernel = rod.BFCh2Kernel;
            this.BFCh3Kernel = rod.BFCh3Kernel;
            this.BFCh4Kernel = rod.BFCh4Kernel;
            this.BFCh5Kernel = rod.BFCh5Kernel;
            this.BFCh6Kernel = rod.BFCh6Kernel;
            this.BFCh7Kernel = rod.BFCh7Kernel;
            this.BFCh8Kernel = rod.BFCh8Kernel;
            this.BFCh9Kernel = rod.BFCh9Kernel;
            this.BFCh10Kernel = rod.BFCh10Kernel;
            this.BFCh11Kernel = rod.BFCh11Kernel;
            this.BFCh12Kernel = rod.BFCh12Kernel;
            // Specific to Version 53
            CrossCameraReferenceChannelCam1 = rod.CrossCameraReferenceChannelCam1;
            CrossCameraReferenceChannelCam2 = rod.CrossCameraReferenceChannelCam2;

            // AssayDB is locked before InspireDB, and both locks stay held while rod writes its
            // settings into the databases and the two info strings are read back. This way the
            // strings match rod's data with no other thread changing the databases in between. Any
            // other code that takes both locks needs this same order to avoid a deadlock.
            lock (ConfigDBMC.IConfigDB.AssayDB)
            {
                lock (ConfigDBMC.IConfigDB.InspireDB)
                {
                    rod.SetInfoToAssayDB();
                    rod.SetInfoToInspireDB();
                    rod.SetInfoToAssistDB();
                    rod.SetClassifierItemsToDB();
                    InspireDBInformation = GetInfoStringFromConfigDB(DbType.Inspire);
                    CollectionInformation = GetInfoStringFromConfigDB(DbType.Assay);
                }
            }
            
            // Sample volume and usage data are copied after the database step and before
            // createRODIIFD, so the directory built next includes them.
            this.SampleVolume = rod.SampleVolume;            
            this.UsageMonitor = rod.UsageMonitor;

            ImageFileDirectory inspireHeaderIFD = new ImageFileDirectory();
            createRODIIFD(inspireHeaderIFD);
            inspireHeaderIFD.AddStringEntry((ushort)TIFFTags.CrossTalkMatrix, (ushort)TIFFType.asciiType, xtalkMatrixName);
            inspireHeaderIFD.AddDoubleArrayEntry((ushort)TIFFTags.CrossTalkValue, TIFF_DOUBLE, xtalkMatrix);
            // This overload always writes a merge flag of 0, whatever rod holds.
            inspireHeaderIFD.AddLongEntry((ushort)TIFFTags.MergedCIFFlag, (ushort)TIFFType.longType, 0);

            // Write the header to the TIFF image file
            this.AddIFD(inspireHeaderIFD);

            // As in the other overload, the entry positions are recorded after AddIFD has written
            // the directory, because they are only known at that point.
            myFileLocationChannelWidth = inspireHeaderIFD.FileLocationForChannelWidthDirEntry;
            myFileLocationObjectCount = inspireHeaderIFD.FileLocationForObjectCountDirEntry;
            myFileLocationSampleVolume = inspireHeaderIFD.FileLocationForSampleVolumeDirEntry;
        }

        #endregion
        #region Writing Image
        // Write Uncompressed raw OD image 
        public long WriteImageIFD(CSODFile sod)
        {
            // Copies the per-object fields onto this instance, then builds the image directory
            // from them. The background, saturation and centroid values are passed to
            // CreateCifImageIFD straight from sod, not from this instance. Returns the location
            // that AddIFD reports.
            this.ImageDataBytes = sod.ImageDataBytes;
            this.Width = sod.Width;
            this.Height = sod.Height;
            this.ObjectID = sod.ObjectID;
            this.FlowSpeed = sod.FlowSpeed;
            this.CameraLine = sod.CameraLine;
            this.CameraTime = sod.CameraTime;
            this.RawObjectID = sod.RawObjectID;

            ImageFileDirectory imageIFD = CImageStreamTIFF.CreateCifImageIFD(this.ImageDataBytes, this.Width, this.Height, this.ObjectID, this.FlowSpeed,
                this.CameraLine, this.CameraTime, this.RawObjectID, sod.BackgroundMeans, sod.BackgroundStds, sod.SaturationCounts,
                sod.SaturationPercents, sod.RawCentroidX, sod.RawCentroidY);

            return this.AddIFD(imageIFD);
        }
        #endregion
        #region Loading Header

        // Print the IRODFile header information for debugging purpose
        public override void PrintHeader()
        {
            base.PrintHeader();

            Console.WriteLine("ObjectCount\t\t{0}", ObjectCount);
            Console.WriteLine("MergedCIFFlag\t\t{0}", MergedCIFFlag);
            // The crosstalk matrix is printed as 6 rows by 6 columns.
            printMatrix(CrossTalkMatrix, 6, 6);
        }

        #endregion

        // load and decompress the header information 
        public override bool ReadHeader()
        {
            ImageFileDirectory ifd;
            ushort fileType;

            // Scans directories from the first one for a directory whose file type is the header
            // type, then reads it. Returns true only on the call that finds and reads the header.
            // Once myHasReadHeader is set, or when no header directory exists, it returns false
            // without reading.
            if (!myHasReadHeader)
            {
                this.MoveFirst();
                while (this.MoveNext())
                {
                    if (GetIFDAndType(out ifd, out fileType) && fileType == (ushort)TIFFProperties.HeaderFileType)
                    {
                        ReadHeader(ifd);
                        myHasReadHeader = true;
                        return true;
                    }
                }
            }
            return false;
        }


        #region Read Image

        // Read all images from CRODFile
        public override void ReadImageIFD(ImageFileDirectory ifd, ushort compressFlag)
        {
            // The base class reads the image data first. The per-channel extras below are read
            // only when a background-mean entry exists.
            base.ReadImageIFD(ifd, compressFlag);
            try
            {
                if (ifd.GetEntryData((ushort)TIFFTags.BgArray) != null)
                {
                    retDoubleData(ifd.GetEntryData((ushort)TIFFTags.BgArray), ref this.BackgroundMeans);
                    retDoubleData(ifd.GetEntryData((ushort)TIFFTags.BgStdArray), ref this.BackgroundStds);
                    retDoubleData(ifd.GetEntryData((ushort)TIFFTags.SatCntArray), ref this.SaturationCounts);

                    // If the saturation-count entry, decoded as doubles, gives a different length
                    // than the background means, it is decoded again as 16-bit values and widened
                    // to doubles, one per channel. For example, with six channels the counts are
                    // read as six ushorts and copied into a new six-entry double array.
                    if (this.SaturationCounts.Length != this.BackgroundMeans.Length)
                    {
                        ushort[] satcounts = new ushort[this.BackgroundMeans.Length];
                        retUInt16Data(ifd.GetEntryData((ushort)TIFFTags.SatCntArray), ref satcounts);
                        this.SaturationCounts = new double[this.BackgroundMeans.Length];
                        for (int i = 0; i < this.SaturationCounts.Length; i++)
                            this.SaturationCounts[i] = satcounts[i];
                    }

                    retDoubleData(ifd.GetEntryData((ushort)TIFFTags.SatPrcArray), ref this.SaturationPercents);

                    //Add additional seggen information to align data from Raw/ProcImage and produce accurate Max/Min Channel Intensity on the ROI
                    if(ifd.GetEntryData((ushort)TIFFTags.RawCentroidX) != null)
                    {
                        // Centroids stored as doubles in their own entries are used when present.
                        // Otherwise the image position entries are used, read as a 16-bit value at
                        // byte 8 of the 12-byte directory entry, which is where TIFF keeps values
                        // that fit in four bytes.
                        this.RawCentroidX = BitConverter.ToDouble(ifd.GetEntryData((ushort)TIFFTags.RawCentroidX), 0);
                        this.RawCentroidY = BitConverter.ToDouble(ifd.GetEntryData((ushort)TIFFTags.RawCentroidY), 0);
                    }
                    else
                    {
                        this.RawCentroidX = BitConverter.ToUInt16(ifd.GetDirEntry((ushort)TIFFTags.ImageXPosition), 8);
                        this.RawCentroidY = BitConverter.ToUInt16(ifd.GetDirEntry((ushort)TIFFTags.ImageYPosition), 8);
                    }
                }
                else
                {
                    // Without a background-mean entry, the centroids and every per-channel value
                    // are zeroed, so no data is left over from a previously read object.
                    this.RawCentroidX = this.RawCentroidY = 0;
                    for (int i = 0; i < this.BackgroundMeans.Length; i++)
                    {
                        this.BackgroundMeans[i] = 0;
                        this.BackgroundStds[i] = 0;
                        this.SaturationCounts[i] = 0;
                        this.SaturationPercents[i] = 0;
                    }
                }
            }
            catch // Background information not stored TIFF file, backward compatibility
            {
                // Any exception while reading these entries takes the same zeroing path.
                this.RawCentroidX = this.RawCentroidY = 0;
                for (int i = 0; i < this.BackgroundMeans.Length; i++)
                {
                    this.BackgroundMeans[i] = 0;
                    this.BackgroundStds[i] = 0;
                    this.SaturationCounts[i] = 0;
                    this.SaturationPercents[i] = 0;
                }
            }
        }
        #endregion

        /// <summary>
        /// Allocates outSegData with one byte per pixel of the full interleaved width times the
        /// height, then passes pinned pointers and the per-channel width to McSegmentation. For
        /// example, an inWidth of 600 with six channels gives 100 pixels per channel.
        /// </summary>
        public static unsafe void Segment(byte[] inImageDataBytes, int inChannelCount, uint inWidth, uint inHeight,
                                        out byte[] outSegData, uint threshold, int saturationLevel, byte[] inMaskBytes, int isFlowSight)
        {
            McSegmentation mysegment = new McSegmentation(saturationLevel);

            outSegData = new byte[inWidth * inHeight];

            // With four rows or fewer the segmenter is not run, and outSegData stays all zeros at
            // its full size.
            if (inHeight <= 4)
                return;

            // fixed pins the three arrays so they can't move while the segmenter uses raw
            // pointers; a null array pins as a null pointer. A channel count of zero throws
            // DivideByZeroException at the width division.
            fixed (byte* ptrSegData = outSegData)
                fixed (byte* ptrImageDataBytes = inImageDataBytes)
                    fixed (byte* ptrMaskBytes = inMaskBytes)                    
                        mysegment.segment(ptrImageDataBytes, ptrSegData, (int)inWidth / inChannelCount, inChannelCount, (int)inHeight, (int)threshold, ptrMaskBytes, isFlowSight);
        }

        // Read the mask image from the file. Support both compressed (DECOMPRESS)
        // and none compressed (NO_DECOMPRESS) mask images.
        public void ReadMaskIFD(ImageFileDirectory ifd, ushort compressFlag)
        {
            bool ret = false;

            // With a compressed flag, the Compression tag selects the mask decoder: DECOMPRESS for
            // ISCompression and NO_DECOMPRESS for none. A missing tag is read as no compression. Any
            // other compression type leaves no mask and a length of zero.
            if (compressFlag == (ushort)TIFFProperties.WriteImageCompressed)
            {
                // The Compression tag is read only in the compressed case.
                byte[] data = ifd.GetDirEntry((ushort)TIFFTags.Compression);
                if (data != null)
                {
                    // The compression value is the 16-bit value at byte 8 of the directory entry,
                    // where TIFF stores short values inline.
                    this.CompressionType = BitConverter.ToUInt16(data, 8);
                    if (CompressionType == (ushort)TIFFProperties.CompressionNone || CompressionType == (ushort)TIFFProperties.ISCompression)
                        ret = true;
                }
                else
                {
                    this.CompressionType = (ushort)TIFFProperties.CompressionNone;
                    ret = true;
                }

                if (ret)
                {
                    if (CompressionType == (ushort)TIFFProperties.ISCompression)
                        ReadISMaskIFD(ifd, ref MaskDataBytes, ref MaskBytesLength, DECOMPRESS);
                    else
                        ReadISMaskIFD(ifd, ref MaskDataBytes, ref MaskBytesLength, NO_DECOMPRESS);
                }
                else
                {
                    MaskDataBytes = null;
                    MaskBytesLength = 0;
                }
            }
            else
                ReadISMaskIFD(ifd, ref MaskDataBytes, ref MaskBytesLength, NO_DECOMPRESS);
        }

        // Read the header from the TIFF image file
        public override void ReadHeader(ImageFileDirectory ifd)
        {
            // base.ReadHeader must run first, because it sets ChannelCount, which sizes the
            // per-channel arrays. GetCrossTalkMatrix then fills the crosstalk name and values.
            base.ReadHeader(ifd);
            InitializeArrays(ChannelCount);
            GetCrossTalkMatrix(ifd);
        }

        /// <summary>
        /// Reads only the crosstalk matrix name and values, which ReadHeader also reads through
        /// this method, without the rest of the header or allocating the per-channel arrays.
        /// </summary>
        public void GetCrossTalkMatrix(ImageFileDirectory ifd)
        {
            byte[] matrixNameData = ifd.GetDirEntry((ushort)TIFFTags.CrossTalkMatrix);
            // A missing name entry leaves CrossTalkMatrixName as it was.
            if (matrixNameData != null)
            {
                // Byte 4 of the directory entry holds the count. A name of four bytes or fewer is
                // stored inline at byte 8 and is cut to that count; a longer name is read from the
                // entry's data. For example, a count of 3 keeps the first three characters of the
                // inline text, and a count of 12 reads the separate data block.
                int length = BitConverter.ToInt32(matrixNameData, 4);
                if (length == 0)
                    this.CrossTalkMatrixName = "";
                else if (length <= 4) // string located in 8-byte header
                    this.CrossTalkMatrixName = ConvertByteArrayToString(matrixNameData, 8).Substring(0, length);
                else
                    this.CrossTalkMatrixName = ConvertByteArrayToString(ifd.GetEntryData((ushort)TIFFTags.CrossTalkMatrix));
            }

            byte[] matrixValue = ifd.GetEntryData((ushort)TIFFTags.CrossTalkValue);
            // A missing value entry leaves CrossTalkMatrix as it was; otherwise retDoubleData
            // fills it through the ref parameter.
            if (matrixValue != null)
                retDoubleData(matrixValue, ref this.CrossTalkMatrix);
        }
    }
}
