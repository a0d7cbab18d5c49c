using System;
using System.IO;
using System.Text;
using System.Xml;

using ConfigDBMC;


namespace XIFF
{
	public partial class CRODFile : CImageStreamTIFF 
	{
		/// <summary>
		/// Maps a physical channel to its position among enabled channels. Example: with
		/// ChannelsInUse {true,false,true,true}, physical 2 gives 1 and physical 3 gives 2. A
		/// disabled channel returns the index of the last enabled channel before it, and -1 is
		/// returned when the index is out of range or no channel up to it is enabled.
		/// </summary>
		public int GetCIFChannel(int physicalChannel)
		 {
			int count = -1;
			
			if(physicalChannel < ChannelsInUse.Length)
			{
				//count the number of bits up to that physical channe;: is that bit enabled, count it. Stop at physicalChannel
				for(int index = 0; index <= physicalChannel ;index++)
				{
					if(ChannelsInUse[index]==true)
					{
						count++;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// GetPhysicalChannelIndex : 
		/// Returns the physical channel index, based on the index in the data arrays, e.g. the index of
		/// CollectionInfr.Mag ( index == imageChannel)
		/// </summary>
		/// <param name="imageChannel"></param>
		/// <returns></returns>
		public int GetPhysicalChannelIndex(int imageChannel)
		{
			int count = 0;

			for(int index = 0;index<ChannelsInUse.Length;index++)
			{
				if(ChannelsInUse[index]==true)
				{
					if(imageChannel == count)
					{
						return index;
					}
					count++;
				}
			}
			
			return -1;
		}

		/// <summary>
		/// GetDevelopmentConfigSetting():
		/// checks for the setting for development config on the machine
		/// </summary>
		/// <returns></returns>
		public bool GetDevelopmentConfigSetting()
		{
			string fileName = AppDataPath + "\\userconfig.xml";
			if(File.Exists(fileName))
			{
				//open the xml file
				XmlDocument doc = new XmlDocument();
				using(XmlTextReader fileobj = new XmlTextReader(fileName))
				{
					// No resolver is set, so external entities and DTDs referenced by the file are
					// not fetched.
					fileobj.XmlResolver = null;
					doc.Load(fileobj);
					fileobj.Close();
				}

				//parse to get value to the data
				XmlNode collectAttr = doc.SelectSingleNode("Values");
				if(collectAttr != null)
				{
					foreach(XmlNode node in collectAttr.ChildNodes)
					{
						if(node.Name == "Development")
						{
							if(node.InnerText == "VISIBLE")
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}


		/// <summary>
		/// The buffer starts with two 4-byte floats holding the feature count and then the object
		/// count. They are followed by one 4-byte value per feature per object, and whatever
		/// remains is the population statistics text. Example: 3 features and 10 objects give
		/// (3*10+2)*4 = 128 binary bytes, and the bytes after those 128 become the string.
		/// </summary>
		public void GetInspireFeatureAndStatisticsInfo(byte[] inspireData, ref byte[] InspireBinaryFeatureInfo, ref string InspirePopulationStatisticsInfo)
		{
			int sizeOfInt = 4;
			byte[] chData = new byte[sizeOfInt];

			for(int j = 0; j<sizeOfInt; j ++)
			{
				chData[j] = inspireData[j];
			}
			float i = BitConverter.ToSingle(chData, 0);
			
			// The counts are stored as floats, so Convert.ToInt32 rounds them to the nearest whole
			// number.
			int noOfFeatures = Convert.ToInt32(i);

			chData = new byte[sizeOfInt];
			for(int j = 0; j<sizeOfInt; j ++)
			{
				chData[j] = inspireData[sizeOfInt + j];
			}
			i = BitConverter.ToSingle(chData, 0);
			int noOfObjects = Convert.ToInt32(i);
			
			// The product is done in long so that large counts cannot overflow int before the size
			// is checked against the buffer length.
			long binaryDataSize = ((long)noOfFeatures * noOfObjects + 2) * sizeOfInt; // +2 is for Feature count, Object count (1st 2 x int) 
			if(noOfFeatures < 0 || noOfObjects < 0 || binaryDataSize > inspireData.Length)
			{
				throw new InvalidDataException("Feature and object counts exceed the available feature data.");
			}
			// The cast is safe here because the check above bounds the size by the array length.
			int inspireBinaryDataSize = (int)binaryDataSize;

			InspireBinaryFeatureInfo = new byte[inspireBinaryDataSize];

			Array.Copy(inspireData, InspireBinaryFeatureInfo, inspireBinaryDataSize);

			int strSize = inspireData.Length - inspireBinaryDataSize;
			byte[] statisticsBytes = new byte[strSize];
			Array.Copy(inspireData,inspireBinaryDataSize,statisticsBytes,0,strSize);


			InspirePopulationStatisticsInfo = ConvertByteArrayToString(statisticsBytes);

		}


		protected void CheckVersion()
		{
			string[] temp = Version.Split(new char[] { '.'} , 4);

			if(temp != null && temp.Length == 4)
			{
				// The third part is converted only so that a non-numeric value throws; its value
				// is not used.
				int firstByte = Convert.ToInt16(temp[0]);
				int secondByte = Convert.ToInt16(temp[1]);
				Convert.ToInt16(temp[2]);
				
				if(  (firstByte == 0) || (firstByte > 3) || ((firstByte == 3) && (secondByte >= 1)) )
				{
					myIsNewVersion = true;
				}
				else
				{
					myIsNewVersion = false;
				}
			}
			else
			{
				myIsNewVersion = false;		// Couldn't parse the version string, so it's an old format
			}
		}

		#region DBStringMethods

        /// <summary>
        /// The database is written to a temporary file, which is read back as text and then
        /// deleted. Any file left from a previous call is removed first so a failed write cannot
        /// return stale contents. On failure an empty string is returned.
        /// </summary>
        public static string GetInfoStringFromConfigDB(DbType dbType)
        {
			string newInfoFile = GetNewDbFilename();

            if (File.Exists(newInfoFile))
            {
                File.Delete(newInfoFile);
            }

            string infoString = "";

            try
            {
                switch (dbType)
                {
                    case DbType.Assay:
                        IConfigDB.AssayDB.Write(newInfoFile);
                        break;

                    case DbType.Inspire:
                        IConfigDB.InspireDB.Write(newInfoFile);
                        break;
                }
            

                if (File.Exists(newInfoFile))
                {
					infoString = File.ReadAllText(newInfoFile);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Unable to read the sample information: {0}", e.ToString());
				
            }
			finally
			{
				 if (File.Exists(newInfoFile))
					{
						File.Delete(newInfoFile);
					}
			}

            return infoString;
        }

		/// <summary>
		/// The string is written to a temporary file and loaded into the selected database. The
		/// file is deleted in every case, and false is returned on any exception.
		/// </summary>
		public static bool GetConfigDBFileFromString(string infoString, DbType dbType)
		{
			string newInfoFile = GetNewDbFilename();      
            
			try
			{
				using(StreamWriter sw = new StreamWriter(newInfoFile))
				{
					sw.Write(infoString);
				}

				switch (dbType)
				{
					case DbType.Assay:
						IConfigDB.AssayDB.Read(newInfoFile);
						break;

					case DbType.Inspire:
						IConfigDB.InspireDB.Read(newInfoFile);
						break;
				}
                     
				return true;
			}
			catch (Exception e)
			{
				Console.WriteLine("Unable to read the sample information: {0}", e.ToString());
				return false;
			}
			finally
			{
				if (File.Exists(newInfoFile))
				{
					File.Delete(newInfoFile);
				}
			}
		}
		#endregion


		/// <summary>
		/// Reads consecutive little-endian doubles in machine byte order. Trailing bytes that do
		/// not fill a whole value are ignored, so 20 bytes give 2 doubles. A null array throws.
		/// </summary>
		public static void retDoubleData( byte[] data, ref double[] odata)
		{
			odata = new double[data.Length / (sizeof(double))];
	
			for (int j = 0; j < data.Length/(sizeof(double)); j++)
			{
				odata[j] = BitConverter.ToDouble(data, j*(sizeof(double)));
			}
		}

		public static void retUInt16Data( byte[] data, ref ushort[] odata)
		{
			odata = new ushort[data.Length / (sizeof(ushort))];
	
			for (int j = 0; j < data.Length/(sizeof(ushort)); j++)
			{
				odata[j] = BitConverter.ToUInt16(data, j*(sizeof(ushort)));
			}
		}
		public static void retLongData( byte[] data, ref long[] odata)
		{
			odata = new long[data.Length / (sizeof(long))];
	
			for (int j = 0; j < data.Length/(sizeof(long)); j++)
			{
				odata[j] = BitConverter.ToInt64(data, j*(sizeof(long)));
			}
		}

		/// <summary>
		/// Each byte becomes one char with the same code (0-255). No encoding is applied and no
		/// trailing zero is trimmed. Null gives an empty string.
		/// </summary>
		public static string ConvertByteArrayToString( byte[] bData)
		{
			StringBuilder sb = new StringBuilder();

			if (bData != null)
			{
				for (int i = 0; i < bData.Length ; i++)
				{
					sb.Append(Convert.ToChar(bData[i]));
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Unlike the overload above, this one does not accept null.
		/// </summary>
		public static string ConvertByteArrayToString( byte[] bData, int index)
		{
			StringBuilder sb = new StringBuilder();

			for (int i = index; i < bData.Length ; i++)
			{
				sb.Append(Convert.ToChar(bData[i]));
			}

			return sb.ToString();
		}


		/// <summary>
		/// MoveFirst(): 
		/// 
		/// global function that reset the IFD list enumeration
		/// must be called before MoveNext()
		/// 
		/// </summary>
		public void MoveFirst()
		{
			myIFDListEnumerator.Reset();
		}
	
		/// <summary>
		/// MoveNext(): 
		/// 
		/// moves to the next locaiton in the IFD list
		/// does not check the type of the IFD, the caller must call checkIFD() ot GetIFD()
		/// </summary>
		public bool MoveNext()
		{
			return myIFDListEnumerator.MoveNext();
		}

		/// <summary>
		/// Skips non-image directories and stops with false at the end of the list or at the first
		/// directory that cannot be read.
		/// </summary>
		public bool MoveToNextImageIFD(ref ImageFileDirectory myIFD)
		{
			while(MoveNext())
			{
				ushort Type;
				if(!GetIFDAndType(out myIFD,out Type)) 
				{
					return false;
				}
				if(Type == (ushort)IFDType.IMAGE)
				{
					return true;
				}
			}

			//default cast error for debugging purpose
			return false;
		}

		public uint GetIFDCount()
		{
			return Convert.ToUInt32(myIFDList.Count);
		}

	
		/// <summary>
		/// GetIFD(): 
		/// 
		/// global function that parse the IIFD for the current IFD
		/// 
		/// </summary>
		public bool GetIFDAndType(out ImageFileDirectory ifd, out ushort Type)
		{
			ifd = null;
			Type = (ushort)IFDType.NULL;
			try
			{
				// Reads the directory at the enumerator's current offset. The type is the 16-bit
				// value at byte 8 of the IDEAS_IFDTYPE entry, which is that entry's value field.
				long offset = Convert.ToInt64(myIFDListEnumerator.Current);
				ifd = GetIFD(offset);

				byte[] data = ifd.GetDirEntry((ushort)DirectoryTags.IDEAS_IFDTYPE);
				Type = BitConverter.ToUInt16(data,8);
			}
			catch (Exception ) // Given the distributed scenario, this could fail
			{
				return false;
			}
			return true;
		}

		protected void createRODIIFD(ImageFileDirectory ifd)
		{

			// The version written is always IDEASVersion, overwriting any version read earlier.
			Version = IDEASVersion;
			
			// define IFD entry
			ifd.AddUnsignedShortEntry((ushort) DirectoryTags.IDEAS_IFDTYPE,	
				(ushort) DirectoryTags.IFD_TYPE_UNSIGNEDSHORT,
				(ushort)IFDType.RIF);

			// RIF File specific
			ifd.AddStringEntry((ushort) DirectoryTags.IDEAS_ACQTIME,	
				(ushort) DirectoryTags.IFD_TYPE_ASCII, AcqTime);

			ifd.AddStringEntry((ushort) DirectoryTags.IDEAS_USERID,	
				(ushort) DirectoryTags.IFD_TYPE_ASCII, UserID);

			ifd.AddStringEntry((ushort) DirectoryTags.IDEAS_INSTRUMENTID,	
				(ushort) DirectoryTags.IFD_TYPE_ASCII ,InstrumentID);

			ifd.AddDoubleEntry((ushort) DirectoryTags.IDEAS_FLOWSPEED,
				TIFF_DOUBLE, FlowSpeed);


			//Version before 3.1 would only parse the first 8 chars of the version strings
			ifd.AddStringEntry((ushort) DirectoryTags.IDEAS_VERSION, 
				(ushort) DirectoryTags.IFD_TYPE_ASCII ,Version);

			ifd.AddStringEntry((ushort) DirectoryTags.INSPIRE_VERSION,
				(ushort) DirectoryTags.IFD_TYPE_ASCII ,InspireVersion);

			ifd.AddUnsignedShortEntry((ushort) DirectoryTags.IDEAS_CHANNEL_WIDTH, 
				(ushort) DirectoryTags.IFD_TYPE_UNSIGNEDSHORT, ChannelWidth);

			ifd.AddDoubleEntry((ushort) DirectoryTags.IDEAS_HORIZONTAL_OFFSET,
				TIFF_DOUBLE, HorizontalOffsetAverage);

			ifd.AddStringEntry((ushort) DirectoryTags.INSPIRE_DBINFO, 
				(ushort) DirectoryTags.IFD_TYPE_ASCII, InspireDBInformation);

			ifd.AddUnsignedLongEntry((ushort) DirectoryTags.IDEAS_OBJECT_COUNT,
				(ushort) DirectoryTags.IFD_TYPE_UNSIGNEDLONG, ObjectCount);

			ifd.AddUnsignedLongEntry((ushort) DirectoryTags.INSPIRE_RIF_OBJECT_COUNT,
				(ushort) DirectoryTags.IFD_TYPE_UNSIGNEDLONG, RifObjectCount);

			ifd.AddUnsignedShortEntry((ushort) DirectoryTags.TIFFTAG_BITSPERSAMPLE,
				(ushort) DirectoryTags.IFD_TYPE_UNSIGNEDSHORT, NoBitsPerSample);

			ifd.AddUnsignedShortEntry((ushort) DirectoryTags.TIFFTAG_SAMPLESPERPIXEL,
				(ushort) DirectoryTags.IFD_TYPE_UNSIGNEDSHORT, SamplePerPixel);
			
			ifd.AddStringEntry((ushort) DirectoryTags.IDEAS_RIF_FILENAME, 
				(ushort) DirectoryTags.IFD_TYPE_ASCII, RIFFileName);

			ifd.AddStringEntry((ushort) DirectoryTags.INSPIRE_COLLECTIONINFO,
				(ushort) DirectoryTags.IFD_TYPE_ASCII, CollectionInformation);

			ifd.AddDoubleEntry((ushort) DirectoryTags.INSPIRE_SAMPLE_VOLUME,
				TIFF_DOUBLE, SampleVolume);

			ifd.AddStringEntry((ushort) DirectoryTags.INSPIRE_USAGE_MONITOR, 
				(ushort) DirectoryTags.IFD_TYPE_ASCII, UsageMonitor);

			// ReadHeader treats any value containing "NOTALLOWED" as disallowed, so these two
			// strings must stay distinct that way.
			if(AllowPostProcessing)
			{
				ifd.AddStringEntry((ushort) DirectoryTags.INSPIRE_EDIT_ALLOW, 
				(ushort) DirectoryTags.IFD_TYPE_ASCII, "ALLOWED");
			}
			else
			{
				ifd.AddStringEntry((ushort) DirectoryTags.INSPIRE_EDIT_ALLOW, 
					(ushort) DirectoryTags.IFD_TYPE_ASCII, "NOTALLOWED");
			}

			ifd.AddUnsignedLongEntry((ushort) DirectoryTags.INSPIRE_FEATURE_OFFSET,
			                         (ushort) DirectoryTags.IFD_TYPE_UNSIGNEDLONG, Convert.ToUInt32(FeatureOffset));

			ifd.AddStringEntry((ushort) DirectoryTags.INSPIRE_FEATUREINFO, 
				(ushort) DirectoryTags.IFD_TYPE_ASCII, InspireFeatureInfo);

			ifd.AddByteArrayEntry((ushort) DirectoryTags.INSPIRE_BINARY_FEATUREINFO, 
				(ushort) DirectoryTags.IFD_TYPE_BYTE, InspireBinaryFeatureInfo);

			ifd.AddUnsignedLongEntry((ushort) DirectoryTags.INSPIRE_FEATURE_INBINARY,
			                         (ushort) DirectoryTags.IFD_TYPE_UNSIGNEDLONG, Convert.ToUInt32(InspireFeatureInBinary));

			ifd.AddStringEntry((ushort) DirectoryTags.INSPIRE_POPULATION_STATISTICS,
				(ushort) DirectoryTags.IFD_TYPE_ASCII, InspirePopulationStatisticsInfo);

			// Merged file names are joined with '|', e.g. {"a","b","c"} becomes "a|b|c".
			// ReadHeader splits on the same character, so names containing '|' would not survive a
			// round trip.
			string sMergedRIFFiles = "";
			if(MergedRIFFiles != null)
			{   //RIFile_OnView file
				for(int index =0;index< MergedRIFFiles.Length;index++)
				{
					sMergedRIFFiles += MergedRIFFiles[index];
					if(index < MergedRIFFiles.Length - 1)
					{
						sMergedRIFFiles += "|";
					}
				}
			}
			ifd.AddStringEntry((ushort) DirectoryTags.IDEAS_MERGED_RIF_FILES, 
				(ushort) DirectoryTags.IFD_TYPE_ASCII,sMergedRIFFiles);

			// image width and height data
			ifd.AddUnsignedLongEntry((ushort) DirectoryTags.TIFFTAG_IMAGEWIDTH,
				(ushort) DirectoryTags.IFD_TYPE_UNSIGNEDLONG, 1);

			ifd.AddUnsignedLongEntry((ushort) DirectoryTags.TIFFTAG_IMAGELENGTH,
				(ushort) DirectoryTags.IFD_TYPE_UNSIGNEDLONG, 1);

			ifd.AddUnsignedShortEntry((ushort) DirectoryTags.TIFFTAG_PHOTOMETRIC,
				(ushort) DirectoryTags.IFD_TYPE_UNSIGNEDSHORT, (ushort)TIFFImageType.BLACK_IS_ZERO);

			ifd.AddUnsignedLongEntry((ushort) DirectoryTags.TIFFTAG_ROWSPERSTRIP,
				(ushort) DirectoryTags.IFD_TYPE_UNSIGNEDLONG, 1);

			ifd.AddUnsignedShortEntry((ushort) DirectoryTags.TIFFTAG_PLANARCONFIG,
				(ushort) DirectoryTags.IFD_TYPE_UNSIGNEDSHORT, (ushort)TIFFImageConfig.CONTIG);
	
			ifd.AddUnsignedLongEntry((ushort) DirectoryTags.TIFFTAG_STRIPBYTECOUNTS,
				(ushort) DirectoryTags.IFD_TYPE_UNSIGNEDLONG, 1);

			ifd.AddUnsignedShortEntry((ushort) DirectoryTags.TIFFTAG_COMPRESSION,
				(ushort) DirectoryTags.IFD_TYPE_UNSIGNEDSHORT, (ushort)TIFFCompressionFlags.COMPRESSION_NONE);

			ifd.AddUnsignedLongEntry((ushort) DirectoryTags.TIFFTAG_STRIPOFFSETS,
				(ushort) DirectoryTags.IFD_TYPE_UNSIGNEDLONG, 8);

		}

		/// <summary>
		/// writeHeader(): 
		/// 
		/// internal function used by the write header
		/// 
		/// </summary>
		public long writeHeader(CRODFile rod)
		{
			// Header fields are copied from the source first because createRODIIFD builds its
			// entries from this instance's properties.
			ObjectCount		= rod.ObjectCount;
			UserID			= rod.UserID;
			InstrumentID	= rod.InstrumentID;
			FlowSpeed		= rod.FlowSpeed;

		    NoBitsPerSample	= rod.NoBitsPerSample;
			SamplePerPixel	= rod.SamplePerPixel;

			// RIF specific
			AcqTime			= rod.AcqTime;
			ChannelWidth	= rod.ChannelWidth;
			RIFFileName     = rod.RIFFileName;
			IsNewCamera		= rod.IsNewCamera;
			HorizontalOffsetAverage = rod.HorizontalOffsetAverage;
			CollectionInformation = rod.CollectionInformation;
			InspireDBInformation		= rod.InspireDBInformation;
			SampleVolume = rod.SampleVolume;
			UsageMonitor = rod.UsageMonitor;
			AllowPostProcessing = rod.AllowPostProcessing;
			FeatureOffset = rod.FeatureOffset;
			InspireFeatureInfo = rod.InspireFeatureInfo;
			InspireAnalysisInfo = rod.InspireAnalysisInfo;
			InspireBinaryFeatureInfo = rod.InspireBinaryFeatureInfo;
			InspireFeatureInBinary = rod.InspireFeatureInBinary;
			InspirePopulationStatisticsInfo = rod.InspirePopulationStatisticsInfo;
			InspireCollectedPopulations = rod.InspireCollectedPopulations;
			MergedRIFFiles = rod.MergedRIFFiles;

			ImageFileDirectory ifd = new ImageFileDirectory();
			createRODIIFD(ifd);
			long rc = AddIFD(ifd);

			// These file locations are only known after AddIFD has placed the directory. They are
			// kept so that counts and sample volume can later be patched in place without
			// rewriting the header.
			myFileLocationChannelWidth = ifd.FileLocationForChannelWidthDirEntry;
			myFileLocationObjectCount = ifd.FileLocationForObjectCountDirEntry;
			myFileLocationSampleVolume = ifd.FileLocationForSampleVolumeDirEntry; 
			
			return rc; 
		}



		/// <summary>
		/// updateCorrectionInformation(): 
		/// 
		/// function that updates the collection and correction information to database
		/// this traps threading exceptions
		/// </summary>

		public void UpdateCorrectionInformation()
		{
			// Both config databases are locked so that setting values and serializing the Inspire
			// database back to a string see one consistent state. The assay database is locked
			// first, in the same order as ReadHeader, so the two cannot deadlock.
			lock(ConfigDBMC.IConfigDB.AssayDB)
			{
				lock(ConfigDBMC.IConfigDB.InspireDB)
				{
					SetInfoToInspireDB();
					SetInfoToAssistDB();
					InspireDBInformation = GetInfoStringFromConfigDB(DbType.Inspire);
					
				}

			}
			//for RDB

			ImageFileDirectory ifd = new ImageFileDirectory();
			createRODIIFD(ifd);
			// The rebuilt header directory is appended as a new directory, and its offset replaces
			// slot 0 of the IFD list. After this, the list's first entry points at the new header.
			long rc = AddNewIIFD(ifd);
			
			updateIIFDLocInIFDList(rc);
			myIFDList[0] =rc;
		}




		public virtual void PrintHeader()
		{
			Console.WriteLine("Acq Time\t\t{0}", AcqTime);
			Console.WriteLine("User ID\t\t\t{0}", UserID);
			Console.WriteLine("Instr ID\t\t{0}", InstrumentID);
			Console.WriteLine("Chan Width\t\t{0}", ChannelWidth);
			Console.WriteLine("CoreSize\t\t{0}", CoreDiameter);
            Console.Write("XSpatialOffs\t");
			printMatrix(SpatialXAlignOffsets,SpatialXAlignOffsets.Length,1);
            Console.Write("YSpatialOffs\t");
			printMatrix(SpatialYAlignOffsets, SpatialYAlignOffsets.Length,1);
            Console.Write("DCOffs\t");
			printMatrix(DCOffsets, DCOffsets.Length,1);
			Console.Write("Gains\t");
			printMatrix(Gains, Gains.Length,1);
			Console.WriteLine("CollectionInformation\t\t{0}", CollectionInformation);
		}


        public virtual bool ReadHeader()
        {
			// Only the first RIF-type directory is read, and only once per instance. Later calls
			// return false even though the header is loaded.
			if(!myHasReadHeader)
			{
				MoveFirst();
				while( MoveNext() )
				{
					ImageFileDirectory ifd;
					ushort Type;
					if( GetIFDAndType(out ifd, out Type) && Type == (ushort)IFDType.RIF )
					{
						ReadHeader(ifd);
						myHasReadHeader = true;
						return true;

					}
				}
			}
			//default error for debugging purpose
			return false;
		}


		/// <summary>
		/// The following parameters are ReadOnly for RIFF files versions >=3.3.
		/// ChannelCount, KernelWidth, KernelHeight, NofBitsPerPixel, 
		/// CollectionMode, ExcXKernelOffset, ExcYKernelOffset, BFXKernelOffset, BFYKernelOffset
		/// ...as they are no longer necessary.
		/// </summary>
		/// <param name="ifd"></param>
		public virtual void ReadHeader(ImageFileDirectory ifd)
		{
			// Parent class related
			AcqTime				= ConvertByteArrayToString(ifd.GetEntryData((ushort) DirectoryTags.IDEAS_ACQTIME));
			UserID				= ConvertByteArrayToString(ifd.GetEntryData((ushort) DirectoryTags.IDEAS_USERID));
			InstrumentID		= ConvertByteArrayToString(ifd.GetEntryData((ushort) DirectoryTags.IDEAS_INSTRUMENTID));

            // Files without the edit tag allow post-processing. A value containing "FALSE"
            // disables it unless the development setting in userconfig.xml is VISIBLE.
            AllowPostProcessing = true;
			IsObjectCutOn = false;
            if(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_EDIT_ALLOW) != null)
			{
				IsObjectCutOn = true;
                string strAllowPostProcessing = ConvertByteArrayToString(ifd.GetEntryData((ushort)DirectoryTags.INSPIRE_EDIT_ALLOW));
				//strAllowPostProcessing == NOTALLOWED (for cellfile)
				//              == ALLOWED (for Feature File)
                // FALSE is now only feature remaining as an option
				if (strAllowPostProcessing.Contains("NOTALLOWED"))
				{
					AllowPostProcessing = false;
				}
				else if (strAllowPostProcessing.Contains("FALSE") && GetDevelopmentConfigSetting() == false)
				{
					AllowPostProcessing = false;
				}
			}

			InspireFeatureInBinary = 0;
            if(ifd.GetDirEntry((ushort)DirectoryTags.INSPIRE_FEATURE_INBINARY) != null)
                {
                    InspireFeatureInBinary = BitConverter.ToUInt32(ifd.GetDirEntry((ushort)DirectoryTags.INSPIRE_FEATURE_INBINARY),8);
                }

			// Binary features and statistics are read only when the in-binary flag is exactly 1;
			// otherwise the text feature info is used.
			if(InspireFeatureInBinary == 1)
			{
				if(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_BINARY_FEATUREINFO) != null)
				{
                    InspireBinaryFeatureInfo = ifd.GetEntryData((ushort)DirectoryTags.INSPIRE_BINARY_FEATUREINFO);
				}
                if(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_POPULATION_STATISTICS) != null)
				{
                    InspirePopulationStatisticsInfo = ConvertByteArrayToString(ifd.GetEntryData((ushort)DirectoryTags.INSPIRE_POPULATION_STATISTICS));
				}
			}
			else
			{
                if (ifd.GetEntryData((ushort)DirectoryTags.INSPIRE_FEATUREINFO) != null)
				{
                    InspireFeatureInfo = ConvertByteArrayToString(ifd.GetEntryData((ushort)DirectoryTags.INSPIRE_FEATUREINFO));
				}
			}

			FeatureOffset = 0;
			if(ifd.GetDirEntry((ushort) DirectoryTags.INSPIRE_FEATURE_OFFSET) != null)
			{
				FeatureOffset = BitConverter.ToUInt32(ifd.GetDirEntry((ushort) DirectoryTags.INSPIRE_FEATURE_OFFSET),8);
			}

			// Each OverflowException moves the offset forward by 2^32 from the stored value and
			// retries, up to about 100 steps. The 32-bit stored offset cannot express positions
			// past 4 GB.
			long initialOffset = FeatureOffset;
			int i = 0;
			bool tryReadFeature = true;
			while(tryReadFeature)
			{
				try
				{
					// Feature data is read from the file body only when the directory carried
					// none, neither text nor binary, and an offset was recorded.
					if(FeatureOffset != 0 && InspireFeatureInfo == "" && InspireBinaryFeatureInfo == null)
					{
						//Feature information stored in cell file when error encountered
						long fileSize = myFileStream.Seek(0,SeekOrigin.End);
						// The size runs from the feature offset to the end of the file, plus one
						// byte. Example: a 1000-byte file with offset 900 gives 101 bytes.
						long featureSize = fileSize - FeatureOffset+1;
						byte[] data = new byte[featureSize];
						myFileStream.Seek(FeatureOffset, SeekOrigin.Begin);
						myFileStream.Read(data,0, Convert.ToInt32(featureSize));

						//get the features
						if(InspireFeatureInBinary == 1)
						{
							GetInspireFeatureAndStatisticsInfo(data, ref InspireBinaryFeatureInfo, ref InspirePopulationStatisticsInfo);
						}
						else
						{
							InspireFeatureInfo = ConvertByteArrayToString(data);
						}
					}

					// Everything worked, no exceptions, so stop looping
					tryReadFeature = false;
				}
				// If the RIF file is too huge (>4gb) then the feature offset may be too large to hold
				// in an int or a long, so it will overflow...  We need to continue to read the file
				// until we find the proper read location, since we don't know the file length we'll 
				// just substitute huge steps, if the number of steps gets out of control just give up
				// by stopping
				catch(OverflowException )
				{
					i++;
					FeatureOffset = initialOffset + i * (long) Math.Pow(2.0,32.0);
					if(i > 100)
						tryReadFeature = false;
				}
				// If there were any other exceptions, what to do who knows... give up like above in
				// the overflow exception
				catch(Exception )
				{
					tryReadFeature = false;
				}
			}


			//Offset into the dir that has a byte[] (single or array) with the size of the channel width
			byte[] rawData = ifd.GetEntryData((ushort) DirectoryTags.IDEAS_FLOWSPEED);
			
			if(rawData != null)
			{
                FlowSpeed = BitConverter.ToDouble(rawData, 0);
			}

			// Unfortunately this is somewhat important.
			ObjectCount = System.BitConverter.ToUInt32(ifd.GetDirEntry((ushort) DirectoryTags.IDEAS_OBJECT_COUNT),8);

			//Read  object count from RIF data
			byte[] RIFObjectCount = ifd.GetDirEntry((ushort)DirectoryTags.INSPIRE_RIF_OBJECT_COUNT);
			if(RIFObjectCount != null)
			{
				RifObjectCount = System.BitConverter.ToUInt32(RIFObjectCount,8);
			}
			else
			{
				RifObjectCount = 0;
			}

			// Figure out the String version of the version value
			Version = ConvertByteArrayToString(ifd.GetEntryData((ushort) DirectoryTags.IDEAS_VERSION) );

            //Inspire Version
            byte[] InspireData = ifd.GetEntryData((ushort)DirectoryTags.INSPIRE_VERSION);
            if (InspireData != null)
            {
                InspireVersion = ConvertByteArrayToString(InspireData);
            }
            else
            {
                InspireVersion = "";
            }

			//Offset into the dir that has a byte[] (single or array) with the size of the channel width
			byte[] ChannelWidthData = ifd.GetDirEntry((ushort) DirectoryTags.IDEAS_CHANNEL_WIDTH);
			if(ChannelWidthData != null)
			{
				ChannelWidth = System.BitConverter.ToUInt16(ChannelWidthData,8);
			}

			UsageMonitor = "";
			// A value from the old usage monitor tag shorter than 20 bytes is discarded. The newer
			// tag below replaces it whenever present, even when blank.
			byte[] UsageMonitorData = ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_OLD_USAGE_MONITOR );
			if(UsageMonitorData != null)
			{
				UsageMonitor = ConvertByteArrayToString(UsageMonitorData);
				if (UsageMonitorData.Length < 20)
					UsageMonitor = "";
			}


			byte[] InspireWarningData = ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_USAGE_MONITOR );
			if(InspireWarningData != null)
			{
				UsageMonitor = ConvertByteArrayToString(InspireWarningData);
				//version need to be checked as setting in DESIRE will set blank information to this field
			}

            //Check version number to obtain a flag whether RIF files are from IDEAS or Inspire
			CheckVersion();

			// Parse information for stream Compiler RIF Files and CM RIFFie_ thats combined
			byte[] MergedCIFFlagData = ifd.GetDirEntry((ushort) DirectoryTags.INSPIRE_CIF_FLAG);
			if(MergedCIFFlagData == null)
				MergedCIFFlag = 0;
			else
			{
				int temp = BitConverter.ToInt32(MergedCIFFlagData,8);
				if(temp == 0)
				{
					MergedCIFFlag = 0;
				}
				else
				{
					MergedCIFFlag = 1;
				}
			}

			// Gather all RIF File names
			string mergedRIFFiles = ConvertByteArrayToString(ifd.GetEntryData((ushort) DirectoryTags.IDEAS_MERGED_RIF_FILES));
			if(mergedRIFFiles != "")
			{
				MergedRIFFiles = mergedRIFFiles.Split(new char[]{'|'});
			}
			//  region added for New Inspire RIFF file

			byte[] TempData = ifd.GetDirEntry((ushort) DirectoryTags.TIFFTAG_BITSPERSAMPLE );
			// Defaults of 8 are used when the bits-per-sample or samples-per-pixel tags are
			// absent.
			if( TempData == null)
			{
				NoBitsPerSample = 8;
			}
			else
			{
				NoBitsPerSample = BitConverter.ToUInt16(TempData,8);
			}

			TempData = ifd.GetDirEntry((ushort) DirectoryTags.TIFFTAG_SAMPLESPERPIXEL );
			if( TempData == null)
			{
				SamplePerPixel = 8;
			}
			else
			{
				SamplePerPixel = BitConverter.ToUInt16(TempData,8);
			}
			TempData = ifd.GetEntryData((ushort) DirectoryTags.IDEAS_RIF_FILENAME);

			if( TempData != null)
			{
				RIFFileName = ConvertByteArrayToString (TempData);
			}
			else
			{
				RIFFileName = "";
			}

			TempData = ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_SAMPLE_VOLUME);
			if( TempData == null)
			{
				SampleVolume = double.NaN;
			}
			else
			{
				SampleVolume = BitConverter.ToDouble(TempData,0);
                // Both a missing volume and a stored 0.0 are represented as NaN.
                if (SampleVolume == 0.0)
                    SampleVolume = double.NaN;
			}

			CollectionInformation = ConvertByteArrayToString(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_COLLECTIONINFO));

			try
			{
				InspireDBInformation = ConvertByteArrayToString(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_DBINFO));
			}
			catch
			{
			}
            ObjectClassifier = new CClassifierBindableList();
            BeadClassifier = new CClassifierBindableList();

			lock(ConfigDBMC.IConfigDB.AssayDB)
			{
				lock(ConfigDBMC.IConfigDB.InspireDB)
				{


					// New-format files carry serialized databases and are loaded from them. Old
					// files are instead parsed from individual tags, after which the databases are
					// filled and re-serialized into CollectionInformation and
					// InspireDBInformation.
					if(myIsNewVersion && InspireDBInformation.Length > 0)
                    {
                        XIFF.CRODFile.GetConfigDBFileFromString(CollectionInformation, DbType.Assay);
                        // The core velocity from the assay database is used only after the assay
                        // string has been loaded, so the order of these two steps matters.
                        if (FlowSpeed == 0.0)
                        {
                            //Not ideal but if IDEAS_FLOWSPEED is missing from the RIF file get the FlowSpeed from the 
                            //assay database.
                            FlowSpeed = IConfigDB.AssayDB.Fluidics.CoreVelocity.Get();
                        }
						XIFF.CRODFile.GetConfigDBFileFromString(InspireDBInformation,DbType.Inspire);
						GetInfoFromInspireDB();
						GetInfoFromAssayDB();
						GetInfoFromAssistDB();
						SetClassifierItemsFromDB();
						//Calculated average of horizontal offset for CI-VI
						//This is used only when IsNewCamera and ConfigDB are present
						//If RIF file is old, then programs uses CORIGINAL_FILE_AVERAGEXHORIZONTALOFFSETS
						//from ConfigDB and output message warning
						TempData = ifd.GetEntryData((ushort) DirectoryTags.IDEAS_HORIZONTAL_OFFSET );
						if(TempData != null)
						{
							HorizontalOffsetAverage = System.BitConverter.ToDouble(TempData,0);
						}
					}
					else // Old RIF file
					{
                        //NofBitsPerPixel always present (no need to check if null). If 16 then use 10 bit for processing
                        //The 16 bits came from 6 bit Spot Analyze.
						TempData = ifd.GetDirEntry((ushort) DirectoryTags.IDEAS_BITS_PER_PIXEL  );
						if(TempData == null)
						{
							NofBitsPerPixel = 10;
						}
						else
						{
							NofBitsPerPixel = BitConverter.ToUInt16(TempData,8);
                            // A stored value of 16 is processed as 10 bits.
                            if(NofBitsPerPixel == 16)
                                NofBitsPerPixel = 10; //early IMI used 10 bit internal processing for 16-bit RIF file
						}

						ChannelCount = System.BitConverter.ToUInt16(ifd.GetDirEntry((ushort) DirectoryTags.IDEAS_CHANNELS),8);

						InitializeArrays();

						ParseCollectionInformation();

						retDoubleData(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_SPATIAL_CORRECT_RING_PARAM_X), ref SpatialXAlignOffsets);
						retDoubleData(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_SPATIAL_CORRECT_RING_PARAM_Y), ref SpatialYAlignOffsets);

						TempData = ifd.GetDirEntry((ushort) DirectoryTags.INSPIRE_DC_OFFSET);
						if(TempData != null)
						{
							retDoubleData(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_DC_OFFSET), ref DCOffsets);
						}
						else
						{
							// When missing, the DC offsets default to zeros and the gains to ones,
							// each of length ArrayLength * ChannelWidth. ChannelWidth must already
							// have been read above.
							DCOffsets = new double[ArrayLength * ChannelWidth];
							for ( int k=0; k < ArrayLength * ChannelWidth; k++)
							{
								DCOffsets[k] = 0.0;
							}
						}

						TempData = ifd.GetDirEntry((ushort) DirectoryTags.INSPIRE_GAIN);
						if(TempData != null)
						{
							retDoubleData(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_GAIN), ref Gains);
						}
						else
						{
							Gains = new double[ArrayLength*ChannelWidth];
							for ( int l=0; l < ArrayLength*ChannelWidth; l++)
							{
								Gains[l] = 1.0;
							}
						}
                        //Those are pretty much unused.Added new structures for EDF***CEEARRAY
						try
						{
							KernelWidth = System.BitConverter.ToInt16(ifd.GetDirEntry((ushort) DirectoryTags.INSPIRE_KERNEL_WIDTH),8);
							KernelHeight = System.BitConverter.ToInt16(ifd.GetDirEntry((ushort) DirectoryTags.INSPIRE_KERNEL_HEIGHT),8);
							ExcXKernelOffset = BitConverter.ToInt16(ifd.GetDirEntry((ushort) DirectoryTags.INSPIRE_EXCITATION_KERNEL_OFFSETX),8);
							ExcYKernelOffset = BitConverter.ToInt16(ifd.GetDirEntry((ushort) DirectoryTags.INSPIRE_EXCITATION_KERNEL_OFFSETY),8);
							BFXKernelOffset = BitConverter.ToInt16(ifd.GetDirEntry((ushort) DirectoryTags.INSPIRE_BRIGHTFIELD_KERNEL_OFFSETX),8);
							BFYKernelOffset = BitConverter.ToInt16(ifd.GetDirEntry((ushort) DirectoryTags.INSPIRE_BRIGHTFIELD_KERNEL_OFFSETY),8);
							retDoubleData(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_EXCITATION_KERNEL_DATACHANNEL1), ref ExcCh1Kernel );
							retDoubleData(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_EXCITATION_KERNEL_DATACHANNEL2), ref ExcCh2Kernel );
							retDoubleData(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_EXCITATION_KERNEL_DATACHANNEL3), ref ExcCh3Kernel );
							retDoubleData(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_EXCITATION_KERNEL_DATACHANNEL4), ref ExcCh4Kernel );
							retDoubleData(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_EXCITATION_KERNEL_DATACHANNEL5), ref ExcCh5Kernel );
							retDoubleData(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_EXCITATION_KERNEL_DATACHANNEL6), ref ExcCh6Kernel );
							retDoubleData(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_BRIGHTFIELD_KERNEL_DATACHANNEL2), ref BFCh2Kernel );
							retDoubleData(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_BRIGHTFIELD_KERNEL_DATACHANNEL3), ref BFCh3Kernel );
							retDoubleData(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_BRIGHTFIELD_KERNEL_DATACHANNEL4), ref BFCh4Kernel );
							retDoubleData(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_BRIGHTFIELD_KERNEL_DATACHANNEL5), ref BFCh5Kernel );
							retDoubleData(ifd.GetEntryData((ushort) DirectoryTags.INSPIRE_BRIGHTFIELD_KERNEL_DATACHANNEL6), ref BFCh6Kernel );
							// Any missing kernel tag throws inside this block and leaves the
							// remaining kernels and EDFFlag untouched.
							if(KernelWidth > 0 && KernelHeight > 0 && CollectionMode == 2)
							{
								EDFFlag = true;
							}
						}
						catch
						{
							//For OLD IDEAS file some edf data is missing!.
						}

                        //Scatter is always the first channels in new collections.
						ScatterChIndicators[0] =	true;
						// Only the first channel is marked as scatter.
						for(int index= 1; index < ScatterChIndicators.Length;index++)
						{
							ScatterChIndicators[index] = false;
						}


						SetInfoToAssayDB();
						SetInfoToAssistDB();
						SetInfoToInspireDB();
						SetClassifierItemsToDB();

						InspireDBInformation = GetInfoStringFromConfigDB(DbType.Inspire);
						CollectionInformation = GetInfoStringFromConfigDB(DbType.Assay);

					}
				}
			}
		}



		/// <summary>
		/// UpdateIIFDOnDisk(): 
		/// 
		/// updates the IIFD with information Channel Width (should be in file already
		/// and ObjectCount, must be called after all IFD's have been written to file.
		/// 
		/// </summary>
		/// <param name="nChannelWidth"></param>
		/// <param name="nObjectCount"></param>
		public void UpdateIIFDOnDisk(ushort nChannelWidth, uint nObjectCount)
		{
			ObjectCount	 = nObjectCount;
			bool bDone	 = false; //whether we are done with the write or not.
			bool reopened = false;
				
			// The loop only ends when both writes succeed. A failure reopens the stream through
			// CheckedFileStreamCreation and retries once; a second failure is thrown.
			while(!bDone)
			{
				try
				{
					// The +8 skips the tag, type and count fields of the 12-byte TIFF directory
					// entry, so the write lands on the value field. Only 2 bytes are written for
					// the channel width and 4 for the object count.
					myFileStream.Seek(myFileLocationChannelWidth + 8,SeekOrigin.Begin);
					byte[] dataBuffer = BitConverter.GetBytes(nChannelWidth);
					myFileStream.Write(dataBuffer,0,2);

					myFileStream.Seek(myFileLocationObjectCount + 8,SeekOrigin.Begin);
					dataBuffer = BitConverter.GetBytes(nObjectCount);
					myFileStream.Write(dataBuffer,0,4);

					bDone = true;
				}
				catch when (!reopened)
				{
					CheckedFileStreamCreation();
					reopened = true;
					//otherwise ignore, we will just have to wait for another thread to finish
				}
			}
		}

		/// <summary>
		/// UpdateSampleVolumeIIFDOnDisk(): 
		/// 
		/// updates the IIFD with the sample volume, must be called after all IFD's have been written to file.
		/// 
		/// </summary>
		/// <param name="sampleVolume"></param>
		public void UpdateSampleVolumeIIFDOnDisk(double sampleVolume)
		{
			SampleVolume	 = sampleVolume;
			bool bDone	 = false; //whether we are done with the write or not.
			bool reopened = false;
				
			// This loop retries once, only on IOException; any other exception leaves the method.
			while(!bDone)
			{
				try
				{
					// Unlike the count update, no +8 is added here. The stored location must
					// therefore point directly at the 8-byte double.
					myFileStream.Seek(myFileLocationSampleVolume ,SeekOrigin.Begin);
					byte[] dataBuffer = BitConverter.GetBytes(sampleVolume);
					myFileStream.Write(dataBuffer,0,8);

					bDone = true;
				}
				catch (IOException ) when (!reopened)
				{
					CheckedFileStreamCreation();
					reopened = true;
					//otherwise ignore, we will just have to wait for another thread to finish
				}
			}
		}

		protected void printMatrix(double[] xtalkMatrix, int width, int height)
		{
			for(int row = 0;row < height; row++)
			{
				for(int col =0;col < width; col++)
				{
					Console.Write("{0} ", xtalkMatrix[row * width + col]);	
				}
				Console.WriteLine();
			}
		}

		//**************************WRITING FUNCTION MEMBERS***************************//


		/// <summary>
		/// WriteImageIFD(): 
		/// 
		/// writes the image IFD (a .CIF image slice when a CIF is merged
		/// </summary>
		public long WriteImageIFD(CRODFile rod)
		{
			ImageDataBytes		= rod.ImageDataBytes;
            MaskDataBytes       = rod.MaskDataBytes;
			Width				= rod.Width;
			Height				= rod.Height;
			ObjectID			= rod.ObjectID;
			FlowSpeed			= rod.FlowSpeed;
			CameraLine			= rod.CameraLine;
			CameraTime			= rod.CameraTime;
			RawObjectID			= rod.RawObjectID;
			BackgroundMeans		= rod.BackgroundMeans;
			BackgroundStds		= rod.BackgroundStds;
			SaturationCounts	= rod.SaturationCounts;
			SaturationPercents	= rod.SaturationPercents;
			RawCentroidX		= rod.RawCentroidX;
			RawCentroidY		= rod.RawCentroidY;

			ImageFileDirectory ifd = CreateRifImageIFD(
				ImageDataBytes,
				Width,
				Height,
				ObjectID,
				FlowSpeed,
				CameraLine,
				CameraTime,
				RawObjectID,
				BackgroundMeans,	
				BackgroundStds,	
				SaturationCounts,
				SaturationPercents, 
				RawCentroidX,
				RawCentroidY);

			return AddIFD(ifd);
		}

		public long WriteCompensatedImageIFD(CSODFile sod, int objectID)
		{
			ImageFileDirectory ifd = CreateRifImageIFD(
				sod.ImageDataBytes,
				sod.Width,
				sod.Height,
				objectID,
				sod.FlowSpeed,
				sod.CameraLine,
				sod.CameraTime,
				objectID,
				sod.BackgroundMeans,	
				sod.BackgroundStds,	
				sod.SaturationCounts,
				sod.SaturationPercents, 
				sod.RawCentroidX,
				sod.RawCentroidY);

			return AddIFD(ifd);
		}

		public long WriteRawImageIFD(CRODFile rod)
		{		
			ImageFileDirectory ifd = CreateRifImageIFD(
				rod.ImageDataBytes,
				rod.Width,
				rod.Height,
				rod.ObjectID,
				rod.FlowSpeed,
				rod.CameraLine,
				rod.CameraTime,
				rod.ObjectID,
				rod.BackgroundMeans,	
				rod.BackgroundStds,	
				rod.SaturationCounts,
				rod.SaturationPercents, 
				rod.RawCentroidX,
				rod.RawCentroidY);

			return AddIFD(ifd);
		}

        public void ReadRawObjectID(ImageFileDirectory ifd)
        {
	        ObjectID				= System.BitConverter.ToInt32(ifd.GetDirEntry((ushort) DirectoryTags.IDEAS_OBJECT_NUMBER),8);
            // Files without the raw object number use the object number for both values.
            byte[] tmp              = ifd.GetDirEntry((ushort)DirectoryTags.INSPIRE_RAW_OBJECT_NUMBER);
        	if(tmp != null)
	        {
				RawObjectID = BitConverter.ToInt32(tmp, 8);
	        }
	        else
	        {
		        RawObjectID = ObjectID;
	        }
        }
	}
}
