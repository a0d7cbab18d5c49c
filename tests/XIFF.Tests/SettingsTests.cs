/*
 * Tests moving settings between CRODFile fields and the IConfigDB store. SetInfoToAssayDB and
 * SetInfoToInspireDB write fields into the store, and GetInfoFromAssayDB and GetInfoFromInspireDB
 * fill a fresh Host.Scratch file from it. GetInfoStringFromConfigDB and GetConfigDBFileFromString
 * turn the store into strings and back. Each test starts with Host.Configure because the store is
 * shared static state; some set store values directly between a write and a read to steer the
 * result. The last test checks that UpdateCorrectionInformation rewrites a raw file's header while
 * its objects stay readable.
 */
using System.IO;
using ConfigDBMC;
using Xunit;

namespace XIFF.Tests
{
    /// <summary>
    /// The sync of a file's settings with the configuration store, and the store's serialized
    /// form that headers carry.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// Builds a 12-entry flag array with only the given indices true; Flags(0, 7) sets entries
        /// 0 and 7.
        /// </summary>
        static bool[] Flags(params int[] on)
        {
            bool[] flags = new bool[12];
            foreach (int i in on)
            {
                flags[i] = true;
            }
            return flags;
        }

        /// <summary>
        /// Row-major size × size identity; size 6 puts ones at 0, 7, 14, 21, 28 and 35.
        /// </summary>
        static double[] Identity(int size)
        {
            double[] matrix = new double[size * size];
            for (int i = 0; i < size; i++)
            {
                matrix[i * size + i] = 1;
            }
            return matrix;
        }

        [Fact]
        public void AssaySettingsRoundTripThroughStore()
        {
            Host.Configure();
            CRODFile from = Host.Scratch();
            // The chained assignment sets both intensities to 2.5.
            from.IlluminationValue = from.BFIntensity = 2.5;
            from.IlluminationOnOff = true;
            from.ExcitationPosition = 1.5;
            from.CollectionMode = 2;
            from.BFMode = 1;
            from.BFLedIndicators = Flags(0, 7);
            from.BFLedIntensities = new double[] { 0.3, 0, 0, 0, 0, 0, 0, 0.7, 0, 0, 0, 0 };
            from.CoreDiameter = 7;
            from.CoreVelocity = 40;
            from.CorePercentBeads = 0.1;
            from.CameraSensitivity = new[] { 1, 2, 3, 0, 1, 2 };
            from.Camera2Sensitivity = new[] { 0, 0, 1, 1, 2, 2 };
            from.BinModeResolution = 2;
            from.AutoBeadDetect = true;
            // Seven channels in use, 0 to 5 and 7, which is why ChannelCount reads 7 below.
            from.ChannelsInUse = Flags(0, 1, 2, 3, 4, 5, 7);
            from.Magnification = 20;
            from.ChannelNames[7] = "Side scatter";
            from.ChannelColors[7] = "Red";
            from.CrossCameraReferenceChannelCam1 = 2;
            from.CrossCameraReferenceChannelCam2 = 7;
            from.InspireObjectCutEnabled = true;
            from.Squelch = 3;
            from.InspireAnalysisInfo = "analysis";
            from.InspireCollectedPopulations = "populations";
            from.SetInfoToAssayDB();
            // Set in the store directly and read back as MeasuredMagnification, since
            // Magnification is 20.
            IConfigDB.InspireDB.Imaging.MeasuredMag20X.Set(19.5);

            CRODFile to = Host.Scratch();
            // Set before reading, alongside the version and object-cut switch, so the twelve-entry
            // arrays are read at full length.
            to.ArrayLength = 12;
            to.InstrumentVersion = 2;
            to.IsObjectCutOn = true;
            to.GetInfoFromAssayDB();
            Assert.Equal(from.ChannelsInUse, to.ChannelsInUse);
            Assert.Equal(7, to.ChannelCount);
            Assert.Equal(from.BFLedIndicators, to.BFLedIndicators);
            Assert.Equal(from.BFLedIntensities, to.BFLedIntensities);
            Assert.Equal(2.5, to.IlluminationValue);
            Assert.Equal(2.5, to.BFIntensity);
            Assert.True(to.IlluminationOnOff);
            Assert.Equal(1.5, to.ExcitationPosition);
            Assert.Equal(2, to.CollectionMode);
            Assert.Equal(1, to.BFMode);
            Assert.Equal(7, to.CoreDiameter);
            Assert.Equal(40, to.CoreVelocity);
            Assert.Equal(0.1, to.CorePercentBeads);
            Assert.Equal(from.CameraSensitivity, to.CameraSensitivity);
            Assert.Equal(from.Camera2Sensitivity, to.Camera2Sensitivity);
            Assert.Equal(2, to.BinModeResolution);
            Assert.True(to.AutoBeadDetect);
            Assert.Equal(20, to.Magnification);
            Assert.Equal(19.5, to.MeasuredMagnification);
            Assert.Equal("Side scatter", to.ChannelNames[7]);
            Assert.Equal(from.ChannelColors, to.ChannelColors);
            Assert.Equal(2, to.CrossCameraReferenceChannelCam1);
            Assert.Equal(7, to.CrossCameraReferenceChannelCam2);
            Assert.True(to.InspireObjectCutEnabled);
            Assert.Equal(3, to.Squelch);
            // This matrix is never set here and is expected back as the 12 × 12 identity.
            Assert.Equal(Identity(12), to.InspireCrossTalkMatrix);
            Assert.Equal("analysis", to.InspireAnalysisInfo);
            Assert.Equal("populations", to.InspireCollectedPopulations);
        }

