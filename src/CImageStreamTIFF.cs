/*
 * Reads and writes a TIFF-style file that chains many image file directories (IFDs): image IFDs
 * hold grayscale pixel strips, mask IFDs hold one byte per pixel, and an information IFD is what
 * header-only opening looks for. ImageFileDirectory and its subclasses build each directory in
 * memory as 12-byte entries keyed by tag, with values over four bytes kept in a separate list. Its
 * write() lays out the count, the entries, the next-IFD link and those values, patching offsets as
 * it goes. CImageStreamTIFF opens the file (writing the header on create, or walking the chain
 * into myIFDList on open), appends IFDs by patching the link recorded in myLastLinkLocation, and
 * reads strips back through native XGS and RLE codecs. Stored offsets are 32-bit, so readers
 * rebuild offsets past 4 GiB from the 4 GiB block that holds the IFD, and most stream failures
 * reopen the file through CheckedFileStreamCreation and retry.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace XIFF
{
    /// <summary>
    /// This class provides the mechanism to access Jalrelin image files.
    /// </summary>
    public class CImageStreamTIFF
    {
        #region Public Member Variables
        /// <summary>
        /// Folder under the user's roaming application-data directory where GetNewDbFilename builds
        /// its paths; it is created on demand by that method, not when this field is initialised.
        /// </summary>
        public static string AppDataPath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), "Jalrelin Corporation" );
        public static string IDEASVersion = "";
        public string Version = "";
        
        #endregion

        #region File Attributes
        /// <summary>
        /// Path passed to the constructors; CheckedFileStreamCreation reopens this same path after
        /// every stream failure, so it must stay valid for the life of the instance.
        /// </summary>
        string myFileName;
        /// <summary>
        /// Mode for the next open. CheckedFileStreamCreation switches Create and CreateNew to Open
        /// after the first successful creation, so a later reopen keeps the data already written
        /// instead of truncating or failing.
        /// </summary>
        FileMode myFileMode;
        /// <summary>
        /// Used only when opening an existing file; for Create and CreateNew the stream is always
        /// reopened with ReadWrite access.
        /// </summary>
        FileAccess myAccessMode = FileAccess.ReadWrite;
        /// <summary>
        /// Overwritten with ReadWrite on every open, whatever the constructor was given.
        /// </summary>
        FileShare myShareMode = FileShare.ReadWrite;
        /// <summary>
        /// The one stream shared by every read and write; each access seeks to an absolute position
        /// first, and GetIFD and GetImageBytes lock on the instance around their seek-and-read
        /// sequences.
        /// </summary>
        protected FileStream myFileStream;
        /// <summary>
        /// File position of the 4-byte next-IFD link that the next AddIFD overwrites: 4, the
        /// header's first-IFD field, right after creating a file, then the link field returned by
        /// each IFD written through AddIFD or UpdateLastIFD.
        /// </summary>
        long myLastLinkLocation;
        /// <summary>
        /// IFD offsets as boxed long values in chain order. buildIFDList fills it with the whole
        /// chain, SeekToInformationIFD with the information IFD alone, finalize clears it, and
        /// AddIFD does not append to it.
        /// </summary>
        public ArrayList myIFDList = new ArrayList( 100 ); // IFD List
        /// <summary>
        /// Eight-byte header written at offset 0 on create; bytes 4 to 7 hold the offset of the
        /// first IFD and stay zero until AddIFD or updateIIFDLocInIFDList writes one there.
        /// </summary>
        byte[] myFileHdr = { 73, 73, 42, 0, 0, 0, 0, 0 };
        /// <summary>
        /// Maps an 8-bit gray level to the 32-bit pixel value used by GetImage; filled by
        /// initializeColorMaps.
        /// </summary>
        int[] myColormap = new int[256];
        /// <summary>
        /// One slot per possible 16-bit sample, so GetImage can index it with a scaled sample
        /// directly instead of shifting it down to 8 bits first.
        /// </summary>
        int[] myColormap16 = new int[256 * 256];
        /// <summary>
        /// Filled by SeekToInformationIFD, which reports its failures here instead of throwing.
        /// </summary>
        string myErrorMessage = "";
        /// <summary>
        /// Static and shared by all instances: every stream that finalize or
        /// CheckedFileStreamCreation closes is appended here and never removed.
        /// </summary>
        static ArrayList myOldFileStreams = new ArrayList();
        #endregion

        #region Constants
        // Data types
        public const ushort TIFF_BYTE = 1;
        public const ushort TIFF_ASCII = 2;
        public const ushort TIFF_SHORT = 3;
        public const ushort TIFF_LONG = 4;
        public const ushort TIFF_RATIONAL = 5;
        public const ushort TIFF_SBYTE = 6;
        public const ushort TIFF_UNDEFINED = 7;
        public const ushort TIFF_SSHORT = 8;
        public const ushort TIFF_SLONG = 9;
        public const ushort TIFF_SRATIONAL = 10;
        public const ushort TIFF_FLOAT = 11;
        public const ushort TIFF_DOUBLE = 12;

        /// <summary>
        /// Values of the TIFF_IMAGESTREAM_IFDTYPE entry. GetImageBytes and GetImage read pixels
        /// only from IMAGE_IFD and MASK_IFD, and SeekToInformationIFD stops at the first
        /// INFORMATION_IFD.
        /// </summary>
        public const ushort INFORMATION_IFD = 1;
        public const ushort IMAGE_IFD = 2;
        public const ushort MASK_IFD = 3;

        // Data buffer options
        public const ushort DECOMPRESS = 1;
        public const ushort NO_DECOMPRESS = 2;
        /// <summary>
        /// Values for the bool compressed argument of the Grayscale16IFD constructor that takes
        /// one.
        /// </summary>
        public const bool COMPRESSED = true;
        public const bool UNCOMPRESSED = false;
        /// <summary>
        /// Values stored in the TIFF_COMPRESSION entry. COMPRESSION_TYPE_NONE has the same value as
        /// TIFF_COMPRESSION_NONE, so the image and mask readers test the same number under two
        /// names; XGS marks compressed 16-bit image strips and RLE marks compressed mask strips.
        /// </summary>
        public const ushort COMPRESSION_TYPE_NONE = 1;
        public const ushort COMPRESSION_TYPE_XGS = 30817;
        public const ushort COMPRESSION_TYPE_RLE = 30818;

        // General Standard Tags
	
        public const ushort TIFF_SUBFILE_TYPE	             = 254; // New Subfile type
        public const ushort TIFF_IMGWIDTH                    = 256; // Image width
        public const ushort TIFF_IMGLENGTH                   = 257; // Image length (height)
        public const ushort TIFF_BITS_PER_SAMPLE	         = 258; // Bits/sample
        public const ushort TIFF_COMPRESSION	             = 259; // Data compression technique
        public const ushort TIFF_PHOTOMETRIC    	         = 262; // Photometric interpretation
        public const ushort TIFF_FILL_ORDER                  = 266; // Logical order of 2D data storage
        public const ushort TIFF_STRIP_OFFSETS   	         = 273; // Strip data offsets (in bytes)
        public const ushort TIFF_SAMPLES_PER_PIXEL	         = 277; // Samples per pixel
        public const ushort TIFF_ROWS_PER_STRIP      	     = 278; // Rows per strip of data
        public const ushort TIFF_STRIP_BYTES                 = 279; // Bytes counts for strips
        public const ushort TIFF_XRES              	         = 282; // Pixels/resolution in x
        public const ushort TIFF_YRES      	                 = 283; // Pixels/resolution in y
        public const ushort TIFF_PLANAR_CONFIG     	         = 284; // Data Organization
        public const ushort TIFF_RESUNITS  		   	         = 296; // Units of measure resolution
        public const ushort TIFF_SW_VERSION     	         = 305; // Name and version number of software package
        public const ushort TIFF_DATE_TIME    		         = 306; // Creation date and time
        public const ushort TIFF_IMAGE_DESCRIPTION	         = 270; // Print this out as a description

        // Image stream custom tags
        public const ushort TIFF_IMAGESTREAM_CHANNEL_COUNT = 33000;
        public const ushort TIFF_IMAGESTREAM_PARAMS = 33001;
        public const ushort TIFF_IMAGESTREAM_IFDTYPE = 33002;
        public const ushort TIFF_IMAGESTREAM_OBJECT_ID = 33003;
        public const ushort TIFF_IMAGESTREAM_ACQTIME = 33004;
        public const ushort TIFF_IMAGESTREAM_USER_ID = 33005;
        public const ushort TIFF_IMAGESTREAM_INSTRUMENT_ID = 33006;
        public const ushort TIFF_IMAGESTREAM_FILTER_STACK = 33007;
        public const ushort TIFF_IMAGESTREAM_PROBE_CONFIG = 33008;
        public const ushort TIFF_IMAGESTREAM_CHANNEL_WIDTH = 33009;
        public const ushort TIFF_IMAGESTREAM_CAMERA_GAINS = 33010;
        public const ushort TIFF_IMAGESTREAM_X_SPATIAL_OFFSETS = 33011;
        public const ushort TIFF_IMAGESTREAM_FLOW_SPEED = 33012;
        public const ushort TIFF_IMAGESTREAM_CORE_SIZE = 33013;
        public const ushort TIFF_IMAGESTREAM_BF_INTENSITY = 33014;
        public const ushort TIFF_IMAGESTREAM_EXC_INTENSITY = 33015;
        public const ushort TIFF_IMAGESTREAM_CAMERA_LINENUM = 33016;
        public const ushort TIFF_IMAGESTREAM_CAMERA_TIME = 33017;
        public const ushort TIFF_IMAGESTREAM_OBJECT_COUNT = 33018;
        public const ushort TIFF_IMAGESTREAM_REFERENCE_CHANNEL = 33019;
        public const ushort TIFF_IMAGESTREAM_CROSSTALK_MATRIX = 33020;
        public const ushort TIFF_IMAGESTREAM_Y_SPATIAL_OFFSETS = 33021;
        public const ushort TIFF_IMAGESTREAM_BITS_PER_PIXEL = 33022;
        public const ushort TIFF_IMAGESTREAM_XTALK_MATRIX_NAME = 33023;
        public const ushort TIFF_IMAGESTREAM_RAW_OBJECT_ID = 33024;
        public const ushort TIFF_IMAGESTREAM_DC_OFFSETS = 33025;
        public const ushort TIFF_IMAGESTREAM_RIF_FILENAME = 33026;
        public const ushort TIFF_IMAGESTREAM_COLLECTION_INFO = 33027;
        public const ushort TIFF_IMAGESTREAM_GAINS = 33028;
        public const ushort TIFF_IMAGESTREAM_MERGED_CIF = 33029;
        public const ushort TIFF_IMAGESTREAM_MERGED_RIFFILES = 33030;
        public const ushort TIFF_IMAGESTREAM_EXC_CH1_KERNEL = 33035;
        public const ushort TIFF_IMAGESTREAM_EXC_CH2_KERNEL = 33036;
        public const ushort TIFF_IMAGESTREAM_EXC_CH3_KERNEL = 33037;
        public const ushort TIFF_IMAGESTREAM_EXC_CH4_KERNEL = 33038;
        public const ushort TIFF_IMAGESTREAM_EXC_CH5_KERNEL = 33039;
        public const ushort TIFF_IMAGESTREAM_EXC_CH6_KERNEL = 33040;
        public const ushort TIFF_IMAGESTREAM_BF_CH2_KERNEL = 33041;
        public const ushort TIFF_IMAGESTREAM_BF_CH3_KERNEL = 33042;
        public const ushort TIFF_IMAGESTREAM_BF_CH4_KERNEL = 33043;
        public const ushort TIFF_IMAGESTREAM_BF_CH5_KERNEL = 33044;
        public const ushort TIFF_IMAGESTREAM_BF_CH6_KERNEL = 33045;
        public const ushort TIFF_IMAGESTREAM_EDF_CALIB_KERNEL_WIDTH = 33046;
        public const ushort TIFF_IMAGESTREAM_EDF_CALIB_KERNEL_HEIGHT = 33047;
        public const ushort TIFF_IMAGESTREAM_EXC_KERNEL_X_OFFSET = 33048;
        public const ushort TIFF_IMAGESTREAM_EXC_KERNEL_Y_OFFSET = 33049;
        public const ushort TIFF_IMAGESTREAM_BF_KERNEL_X_OFFSET = 33050;
        public const ushort TIFF_IMAGESTREAM_BF_KERNEL_Y_OFFSET = 33051;
        public const ushort TIFF_IMAGESTREAM_BG_MEAN = 33052;
        public const ushort TIFF_IMAGESTREAM_BG_STD = 33053;
        public const ushort TIFF_IMAGESTREAM_SATURATION_COUNT = 33054;
        public const ushort TIFF_IMAGESTREAM_SATURATION_PERCENT = 33055;
        public const ushort TIFF_IMAGESTREAM_OBJECT_CENTER_X = 33056;
        public const ushort TIFF_IMAGESTREAM_OBJECT_CENTER_Y = 33057;
        public const ushort TIFF_IMAGESTREAM_INSPIRE_DB = 33064;
        public const ushort TIFF_IMAGESTREAM_INSTRUMENT_DB = 33065;
        public const ushort TIFF_IMAGESTREAM_SW_VERSION = 33066;
        public const ushort TIFF_IMAGESTREAM_WELLPLATE_DB = 33067;
        public const ushort TIFF_IMAGESTREAM_HOR_OFFSET_AVERAGE = 33068;
        public const ushort TIFF_IMAGESTREAM_INSPIRE_VERSION = 33069;
        public const ushort TIFF_IMAGESTREAM_RIF_OBJECT_COUNT = 33070;
        public const ushort TIFF_IMAGESTREAM_RAW_CENTROID_X = 33071;
        public const ushort TIFF_IMAGESTREAM_RAW_CENTROID_Y = 33072;
        public const ushort TIFF_IMAGESTREAM_SAMPLE_VOLUME = 33073;
        public const ushort TIFF_IMAGESTREAM_OBJECT_ROI_LEFT = 33074;
        public const ushort TIFF_IMAGESTREAM_OBJECT_ROI_RIGHT = 33075;
        public const ushort TIFF_IMAGESTREAM_OBJECT_ROI_TOP = 33076;
        public const ushort TIFF_IMAGESTREAM_OBJECT_ROI_BOTTOM = 33077;
        public const ushort TIFF_IMAGESTREAM_USAGE_MONITOR = 33078;
        public const ushort TIFF_IMAGESTREAM_ALLOW_POST_PROCESSING = 33079;
        public const ushort TIFF_IMAGESTREAM_FEATURE_OFFSET = 33080;
        public const ushort TIFF_IMAGESTREAM_INSPIRE_FEATURE_INFO = 33081;
        public const ushort TIFF_IMAGESTREAM_INSPIRE_BINARY_FEATURE = 33082;
        public const ushort TIFF_IMAGESTREAM_INSPIRE_BINARY_FEATURE_INFO = 33083;
        public const ushort TIFF_IMAGESTREAM_INSPIRE_POPULATION_STATISTICS_INFO = 33084;
	
        // Photometric Interpretation
        public const ushort TIFF_IMAGE_ONE_OF_MANY = 2; // one image of a file containing multiple images
        public const ushort TIFF_IMAGE_TRANSPARENCY = 4; // A given image has a transparency mask pair

        // Compression types
        public const ushort TIFF_COMPRESSION_NONE = 1; // No Compression or Unknown Data Compression Scheme
        public const ushort TIFF_COMPRESSION_JALRELIN = 33001; // Jalrelin Custom Compression type

        // Photometric Types
        public const ushort TIFF_PHOTO_W_IS_0 = 0; // White is zero
        public const ushort TIFF_PHOTO_B_IS_0	= 1; // Black is zero
        public const ushort TIFF_PHOTO_TRANSPARENCY_MASK = 4;  // A given image has a transparency mask pair

        // Resolution Unit Type
        public const ushort TIFF_UNITS_UNSPECED = 0;
        public const ushort TIFF_UNITS_INCHES   = 1;
        public const ushort TIFF_UNITS_CM   = 2;
        #endregion

        #region DLLImports

        /// <summary>
        /// Native codecs in Compression.dll called with the cdecl convention; managed arrays are
        /// marshalled to the calls and the [Out] buffers are copied back afterwards. Callers here
        /// allocate output buffers of the full uncompressed size, read a negative return as
        /// failure, and take a compressor's return as the number of compressed bytes written.
        /// </summary>
        [DllImport("Compression.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int byte_rle_compress(
            [Out] byte[] output,
            byte[] input,
            int nbytes);

        /// <summary>
        /// ReadISMaskIFD passes width × height as nbytes, the size of the decoded mask, and the
        /// stored strip length as nbytez.
        /// </summary>
        [DllImport("Compression.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int byte_rle_decompress(
            [Out] byte[] output,
            int nbytes,
            byte[] input,
            int nbytez);

        [DllImport("Compression.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int short_xgs_compress(
            [Out] byte[] output,
            short[] input,
            int nrows,
            int ncols);

        /// <summary>
        /// Takes 16-bit samples packed two bytes per pixel; the Grayscale16IFD constructors pass
        /// the image height as nrows and the width as ncols.
        /// </summary>
        [DllImport("Compression.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int byte16_xgs_compress(
            [Out] byte[] output,
            byte[] input,
            int nrows,
            int ncols);


        [DllImport("Compression.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int short_xgs_decompress(
            [Out] Int16[] output,
            int nrows,
            int ncols,
            byte[] input,
            int nbytez);

        /// <summary>
        /// ReadISImageIFD passes an output buffer of 2 × width × height bytes and the stored strip
        /// length as nbytez.
        /// </summary>
        [DllImport("Compression.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int byte16_xgs_decompress(
            [Out] byte[] output,
            int nrows,
            int ncols,
            byte[] input,
            int nbytez);

        
        #endregion

        #region General Methods

        /// <summary>
        /// Only the folder is created; the returned path names a file that does not exist yet and
        /// is left to the caller to create.
        /// </summary>
        public static string GetNewDbFilename()
        {
            Directory.CreateDirectory( AppDataPath );
            string s = System.IO.Path.Combine( AppDataPath, "x" + Path.GetRandomFileName() );

            return s;
        }
        #endregion


        #region IFD class stuff
        /// <summary>
        /// One IFD held in memory. myDirEntryList maps each tag to its 12-byte entry (tag, type,
        /// count, value or offset), and myEntryDataList maps tags whose values exceed four bytes to
        /// those bytes. The Add methods fill both lists for writing, GetIFD fills them from disk,
        /// and write() serialises them; adding a tag that is already present throws
        /// ArgumentException from SortedList.Add.
        /// </summary>
        public class ImageFileDirectory
        {
            /// <summary>
            /// Keys are boxed ushort values; SortedList compares keys through IComparable, so
            /// lookups must also pass a ushort, since comparing a boxed ushort with a boxed int
            /// throws.
            /// </summary>
            SortedList myDirEntryList = new SortedList();
            /// <summary>
            /// Holds only tags whose value does not fit in the entry's last four bytes; write()
            /// places each such value after the link field and patches the matching entry's offset.
            /// </summary>
            SortedList myEntryDataList = new SortedList();
            /// <summary>
            /// Scratch entry reused by every Add method and cloned when stored, so no two stored
            /// entries share this buffer.
            /// </summary>
            byte[] myDirEntryAsBytes = new byte[12];

            /// <summary>
            /// File positions that write() fills in: the start of the SAMPLE_VOLUME data and the
            /// 12-byte entries of CHANNEL_WIDTH and OBJECT_COUNT; each stays zero when its tag is
            /// absent or the IFD has not been written.
            /// </summary>
            public long FileLocationForObjectCountDirEntry;
            public long FileLocationForChannelWidthDirEntry;
            public long FileLocationForSampleVolumeDirEntry;
            /// <summary>
            /// File position of this IFD, set by GetIFD; ReadISImageIFD and ReadISMaskIFD use it to
            /// decide which 4 GiB block the 32-bit strip offset belongs to.
            /// </summary>
            public long Offset;

            public ImageFileDirectory()
            {
            }

            /// <summary>
            /// Stores raw bytes under a tag. Values of up to four bytes go inline, zero-padded;
            /// longer ones are cloned into myEntryDataList and the offset field is left zero for
            /// write() to fill. A null array adds nothing.
            /// </summary>
            public void AddByteArrayEntry(ushort tag, ushort type, byte[] entryData)
            {
                if (entryData != null)
                {
                    // BitConverter uses the machine's byte order, and the tag, type and count
                    // bytes are copied in that order.
                    byte[] bt = BitConverter.GetBytes(tag);
                    for (int i = 0; i < 2; i++)
                    {
                        myDirEntryAsBytes[i] = bt[i];
                    }

                    byte[] type_bytes = BitConverter.GetBytes(type);
                    for (int i = 0; i < 2; i++)
                    {
                        myDirEntryAsBytes[2 + i] = type_bytes[i];
                    }

                    // The count is measured in units of the declared type: 4096 bytes declared as
                    // TIFF_LONG give a count of 1024.
                    byte[] count = BitConverter.GetBytes(entryData.Length / CImageStreamTIFF.TypeSize(type));
                    for (int i = 0; i < 4; i++)
                    {
                        myDirEntryAsBytes[4 + i] = count[i];
                    }

                    if (entryData.Length > 4)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            myDirEntryAsBytes[8 + i] = 0;
                        }
                        // Cloning keeps later changes to the caller's array out of what gets
                        // written.
                        myEntryDataList.Add(tag, entryData.Clone());
                    }
                    else
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            // Values shorter than four bytes are padded with zeros, so a 2-byte
                            // value fills bytes 8 and 9 and leaves 10 and 11 zero.
                            myDirEntryAsBytes[8 + i] = i < entryData.Length ? entryData[i] : (byte)0;
                        }
                    }

                    myDirEntryList.Add(tag, myDirEntryAsBytes.Clone());
                }
            }

            /// <summary>
            /// Count is the number of shorts. Up to two shorts fit in the four value bytes; more
            /// are packed into myEntryDataList. entryData must not be null, since its Length is
            /// read before any check.
            /// </summary>
            public void AddUnsignedShortArrayEntry(ushort tag, ushort type, ushort[] entryData)
            {
                byte[] bt = BitConverter.GetBytes(tag);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[i] = bt[i];
                }

                byte[] type_bytes = BitConverter.GetBytes(type);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[2 + i] = type_bytes[i];
                }

                byte[] count = BitConverter.GetBytes(entryData.Length);
                for (int i = 0; i < 4; i++)
                {
                    myDirEntryAsBytes[4 + i] = count[i];
                }

                // Three or more shorts need six or more bytes, so they move out of line.
                if (entryData.Length > 2)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        myDirEntryAsBytes[8 + i] = 0;
                    }
                    byte[] newEntry = new byte[entryData.Length * 2];
                    for (int i = 0; i < entryData.Length; i++)
                    {
                        // Low byte first: 300 becomes 44 then 1, independent of the machine's byte
                        // order.
                        newEntry[2 * i] = (byte)(entryData[i] % 256);
                        newEntry[2 * i + 1] = (byte)(entryData[i] / 256);
                    }
                    myEntryDataList.Add(tag, newEntry);
                }
                else
                {
                    for (int i = 0; i < 2; i++)
                    {
                        // With a single value the second short slot is filled with zeros.
                        myDirEntryAsBytes[8 + (2 * i)] = i < entryData.Length ? (byte)(entryData[i] % 256) : (byte)0;
                        myDirEntryAsBytes[8 + (2 * i) + 1] = i < entryData.Length ? (byte)(entryData[i] / 256) : (byte)0;
                    }
                }

                myDirEntryList.Add(tag, myDirEntryAsBytes.Clone());
            }

            /// <summary>
            /// Always stores the four value bytes inline; the count is 4 divided by the type size,
            /// so TIFF_LONG gives 1 and TIFF_SHORT would give 2.
            /// </summary>
            public void AddUnsignedLongEntry(ushort tag, ushort type, uint entryData)
            {
                byte[] bt = BitConverter.GetBytes(tag);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[i] = bt[i];
                }

                byte[] type_bytes = BitConverter.GetBytes(type);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[2 + i] = type_bytes[i];
                }

                byte[] count = BitConverter.GetBytes(4 / TypeSize(type));
                for (int i = 0; i < 4; i++)
                {
                    myDirEntryAsBytes[4 + i] = count[i];
                }

                byte[] u_long_bytes = BitConverter.GetBytes(entryData);
                for (int i = 0; i < 4; i++)
                {
                    myDirEntryAsBytes[8 + i] = u_long_bytes[i];
                }

                myDirEntryList.Add(tag, myDirEntryAsBytes.Clone());
            }

            /// <summary>
            /// Signed counterpart of AddUnsignedLongEntry with the same inline layout;
            /// AddIFD(newIFD, objectID) uses it to add the OBJECT_ID entry.
            /// </summary>
            public void AddLongEntry(ushort tag, ushort type, int entryData)
            {
                byte[] bt = BitConverter.GetBytes(tag);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[i] = bt[i];
                }

                byte[] type_bytes = BitConverter.GetBytes(type);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[2 + i] = type_bytes[i];
                }

                byte[] count = BitConverter.GetBytes(4 / TypeSize(type));
                for (int i = 0; i < 4; i++)
                {
                    myDirEntryAsBytes[4 + i] = count[i];
                }

                byte[] u_long_bytes = BitConverter.GetBytes(entryData);
                for (int i = 0; i < 4; i++)
                {
                    myDirEntryAsBytes[8 + i] = u_long_bytes[i];
                }

                myDirEntryList.Add(tag, myDirEntryAsBytes.Clone());
            }

            /// <summary>
            /// Always stored out of line. Each element takes 8 bytes, BitConverter's size for a
            /// long, while the count is the element count, so {1, 1} gives a count of 2 and 16 data
            /// bytes.
            /// </summary>
            public void AddLongArrayEntry(ushort tag, ushort type, long[] laEntryData)
            {
                byte[] bt = BitConverter.GetBytes(tag);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[i] = bt[i];
                }

                byte[] type_bytes = BitConverter.GetBytes(type);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[2 + i] = type_bytes[i];
                }

                byte[] count = BitConverter.GetBytes(laEntryData.Length);
                for (int i = 0; i < 4; i++)
                {
                    myDirEntryAsBytes[4 + i] = count[i];
                }

                for (int i = 0; i < 4; i++)
                {
                    myDirEntryAsBytes[8 + i] = 0;
                }

                byte[] newEntry = new byte[laEntryData.Length * 8];
                for (int i = 0; i < laEntryData.Length; i++)
                {
                    byte[] bytes = BitConverter.GetBytes(laEntryData[i]);
                    for (int j = 0; j < bytes.Length; j++)
                    {
                        // bytes.Length is 8 for a long, so element i fills bytes 8i to 8i + 7.
                        newEntry[bytes.Length * i + j] = bytes[j];
                    }
                }

                myEntryDataList.Add(tag, newEntry);
                myDirEntryList.Add(tag, myDirEntryAsBytes.Clone());
            }

            /// <summary>
            /// The value goes in the first two value bytes; the count is 2 divided by the type
            /// size, giving 1 for TIFF_SHORT and 2 for TIFF_BYTE, as used for SUBFILE_TYPE and by
            /// MaskIFD for SAMPLES_PER_PIXEL.
            /// </summary>
            public void AddUnsignedShortEntry(ushort tag, ushort type, ushort entryData)
            {
                byte[] bt = BitConverter.GetBytes(tag);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[i] = bt[i];
                }

                byte[] type_bytes = BitConverter.GetBytes(type);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[2 + i] = type_bytes[i];
                }

                byte[] count = BitConverter.GetBytes(2 / TypeSize(type));
                for (int i = 0; i < 4; i++)
                {
                    myDirEntryAsBytes[4 + i] = count[i];
                }

                byte[] new_bytes = BitConverter.GetBytes(entryData);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[8 + i] = new_bytes[i];
                }

                myDirEntryList.Add(tag, myDirEntryAsBytes.Clone());
            }

            /// <summary>
            /// Signed counterpart of AddUnsignedShortEntry with the same layout.
            /// </summary>
            public void AddShortEntry(ushort tag, ushort type, short entryData)
            {
                byte[] bt = BitConverter.GetBytes(tag);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[i] = bt[i];
                }

                byte[] type_bytes = BitConverter.GetBytes(type);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[2 + i] = type_bytes[i];
                }

                byte[] count = BitConverter.GetBytes(2 / TypeSize(type));
                for (int i = 0; i < 4; i++)
                {
                    myDirEntryAsBytes[4 + i] = count[i];
                }

                byte[] new_bytes = BitConverter.GetBytes(entryData);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[8 + i] = new_bytes[i];
                }

                myDirEntryList.Add(tag, myDirEntryAsBytes.Clone());
            }

            /// <summary>
            /// Each char is cast to a byte, keeping only its low 8 bits, and no terminating zero is
            /// added, so the count equals the string length. Strings of up to four chars go inline:
            /// "abc" gives count 3 and bytes a, b, c, 0. An empty string gives count 0.
            /// </summary>
            public void AddStringEntry(ushort tag, ushort type, string strEntryData)
            {
                if (strEntryData == null)
                    return;
                byte[] bt = BitConverter.GetBytes(tag);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[i] = bt[i];
                }

                byte[] type_bytes = BitConverter.GetBytes(type);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[2 + i] = type_bytes[i];
                }

                byte[] count = BitConverter.GetBytes(strEntryData.Length);
                for (int i = 0; i < 4; i++)
                {
                    myDirEntryAsBytes[4 + i] = count[i];
                }

                if (strEntryData.Length > 4)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        myDirEntryAsBytes[8 + i] = 0;
                    }
                    byte[] newEntry = new byte[strEntryData.Length];
                    for (int i = 0; i < strEntryData.Length; i++)
                    {
                        newEntry[i] = (byte)strEntryData[i];
                    }
                    myEntryDataList.Add(tag, newEntry);
                }
                else
                {
                    for (int i = 0; i < 4 && (strEntryData.Length > i); i++)
                    {
                        myDirEntryAsBytes[8 + i] = (byte)strEntryData[i];
                    }
                }

                myDirEntryList.Add(tag, myDirEntryAsBytes.Clone());
            }

            /// <summary>
            /// Appends '|' after every element, including the last, and always stores the result
            /// out of line: {"ab", "c"} becomes "ab|c|" with a count of 5. Each char keeps only its
            /// low byte.
            /// </summary>
            public void AddStringArrayEntry(ushort tag, ushort type, string[] straEntryData)
            {
                int byteIndex = 0;
                byte[] bt = BitConverter.GetBytes(tag);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[i] = bt[i];
                }

                byte[] type_bytes = BitConverter.GetBytes(type);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[2 + i] = type_bytes[i];
                }

                uint length = 0;
                for (int i = 0; i < straEntryData.Length; i++)
                {
                    length += (uint)straEntryData[i].Length;
                }

                // One extra byte per string for its trailing '|'.
                length += (uint)straEntryData.Length;

                byte[] count = BitConverter.GetBytes(length);
                for (int i = 0; i < 4; i++)
                {
                    myDirEntryAsBytes[4 + i] = count[i];
                }

                for (int i = 0; i < 4; i++)
                {
                    myDirEntryAsBytes[8 + i] = 0;
                }

                // byteIndex walks this buffer exactly once per char and once per separator, ending
                // at length.
                byte[] newEntry = new byte[length];
                for (int i = 0; i < straEntryData.Length; i++)
                {
                    for (int j = 0; j < straEntryData[i].Length; j++)
                    {
                        newEntry[byteIndex++] = (byte)straEntryData[i][j];
                    }
                    newEntry[byteIndex++] = (byte)'|';
                }

                myEntryDataList.Add(tag, newEntry);
                myDirEntryList.Add(tag, myDirEntryAsBytes.Clone());
            }

            /// <summary>
            /// An 8-byte double never fits inline, so it always goes to myEntryDataList; the count
            /// 8 / TypeSize gives 1 for TIFF_DOUBLE.
            /// </summary>
            public void AddDoubleEntry(ushort tag, ushort type, double dEntryData)
            {
                byte[] bt = BitConverter.GetBytes(tag);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[i] = bt[i];
                }

                byte[] type_bytes = BitConverter.GetBytes(type);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[2 + i] = type_bytes[i];
                }

                byte[] count = BitConverter.GetBytes(8 / TypeSize(type));
                for (int i = 0; i < 4; i++)
                {
                    myDirEntryAsBytes[4 + i] = count[i];
                }

                for (int i = 0; i < 4; i++)
                {
                    myDirEntryAsBytes[8 + i] = 0;
                }

                byte[] newEntry = BitConverter.GetBytes(dEntryData);
                myEntryDataList.Add(tag, newEntry.Clone());
                myDirEntryList.Add(tag, myDirEntryAsBytes.Clone());
            }

            /// <summary>
            /// 8 bytes per element, stored out of line with count equal to the element count; an
            /// empty array gives count 0 and an empty data block.
            /// </summary>
            public void AddDoubleArrayEntry(ushort tag, ushort type, double[] daEntryData)
            {
                byte[] bt = BitConverter.GetBytes(tag);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[i] = bt[i];
                }

                byte[] type_bytes = BitConverter.GetBytes(type);
                for (int i = 0; i < 2; i++)
                {
                    myDirEntryAsBytes[2 + i] = type_bytes[i];
                }

                byte[] count = BitConverter.GetBytes(daEntryData.Length);
                for (int i = 0; i < 4; i++)
                {
                    myDirEntryAsBytes[4 + i] = count[i];
                }

                for (int i = 0; i < 4; i++)
                {
                    myDirEntryAsBytes[8 + i] = 0;
                }

                byte[] newEntry = new byte[daEntryData.Length * 8];
                for (int i = 0; i < daEntryData.Length; i++)
                {
                    byte[] bytes = BitConverter.GetBytes(daEntryData[i]);
                    for (int j = 0; j < bytes.Length; j++)
                    {
                        newEntry[bytes.Length * i + j] = bytes[j];
                    }
                }

                myEntryDataList.Add(tag, newEntry);
                myDirEntryList.Add(tag, myDirEntryAsBytes.Clone());
            }

            /// <summary>
            /// Returns the live list, not a copy; GetIFD fills a fresh directory through it.
            /// </summary>
            public SortedList GetDirEntryList()
            {
                return myDirEntryList;
            }

            public SortedList GetEntryDataList()
            {
                return myEntryDataList;
            }

            /// <summary>
            /// Returns null when the tag is absent; callers that hand the result straight to
            /// BitConverter then throw ArgumentNullException.
            /// </summary>
            public byte[] GetDirEntry(ushort tag)
            {
                return myDirEntryList[tag] as byte[];
            }

            /// <summary>
            /// Null when the tag is absent or its value was stored inline.
            /// </summary>
            public byte[] GetEntryData(ushort tag)
            {
                return myEntryDataList[tag] as byte[];
            }

            //
            // writes out the IFD object
            //
            public long write(FileStream myFileStream, long writePosition, long nextIFDLoc)
            {
                // Layout from writePosition: a 2-byte entry count, 12 bytes per entry, the 4-byte
                // next-IFD link, then every out-of-line value in tag order. With 20 entries at
                // 1000, the entries fill 1002 to 1241, the link sits at 1242 and the values begin
                // at 1246. Returns the link's position, which AddIFD keeps as the next place to
                // patch.
                try
                {
                    //write out the number of DirEntrys
                    myFileStream.Seek(writePosition, SeekOrigin.Begin);
                    int numDirEntries = myDirEntryList.Count;
                    byte[] num = System.BitConverter.GetBytes(numDirEntries);
                    // Only the first two bytes of the int's bytes are written, because the count
                    // field is 16 bits.
                    myFileStream.Write(num, 0, 2);

                    long dirEntryPosition = myFileStream.Seek(0, SeekOrigin.Current);
                    long nextIFDPosition = dirEntryPosition + 12 * numDirEntries;

                    //write out the next IFD loc
                    byte[] nextIFDBytes = BitConverter.GetBytes((uint)nextIFDLoc);
                    // Writing the link first leaves the stream just past it, so the out-of-line
                    // values follow directly; the entries are written last, once every offset is
                    // known.
                    myFileStream.Seek(nextIFDPosition, SeekOrigin.Begin);
                    myFileStream.Write(nextIFDBytes, 0, 4);

                    //write out the data for the DirEntrys that don't fit in the DirEntry
                    foreach (DictionaryEntry entry in myEntryDataList)
                    {
                        try
                        {
                            // An entry whose key or value is not of the expected type throws
                            // InvalidCastException and is skipped by the empty catch below.
                            byte[] entryData = (byte[])entry.Value;
                            byte[] dirEntry = (byte[])myDirEntryList[entry.Key];

                            // Where this value starts; it becomes the entry's offset below.
                            long entryDataLoc = myFileStream.Seek(0, SeekOrigin.Current);

                            // Records where the SAMPLE_VOLUME data itself starts, not its
                            // directory entry.
                            if ((ushort)entry.Key == CImageStreamTIFF.TIFF_IMAGESTREAM_SAMPLE_VOLUME)
                            {
                                FileLocationForSampleVolumeDirEntry = myFileStream.Position;
                            }

                            myFileStream.Write(entryData, 0, entryData.Length);

                            // the strip offsets entry holds a single strip
                            if ((ushort)entry.Key == CImageStreamTIFF.TIFF_STRIP_OFFSETS)
                            {
                                // The count becomes 1, so the entry describes one strip offset
                                // instead of a count of 4-byte units. ReadISImageIFD and
                                // ReadISMaskIFD reject any count above 1, and GetIFD then sees a
                                // 4-byte inline value and does not load the strip into memory.
                                byte[] stripCount = BitConverter.GetBytes(1);

                                for (int i = 0; i < 4; i++)
                                {
                                    dirEntry[i + 4] = stripCount[i];
                                }
                            }

                            // fix the directory pointer to the Data
                            byte[] loc = BitConverter.GetBytes((uint)entryDataLoc);
                            for (int i = 0; i < 4; i++)
                            {
                                dirEntry[i + 8] = loc[i];
                            }
                        }
                        catch (System.InvalidCastException)
                        {
                        }
                    }

                    //write out the DirEntrys
                    myFileStream.Seek(dirEntryPosition, SeekOrigin.Begin);
                    // The stream was left after the last value; entries go back into the gap
                    // reserved above, in ascending tag order.
                    foreach (DictionaryEntry entry in myDirEntryList)
                    {
                        byte[] dirEntry = (byte[])entry.Value;
                        ushort entryKey = (ushort)entry.Key;

                        // Records the position of the 12-byte entry, not of any out-of-line data.
                        if (entryKey == CImageStreamTIFF.TIFF_IMAGESTREAM_CHANNEL_WIDTH)
                        {
                            FileLocationForChannelWidthDirEntry = myFileStream.Position;
                        }
                        else if (entryKey == CImageStreamTIFF.TIFF_IMAGESTREAM_OBJECT_COUNT)
                        {
                            FileLocationForObjectCountDirEntry = myFileStream.Position;
                        }

                        myFileStream.Write(dirEntry, 0, dirEntry.Length);
                    }

                    return nextIFDPosition;
                }
                catch (Exception e)
                {
                    // Logs and rethrows, so the retry in AddIFD and AddNewIIFD sees the failure.
                    Console.WriteLine("error writing IFD");
                    Console.WriteLine(e.Message);
                    throw;
                }
            }
        }
        #endregion

        #region IFD Variation - ImageIFD
        /// <summary>
        /// Base for image directories: adds the standard tags every image needs and the per-object
        /// fields; subclasses add the pixel strip, compression and bit depth.
        /// </summary>
        public class ImageIFD : ImageFileDirectory
        {
            public ImageIFD(uint imgWidth, uint imgHeight, int ObjectID, double FlowSpeed, uint cameraLine, uint cameraTime, int rawObjectID)
                : base()
            {
                // Current time as a string in the local culture's format; when Test.ConstantOutput
                // is set, Test.ConstantTime replaces it so the bytes written do not depend on the
                // clock.
                string datetime = Convert.ToString(DateTime.Now);
                if ( Test.ConstantOutput )
                {
                    datetime = Test.ConstantTime;
                }
                //  TIFF Standard Tags
                AddUnsignedShortEntry( TIFF_SUBFILE_TYPE, TIFF_BYTE, TIFF_IMAGE_ONE_OF_MANY );

                // Rows per strip equals the height, so the whole image is one strip.
                AddUnsignedLongEntry(TIFF_IMGWIDTH, TIFF_LONG, imgWidth);
                AddUnsignedLongEntry(TIFF_IMGLENGTH, TIFF_LONG, imgHeight);
                AddUnsignedShortEntry(TIFF_SAMPLES_PER_PIXEL, TIFF_SHORT, 1);
                AddUnsignedShortEntry(TIFF_PHOTOMETRIC, TIFF_SHORT, TIFF_PHOTO_B_IS_0);
                AddUnsignedLongEntry(TIFF_ROWS_PER_STRIP, TIFF_LONG, imgHeight);
                AddUnsignedShortEntry(TIFF_FILL_ORDER, TIFF_SHORT, 0);
                AddUnsignedShortEntry(TIFF_PLANAR_CONFIG, TIFF_SHORT, 1);
                AddUnsignedShortEntry(TIFF_RESUNITS, TIFF_SHORT, 1);
                // Each resolution is stored by AddLongArrayEntry as two 8-byte longs.
                AddLongArrayEntry(TIFF_XRES, TIFF_LONG, new long[2] { 1, 1 });
                AddLongArrayEntry(TIFF_YRES, TIFF_LONG, new long[2] { 1, 1 });
                // Special Jalrelin Tags
                AddUnsignedShortEntry(TIFF_IMAGESTREAM_IFDTYPE, TIFF_SHORT, IMAGE_IFD);
                AddLongEntry(TIFF_IMAGESTREAM_OBJECT_ID, TIFF_LONG, ObjectID);
                AddDoubleEntry(TIFF_IMAGESTREAM_FLOW_SPEED, TIFF_DOUBLE, FlowSpeed);
                AddUnsignedLongEntry(TIFF_IMAGESTREAM_CAMERA_LINENUM, TIFF_LONG, cameraLine);
                AddUnsignedLongEntry(TIFF_IMAGESTREAM_CAMERA_TIME, TIFF_LONG, cameraTime);
                AddStringEntry(TIFF_DATE_TIME, TIFF_ASCII, datetime);
                AddLongEntry(TIFF_IMAGESTREAM_RAW_OBJECT_ID, TIFF_LONG, rawObjectID);
            }

            /// <summary>
            /// Same tags as the first constructor plus per-channel background means and deviations,
            /// saturation figures (8 bytes per value each) and the object centre.
            /// </summary>
            public ImageIFD(uint imgWidth, uint imgHeight, int ObjectID, double FlowSpeed, uint cameraLine, uint cameraTime, 
                int rawObjectID, double[] backgroundMeans, double[] backgroundStds, double[] saturationCount, double[] saturationPercent,
                double centerX, double centerY )
                : base()
            {
                string datetime = Convert.ToString(DateTime.Now);
                if ( Test.ConstantOutput )
                {
                    datetime = Test.ConstantTime;
                }
                //  TIFF Standard Tags
                AddUnsignedShortEntry( TIFF_SUBFILE_TYPE, TIFF_BYTE, TIFF_IMAGE_ONE_OF_MANY );

                AddUnsignedLongEntry(TIFF_IMGWIDTH, TIFF_LONG, imgWidth);
                AddUnsignedLongEntry(TIFF_IMGLENGTH, TIFF_LONG, imgHeight);
                AddUnsignedShortEntry(TIFF_SAMPLES_PER_PIXEL, TIFF_SHORT, 1);
                AddUnsignedShortEntry(TIFF_PHOTOMETRIC, TIFF_SHORT, TIFF_PHOTO_B_IS_0);
                AddUnsignedLongEntry(TIFF_ROWS_PER_STRIP, TIFF_LONG, imgHeight);
                AddUnsignedShortEntry(TIFF_FILL_ORDER, TIFF_SHORT, 0);
                AddUnsignedShortEntry(TIFF_PLANAR_CONFIG, TIFF_SHORT, 1);
                AddUnsignedShortEntry(TIFF_RESUNITS, TIFF_SHORT, 1);
                AddLongArrayEntry(TIFF_XRES, TIFF_LONG, new long[2] { 1, 1 });
                AddLongArrayEntry(TIFF_YRES, TIFF_LONG, new long[2] { 1, 1 });
                // Special Jalrelin Tags
                AddUnsignedShortEntry(TIFF_IMAGESTREAM_IFDTYPE, TIFF_SHORT, IMAGE_IFD);
                AddLongEntry(TIFF_IMAGESTREAM_OBJECT_ID, TIFF_LONG, ObjectID);
                AddDoubleEntry(TIFF_IMAGESTREAM_FLOW_SPEED, TIFF_DOUBLE, FlowSpeed);
                AddUnsignedLongEntry(TIFF_IMAGESTREAM_CAMERA_LINENUM, TIFF_LONG, cameraLine);
                AddUnsignedLongEntry(TIFF_IMAGESTREAM_CAMERA_TIME, TIFF_LONG, cameraTime);
                AddDoubleArrayEntry(TIFF_IMAGESTREAM_BG_MEAN, TIFF_DOUBLE, backgroundMeans);
                AddDoubleArrayEntry(TIFF_IMAGESTREAM_BG_STD, TIFF_DOUBLE, backgroundStds);
                AddDoubleArrayEntry(TIFF_IMAGESTREAM_SATURATION_COUNT, TIFF_DOUBLE, saturationCount);
                AddDoubleArrayEntry(TIFF_IMAGESTREAM_SATURATION_PERCENT, TIFF_DOUBLE, saturationPercent);
                // The centre is stored twice: truncated toward zero to a uint (12.7 gives 12)
                // under OBJECT_CENTER, and as the full double under RAW_CENTROID.
                AddUnsignedLongEntry(TIFF_IMAGESTREAM_OBJECT_CENTER_X, TIFF_LONG, (uint)centerX);
                AddUnsignedLongEntry(TIFF_IMAGESTREAM_OBJECT_CENTER_Y, TIFF_LONG, (uint)centerY);
                AddDoubleEntry(TIFF_IMAGESTREAM_RAW_CENTROID_X, TIFF_DOUBLE, centerX);
                AddDoubleEntry(TIFF_IMAGESTREAM_RAW_CENTROID_Y, TIFF_DOUBLE, centerY);
                AddStringEntry(TIFF_DATE_TIME, TIFF_ASCII, datetime);
                AddLongEntry(TIFF_IMAGESTREAM_RAW_OBJECT_ID, TIFF_LONG, rawObjectID);
            }


            // this is here for the Merge program which doesn't have an object count
            public ImageIFD(uint imgWidth, uint imgHeight, double FlowSpeed, uint cameraLine, uint cameraTime, int rawObjectID, double[] backgroundMeans, double[] backgroundStds, double[] saturationCount, double[] saturationPercent,
                double centerX, double centerY)
                : base()
            {
                // Same tags as the previous constructor but without OBJECT_ID; AddIFD(newIFD,
                // objectID) can add that tag later, and it would throw if the tag were already
                // present.
                string datetime = Convert.ToString( DateTime.Now );
                if ( Test.ConstantOutput )
                {
                    datetime = Test.ConstantTime;
                }
                //  TIFF Standard Tags
                AddUnsignedShortEntry( TIFF_SUBFILE_TYPE, TIFF_BYTE, TIFF_IMAGE_ONE_OF_MANY );

                AddUnsignedLongEntry(TIFF_IMGWIDTH, TIFF_LONG, imgWidth);
                AddUnsignedLongEntry(TIFF_IMGLENGTH, TIFF_LONG, imgHeight);
                AddUnsignedShortEntry(TIFF_SAMPLES_PER_PIXEL, TIFF_SHORT, 1);
                AddUnsignedShortEntry(TIFF_PHOTOMETRIC, TIFF_SHORT, TIFF_PHOTO_B_IS_0);
                AddUnsignedLongEntry(TIFF_ROWS_PER_STRIP, TIFF_LONG, imgHeight);
                AddUnsignedShortEntry(TIFF_FILL_ORDER, TIFF_SHORT, 0);
                AddUnsignedShortEntry(TIFF_PLANAR_CONFIG, TIFF_SHORT, 1);
                AddUnsignedShortEntry(TIFF_RESUNITS, TIFF_SHORT, 1);
                AddLongArrayEntry(TIFF_XRES, TIFF_LONG, new long[2] { 1, 1 });
                AddLongArrayEntry(TIFF_YRES, TIFF_LONG, new long[2] { 1, 1 });
                // Special Jalrelin Tags
                AddUnsignedShortEntry(TIFF_IMAGESTREAM_IFDTYPE, TIFF_SHORT, IMAGE_IFD);
                AddDoubleEntry(TIFF_IMAGESTREAM_FLOW_SPEED, TIFF_DOUBLE, FlowSpeed);
                AddUnsignedLongEntry(TIFF_IMAGESTREAM_CAMERA_LINENUM, TIFF_LONG, cameraLine);
                AddUnsignedLongEntry(TIFF_IMAGESTREAM_CAMERA_TIME, TIFF_LONG, cameraTime);
                AddDoubleArrayEntry(TIFF_IMAGESTREAM_BG_MEAN, TIFF_DOUBLE, backgroundMeans);
                AddDoubleArrayEntry(TIFF_IMAGESTREAM_BG_STD, TIFF_DOUBLE, backgroundStds);
                AddDoubleArrayEntry(TIFF_IMAGESTREAM_SATURATION_COUNT, TIFF_DOUBLE, saturationCount);
                AddDoubleArrayEntry(TIFF_IMAGESTREAM_SATURATION_PERCENT, TIFF_DOUBLE, saturationPercent);
                AddUnsignedLongEntry(TIFF_IMAGESTREAM_OBJECT_CENTER_X, TIFF_LONG, (uint)centerX);
                AddUnsignedLongEntry(TIFF_IMAGESTREAM_OBJECT_CENTER_Y, TIFF_LONG, (uint)centerY);
                AddDoubleEntry(TIFF_IMAGESTREAM_RAW_CENTROID_X, TIFF_DOUBLE, centerX);
                AddDoubleEntry(TIFF_IMAGESTREAM_RAW_CENTROID_Y, TIFF_DOUBLE, centerY);
                AddStringEntry(TIFF_DATE_TIME, TIFF_ASCII, datetime);
                AddLongEntry(TIFF_IMAGESTREAM_RAW_OBJECT_ID, TIFF_LONG, rawObjectID);
            }
        }
        #endregion

        #region IFD Variation - Grayscale16IFD
        /// <summary>
        /// Image directory whose strip holds 16-bit samples, two bytes per pixel. Each constructor
        /// tries XGS compression and falls back to the raw bytes when the compressor fails.
        /// </summary>
        public class Grayscale16IFD : ImageIFD
        {
            public Grayscale16IFD(byte[] entryData, uint imgWidth, uint imgHeight, 
                int ObjectID, double FlowSpeed, uint cameraLine, uint cameraTime, int rawObjectID)
                : base(imgWidth, imgHeight, ObjectID, FlowSpeed, cameraLine, cameraTime, rawObjectID)
            {
                // The output buffer is as large as the raw data, 2 × width × height bytes (4096
                // for a 64 × 32 image); the compressor's result says how much of it was used.
                byte[] zBuf = new byte[2 * imgWidth * imgHeight];
                int size = byte16_xgs_compress(zBuf, entryData, Convert.ToInt32(imgHeight), Convert.ToInt32(imgWidth));

                // A non-negative result keeps only that many compressed bytes under compression
                // XGS; a negative one stores the raw input under compression NONE.
                if (size >= 0)
                {
                    byte[] zData = new byte[size];
                    for (int i=0; i<size; i++)
                    {
                        zData[i] = zBuf[i];
                    }

                    AddUnsignedLongEntry(TIFF_STRIP_BYTES, TIFF_LONG, Convert.ToUInt32(size));
                    AddUnsignedShortEntry(TIFF_COMPRESSION, TIFF_SHORT, COMPRESSION_TYPE_XGS);
                    // STRIP_OFFSETS holds the pixel bytes themselves at this stage; write() puts
                    // them in the file and turns the entry into a single-strip offset.
                    AddByteArrayEntry(TIFF_STRIP_OFFSETS, TIFF_LONG, zData);
                }
                else
                {
                    // The raw size is written even though entryData's actual length is not checked
                    // against it.
                    AddUnsignedLongEntry(TIFF_STRIP_BYTES, TIFF_LONG, 2 * imgWidth * imgHeight);
                    AddUnsignedShortEntry(TIFF_COMPRESSION, TIFF_SHORT, TIFF_COMPRESSION_NONE);
                    AddByteArrayEntry(TIFF_STRIP_OFFSETS, TIFF_LONG, entryData);
                }

                // fixed bits-per-component for final grayscale output
                AddUnsignedShortEntry(TIFF_BITS_PER_SAMPLE, TIFF_SHORT, 16);
                // GetImage reads this value and treats 16 as 10 significant bits when scaling for
                // display.
                AddUnsignedShortEntry(TIFF_IMAGESTREAM_BITS_PER_PIXEL, TIFF_SHORT, 16);
            }

            /// <summary>
            /// Same strip handling as the first constructor, on top of the ImageIFD constructor
            /// that adds background, saturation and centre fields.
            /// </summary>
            public Grayscale16IFD(byte[] entryData, uint imgWidth, uint imgHeight, 
                int ObjectID, double FlowSpeed, uint cameraLine, uint cameraTime, int rawObjectID,
                double[] backgroundMeans, double[] backgroundStds, double[] saturationCount, double[] saturationPercent,
                double centerX, double centerY)
                : base(imgWidth, imgHeight, ObjectID, FlowSpeed, cameraLine, cameraTime, rawObjectID, backgroundMeans, backgroundStds, saturationCount, saturationPercent, centerX, centerY )
            {
                byte[] zBuf = new byte[2 * imgWidth * imgHeight];
                int size = byte16_xgs_compress(zBuf, entryData, Convert.ToInt32(imgHeight), Convert.ToInt32(imgWidth));

                if (size >= 0)
                {
                    byte[] zData = new byte[size];
                    for (int i=0; i<size; i++)
                    {
                        zData[i] = zBuf[i];
                    }

                    AddUnsignedLongEntry(TIFF_STRIP_BYTES, TIFF_LONG, Convert.ToUInt32(size));
                    AddUnsignedShortEntry(TIFF_COMPRESSION, TIFF_SHORT, COMPRESSION_TYPE_XGS);
                    AddByteArrayEntry(TIFF_STRIP_OFFSETS, TIFF_LONG, zData);
                }
                else
                {
                    AddUnsignedLongEntry(TIFF_STRIP_BYTES, TIFF_LONG, 2 * imgWidth * imgHeight);
                    AddUnsignedShortEntry(TIFF_COMPRESSION, TIFF_SHORT, TIFF_COMPRESSION_NONE);
                    AddByteArrayEntry(TIFF_STRIP_OFFSETS, TIFF_LONG, entryData);
                }

                // fixed bits-per-component for final grayscale output
                AddUnsignedShortEntry(TIFF_BITS_PER_SAMPLE, TIFF_SHORT, 16);
                AddUnsignedShortEntry(TIFF_IMAGESTREAM_BITS_PER_PIXEL, TIFF_SHORT, 16);
            }


            // this is needed by the Merge program, which does not have an object count to give
            public Grayscale16IFD(byte[] entryData, uint imgWidth, uint imgHeight,
                double FlowSpeed, uint cameraLine, uint cameraTime, int rawObjectID,
                double[] backgroundMeans, double[] backgroundStds, double[] saturationCount, double[] saturationPercent,
                double centerX, double centerY)
                : base(imgWidth, imgHeight, FlowSpeed, cameraLine, cameraTime, rawObjectID, backgroundMeans, backgroundStds, saturationCount, saturationPercent, centerX, centerY)
            {
                // Same strip handling again, for the ImageIFD constructor that adds no OBJECT_ID
                // entry.
                byte[] zBuf = new byte[2 * imgWidth * imgHeight];
                int size = byte16_xgs_compress(zBuf, entryData, Convert.ToInt32(imgHeight), Convert.ToInt32(imgWidth));

                if (size >= 0)
                {
                    byte[] zData = new byte[size];
                    for (int i = 0; i < size; i++)
                    {
                        zData[i] = zBuf[i];
                    }

                    AddUnsignedLongEntry(TIFF_STRIP_BYTES, TIFF_LONG, Convert.ToUInt32(size));
                    AddUnsignedShortEntry(TIFF_COMPRESSION, TIFF_SHORT, COMPRESSION_TYPE_XGS);
                    AddByteArrayEntry(TIFF_STRIP_OFFSETS, TIFF_LONG, zData);
                }
                else
                {
                    AddUnsignedLongEntry(TIFF_STRIP_BYTES, TIFF_LONG, 2 * imgWidth * imgHeight);
                    AddUnsignedShortEntry(TIFF_COMPRESSION, TIFF_SHORT, TIFF_COMPRESSION_NONE);
                    AddByteArrayEntry(TIFF_STRIP_OFFSETS, TIFF_LONG, entryData);
                }

                // fixed bits-per-component for final grayscale output
                AddUnsignedShortEntry(TIFF_BITS_PER_SAMPLE, TIFF_SHORT, 16);
                AddUnsignedShortEntry(TIFF_IMAGESTREAM_BITS_PER_PIXEL, TIFF_SHORT, 16);
            }

            /// <summary>
            /// Like the first constructor, but the caller chooses through compressed (COMPRESSED or
            /// UNCOMPRESSED) whether a successful compression result is kept.
            /// </summary>
            public Grayscale16IFD(byte[] entryData, uint imgWidth, uint imgHeight,
                int ObjectID, double FlowSpeed, uint cameraLine, uint cameraTime, int rawObjectID, bool compressed)
                : base(imgWidth, imgHeight, ObjectID, FlowSpeed, cameraLine, cameraTime, rawObjectID)
            {
                byte[] zBuf = new byte[2 * imgWidth * imgHeight];
                int size = byte16_xgs_compress(zBuf, entryData, Convert.ToInt32(imgHeight), Convert.ToInt32(imgWidth));

                // Compression runs even when compressed is false; the flag only decides whether
                // its output is used.
                if (size >= 0 && compressed)
                {
                    byte[] zData = new byte[size];
                    for (int i = 0; i < size; i++)
                    {
                        zData[i] = zBuf[i];
                    }

                    AddUnsignedLongEntry(TIFF_STRIP_BYTES, TIFF_LONG, Convert.ToUInt32(size));
                    AddUnsignedShortEntry(TIFF_COMPRESSION, TIFF_SHORT, COMPRESSION_TYPE_XGS);
                    AddByteArrayEntry(TIFF_STRIP_OFFSETS, TIFF_LONG, zData);
                }
                else
                {
                    AddUnsignedLongEntry(TIFF_STRIP_BYTES, TIFF_LONG, 2 * imgWidth * imgHeight);
                    AddUnsignedShortEntry(TIFF_COMPRESSION, TIFF_SHORT, TIFF_COMPRESSION_NONE);
                    AddByteArrayEntry(TIFF_STRIP_OFFSETS, TIFF_LONG, entryData);
                }

                // fixed bits-per-component for final grayscale output
                AddUnsignedShortEntry(TIFF_BITS_PER_SAMPLE, TIFF_SHORT, 16);
                AddUnsignedShortEntry(TIFF_IMAGESTREAM_BITS_PER_PIXEL, TIFF_SHORT, 16);
            }


        }
        #endregion

        #region IFD Variation - Grayscale8IFD
        /// <summary>
        /// Image directory with one uncompressed byte per pixel, produced by mapping 16-bit input
        /// through a lookup table.
        /// </summary>
        public class Grayscale8IFD : ImageIFD
        {
            public Grayscale8IFD(byte[] entryData, uint imgWidth, uint imgHeight, 
                int ObjectID, double FlowSpeed, uint cameraLine, uint cameraTime, int rawObjectID, 
                bool compressed, double[] lookup, int min, int max)
                : base(imgWidth, imgHeight, ObjectID, FlowSpeed, cameraLine, cameraTime, rawObjectID)
            {
                AddUnsignedLongEntry(TIFF_STRIP_BYTES, TIFF_LONG, imgWidth * imgHeight);
                AddUnsignedShortEntry(TIFF_COMPRESSION, TIFF_SHORT, TIFF_COMPRESSION_NONE);
                byte[] colorBytes = new byte[imgWidth * imgHeight];

                for (int i = 0; i < imgWidth * imgHeight; i++)
                {
                    // Reads a little-endian 16-bit sample and shifts it so that min maps to index
                    // 0.
                    int idx = entryData[2 * i] + entryData[2 * i + 1] * 256 - min;

                    // Clamps the index to the range 0 to max − min, so lookup needs at least max −
                    // min + 1 entries. With min 1000, max 2000 and a sample of 1500, the index is
                    // 500.
                    if (idx > max - min)
                    {
                        idx = max - min;
                    }
                    else if (idx < 0)
                    {
                        idx = 0;
                    }
                    // Scales the table value by 255 and truncates: lookup[500] = 0.5 gives
                    // (byte)127.5 = 127.
                    colorBytes[i] = (byte)(255.0 * lookup[idx]);
                }

                // Strip length is exactly width × height, which ReadISImageIFD recognises as 8-bit
                // data and widens to two bytes per pixel.
                AddByteArrayEntry(TIFF_STRIP_OFFSETS, TIFF_LONG, colorBytes);
                AddUnsignedShortEntry(TIFF_BITS_PER_SAMPLE, TIFF_SHORT, 8);
                AddUnsignedShortEntry(TIFF_IMAGESTREAM_BITS_PER_PIXEL, TIFF_SHORT, 8);
            }
        }
        #endregion

        #region IFD Variation - MaskIFD
        /// <summary>
        /// Directory for a mask with one byte per pixel, RLE-compressed when that succeeds.
        /// </summary>
        public class MaskIFD : ImageFileDirectory
        {
            public MaskIFD(byte[] entryData, uint byteLength, uint imgWidth, uint imgHeight, uint cameraLine, uint cameraTime, ushort compressionType)
            {
                // compressionType describes the incoming bytes: NONE means raw mask data that this
                // constructor tries to compress; any other value means the bytes are already RLE
                // and are stored as given, with byteLength as their size.
                if (compressionType == TIFF_COMPRESSION_NONE)
                {
                    uint origByteLength = byteLength;
                    // The output buffer is the size of the raw mask; a result of zero or below
                    // keeps the raw data under compression NONE.
                    byte[] compressedData = new byte[origByteLength];
                    int newLength = byte_rle_compress(compressedData, entryData, Convert.ToInt32(origByteLength));
                    if (newLength > 0)
                    {
                        byteLength = Convert.ToUInt32(newLength);
                        AddUnsignedShortEntry(TIFF_COMPRESSION, TIFF_SHORT, COMPRESSION_TYPE_RLE);
                        // Copies just the compressed bytes, so the stored strip length matches the
                        // STRIP_BYTES value.
                        byte[] shortEntry = new byte[byteLength];
                        for (int i = 0; i < byteLength; i++)
                        {
                            shortEntry[i] = compressedData[i];
                        }
                        AddByteArrayEntry(TIFF_STRIP_OFFSETS, TIFF_LONG, shortEntry);
                        AddUnsignedLongEntry(TIFF_STRIP_BYTES, TIFF_LONG, byteLength);
                    }
                    else
                    {
                        AddUnsignedShortEntry(TIFF_COMPRESSION, TIFF_SHORT, TIFF_COMPRESSION_NONE);
                        AddUnsignedLongEntry(TIFF_STRIP_BYTES, TIFF_LONG, origByteLength);
                        AddByteArrayEntry(TIFF_STRIP_OFFSETS, TIFF_LONG, entryData);
                    }
                }
                else
                {
                    AddUnsignedShortEntry(TIFF_COMPRESSION, TIFF_SHORT, COMPRESSION_TYPE_RLE);
                    AddUnsignedLongEntry(TIFF_STRIP_BYTES, TIFF_LONG, byteLength);
                    AddByteArrayEntry(TIFF_STRIP_OFFSETS, TIFF_LONG, entryData);
                }

                string datetime;
                // A fixed time replaces the clock when Test.ConstantOutput is set, as in ImageIFD.
                if ( Test.ConstantOutput )
                {
                    datetime = Test.ConstantTime;
                }
                else
                {
                    datetime = Convert.ToString( DateTime.Now );
                }

                // TIFF Standard Tags
                AddUnsignedShortEntry(TIFF_IMAGESTREAM_IFDTYPE, TIFF_SHORT, MASK_IFD);
                AddUnsignedShortEntry(TIFF_SUBFILE_TYPE, TIFF_BYTE, 6);  //1=reduced resolution image, 6=mask
                AddUnsignedLongEntry(TIFF_IMGWIDTH, TIFF_LONG, imgWidth);
                AddUnsignedLongEntry(TIFF_IMGLENGTH, TIFF_LONG, imgHeight);
                AddUnsignedShortEntry(TIFF_BITS_PER_SAMPLE, TIFF_SHORT, 8);
                AddUnsignedShortEntry(TIFF_PHOTOMETRIC, TIFF_SHORT, TIFF_PHOTO_B_IS_0);
                // Declared as TIFF_BYTE, so AddUnsignedShortEntry gives this entry a count of 2.
                AddUnsignedShortEntry(TIFF_SAMPLES_PER_PIXEL, TIFF_BYTE, 1);
                AddUnsignedLongEntry(TIFF_ROWS_PER_STRIP, TIFF_LONG, imgHeight);
                // image creation date-time
                AddStringEntry(TIFF_DATE_TIME, TIFF_ASCII, datetime);
                AddUnsignedLongEntry(TIFF_IMAGESTREAM_CAMERA_LINENUM, TIFF_LONG, cameraLine);
                AddUnsignedLongEntry(TIFF_IMAGESTREAM_CAMERA_TIME, TIFF_LONG, cameraTime);
            }
        }
        #endregion

        #region Stream I/O Methods

        /// <summary>
        /// With headerOnly and FileMode.Open, opens the file and finds only the information IFD,
        /// leaving myIFDList with that single offset and the colour maps unfilled; with headerOnly
        /// and any other mode, nothing is opened. Otherwise Create or CreateNew writes a fresh
        /// header and any other mode walks the existing chain into myIFDList.
        /// </summary>
        public CImageStreamTIFF(string fileName, FileMode openMode, bool headerOnly)
        {
            myFileName = fileName;
            myFileMode = openMode;
            // header only, to be used for collection information
            if (headerOnly)
            {
                if (openMode == FileMode.Open)
                {
                    CheckedFileStreamCreation();
                    // Errors here land in myErrorMessage, not in an exception.
                    SeekToInformationIFD();
                }
            }
            else
            {

                // write out the header of the image stream
                if (myFileMode == FileMode.Create || myFileMode == FileMode.CreateNew)
                {
                    CheckedFileStreamCreation();

                    Write(0, SeekOrigin.Begin, myFileHdr);
                    // The first AddIFD writes its offset at position 4, the header's first-IFD
                    // field, making it the head of the chain.
                    myLastLinkLocation = 4;
                }
                else
                {
                    CheckedFileStreamCreation();
            
                    // Loads every IFD offset in the existing chain so callers can fetch
                    // directories by position in myIFDList.
                    buildIFDList();
                }

                // GetImage depends on these tables; they are filled only on the full-open paths.
                initializeColorMaps();
            }
        }

        /// <summary>
        /// Same as the full-open path of the other constructor, with chosen access and share modes.
        /// CheckedFileStreamCreation forces ReadWrite sharing on every open and ReadWrite access
        /// after creating, so accessMode only affects opening an existing file.
        /// </summary>
        public CImageStreamTIFF(string fileName, FileMode openMode, FileAccess accessMode, FileShare shareMode)
        {
            myFileName = fileName;
            myFileMode = openMode;
            myAccessMode = accessMode;
            myShareMode = shareMode;

            // write out the header of the image stream
            if (myFileMode == FileMode.Create || myFileMode == FileMode.CreateNew)
            {
                CheckedFileStreamCreation();

                Write(0, SeekOrigin.Begin, myFileHdr);
                myLastLinkLocation = 4;
            }
            else
            {
                CheckedFileStreamCreation();
            
                buildIFDList();
            }
            initializeColorMaps();

            
        }

        /// <summary>
        /// Walks the chain from the header. For each IFD it reads the entry count, skips 12 bytes
        /// per entry to read the next link, then parses the IFD with GetIFD to get its IFDTYPE; it
        /// stops at the first INFORMATION_IFD and records only that offset.
        /// </summary>
        private void SeekToInformationIFD()
        {
            byte[] temparray = new byte[4];
            long IFDOffset;
            long prevIFDOffset = 0;

            try
            {
                myFileStream.Seek(4, SeekOrigin.Begin);
                myFileStream.Read(temparray, 0, temparray.Length);
                // The header's bytes 4 to 7 give the first IFD; zero means an empty chain and the
                // loop never runs.
                IFDOffset = BitConverter.ToUInt32(temparray, 0);

                ushort entryCount = 0;
                bool isInformation = false;

                while (IFDOffset != 0 && isInformation == false )
                {
                    myFileStream.Seek(IFDOffset, SeekOrigin.Begin);
                    myFileStream.Read(temparray, 0, 2 );
                    entryCount = BitConverter.ToUInt16(temparray, 0);

                    //seek ahead by 12 byte per entry
                    myFileStream.Seek(entryCount * 12, SeekOrigin.Current);
                    // The next link is read here, before GetIFD moves the stream elsewhere;
                    // temparray keeps it until the end of the loop.
                    myFileStream.Read(temparray, 0, 4);

                    ImageFileDirectory aIFD = GetIFD(IFDOffset);
                    byte[] imageTypeDirEntryBytes = aIFD.GetDirEntry(CImageStreamTIFF.TIFF_IMAGESTREAM_IFDTYPE);
                    // The type is the 2-byte value at byte 8 of the entry; an IFD without this tag
                    // makes BitConverter throw, which the catch below turns into an error message.
                    ushort imageType = BitConverter.ToUInt16(imageTypeDirEntryBytes, 8);

                    if (imageType == CImageStreamTIFF.INFORMATION_IFD)
                    {
                        isInformation = true;
                        myIFDList.Add(IFDOffset);
                        break;
                    }

                    prevIFDOffset = IFDOffset;
                    IFDOffset = BitConverter.ToUInt32(temparray, 0);

                    // Continuing only to a strictly larger offset guards against cycles in the
                    // chain; any link pointing backwards ends the search.
                    if (IFDOffset <= prevIFDOffset)
                    {
                        IFDOffset = 0;
                    }
                } 

                if ( !isInformation )
                {
                    myErrorMessage = "The collection information for file " + myFileName + " cannot be found";
                }
            }
            catch
            {
                myErrorMessage = "An exception occurred when attempting to read the image file " + myFileName;
            }
        }

        /// <summary>
        /// myColormap[i] works out to i × 65536 + i × 256 + i, the same level in the three low
        /// bytes: 128 gives 0x808080. myColormap16 copies entry i into the 256 slots from i × 256
        /// to i × 256 + 255, so a 16-bit sample v shows the gray of its high byte: 0x1234 gives
        /// 0x121212.
        /// </summary>
        private void initializeColorMaps()
        {
            for (int i = 0; i < 256; i++)
            {
                myColormap[i] = i * 256 + i;
                myColormap[i] *= 256;
                myColormap[i] += i;
                for (int j = 0; j < 256; j++)
                {
                    myColormap16[i * 256 + j] = myColormap[i];
                }
            }			
        }
        #endregion

        #region File Access/IO-Related Methods ( finalize(), TypeSize() )
        /// <summary>
        /// Clears the IFD list and closes the stream, keeping a reference in myOldFileStreams; any
        /// exception while closing is swallowed and the field is cleared either way.
        /// </summary>
        public void finalize()
        {
            try
            {
                myIFDList.Clear();
                if (myFileStream != null)
                {
                    myOldFileStreams.Add(myFileStream);
                    myFileStream.Close();
                    myFileStream.Dispose();
                    myFileStream = null;
                }
            }
            catch
            {
                myFileStream = null;
            }
        }

        /// <summary>
        /// Opens the file stream, closing any previous one and retrying while the
        /// file cannot be opened.
        /// </summary>
        protected void CheckedFileStreamCreation()
        {
			try
			{
				// A stream that is already open is closed first, so reopening never leaves two
				// handles on the file in this instance.
				if (myFileStream != null)
				{
                    myOldFileStreams.Add(myFileStream);
					myFileStream.Close();
					myFileStream = null;
				}
			}
			catch
			{
                myFileStream = null;
			}

            // Up to 1000 attempts 500 ms apart, a little over 8 minutes of waiting, before the
            // last exception is rethrown to the caller.
            uint loop = 0;

            while (myFileStream == null)
            {
                try
                {
					myShareMode = FileShare.ReadWrite;

                    // For Create and CreateNew the file is created (Create truncates an existing
                    // one) and closed, then reopened with Open and ReadWrite; myFileMode stays
                    // Open, so any later reopen of this instance keeps the contents.
                    if (myFileMode == FileMode.Create || myFileMode == FileMode.CreateNew)
                    {
                        myFileStream = new FileStream(myFileName, myFileMode);
                        myFileStream.Close();

                        myFileMode = FileMode.Open;
                        myAccessMode = FileAccess.ReadWrite;
                        myFileStream = new FileStream(myFileName, myFileMode, myAccessMode, myShareMode);
                    }
                    else
                    {
                        myFileStream = new FileStream(myFileName, myFileMode, myAccessMode, myShareMode);
                    }
                }
                catch
                {
                    myFileStream = null;
                    loop++;

                    if ( loop >= 1000 )
                    {
                        throw;
                    }

                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Returns the minimum size of the TIFF data type
        /// </summary>
        public static int TypeSize(ushort type)
        {
            // Maps a field type to its byte size; unknown types and TIFF_SBYTE fall to the default
            // of 1, so their count equals their byte length.
            switch (type)
            {
                case TIFF_SHORT:
                    return 2;
                case TIFF_LONG:
                    return 4;
                case TIFF_RATIONAL:
                    return 8;
                case TIFF_SSHORT:
                    return 2;
                case TIFF_SLONG:
                    return 4;
                case TIFF_SRATIONAL:
                    return 8;
                case TIFF_BYTE:
                    return 1;
                case TIFF_ASCII:
                    return 1;
                case TIFF_UNDEFINED:
                    return 1;
                case TIFF_FLOAT:
                    return 4;
                case TIFF_DOUBLE:
                    return 8;

                default:
                    return 1;
            }
        }

        /// <summary>
        /// Points the file header at a new Image Information IFD.
        /// </summary>
        /// <param name="newIIFDLoc">the location of the new Image Information IFD </param>
        public void updateIIFDLocInIFDList(long newIIFDLoc)
        {
            // Writes the low 32 bits of newIIFDLoc into the header's first-IFD field, making that
            // IFD the head of the chain. On failure the stream is reopened and the original
            // exception rethrown.
            try
            {
                byte[] loc = System.BitConverter.GetBytes((uint)newIIFDLoc);
                myFileStream.Seek(4, SeekOrigin.Begin);
                myFileStream.Write(loc, 0, 4);
            }
            catch
            {
                CheckedFileStreamCreation();
                throw;
            }
        }

        /// <summary>
        /// Rebuilds myIFDList by following links from the header. Any exception reopens the stream
        /// and restarts the walk from an empty list, repeating until a walk completes or
        /// CheckedFileStreamCreation itself throws.
        /// </summary>
        public void buildIFDList()
        {
            bool validReading = false;

            while (validReading == false)
            {
                try
                {
                    byte[] temparray = new byte[4];
                    long IFDOffset;
                    long prevIFDOffset = 0;

                    myIFDList.Clear();
                    myFileStream.Seek(4, SeekOrigin.Begin);
                    myFileStream.Read(temparray, 0, temparray.Length);
                    IFDOffset = BitConverter.ToUInt32(temparray, 0);

                    ushort entryCount = 0;
                    int validIFDCount = 0;
                    long addAmount = 0;

                    while (IFDOffset != 0)
                    {
                        myIFDList.Add(IFDOffset);
                        ++validIFDCount;
                        myFileStream.Seek(IFDOffset, SeekOrigin.Begin);
                        myFileStream.Read(temparray, 0, 2);
                        entryCount = BitConverter.ToUInt16(temparray, 0);

                        //seek ahead by 12 byte per entry
                        myFileStream.Seek(entryCount * 12, SeekOrigin.Current);
                        myFileStream.Read(temparray, 0, temparray.Length);

                        prevIFDOffset = IFDOffset;
                        IFDOffset = BitConverter.ToUInt32(temparray, 0);

                        // Links are 32 bits, so each is raised by the 4 GiB blocks already crossed
                        // in the chain.
                        IFDOffset += (addAmount * 4294967296L);

                        // A link that points back at the same IFD ends the walk.
                        if (IFDOffset == prevIFDOffset)
                        {
                            IFDOffset = 0;
                        }
                        else if (IFDOffset > 0 && IFDOffset < prevIFDOffset && IFDOffset + 4294967296L < myFileStream.Length)
                        {
                            ++addAmount;
                            IFDOffset += 4294967296L;
                        }
                    }
                    validReading = true;
                }
                catch
                {
                    CheckedFileStreamCreation();
                }
            }
        }

        /// <summary>
        /// Writes inData at the given position and leaves the stream at the end of the file. On a
        /// first failure the stream is reopened and the whole seek and write repeated.
        /// </summary>
        public void Write(long inOffset, SeekOrigin inOrigin, byte[] inData)
        {
            bool validWrite = false;
            bool reopened = false;

            while (validWrite == false)
            {
                try
                {
                    myFileStream.Seek(inOffset, inOrigin);
                    myFileStream.Write(inData, 0, inData.Length);
                    myFileStream.Seek(0, SeekOrigin.End);
                    validWrite = true;
                }
                catch when (!reopened)
                {
                    // A second failure, on the reopened stream, is not transient and is thrown.
                    CheckedFileStreamCreation();
                    reopened = true;
                }
            }
        }
        #endregion

        #region IFD/Image Read Methods ( GetIFDList(), GetIFD(), ReadISMaskIFD(), ReadISImageIFD(), GetImageBytes(), GetChannelBytes() )
        
        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public ArrayList GetIFDList()
        {
            return myIFDList;
        }

        /// <summary>
        /// Parses the IFD at ifdOffset into a new ImageFileDirectory, loading every value over four
        /// bytes. On any error it logs, reopens the stream and returns null after that single
        /// attempt, because the catch sets validReading.
        /// </summary>
        public ImageFileDirectory GetIFD(long ifdOffset)
        {
            // Serialises the seek-and-read sequence on the shared stream; GetImageBytes takes the
            // same lock around its call, which works because Monitor locks are re-entrant.
            lock (this)
            {
                bool validReading = false;

                while (validReading == false)
                {
                    try
                    {
                        // read a whole IFD from the disk
                        ImageFileDirectory currentIFD = new ImageFileDirectory();
                        currentIFD.Offset = ifdOffset;

                        byte[] temparray = new byte[4];
                        myFileStream.Seek(ifdOffset, SeekOrigin.Begin);

                        myFileStream.Read(temparray, 0, 2);
                        ushort entryCount = BitConverter.ToUInt16(temparray, 0);
                        // All entries are read in one block; each is then sliced out of iifd at i
                        // × 12.
                        byte[] iifd = new byte[entryCount * 12];
                        myFileStream.Read(iifd, 0, iifd.Length);

                        SortedList dirEntryList = currentIFD.GetDirEntryList();
                        SortedList entryDataList = currentIFD.GetEntryDataList();
                        byte[] dirEntry = new byte[12];
                        int k;
                        for (int i = 0; i < entryCount; i++)
                        {
                            // The tag and type of entry are the first four bytes, use those to look up corresponding data type
                            ushort dirEntryTag = BitConverter.ToUInt16(iifd, i * 12);
                            ushort entryType = BitConverter.ToUInt16(iifd, i * 12 + 2);

                            // the count is the next four bytes, the size of the data is (count * size_of_data_type)
                            long entryLength = TypeSize(entryType) * (long)BitConverter.ToUInt32(iifd, i * 12 + 4);
                            // Rejecting lengths above int.MaxValue or the file size bounds the
                            // allocation below by the size of the file.
                            if (entryLength > int.MaxValue || entryLength > myFileStream.Length)
                            {
                                throw new InvalidDataException("Directory entry " + dirEntryTag + " is larger than the file");
                            }
                            int length = (int)entryLength;

                            for (k = 0; k < 12; k++)
                            {
                                dirEntry[k] = iifd[i * 12 + k];
                            }
                            // A tag appearing twice in the file makes Add throw, and GetIFD then
                            // returns null.
                            dirEntryList.Add(dirEntryTag, dirEntry.Clone());

                            // Same four-byte rule as write(); strip offset entries written with
                            // count 1 stay inline, so the strip is not read here.
                            if (length > 4)
                            {
                                byte[] entryData = new byte[length];
                                long entryLoc = BitConverter.ToUInt32(iifd, i * 12 + 8);

                                long addAmount = 0;
                                // Out-of-line values are assumed to lie in the same 4 GiB block as
                                // their IFD: an IFD at 5,000,000,000 gives addAmount 1, so a
                                // stored offset of 1,000 becomes 4,294,968,296. Because the test
                                // is strict, an IFD exactly at 4,294,967,296 counts as block 0.
                                while (ifdOffset > ((addAmount + 1) * 4294967296L))
                                {
                                    ++addAmount;
                                }

                                entryLoc += (addAmount * 4294967296L);

                                myFileStream.Seek(entryLoc, SeekOrigin.Begin);
                                myFileStream.Read(entryData, 0, length);
                                entryDataList.Add(dirEntryTag, entryData.Clone());
                            }
                        }
                        return currentIFD;
                    }
                    catch (Exception e)
                    {
                        validReading = true;
                        Console.WriteLine("error in GetIFD");
                        Console.WriteLine(e.Message);
                        CheckedFileStreamCreation();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True only when the strip fits an int-sized read and lies wholly inside the current file:
        /// a 100-byte strip at 950 in a 1,000-byte file fails, since 1,050 exceeds 1,000.
        /// </summary>
        private bool IsStripInFile(long stripLoc, uint byteLength)
        {
            return byteLength <= int.MaxValue && stripLoc >= 0 && stripLoc + byteLength <= myFileStream.Length;
        }

        /// <summary>
        /// Loads the single mask strip of ifd into a new width × height array, RLE-decoding it when
        /// compressFlag is DECOMPRESS, and reports the resulting size through byteLength. A bad
        /// size, strip count or placement logs a message, sets byteLength to 0 and returns without
        /// reading.
        /// </summary>
        public void ReadISMaskIFD(ImageFileDirectory ifd, ref byte[] myMaskDataBytes, 
            ref uint byteLength, ushort compressFlag)
        {
            // The IFD must carry width, length, strip byte count and strip offset entries; a
            // missing one makes BitConverter throw before any check.
            uint imgWidth = BitConverter.ToUInt32(ifd.GetDirEntry(TIFF_IMGWIDTH), 8);
            uint imgHeight = BitConverter.ToUInt32(ifd.GetDirEntry(TIFF_IMGLENGTH), 8);
            byteLength = BitConverter.ToUInt32(ifd.GetDirEntry(TIFF_STRIP_BYTES), 8);
            if ((long)imgWidth * imgHeight > int.MaxValue)
            {
                Console.WriteLine("invalid mask size ({0} x {1})!", imgWidth, imgHeight);
                byteLength = 0;
                return;
            }
            myMaskDataBytes = new byte[imgWidth * imgHeight];
            byte[] dirEntry = ifd.GetDirEntry(TIFF_STRIP_OFFSETS);

            long stripLoc = BitConverter.ToUInt32(dirEntry, 8);

            long addAmount = 0;
            // Same 4 GiB block rule as GetIFD, based on ifd.Offset, so ifd must come from GetIFD
            // for offsets past 4 GiB to resolve.
            while (ifd.Offset > ((addAmount + 1) * 4294967296L))
            {
                ++addAmount;
            }

            stripLoc += (addAmount * 4294967296L);

            // The count in bytes 4 to 7; write() sets it to 1 for every strip it stores.
            uint stripCount = BitConverter.ToUInt32(dirEntry, 4);

            if (stripCount > 1)
            {
                Console.WriteLine("too many strips for this image ({0})!", stripCount);
                byteLength = 0;
                return;
            }

            // A raw read must also fit the mask buffer; an RLE strip only has to lie inside the
            // file.
            if (!IsStripInFile(stripLoc, byteLength) || (compressFlag != DECOMPRESS && byteLength > myMaskDataBytes.Length))
            {
                Console.WriteLine("invalid strip size for this image ({0})!", byteLength);
                byteLength = 0;
                return;
            }

            bool validReading = false;

            while (validReading == false)
            {
                try
                {
                    if (compressFlag == DECOMPRESS)
                    {
                        int length = (int)byteLength;
                        byte[] uncompressedData = new byte[imgWidth * imgHeight];
                        byte[] zmaskBytes = new byte[length];
                        myFileStream.Seek(stripLoc, SeekOrigin.Begin);
                        myFileStream.Read(zmaskBytes, 0, length);
                        // The decoder fills uncompressedData, sized for the whole mask; its return
                        // is checked only for failure.
                        length = byte_rle_decompress(uncompressedData, Convert.ToInt32(imgWidth * imgHeight), zmaskBytes, length);

                        if (length < 0)
                        {
                            // Leaves the retry loop without copying, so myMaskDataBytes stays the
                            // zero-filled array and byteLength keeps the stored strip length.
                            break;
                        }
                        uncompressedData.CopyTo(myMaskDataBytes, 0);
                        byteLength = Convert.ToUInt32(uncompressedData.Length);
                    }
                    else
                    {
                        myFileStream.Seek(stripLoc, SeekOrigin.Begin);
                        myFileStream.Read(myMaskDataBytes, 0, (int)byteLength);
                    }

                    validReading = true;
                }
                catch
                {
                    // Any exception reopens the stream and repeats the read, with no limit other
                    // than CheckedFileStreamCreation's own.
                    CheckedFileStreamCreation();
                }
            }
        }

        /// <summary>
        /// Loads the single image strip of ifd into a new array of two bytes per pixel,
        /// XGS-decoding it when compressFlag is DECOMPRESS and widening 8-bit strips to 16 bits;
        /// ByteLength reports the final size, or 0 after a rejected size or placement.
        /// </summary>
        public unsafe void ReadISImageIFD(ImageFileDirectory ifd, ref byte[] ImageDataBytes,
            ref uint ByteLength, ushort compressFlag)
        {
            uint imgWidth = BitConverter.ToUInt32(ifd.GetDirEntry(TIFF_IMGWIDTH), 8);
            uint imgHeight = BitConverter.ToUInt32(ifd.GetDirEntry(TIFF_IMGLENGTH), 8);

            ByteLength = BitConverter.ToUInt32(ifd.GetDirEntry(TIFF_STRIP_BYTES), 8);
      
            byte[] dirEntry = ifd.GetDirEntry(TIFF_STRIP_OFFSETS);
            long stripLoc = BitConverter.ToUInt32(dirEntry, 8);

            long addAmount = 0;
            while (ifd.Offset > ((addAmount + 1) * 4294967296L))
            {
                ++addAmount;
            }

            stripLoc += (addAmount * 4294967296L);

            uint stripCount = BitConverter.ToUInt32(dirEntry, 4);

            // Checked in long before allocating: a 40,000 × 40,000 image would need 3.2 billion
            // bytes, above int.MaxValue.
            if (2 * (long)imgWidth * imgHeight > int.MaxValue)
            {
                Console.WriteLine("invalid image size ({0} x {1})!", imgWidth, imgHeight);
                ByteLength = 0;
                return;
            }

            // Allocated before the strip checks, so callers get a zero-filled array even when the
            // strip count check returns early.
            ImageDataBytes = new byte[2 * imgWidth * imgHeight];

            if (stripCount > 1)
            {
                Console.WriteLine("too many strips for this image ({0})!", stripCount);
                return;
            }

            if (!IsStripInFile(stripLoc, ByteLength) || (compressFlag != DECOMPRESS && ByteLength > ImageDataBytes.Length))
            {
                Console.WriteLine("invalid strip size for this image ({0})!", ByteLength);
                ByteLength = 0;
                return;
            }

            bool validReading = false;

            while (validReading == false)
            {
                try
                {
                    if (compressFlag == DECOMPRESS)
                    {
                        int length = (int)ByteLength;
                        byte[] zBuf = new byte[2 * imgWidth * imgHeight];
                        byte[] zData = new byte[length];
                        myFileStream.Seek(stripLoc, SeekOrigin.Begin);
                        myFileStream.Read(zData, 0, length);
                        // The decoder writes the full 16-bit image into zBuf; its return is
                        // checked only for failure.
                        length = byte16_xgs_decompress(zBuf, Convert.ToInt32(imgHeight), Convert.ToInt32(imgWidth), zData, length);

                        if (length < 0 )
                        {
                            break;
                        }

                        zBuf.CopyTo(ImageDataBytes, 0);
                        // After decoding, the length is the full 16-bit size, which also keeps the
                        // widening step below from running.
                        ByteLength = 2 * imgWidth * imgHeight;
                    }
                    else
                    {
                        myFileStream.Seek(stripLoc, SeekOrigin.Begin);
                        myFileStream.Read(ImageDataBytes, 0, (int)ByteLength);
                    }

                    // A strip of exactly one byte per pixel is 8-bit data, as Grayscale8IFD
                    // writes, and is widened in place to little-endian 16-bit: [10, 20, 30]
                    // becomes [10, 0, 20, 0, 30, 0].
                    if (ByteLength == imgWidth * imgHeight)
                    {
                        fixed (byte* p = ImageDataBytes)
                        {
                            // Runs from the last pixel back because pixel i moves to 2i, at or
                            // beyond i; a forward pass would overwrite bytes that had not been
                            // moved yet.
                            for (int i = (int)(ByteLength - 1); i >= 0; i--)
                            {
                                int j = i * 2;
                                p[j] = p[i];
                                p[j + 1] = 0;
                            }
                        }
                        ByteLength = 2 * imgWidth * imgHeight;
                    }

                    validReading = true;
                }
                catch
                {
                    // Any exception reopens the stream and repeats the read, as in ReadISMaskIFD.
                    CheckedFileStreamCreation();
                }
            }
        }

        /// <summary>
        /// Returns the pixel bytes of an image or mask IFD: 16-bit image samples, decoded if XGS,
        /// or one byte per mask pixel, decoded if RLE. Returns null for a missing IFD, another IFD
        /// type or an unsupported compression.
        /// </summary>
        public byte[] GetImageBytes(long ifdOffset, bool isHideUnusedMask)
        {
            lock (this)
            {
                ImageFileDirectory currentIFD = GetIFD(ifdOffset);
                if (currentIFD == null)
                {
                    return null;
                }

                // A directory without an IFDTYPE entry makes BitConverter throw here.
                ushort imageType = BitConverter.ToUInt16(currentIFD.GetDirEntry(TIFF_IMAGESTREAM_IFDTYPE), 8);

                if (imageType != IMAGE_IFD && imageType != MASK_IFD)
                {
                    return null;
                }
                uint imgWidth = BitConverter.ToUInt16(currentIFD.GetDirEntry(TIFF_IMGWIDTH), 8);
                uint imgHeight = BitConverter.ToUInt16(currentIFD.GetDirEntry(TIFF_IMGLENGTH), 8);

                //find out the length of the strip
                uint byteLength = 0;
                byte[] imageDataBytes = null;
                ushort compressionType;

                //get image
                if (imageType == IMAGE_IFD)
                {
                    bool validCompressionType = false;
                    byte[] compressionDirEntry = currentIFD.GetDirEntry(TIFF_COMPRESSION);
                    if (compressionDirEntry != null)
                    {
                        compressionType = BitConverter.ToUInt16(compressionDirEntry, 8);
                        // Image IFDs accept only NONE or XGS; a missing compression entry counts
                        // as NONE.
                        if (compressionType == COMPRESSION_TYPE_NONE || compressionType == COMPRESSION_TYPE_XGS)
                        {
                            validCompressionType = true;
                        }
                    }
                    else
                    {
                        compressionType = COMPRESSION_TYPE_NONE;
                        validCompressionType = true;
                    }

                    if (validCompressionType)
                    {
                        if (compressionType == COMPRESSION_TYPE_XGS)
                        {
                            ReadISImageIFD(currentIFD, ref imageDataBytes, ref byteLength, DECOMPRESS);
                        }
                        else
                        {
                            ReadISImageIFD(currentIFD, ref imageDataBytes, ref byteLength, NO_DECOMPRESS);
                        }
                    }
                    else
                    {
                        imageDataBytes = null;
                        byteLength = 0;
                    }
                }
                //get mask
                else
                {
                    bool validCompressionType = false;
                    byte[] compressionDirEntry = currentIFD.GetDirEntry(TIFF_COMPRESSION);
                    if (compressionDirEntry != null)
                    {
                        compressionType = BitConverter.ToUInt16(compressionDirEntry, 8);
                        // Mask IFDs accept only NONE or RLE; a missing compression entry counts as
                        // NONE.
                        if (compressionType == TIFF_COMPRESSION_NONE || compressionType == COMPRESSION_TYPE_RLE)
                        {
                            validCompressionType = true;
                        }
                    }
                    else
                    {
                        compressionType = TIFF_COMPRESSION_NONE;
                        validCompressionType = true;
                    }

                    if (validCompressionType)
                    {
                        if (compressionType == COMPRESSION_TYPE_RLE)
                        {
                            ReadISMaskIFD(currentIFD, ref imageDataBytes, ref byteLength, DECOMPRESS);
                        }
                        else
                        {
                            ReadISMaskIFD(currentIFD, ref imageDataBytes, ref byteLength, NO_DECOMPRESS);
                        }
                    }
                    else
                    {
                        imageDataBytes = null;
                        byteLength = 0;
                    }

                    // With isHideUnusedMask every mask value above 1 becomes 0, leaving only 0 and
                    // 1.
                    if (imageDataBytes != null)
                    {
                        for (int i = 0; i < imageDataBytes.Length; i++)
                        {
                            if (imageDataBytes[i] > 1)
                            {
                                if (isHideUnusedMask)
                                {
                                    imageDataBytes[i] = 0;
                                }
                            }
                        }
                    }
                }
                return imageDataBytes;
            }
        }

        /// <summary>
        /// Treats the image as channelCount equal-width channels side by side, two bytes per pixel,
        /// and copies channel chanNum into a new subW × h array. With w = 300 and 6 channels, subW
        /// is 50, each output row is 100 bytes, and channel 2 starts 200 bytes into each 600-byte
        /// source row. Columns left over by the integer division are never copied.
        /// </summary>
        public static void GetChannelBytes(byte[] imageBytes, int w, int h, int chanNum, int channelCount, out byte[] channelBytes)
        {
            int subW = w / channelCount;
            int subW2 = subW * 2;
            channelBytes = new byte[subW2 * h];

            for (int i = 0; i < h; i++)
            {
                int j = chanNum;
                int basei = i * subW2;
                int imageOffset = i * w * 2 + j * subW2;
                for (int k = 0; k < subW2; k++)
                {
                    channelBytes[basei + k] = imageBytes[imageOffset + k];
                }
            }
        }

        /// <summary>
        /// Renders an image or mask IFD as a gray 32-bit Bitmap; a missing IFD or one of another
        /// type yields a blank 32 × 32 bitmap.
        /// </summary>
        public unsafe Bitmap GetImage(uint ifdOffset)
        {
            ImageFileDirectory currentIFD = GetIFD(ifdOffset);
            if (currentIFD == null)
            {
                return new Bitmap(32, 32);
            }

            ushort imageType = BitConverter.ToUInt16(currentIFD.GetDirEntry(TIFF_IMAGESTREAM_IFDTYPE), 8);

            if (imageType != IMAGE_IFD && imageType != MASK_IFD)
            {
                return new Bitmap(32, 32);
            }

            // Only the first two bytes of each 4-byte value are read, matching the ushort sizes
            // the Bitmap is built from.
            ushort imgWidth = BitConverter.ToUInt16(currentIFD.GetDirEntry(TIFF_IMGWIDTH), 8);
            ushort imgHeight = BitConverter.ToUInt16(currentIFD.GetDirEntry(TIFF_IMGLENGTH), 8);

            //find out the length of the strip
            uint byteLength = 0;
            byte[] imageDataBytes = null;
            ushort compressionType;

            //get image
            if (imageType == IMAGE_IFD)
            {
                bool validCompressionType = false;
                byte[] compressionDirEntry = currentIFD.GetDirEntry(TIFF_COMPRESSION);
                if (compressionDirEntry != null)
                {
                    compressionType = BitConverter.ToUInt16(compressionDirEntry, 8);
                    if (compressionType == COMPRESSION_TYPE_NONE || compressionType == COMPRESSION_TYPE_XGS)
                    {
                        validCompressionType = true;
                    }
                }
                else
                {
                    compressionType = COMPRESSION_TYPE_NONE;
                    validCompressionType = true;
                }

                if (validCompressionType)
                {
                    if (compressionType == COMPRESSION_TYPE_XGS)
                    {
                        ReadISImageIFD(currentIFD, ref imageDataBytes, ref byteLength, DECOMPRESS);
                    }
                    else
                    {
                        ReadISImageIFD(currentIFD, ref imageDataBytes, ref byteLength, NO_DECOMPRESS);
                    }
                }
                else
                {
                    imageDataBytes = null;
                    byteLength = 0;
                }
            }
            //get mask
            else
            {
                bool validCompressionType = false;
                byte[] compressionDirEntry = currentIFD.GetDirEntry(TIFF_COMPRESSION);
                if (compressionDirEntry != null)
                {
                    compressionType = BitConverter.ToUInt16(compressionDirEntry, 8);
                    if (compressionType == TIFF_COMPRESSION_NONE || compressionType == COMPRESSION_TYPE_RLE)
                    {
                        validCompressionType = true;
                    }
                }
                else
                {
                    compressionType = TIFF_COMPRESSION_NONE;
                    validCompressionType = true;
                }

                if (validCompressionType)
                {
                    if (compressionType == COMPRESSION_TYPE_RLE)
                    {
                        ReadISMaskIFD(currentIFD, ref imageDataBytes, ref byteLength, DECOMPRESS);
                    }
                    else
                    {
                        ReadISMaskIFD(currentIFD, ref imageDataBytes, ref byteLength, NO_DECOMPRESS);
                    }
                }
                else
                {
                    imageDataBytes = null;
                    byteLength = 0;
                }
            }

            // Significant bits for display: a missing entry or a stored 16 both become 10.
            byte[] range16bit = currentIFD.GetDirEntry(TIFF_IMAGESTREAM_BITS_PER_PIXEL);
            ushort bitRange = 0;
            if (range16bit == null)
            {
                bitRange = 10;
            }
            else
            {
                bitRange = BitConverter.ToUInt16(range16bit, 8);
                if (bitRange == 16)
                    bitRange = 10;
            }
            // Scale factor that stretches samples to 16 bits: 10 bits gives 1 << 6 = 64, so a
            // sample of 512 becomes 32,768, whose high byte 128 selects mid-gray; 8 bits gives
            // 256.
            int rangeDifference = 1 << (16 - bitRange);

            // Format32bppRgb uses 4 bytes per pixel with no row padding, so ptr[pixelVal] walks
            // the pixels row by row.
            Bitmap image = new Bitmap(imgWidth, imgHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            System.Drawing.Imaging.BitmapData imdata = image.LockBits(new Rectangle(0, 0, imgWidth, imgHeight), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            int* ptr = (int*)(void*)imdata.Scan0;

            int totalPixels = imgHeight * imgWidth;
            // The IFD must carry BITS_PER_SAMPLE; a missing entry makes BitConverter throw.
            int bitsPerSample = BitConverter.ToUInt16(currentIFD.GetDirEntry(TIFF_BITS_PER_SAMPLE), 8);

            // State for 1-bit data: ptrOffset is the current byte and offSet the current bit mask,
            // starting at 0x100 so the first pixel moves to byte 0.
            int ptrOffset = -1;
            int offSet = 0x100;

            int pixelVal;
            int bitMaskedVal;
            int colorShiftVal;

            for (pixelVal = 0; pixelVal < totalPixels; pixelVal++)
            {
                if (bitsPerSample == 16 || bitsPerSample == 8)
                {
                    if (imageType == IMAGE_IFD)
                    {
                        // ReadISImageIFD has already widened 8-bit strips to two bytes per pixel,
                        // so image IFDs of both depths are read as little-endian pairs.
                        bitMaskedVal = imageDataBytes[(2 * pixelVal)] + (imageDataBytes[(2 * pixelVal) + 1] * 256);
                        bitMaskedVal *= rangeDifference;
                        // Clamps the scaled sample to the last slot of myColormap16.
                        if (bitMaskedVal > 65535)
                        {
                            bitMaskedVal = 65535;
                        }
                        ptr[pixelVal] = myColormap16[bitMaskedVal];
                    }
                    else
                    {
                        // Any nonzero mask byte shows white and zero shows black.
                        if (imageDataBytes[pixelVal] != 0)
                        {
                            ptr[pixelVal] = myColormap[255];
                        }
                        else
                        {
                            ptr[pixelVal] = myColormap[0];
                        }
                    }
                }
                else if (bitsPerSample == 1)
                {
                    // 1-bit data is packed least significant bit first: offSet runs 1, 2, … 128,
                    // and reaching 0x100 moves to the next byte, so pixel 9 reads bit value 2 of
                    // byte 1.
                    if (offSet == 0x100)
                    {
                        offSet = 1;
                        ptrOffset++;
                    }

                    if ((imageDataBytes[ptrOffset] & offSet) != 0)
                    {
                        ptr[pixelVal] = myColormap[255];
                    }
                    else
                    {
                        ptr[pixelVal] = myColormap[0];
                    }
                    offSet *= 2;
                }
                else
                {//0-255 colors
                    // Any other depth is read as one byte per pixel, used directly as a gray
                    // level.
                    colorShiftVal = imageDataBytes[pixelVal];
                    if (colorShiftVal > 255)
                    {
                        colorShiftVal = 255;
                    }
                    ptr[pixelVal] = myColormap[colorShiftVal];
                }
            }

            // The pixels written through ptr belong to the Bitmap only after UnlockBits, which
            // must come before the image is returned.
            image.UnlockBits(imdata);

            return image;
        }
        #endregion

        #region Write Image IFDs
        /// <summary>
        /// Builds the same XGS-compressed 16-bit Grayscale16IFD as the first CreateCifImageIFD,
        /// with background, saturation and centre fields.
        /// </summary>
        public static ImageFileDirectory CreateRifImageIFD(byte[] grayscaleData,
            uint width, uint height, int ObjectID, double FlowSpeed, uint cameraLine, uint cameraTime, int rawObjectID,
            double[] BgMeans, double[] BgStds, double[] SatCount, double[] SatPercent, double centerX, double centerY)
        {
            return new Grayscale16IFD(grayscaleData, width,
                height, ObjectID, FlowSpeed, cameraLine, cameraTime, rawObjectID, BgMeans, BgStds,SatCount, SatPercent, centerX, centerY );
        }

        public static ImageFileDirectory CreateCifImageIFD(byte[] grayscaleData,
            uint width, uint height, int ObjectID, double FlowSpeed, uint cameraLine, uint cameraTime, int rawObjectID,
            double[] BgMeans, double[] BgStds, double[] SatCount, double[] SatPercent, double centerX, double centerY)
        {
            return new Grayscale16IFD(grayscaleData, width,
                height, ObjectID, FlowSpeed, cameraLine, cameraTime, rawObjectID, BgMeans, BgStds, SatCount, SatPercent, centerX, centerY);
        }

        //this version is used by Merge, does not supply an object count
        public static ImageFileDirectory CreateCifImageIFD(byte[] grayscaleData,
            uint width, uint height, double FlowSpeed, uint cameraLine, uint cameraTime, int rawObjectID,
            double[] BgMeans, double[] BgStds, double[] SatCount, double[] SatPercent, double centerX, double centerY)
        {
            // The resulting IFD has no OBJECT_ID entry; AddIFD(newIFD, objectID) can supply one.
            return new Grayscale16IFD(grayscaleData, width,
                height, FlowSpeed, cameraLine, cameraTime, rawObjectID, BgMeans, BgStds, SatCount, SatPercent, centerX, centerY);
        }

        /// <summary>
        /// Camera line and time are written as 0; compressionType describes maskData as in MaskIFD,
        /// NONE for raw bytes to compress and anything else for data already RLE.
        /// </summary>
        public static ImageFileDirectory CreateMaskIFD(byte[] maskData, uint byteLength, uint width,
            uint height, ushort compressionType)
        {
            return new MaskIFD(maskData, byteLength, width, height, 0, 0, compressionType);
        }


        #endregion

        #region Append IFD Methods ( UpdateLastIFD(), AddIFD(), AddNewIIFD() )
        /// <summary>
        /// Rewrites newIFD at IFDoffset with a zero next link, and its link field becomes the one
        /// the next AddIFD patches. There is no reopen or retry here; write() rethrows.
        /// </summary>
        public void UpdateLastIFD(ImageFileDirectory newIFD, long IFDoffset)
        {
            myLastLinkLocation = newIFD.write(myFileStream, IFDoffset, 0);
        }

        /// <summary>
        /// Appends newIFD at the end of the file and links it as the chain's last IFD, returning
        /// its offset; myIFDList is not updated.
        /// </summary>
        public long AddIFD(ImageFileDirectory newIFD)
        {
            long IFDoffset = 0;
            bool validWriting = false;
            bool reopened = false;

            while (validWriting == false)
            {
                try
                {
                    IFDoffset = myFileStream.Seek(0, SeekOrigin.End);
                    // The offset is stored as 32 bits; readers recover offsets past 4 GiB from the
                    // chain order and the IFD's block.
                    byte[] loc = BitConverter.GetBytes((uint)IFDoffset);
                    // The new IFD is written completely, with a zero next link, before the
                    // previous link is changed, so a failure between the two leaves the chain
                    // ending at the previous IFD.
                    long newLastLinkLocation = newIFD.write(myFileStream, IFDoffset, 0);

                    // Need to rewrite the link in the previous IFD to point to this IFD.
                    myFileStream.Seek(myLastLinkLocation, SeekOrigin.Begin);
                    myFileStream.Write(loc, 0, 4);
                    myLastLinkLocation = newLastLinkLocation;
                    validWriting = true;
                }
                catch when (!reopened)
                {
                    // A second failure, on the reopened stream, is not transient and is thrown.
                    CheckedFileStreamCreation();
                    reopened = true;
                }
            }
            return IFDoffset;
        }

        public long AddIFD(ImageFileDirectory newIFD, int objectID)
        {
            // Added before the retry loop; throws ArgumentException if newIFD already has
            // OBJECT_ID, as it does when built by a constructor that takes ObjectID.
            newIFD.AddLongEntry(CImageStreamTIFF.TIFF_IMAGESTREAM_OBJECT_ID, TIFF_LONG, objectID);

            long IFDoffset = 0;
            bool validWriting = false;
            bool reopened = false;

            while (validWriting == false)
            {
                try
                {
                    IFDoffset = myFileStream.Seek(0, SeekOrigin.End);
                    byte[] loc = BitConverter.GetBytes((uint)IFDoffset);
                    long newLastLinkLocation = newIFD.write(myFileStream, IFDoffset, 0);

                    // Need to rewrite the link in the previous IFD to point to this IFD.
                    myFileStream.Seek(myLastLinkLocation, SeekOrigin.Begin);
                    myFileStream.Write(loc, 0, 4);
                    myLastLinkLocation = newLastLinkLocation;
                    validWriting = true;
                }
                catch when (!reopened)
                {
                    // A second failure, on the reopened stream, is not transient and is thrown.
                    CheckedFileStreamCreation();
                    reopened = true;
                }
            }
            return IFDoffset;
        }


        /// <summary>
        /// Appends newIFD at the end of the file with its next link set to myIFDList[1], the second
        /// IFD in the list, and returns its offset. No link in the file is changed here, so nothing
        /// points at the new IFD until its offset is written elsewhere, for example into the header
        /// by updateIIFDLocInIFDList. myIFDList needs at least two entries.
        /// </summary>
        public long AddNewIIFD(ImageFileDirectory newIFD)
        {
            long newIIFDOffset = 0;
            bool validWriting = false;
            bool reopened = false;

            while (validWriting == false)
            {
                try
                {
                    newIIFDOffset = myFileStream.Seek(0, SeekOrigin.End);

                    // The list holds boxed long values, so the cast unboxes the offset before it
                    // is truncated to 32 bits inside write().
                    newIFD.write(myFileStream, newIIFDOffset, (long)myIFDList[1]);

                    validWriting = true;
                }
                catch when (!reopened)
                {
                    // A second failure, on the reopened stream, is not transient and is thrown.
                    CheckedFileStreamCreation();
                    reopened = true;
                }
            }
            return newIIFDOffset;
        }
        #endregion
    }
}
