/*
 * Checks how CRODFile reads a raw-file header in the older layout. WriteOldHeader assembles one
 * RIF directory by hand and writes it with CTIFFile: version, user, counts, spatial offsets,
 * collection XML and an optional edit-permission string. The tests read it through
 * Host.ReadRawFile after Host.Configure and check both the CRODFile fields and the configuration
 * store the reader fills, including per-channel classifier items. The edit-permission test swaps
 * the static AppDataPath for a fresh folder and restores it in finally. Whether post-processing is
 * allowed also depends on a userconfig.xml in that folder.
 */
using System.IO;
using ConfigDBMC;
using Xunit;

namespace XIFF.Tests
{
    /// <summary>
    /// Headers written before the databases were serialized into the file: no INSPIRE_DBINFO,
    /// a channel count entry and the collection settings as XML elements.
    /// </summary>
    public class OldHeaderTests
    {
        /// <summary>
        /// Per-channel settings use the _0_5 suffix and hold six space-separated values. The bead
        /// classifier instead tags single values with a channel attribute.
        /// </summary>
        const string Collection =
            "<Version>2.1</Version><BFMode>3</BFMode><BFIntensity>4.5</BFIntensity><CoreSize>7.5</CoreSize>" +
            "<CameraStages_0_5>1 2 3 0 1 2 </CameraStages_0_5>" +
            "<ObjectClassifierMaxSize_0_5>900 800 700 600 500 400</ObjectClassifierMaxSize_0_5>" +
            "<ObjectClassifierMaxSizeEnabled_0_5>1 0 1 0 0 0</ObjectClassifierMaxSizeEnabled_0_5>" +
            "<BeadClassifier><Auto>false</Auto><MinSizeEnabled channel=\"1\">true</MinSizeEnabled>" +
            "<MinSize channel=\"1\">25</MinSize></BeadClassifier>";

        /// <summary>
        /// One offset per channel, matching the six channels the header declares.
        /// </summary>
        static readonly double[] XOffsets = { 0.5, -0.5, 1, 0, 0, 2 };
        static readonly double[] YOffsets = { 0, 0.25, 0, 0, -1, 0 };

        /// <summary>
        /// A null editAllow leaves out the edit-permission entry. The version fills the version tag
        /// that the tests below treat as selecting the old layout.
        /// </summary>
        static string WriteOldHeader(string editAllow, string version = "2.1.0.0")
        {
            CImageStreamTIFF.ImageFileDirectory ifd = new CImageStreamTIFF.ImageFileDirectory();
            ifd.AddUnsignedShortEntry((ushort)DirectoryTags.IDEAS_IFDTYPE, CImageStreamTIFF.TIFF_SHORT, (ushort)IFDType.RIF);
            ifd.AddStringEntry((ushort)DirectoryTags.IDEAS_VERSION, CImageStreamTIFF.TIFF_ASCII, version);
            ifd.AddStringEntry((ushort)DirectoryTags.IDEAS_USERID, CImageStreamTIFF.TIFF_ASCII, "old user");
            ifd.AddUnsignedLongEntry((ushort)DirectoryTags.IDEAS_OBJECT_COUNT, CImageStreamTIFF.TIFF_LONG, 5);
            ifd.AddUnsignedShortEntry((ushort)DirectoryTags.IDEAS_CHANNELS, CImageStreamTIFF.TIFF_SHORT, 6);
            ifd.AddUnsignedShortEntry((ushort)DirectoryTags.IDEAS_CHANNEL_WIDTH, CImageStreamTIFF.TIFF_SHORT, Host.ChannelWidth);
            ifd.AddDoubleArrayEntry((ushort)DirectoryTags.INSPIRE_SPATIAL_CORRECT_RING_PARAM_X, CImageStreamTIFF.TIFF_DOUBLE, XOffsets);
            ifd.AddDoubleArrayEntry((ushort)DirectoryTags.INSPIRE_SPATIAL_CORRECT_RING_PARAM_Y, CImageStreamTIFF.TIFF_DOUBLE, YOffsets);
            ifd.AddStringEntry((ushort)DirectoryTags.INSPIRE_COLLECTIONINFO, CImageStreamTIFF.TIFF_ASCII, Collection);
            // This short string is not what InspireDBInformation ends up holding: the test expects
            // the serialized store there instead.
            ifd.AddStringEntry((ushort)DirectoryTags.INSPIRE_DBINFO, CImageStreamTIFF.TIFF_ASCII, "<Instrument>old</Instrument>");
            if (editAllow != null)
            {
                ifd.AddStringEntry((ushort)DirectoryTags.INSPIRE_EDIT_ALLOW, CImageStreamTIFF.TIFF_ASCII, editAllow);
            }
            string path = Host.NewFile(".rif");
            // The header is the file's only directory.
            new CTIFFile(path, FileMode.Create, ifd, false).finalize();
            return path;
        }