        /// <summary>
        /// Below store version 2.0, 375 nm shares the 405 nm fields and 642 and 730 nm share the
        /// 658 nm fields: a laser that is off does not overwrite the one that is on.
        /// </summary>
        [Fact]
        public void AssayWriteBelowVersionTwoKeepsTheLaserThatIsOnInASharedField()
        {
            Host.Configure();
            IConfigDB.InspireDB.Instrument.DBVersion.Set("1.5");
            CRODFile rod = Host.Scratch();
            rod.Ex375OnOff = rod.Ex658OnOff = true;
            // 375 nm at 0.02 should land in the 405 nm fields, while 658 nm keeps its own fields.
            rod.Ex375Intensity = 0.02;
            rod.Ex658Intensity = 0.05;
            rod.SetInfoToAssayDB();
            Assert.True(IConfigDB.AssayDB.Illumination.Ex405nmSourcePowerOn.Get());
            Assert.Equal(0.02, IConfigDB.AssayDB.Illumination.Ex405nmSourceIntensityWatts.Get());
            Assert.True(IConfigDB.AssayDB.Illumination.Ex658nmSourcePowerOn.Get());
            Assert.Equal(0.05, IConfigDB.AssayDB.Illumination.Ex658nmSourceIntensityWatts.Get());
        }

        [Fact]
        public void AssayReadCutsToSixChannelsCopiesMatrixBlockAndPicksReferenceChannel()
        {
            Host.Configure();
            // Channel 7 is in use but lies beyond the first six.
            IConfigDB.AssayDB.Imaging.ChannelInUseIndicators.Set(Flags(0, 1, 2, 7));
            IConfigDB.AssayDB.Illumination.BfLedIndicators.Set(Flags(1, 7));
            // -1 leaves the reference channel to the reader, which is expected to report channel
            // 1, where a brightfield LED is on.
            IConfigDB.AssayDB.Imaging.CrossCameraReferenceChannel.Set(-1);
            double[] matrix = new double[144];
            for (int i = 0; i < matrix.Length; i++)
            {
                // Entry i holds i + 1, so each source position can be traced.
                matrix[i] = i + 1;
            }
            IConfigDB.AssayDB.Imaging.InspireCrossTalkMatrix.Set(matrix);

            CRODFile six = Host.Scratch();
            six.GetInfoFromAssayDB();
            Assert.Equal(Flags(0, 1, 2), six.ChannelsInUse);
            Assert.Equal(3, six.ChannelCount);
            Assert.Equal(1, six.CrossCameraReferenceChannelCam1);
            // Row 2, column 3 of the 6 × 6 result comes from the same row and column of the 12 ×
            // 12 source: index 2 × 12 + 3 = 27, value 28.
            Assert.Equal(2 * 12 + 3 + 1, six.InspireCrossTalkMatrix[2 * 6 + 3]);
            Assert.Equal(36, six.InspireCrossTalkMatrix.Length);

            // No channel in use switches on the first six; an all-zero matrix becomes the identity.
            IConfigDB.AssayDB.Imaging.ChannelInUseIndicators.Set(new bool[12]);
            IConfigDB.AssayDB.Imaging.InspireCrossTalkMatrix.Set(new double[144]);
            CRODFile empty = Host.Scratch();
            empty.GetInfoFromAssayDB();
            Assert.Equal(Flags(0, 1, 2, 3, 4, 5), empty.ChannelsInUse);
            Assert.Equal(Identity(6), empty.InspireCrossTalkMatrix);
        }

