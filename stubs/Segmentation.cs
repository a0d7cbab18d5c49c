// Stand-in for the segmentation library CsSegmentation, which the product does not ship here:
// a plain threshold segmentation with the one constructor and method that XIFF calls.
namespace CsSegmentation
{
    public class McSegmentation
    {
        public McSegmentation(int saturationLevel)
        {
        }

        /// <summary>
        /// image holds height rows of channelCount channels side by side, each channelWidth
        /// 16-bit little-endian pixels wide; segData gets one byte per pixel in the same layout:
        /// 1 above threshold, 0 elsewhere, and 0 wherever a given mask byte is 0.
        /// </summary>
        public unsafe void segment(byte* image, byte* segData, int channelWidth, int channelCount, int height,
            int threshold, byte* mask, int isFlowSight)
        {
            ushort* pixels = (ushort*)image;
            int count = channelWidth * channelCount * height;
            for (int i = 0; i < count; i++)
            {
                segData[i] = (byte)(pixels[i] > threshold && (mask == null || mask[i] != 0) ? 1 : 0);
            }
        }
    }
}