        /// <summary>
        /// Versions before 3.1 are old headers, whatever else the file holds.
        /// </summary>
        [Theory]
        [InlineData("2.1.0.0")]
        [InlineData("3.0.2.0")]
        public void OldHeaderFillsFieldsClassifiersAndStore(string version)
        {
            Host.Configure();
            // Both test versions are below 3.1, so both must take the old-header path.
            CRODFile rod = Host.ReadRawFile(WriteOldHeader(null, version));

            Assert.Equal("old user", rod.UserID);
            Assert.Equal(5u, rod.ObjectCount);
            Assert.Equal(6, rod.ChannelCount);
            // InspireVersion comes from the Version element of the collection XML, not from the
            // version tag.
            Assert.Equal("2.1", rod.InspireVersion);
            Assert.Equal(7.5, rod.CoreDiameter);
            // The trailing space in the CameraStages text is tolerated and six integers result.
            Assert.Equal(new[] { 1, 2, 3, 0, 1, 2 }, rod.CameraSensitivity);
            // Old BFMode 3 with BFIntensity 4.5 becomes LED 3 switched on at 4.5.
            Assert.True(rod.BFLedIndicators[3]);
            Assert.Equal(4.5, rod.BFLedIntensities[3]);
            Assert.Equal(XOffsets, rod.SpatialXAlignOffsets);
            Assert.Equal(YOffsets, rod.SpatialYAlignOffsets);
            // No DC offsets are in the header, so 6 channels × ChannelWidth zeros are expected.
            Assert.Equal(new double[6 * Host.ChannelWidth], rod.DCOffsets);
            Assert.True(rod.AllowPostProcessing);

            // Only the max-size setting has flags set, so the object classifier holds one item.
            // Values appear only for enabled channels, so channel 1 with 800 reads as an empty
            // string.
            CClassifierItem maxSize = Assert.Single(rod.ObjectClassifier.Cast());
            Assert.Equal("MaxSizeEnabled", maxSize.Name);
            Assert.Equal(new[] { "true", "false", "true", "false", "false", "false" }, maxSize.ChEnabledFlags.Head(6));
            Assert.Equal(new[] { "900", "", "700", "", "", "" }, maxSize.ChValues.Head(6));
            CClassifierItem minSize = Assert.Single(rod.BeadClassifier.Cast());
            // The channel attribute 1 lands in Channel_2 here, and at index 1 in the store below.
            Assert.Equal("MinSizeEnabled", minSize.Name);
            Assert.Equal("true", minSize.Channel_2Enabled);
            Assert.Equal("25", minSize.Channel_2);

            // The settings went into the store, which was then serialized into the header fields.
            Assert.Equal(7.5, IConfigDB.AssayDB.Fluidics.CoreSize.Get());
            Assert.Equal(3, IConfigDB.AssayDB.Illumination.BFMode.Get());
            Assert.Equal(new[] { 1, 2, 3, 0, 1, 2 }, IConfigDB.AssayDB.Imaging.CameraStages.Get());
            Assert.Equal(XOffsets, IConfigDB.InspireDB.ASSIST.XOffsets.Get());
            Assert.True(IConfigDB.AssayDB.Imaging.ObjectClassifierMaxSizeEnabled.GetAt(2));
            Assert.Equal(700, IConfigDB.AssayDB.Imaging.ObjectClassifierMaxSize.GetAt(2));
            Assert.True(IConfigDB.AssayDB.Imaging.BeadClassifierMinSizeEnabled.GetAt(1));
            Assert.Equal(25, IConfigDB.AssayDB.Imaging.BeadClassifierMinSize.GetAt(1));
            Assert.Contains("<AssayDB>", rod.CollectionInformation);
            Assert.Contains("<InspireDB>", rod.InspireDBInformation);
        }

        [Fact]
        public void EditTagHoldingFalseAllowsPostProcessingOnlyOnDevelopmentMachines()
        {
            Host.Configure();
            string path = WriteOldHeader("FALSE");
            string appData = CImageStreamTIFF.AppDataPath;
            try
            {
                // A fresh, empty folder, so no userconfig.xml is present yet.
                CImageStreamTIFF.AppDataPath = Directory.CreateDirectory(Host.NewFile("appdata")).FullName;
                CRODFile plain = Host.ReadRawFile(path);
                // Without a userconfig.xml, FALSE forbids post-processing while object cut is
                // reported on.
                Assert.False(plain.AllowPostProcessing);
                Assert.True(plain.IsObjectCutOn);

                File.WriteAllText(Path.Combine(CImageStreamTIFF.AppDataPath, "userconfig.xml"),
                    "<Values><Development>VISIBLE</Development></Values>");
                // Development set to VISIBLE lets the same FALSE file be post-processed.
                Assert.True(Host.ReadRawFile(path).AllowPostProcessing);
                // NOTALLOWED stays forbidden even with the development setting present.
                Assert.False(Host.ReadRawFile(WriteOldHeader("NOTALLOWED")).AllowPostProcessing);
            }
            finally
            {
                CImageStreamTIFF.AppDataPath = appData;
            }
        }
    }
}
