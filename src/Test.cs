/*
 * Holds a public static flag, off by default, and a fixed time string.
 */
namespace XIFF
{
    public class Test
    {
        public static bool ConstantOutput = false;
        public static string ConstantTime = "12:34:56";
    }
}
