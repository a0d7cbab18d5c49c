using System;
using System.IO;
using System.Linq;
using Xunit;

namespace XIFF.Tests
{
    /// <summary>
    /// Physical channels are positions in the ChannelsInUse flags; image (CIF) channels number only
    /// the flags that are set.
    /// </summary>
    public class ChannelAndFeatureTests
    {
        [Fact]
        public void ChannelIndexesMapBetweenPhysicalAndImageChannels()
        {
            CRODFile rod = Host.Scratch();
            // Channels 0, 2, 3 and 11 are in use, so they are image channels 0 to 3.
            rod.ChannelsInUse = new[] { true, false, true, true, false, false, false, false, false, false, false, true };
            Assert.Equal(0, rod.GetCIFChannel(0));
            // Unused channel 1 maps to image channel 0, the one for the used channel below it.
            Assert.Equal(0, rod.GetCIFChannel(1));
            Assert.Equal(2, rod.GetCIFChannel(3));
            Assert.Equal(3, rod.GetCIFChannel(11));
            // Index 12 is past the twelve flags, so it gives -1.
            Assert.Equal(-1, rod.GetCIFChannel(12));
            Assert.Equal(0, rod.GetPhysicalChannelIndex(0));
            Assert.Equal(3, rod.GetPhysicalChannelIndex(2));
            Assert.Equal(11, rod.GetPhysicalChannelIndex(3));
            // Only four channels are in use, so image channel 4 has no physical index.
            Assert.Equal(-1, rod.GetPhysicalChannelIndex(4));

            rod.ChannelsInUse = new bool[12];
            // With no channel in use, nothing at or below 5 is used, so it gives -1.
            Assert.Equal(-1, rod.GetCIFChannel(5));
            rod.finalize();
        }

        /// <summary>
        /// Layout: feature count and object count as floats, then 1..values as floats, then the
        /// statistics text as one byte per character.
        /// </summary>
        static byte[] FeatureData(float features, float objects, int values, string statistics)
        {
            return BitConverter.GetBytes(features).Concat(BitConverter.GetBytes(objects))
                .Concat(Enumerable.Range(1, values).SelectMany(i => BitConverter.GetBytes((float)i)))
                .Concat(statistics.Select(c => (byte)c)).ToArray();
        }

        [Fact]
        public void FeatureDataSplitsIntoBinaryPartAndStatistics()
        {
            CRODFile rod = Host.Scratch();
            byte[] data = FeatureData(3, 2, 6, "mean=4");
            byte[] binary = null;
            string statistics = null;
            rod.GetInspireFeatureAndStatisticsInfo(data, ref binary, ref statistics);
            // The binary part is 8 header bytes plus 3 × 2 floats of 4 bytes: 8 + 24 = 32.
            Assert.Equal(data.Take(32), binary);
            Assert.Equal("mean=4", statistics);

            // 30 × 20 values need 2408 bytes, but the data holds only 32.
            Assert.Throws<InvalidDataException>(() => rod.GetInspireFeatureAndStatisticsInfo(FeatureData(30, 20, 6, ""), ref binary, ref statistics));
            Assert.Throws<InvalidDataException>(() => rod.GetInspireFeatureAndStatisticsInfo(FeatureData(-1, 2, 6, ""), ref binary, ref statistics));
            rod.finalize();
        }
    }
}