        [Fact]
        public void AssayReadMapsOldBrightfieldModeToLedsOnFirstInstruments()
        {
            Host.Configure();
            // No LEDs are flagged, so BFMode 3 and BFIntensity 4 are expected to map to LED 3 on
            // at 4.
            IConfigDB.AssayDB.Illumination.BfLedIndicators.Set(new bool[12]);
            IConfigDB.AssayDB.Illumination.BFMode.Set(3);
            IConfigDB.AssayDB.Illumination.BFIntensity.Set(4);
            CRODFile rod = Host.Scratch();
            rod.GetInfoFromAssayDB();
            Assert.Equal(Flags(3), rod.BFLedIndicators);
            Assert.Equal(4, rod.BFLedIntensities[3]);
        }

        [Fact]
        public void InstrumentSettingsRoundTripThroughStore()
        {
            Host.Configure();
            // Laser 5 is set to 642 nm, so the 642 nm fields travel through the laser-5 store
            // entries.
            IConfigDB.InspireDB.Illumination.ExLaser5Wavelength.Set(642);
            CRODFile from = Host.Scratch();
            from.ChannelCount = 12;
            from.NofBitsPerPixel = 12;
            from.SecondCameraPresent = true;
            from.IsNewCamera = 2;
            from.MaskThreshold = 99;
            from.MaskCoeff = 0.5;
            // The gain string true is stored as 10 in InspireDB.
            from.CameraGain = "true";
            from.ScatterChIndicators[5] = true;
            from.Ex785OnOff = from.Ex488OnOff = true;
            from.Ex785Intensity = 3;
            from.Ex488Intensity = 2;
            from.Ex642Intensity = 1.5;
            from.Ex642OnOff = true;
            from.Magnification = 60;
            from.MeasuredMagnification = 59.5;
            from.SetInfoToAssayDB();
            // Switched on in the store between the two writes. Ex642OnOff reads true afterwards
            // and Ex658OnOff reads false.
            IConfigDB.AssayDB.Illumination.ExLaser5SourcePowerOn.Set(true);
            from.SetInfoToInspireDB();
            Assert.Equal(10, IConfigDB.InspireDB.Camera.CameraGain.Get());
            // Magnification 60 selects the 60X measured-magnification entry.
            Assert.Equal(59.5, IConfigDB.InspireDB.Imaging.MeasuredMag60X.Get());

            CRODFile to = Host.Scratch();
            to.GetInfoFromInspireDB();
            // The read reports a gen-2 system with 12-entry arrays and a 12 × 12 crosstalk matrix.
            Assert.True(to.IsGen2System);
            Assert.True(to.SecondCameraPresent);
            Assert.Equal(12, to.ArrayLength);
            Assert.Equal(144, to.CrossTalkMatrix.Length);
            Assert.Equal(2, to.IsNewCamera);
            Assert.Equal(12, to.NofBitsPerPixel);
            Assert.Equal(Host.ChannelWidth, to.ChannelWidth);
            Assert.Equal("true", to.CameraGain);
            Assert.Equal(99, to.MaskThreshold);
            Assert.Equal(0.5, to.MaskCoeff);
            Assert.True(to.Ex488OnOff);
            Assert.Equal(2, to.Ex488Intensity);
            Assert.True(to.Ex642OnOff);
            Assert.Equal(1.5, to.Ex642Intensity);
            Assert.False(to.Ex658OnOff);
            Assert.True(to.Ex785OnOff);
            Assert.Equal(3, to.Ex785Intensity);
            Assert.Equal(from.ScatterChIndicators, to.ScatterChIndicators);
        }

        [Fact]
        public void InfoStringsRestoreTheStore()
        {
            Host.Configure();
            // AppDataPath is static, so it is saved here and restored in finally.
            string appData = CImageStreamTIFF.AppDataPath;
            try
            {
                // The folder for the temporary database files does not exist yet.
                CImageStreamTIFF.AppDataPath = Host.NewFile("appdata");
                IConfigDB.InspireDB.Imaging.ObjectMaskThresholdParam.Set(99);
                IConfigDB.AssayDB.Imaging.ChannelColors.Set(new[] { "Blue", "Green one", "", "", "", "", "", "", "", "", "", "Red" });
                // Serializes both stores as they stand, with threshold 99 and a colour name
                // containing a space.
                string inspire = CRODFile.GetInfoStringFromConfigDB(CRODFile.DbType.Inspire);
                string assay = CRODFile.GetInfoStringFromConfigDB(CRODFile.DbType.Assay);
                Assert.Contains("<InspireDB>", inspire);
                Assert.Contains("<AssayDB>", assay);

                // Both values are changed so that the restore from the strings is visible.
                IConfigDB.InspireDB.Imaging.ObjectMaskThresholdParam.Set(5);
                IConfigDB.AssayDB.Imaging.ChannelColors.Set(new string[12]);
                Assert.True(CRODFile.GetConfigDBFileFromString(inspire, CRODFile.DbType.Inspire));
                Assert.True(CRODFile.GetConfigDBFileFromString(assay, CRODFile.DbType.Assay));
                Assert.Equal(99, IConfigDB.InspireDB.Imaging.ObjectMaskThresholdParam.Get());
                Assert.Equal("Green one", IConfigDB.AssayDB.Imaging.ChannelColors.GetAt(1));

                // Text that is not a database returns false and leaves the store as it was.
                Assert.False(CRODFile.GetConfigDBFileFromString("not a database", CRODFile.DbType.Inspire));
                Assert.Equal(99, IConfigDB.InspireDB.Imaging.ObjectMaskThresholdParam.Get());
                // Directory.GetFiles throws on a missing folder, so the folder now exists, and no
                // temporary database file is left in it.
                Assert.Empty(Directory.GetFiles(CImageStreamTIFF.AppDataPath));
            }
            finally
            {
                CImageStreamTIFF.AppDataPath = appData;
            }
        }

        [Fact]
        public void UpdateCorrectionInformationMakesTheNewHeaderTheOneReadAndKeepsTheObjects()
        {
            Host.Configure();
            string path = Host.WriteRawFile(1);
            CRODFile rod = new CRODFile(path, FileMode.Open, false);
            rod.ReadHeader();
            rod.MaskThreshold = 77;
            // Rewrites the header from the current fields, including MaskThreshold 77.
            rod.UpdateCorrectionInformation();
            rod.finalize();
            // The store is changed after the update, so the 77 read below must come from the
            // file's new header.
            IConfigDB.InspireDB.Imaging.ObjectMaskThresholdParam.Set(5);

            CRODFile back = Host.ReadRawFile(path);
            Assert.Equal(77, back.MaskThreshold);
            Assert.Equal("tester", back.UserID);
            Assert.Equal(1u, back.ObjectCount);
            CImageStreamTIFF.ImageFileDirectory ifd = null;
            back.MoveFirst();
            Assert.True(back.MoveToNextImageIFD(ref ifd));
            back.ReadImageIFD(ifd, CImageStreamTIFF.DECOMPRESS);
            // The object written before the update still reads back unchanged.
            Assert.Equal(Host.ObjectImage(0), back.ImageDataBytes);
            back.finalize();
        }
    }
}
