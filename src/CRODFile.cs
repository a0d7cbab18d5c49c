/*
 * Holds the acquisition and image-setup metadata of an image file that is read or written through
 * the CImageStreamTIFF base stream, and fills that metadata from the configuration database. The
 * constructors open the stream through the base class and, when an existing file is opened,
 * prepare an enumerator over the base's IFD list. GetInfoFromAssayDB pulls illumination, fluidics,
 * imaging, channel and crosstalk settings and normalizes them, for example by mapping legacy
 * brightfield modes, defaulting channels and cutting matrices down to ArrayLength. That method
 * reads ArrayLength, InstrumentVersion, IsObjectCutOn and InspireCrossCameraAlignmentCorrected, so
 * those fields need their intended values before it is called.
 */
namespace XIFF
{
	using System;
	using System.IO;
	using System.Collections;
	using System.Runtime.InteropServices;
	using System.Security.Principal;

	/// <summary>
	/// Summary description for CRODFile.
	/// </summary>
	public partial class CRODFile : CImageStreamTIFF
	{
		public uint Width;
		public uint Height;
		public int ObjectID; //the order number of the object in the file.
		public int RawObjectID;
		public uint CameraLine;
		public uint CameraTime;
		public string RedLaserWavelengthValue = "658";
		public string UVLaserWavelengthValue = "405";

		//Saturation Counts
		public double[] SaturationCounts;
		public double[] SaturationPercents;
		public double[] BackgroundMeans;
		public double[] BackgroundStds;

		//Raw centroids as measured on hardware
		public double RawCentroidX;
		public double RawCentroidY;

		public double FlowSpeed; //histogram bin fill rate

		public uint ObjectCount = 0; //number of objects acquired in file
		public uint RifObjectCount; //number of objects in reference image file

		public string RIFFileName = "";
		public byte[] ImageDataBytes = new byte[0];
		public byte[] MaskDataBytes = new byte[0];
		public bool EDFFlag = false;
		public int MergedCIFFlag =0;
		public string[] MergedRIFFiles;
		public string CrossTalkMatrixName = "none";
		public string UserID = "Alex Sample";
		public string InstrumentID = "Sam Example";
		/// <summary>
		/// Evaluated once per instance at construction; DateTime.Today carries midnight as its
		/// time, so the string holds the current date in the current culture's format with a zero
		/// time part.
		/// </summary>
		public string AcqTime = System.Convert.ToString(System.DateTime.Today);
		public double[] CrossTalkMatrix;

		// Image Setup Fields
		public bool IsObjectCutOn;
		public string CameraGain;
		public string Camera2Gain;
		public double[] Gains;
		public double[] DCOffsets;
		public double IlluminationValue;
		public bool IlluminationOnOff;
		public double ExcitationPosition;
		public bool Ex488OnOff;
		public double Ex488Intensity;
		public bool Ex405OnOff;
		public double Ex405Intensity;
		public bool Ex491OnOff;
		public double Ex491Intensity;
		public bool Ex561OnOff;
		public double Ex561Intensity;
		public bool Ex592OnOff;
		public double Ex592Intensity;
		public bool Ex594OnOff;
		public double Ex594Intensity;
		public bool Ex568OnOff;
		public double Ex568Intensity;
		public bool Ex785OnOff;
		public double Ex785Intensity;
		public bool Ex830OnOff;
		public double Ex830Intensity;
		public bool Ex658OnOff;
		public double Ex658Intensity;
		public bool Ex642OnOff;
		public double Ex642Intensity;
		public bool Ex730OnOff;
		public double Ex730Intensity;
		public bool Ex375OnOff;
		public double Ex375Intensity;
		public double CoreDiameter;
		public double CoreVelocity;
		public double CorePercentBeads;
		public bool AutoBeadDetect;
		public int BFMode;
		public string[] BFIllumNameMode;

		//Inspire Corrections
		public bool InspireBFGainsCorrected;
		public bool InspireObjectCutEnabled;
		public bool InspireDarkCurrentCorrected;
		public bool InspireSpatialAlignmentCorrected;
		public bool InspireCrossCameraAlignmentCorrected;
		public bool EDFMagCalibration;
		public bool SpatialMagCalibration;
		public CClassifierBindableList ObjectClassifier;
		public CClassifierBindableList BeadClassifier;

		//Other
		public bool SecondCameraPresent;
		//Channel Width Replaces the old Pixel Array Size constants (L or LS)
		public const int OUT_OF_IMAGES = 3;
		private const int READY = 0;
		private const int BUFFER_FULL = 1;
		private const int BUFFER_TOO_SMALL = 2;
		public const int MAX_NUM_CHANNELS = 12;
		private const int NUM_CAMERAS = 2;
		private const int RAW_CHANNEL_WIDTH = 96;

		public int[] CameraSensitivity;
		public int[] Camera2Sensitivity;
		public bool[] BFLedIndicators;
		public double[] BFLedIntensities;
		public double BFIntensity;
		/// <summary>
		/// Falls back to the nominal Magnification whenever the stored value is negative; the
		/// backing field starts at -1, so until a setter runs, reading this returns Magnification
		/// (40 by default).
		/// </summary>
		public double MeasuredMagnification
		{
			get
			{
				if (myMeasuredMagnification < 0)
					//it is in -1, when it is read from an tiff written in old versions that do
					//not knoe the inside of our image
					return Magnification;
				else
					return myMeasuredMagnification;
			}
			set 
			{
				myMeasuredMagnification = value;
			}
		}

		public string[] CollectionNameMode;
		public double Squelch;


		//*************** INSIGHT ************************
		public string InspireVersion="";
		public double[] InspireCrossTalkMatrix;
		public long FeatureOffset;

		public byte[] InspireBinaryFeatureInfo;
		//request for mirage
		public long InspireFeatureInBinary;

		//4 channels and up only at higher bit rate
		public ushort NofBitsPerPixel;

		//allow for offseting X,Y centroids
		public double[] SpatialXAlignOffsets;
		public double[] SpatialYAlignOffsets;


		//byte reading of an image
		public short KernelWidth;
		public short KernelHeight;
		public short ExcXKernelOffset;
		public short ExcYKernelOffset;
		public short BFXKernelOffset;
		public short BFYKernelOffset;
		public ushort NoBitsPerSample;
		public ushort SamplePerPixel;
		public double HorizontalOffsetAverage;
		protected uint myImageByteLength;
		public uint myMaskByteLength;
		/// <summary>
		/// byte offset of mask data defining the file number of objects acquired
		/// </summary>
		protected long myFileLocationObjectCount;
		protected long myFileLocationChannelWidth;
		protected long myFileLocationSampleVolume;
		public ushort IsNewCamera = 1;
		public bool AllowPostProcessing = true;
		public double SampleVolume = double.NaN;
		/// <summary>
		/// Defaults to RAW_CHANNEL_WIDTH, which is 96.
		/// </summary>
		public ushort ChannelWidth = RAW_CHANNEL_WIDTH;
		public int CollectionMode = -1;
		public int BinModeResolution = -1;
		public int InstrumentVersion = 1; //default assumes Jalrelin' Cyan, 3 for Inspire A

		/// <summary>
		/// Only the first six channels start enabled, matching the default ArrayLength of 6;
		/// GetInfoFromAssayDB replaces this array with the configured indicators.
		/// </summary>
		public bool[] ChannelsInUse =new bool[]{true,true,true,true,true,true,false,false,false,false,false,false};
		public string[] ChannelNames = new string[]{"Ch1","Ch2","Ch3","Ch4","Ch5","Ch6","Ch7","Ch8","Ch9","Ch10", "Ch11", "Ch12"};
		public string[] ChannelColors = new string[]{"","","","","","","","","","","",""};

		
		public int Magnification = 40;
		public int CrossCameraReferenceChannelCam1 = -1;
		public int CrossCameraReferenceChannelCam2 = -1;
		public double MaskThreshold = 115;
		public double MaskCoeff = 0.7;
		
		public string InspireAnalysisInfo = "";
		public string InspireFeatureInfo = "";
		public string UsageMonitor="";
		public string InspirePopulationStatisticsInfo="";
		public string InspireCollectedPopulations="";
		public int ChannelCount = 12;
		public bool[] ScatterChIndicators = new bool[12];
		
		public double[] ExcCh1Kernel = new double[0];
		public double[] ExcCh2Kernel = new double[0];
		public double[] ExcCh3Kernel = new double[0];
		public double[] ExcCh4Kernel = new double[0];
		public double[] ExcCh5Kernel = new double[0];
		public double[] ExcCh6Kernel = new double[0];
		public double[] ExcCh7Kernel = new double[0];
		public double[] ExcCh8Kernel = new double[0];
		public double[] ExcCh9Kernel = new double[0];
		public double[] ExcCh10Kernel = new double[0];
		public double[] ExcCh11Kernel = new double[0];
		public double[] ExcCh12Kernel = new double[0];
		public double[] BFCh1Kernel = new double[0];
		public double[] BFCh2Kernel = new double[0];
		public double[] BFCh3Kernel = new double[0];
		public double[] BFCh4Kernel = new double[0];
		public double[] BFCh5Kernel = new double[0];
		public double[] BFCh6Kernel = new double[0];
		public double[] BFCh7Kernel = new double[0];
		public double[] BFCh8Kernel = new double[0];
		public double[] BFCh9Kernel = new double[0];
		public double[] BFCh10Kernel = new double[0];
		public double[] BFCh11Kernel = new double[0];
		public double[] BFCh12Kernel = new double[0];

		//******* Bright field cross talk coefficients
		public double[] BFCrossTalkCoefficientsChan1 = new double[0];
		public double[] BFCrossTalkCoefficientsChan2 = new double[0];
		public double[] BFCrossTalkCoefficientsChan3 = new double[0];
		public double[] BFCrossTalkCoefficientsChan4 = new double[0];
		public double[] BFCrossTalkCoefficientsChan5 = new double[0];
		public double[] BFCrossTalkCoefficientsChan6 = new double[0];
		public double[] BFCrossTalkCoefficientsChan7 = new double[0];
		public double[] BFCrossTalkCoefficientsChan8 = new double[0];
		public double[] BFCrossTalkCoefficientsChan9 = new double[0];
		public double[] BFCrossTalkCoefficientsChan10 = new double[0];
		public double[] BFCrossTalkCoefficientsChan11 = new double[0];
		public double[] BFCrossTalkCoefficientsChan12 = new double[0];
		public ushort CompressionType = 1;
		private bool myIsNewVersion = true;
		protected bool myHasReadHeader = false;
		/// <summary>
		/// Enumerator for the internal list of IFDs
		/// </summary>
		protected System.Collections.IEnumerator myIFDListEnumerator;
		/// <summary>
		/// Flag indicates whether the current stream position is within a block of raw data
		/// </summary>
		public int ImageReadState = READY;
		/// <summary>
		/// -1 marks that no measured value has been set; see MeasuredMagnification.
		/// </summary>
		private double myMeasuredMagnification = -1;
		public bool IsGen2System = false;
		
		/// <summary>
		/// Sizes the crosstalk matrices, per-camera arrays and channel defaulting loops below; when
		/// it is 6, GetInfoFromAssayDB disables every channel from index 6 upward.
		/// </summary>
		public int ArrayLength = 6; // This is the amount of cameras, not channels.
		public string CollectionInformation="";
		public string InspireDBInformation = "";



		// Fields Needed For Metadata Export
		public string Dataset_description = "";
		public string Experiment_description = "";
		public string[] Experiment_type = { "FP", "FRET", "TimeLapse", "FourDPlus", "Screen", "Immunocytochemistry", "Immunofluorescence", "FISH", "Other" };
		public string First_Name = "";
		public string Last_Name = "";
		public string Email = "";
		public string Institution = "JALRELIN";
		public string Group = "Bio";

		/// <summary>
		/// Reads/Writes ROD header information from/to file
		/// </summary>
		/// <param name="fileName">Name of file</param>
		/// <param name="isHeaderOnly">true = read header only</param>
		public CRODFile(string fileName, System.IO.FileMode openMode, bool isHeaderOnly) :
			base(fileName, openMode, isHeaderOnly)
		{
			// Get Current Logged In User
			using (WindowsIdentity currentUser = WindowsIdentity.GetCurrent())
			{
				Last_Name = currentUser.Name;
			}
			// Built only from the account name with a trailing "@"; no domain part is added here.
			Email = Last_Name + "@";

			// The object count restarts at zero for each new instance, regardless of what the base
			// constructor read.
			this.ObjectCount = 0;
			if(openMode == System.IO.FileMode.Open)
			{
				// myIFDList comes from the base class; the enumerator is only made for opened
				// files, presumably because only then does the base hold a list to walk.
				myIFDListEnumerator = myIFDList.GetEnumerator();
			}
		}

		/// <summary>
		/// Reads/Writes ROD header information from/to file
		/// </summary>
		/// <param name="fileName">Name of file</param>
		public CRODFile(string fileName,System.IO.FileMode openMode,System.IO.FileAccess accessMode, System.IO.FileShare shareMode):
			base(fileName, openMode, accessMode, shareMode)
				{
					// Get Current Logged In User
					using (WindowsIdentity currentUser = WindowsIdentity.GetCurrent())
					{
						// Same identity handling as the three-argument constructor; the two differ
						// only in which base constructor opens the stream.
						this.Last_Name = currentUser.Name;
					}
					this.Email = Last_Name + "@";

					this.ObjectCount = 0;
					if (openMode == System.IO.FileMode.Open)
					{
						myIFDListEnumerator = myIFDList.GetEnumerator();
					}
				}

		/// <summary>
		/// Allocates the per-camera and per-channel arrays: CrossTalkMatrix is ArrayLength by
		/// ArrayLength stored row-major (36 entries when ArrayLength is 6), the sensitivities
		/// always have 6 entries, and the brightfield LED arrays have MAX_NUM_CHANNELS (12).
		/// </summary>
		private void InitializeArrays()
		{
			this.CrossTalkMatrix = new double[this.ArrayLength * this.ArrayLength];
			this.BFIllumNameMode = new string[this.ArrayLength];
			this.CameraSensitivity = new int[6];
			this.Camera2Sensitivity = new int[6];
			this.BFLedIndicators = new bool[CRODFile.MAX_NUM_CHANNELS];
			this.BFLedIntensities = new double[CRODFile.MAX_NUM_CHANNELS];
			this.CollectionNameMode = new string[this.ArrayLength];
			
			
			this.SpatialXAlignOffsets = new double[this.ArrayLength];
			this.SpatialYAlignOffsets = new double[this.ArrayLength];
			for(int i=0;i<this.ArrayLength;i++) 
				{
					this.SpatialXAlignOffsets[i] = this.SpatialYAlignOffsets[i] = 0;
				}
		}

		//retrieves all the information from the ConfigDB
		public void GetInfoFromAssayDB()
		{
			// The channel indicators from the assay replace the defaults; later loops index this
			// array by BF LED position, so it is expected to be at least as long as
			// BFLedIndicators.
			this.ChannelsInUse = ConfigDBMC.IConfigDB.AssayDB.Imaging.ChannelInUseIndicators.Get();
			IlluminationValue = ConfigDBMC.IConfigDB.AssayDB.Illumination.BFIntensity.Get();
			this.IlluminationOnOff = ConfigDBMC.IConfigDB.AssayDB.Illumination.BFOnOff.Get();
			this.ExcitationPosition = ConfigDBMC.IConfigDB.AssayDB.Illumination.EXBeamPosition.Get(); //added this one so that we would be able to recreate an assay
			this.CollectionMode = ConfigDBMC.IConfigDB.AssayDB.Illumination.CollectionMode.Get();

			this.BFMode = ConfigDBMC.IConfigDB.AssayDB.Illumination.BFMode.Get();
			this.BFLedIndicators = ConfigDBMC.IConfigDB.AssayDB.Illumination.BfLedIndicators.Get();
			this.BFLedIntensities = ConfigDBMC.IConfigDB.AssayDB.Illumination.BfLedIntensityWatts.Get();
			
			// Clears the LED flag of any channel that is not in use, so the "something on" check
			// below only counts LEDs on active channels.
			for(int i=0;i<this.BFLedIndicators.Length;i++) 
				if (BFLedIndicators[i] && !this.ChannelsInUse[i]) this.BFLedIndicators[i] = false;

			bool someThingOn = false;
			for(int j=0;j<this.BFLedIndicators.Length;j++) 
				if (BFLedIndicators[j]) 
				{
					someThingOn = true;
					break;
				}

			
			// BFIntensity is read only when at least one LED survives the filter; otherwise it
			// keeps its previous value.
			if (someThingOn)
			{
				this.BFIntensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.BFIntensity.Get();
			}

			// Legacy path for InstrumentVersion 1 with no active LED: the old BFMode value is
			// turned into LED flags that carry IlluminationValue. Mode 0 lights LED 1, mode 1
			// lights all LEDs only if illumination is on, modes 2 to 5 light the LED at the mode's
			// own index (mode 3 lights LED 3), and any other mode leaves all LEDs off.
			if ((!someThingOn) && (this.InstrumentVersion ==1))
			{
				//old bf mode selector has as values 0 or 1 or 2
				switch(this.BFMode) 
				{
					case 0 :
						//was anisotropy instrument
						this.BFLedIndicators[1] = true;
						this.BFLedIntensities[1] = this.IlluminationValue;
						break;
					case 1 :
						//was multiple channel instrument
						if (this.IlluminationOnOff)
						{
							for(int k=0;k<this.BFLedIndicators.Length;k++) 
							{
								this.BFLedIndicators[k] = true;
								this.BFLedIntensities[k] = this.IlluminationValue;
							}
						}
						break;
					case 2 : //was single channel
					case 3 : //was visible reference
					case 4 : //was infrared reference
					case 5 : //was red infrared reference
						this.BFLedIndicators[this.BFMode] = true;
						this.BFLedIntensities[this.BFMode] = this.IlluminationValue;
						break;
						
				}
			}

			this.CoreDiameter = ConfigDBMC.IConfigDB.AssayDB.Fluidics.CoreSize.Get();
			this.CoreVelocity = ConfigDBMC.IConfigDB.AssayDB.Fluidics.CoreVelocity.Get();
			this.CorePercentBeads = ConfigDBMC.IConfigDB.AssayDB.Fluidics.BeadFraction.Get();
			this.InspireBFGainsCorrected = ConfigDBMC.IConfigDB.AssayDB.Imaging.InspireBFGainsCorrected.Get();
			this.InspireDarkCurrentCorrected = ConfigDBMC.IConfigDB.AssayDB.Imaging.InspireDarkCurrentCorrected.Get();
			this.CameraSensitivity = ConfigDBMC.IConfigDB.AssayDB.Imaging.CameraStages.Get();
			this.Camera2Sensitivity = ConfigDBMC.IConfigDB.AssayDB.Imaging.Camera2Stages.Get();
			this.BinModeResolution = ConfigDBMC.IConfigDB.AssayDB.Imaging.CameraBinning.Get();
			this.AutoBeadDetect = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierAuto.Get();
			this.Magnification = ConfigDBMC.IConfigDB.AssayDB.Imaging.Magnification.Get();
			// A configured magnification of 1 is treated as 40x before the measured value is
			// chosen.
			if(this.Magnification == 1) Magnification = 40;
			// Picks the calibrated measured magnification: 20 uses the 20x value, 60 uses the 60x
			// value, and every other setting, including the 40 mapped above, uses the 40x value.
			if(this.Magnification == 20) 
				this.MeasuredMagnification = ConfigDBMC.IConfigDB.InspireDB.Imaging.MeasuredMag20X.Get();
			else
				if (this.Magnification == 60)
			this.MeasuredMagnification = ConfigDBMC.IConfigDB.InspireDB.Imaging.MeasuredMag60X.Get();
			else
				this.MeasuredMagnification = ConfigDBMC.IConfigDB.InspireDB.Imaging.MeasuredMag40X.Get();

			// For InstrumentVersion 3 the calibrated value is discarded and the nominal
			// magnification is stored instead.
			if (this.InstrumentVersion ==3) this.MeasuredMagnification = Magnification;

			// This is for inspire because the ChannelInUseIndicators will return an array with more than 6 elements.
			// The way that it worked in the DAQ code is that if there are more than 6 elements that means that this is an
			// Inspire system.  In this case we should set all the ChannelsInUse to false after the indice for 6
			if(ArrayLength == 6)
			{
				for(int x=6; x < this.ChannelsInUse.Length; x++)
				{
					this.ChannelsInUse[x] = false;
				}
			}
			
			
			someThingOn = false;
			for(int j=0;j<this.ChannelsInUse.Length;j++) 
				if (this.ChannelsInUse[j]) 
				{
					someThingOn = true;
					break;
				}

			// If the configuration enables no channel, the first ArrayLength channels are turned
			// on; with ArrayLength 6 that is channels 0 to 5.
			if (!someThingOn) //nothing is activated?
			{
				for(int j=0;j<this.ArrayLength;j++) this.ChannelsInUse[j] = true;
			}

			// Counts enabled channels and fetches a display name only for those; disabled channels
			// keep their previous name, such as the default "Ch8".
			this.ChannelCount =0; 
			for(int j=0;j<this.ChannelsInUse.Length;j++) 
				if (this.ChannelsInUse[j]) 
			{
				this.ChannelCount = this.ChannelCount+1;
				//for TIFF tags 500 to 512
				switch (j) 
				{
					case 0:
						this.ChannelNames[j] = ConfigDBMC.IConfigDB.AssayDB.Display.Channel1Name.Get();
						break;
					case 1:
						this.ChannelNames[j] = ConfigDBMC.IConfigDB.AssayDB.Display.Channel2Name.Get();
						break;
					case 2:
						this.ChannelNames[j] = ConfigDBMC.IConfigDB.AssayDB.Display.Channel3Name.Get();
						break;
					case 3:
						this.ChannelNames[j] = ConfigDBMC.IConfigDB.AssayDB.Display.Channel4Name.Get();
						break;
					case 4:
						this.ChannelNames[j] = ConfigDBMC.IConfigDB.AssayDB.Display.Channel5Name.Get();
						break;
					case 5:
						this.ChannelNames[j] = ConfigDBMC.IConfigDB.AssayDB.Display.Channel6Name.Get();
						break;
					case 6:
						this.ChannelNames[j] = ConfigDBMC.IConfigDB.AssayDB.Display.Channel7Name.Get();
						break;
					case 7:
						this.ChannelNames[j] = ConfigDBMC.IConfigDB.AssayDB.Display.Channel8Name.Get();
						break;
					case 8:
						this.ChannelNames[j] = ConfigDBMC.IConfigDB.AssayDB.Display.Channel9Name.Get();
						break;
					case 9:
						this.ChannelNames[j] = ConfigDBMC.IConfigDB.AssayDB.Display.Channel10Name.Get();
						break;
					case 10:
						this.ChannelNames[j] = ConfigDBMC.IConfigDB.AssayDB.Display.Channel11Name.Get();
						break;

					// Index 11 and any higher index take the twelfth channel name.
					default:
						this.ChannelNames[j] = ConfigDBMC.IConfigDB.AssayDB.Display.Channel12Name.Get();
						break;
				}
				
			};
			this.ChannelColors = ConfigDBMC.IConfigDB.AssayDB.Imaging.ChannelColors.Get();

			//when this is true we really apply the cross camera alignment
			if (!this.InspireCrossCameraAlignmentCorrected) 
			{
				this.CrossCameraReferenceChannelCam1 = ConfigDBMC.IConfigDB.AssayDB.Imaging.CrossCameraReferenceChannel.Get();
				this.CrossCameraReferenceChannelCam2 = ConfigDBMC.IConfigDB.AssayDB.Imaging.CrossCameraReferenceChannelCamera2.Get();

				// 100 marks "no candidate". The first loop keeps the lowest index below 6 whose
				// LED is on and channel in use; the second keeps the lowest such index from 6
				// upward. Example: LEDs active on channels 2 and 8 give repChannel1 = 2 and
				// repChannel2 = 8.
				int repChannel1=100;
				int repChannel2=100;
				for(int j=0;j<this.BFLedIndicators.Length;j++) 
					if ( this.BFLedIndicators[j] && this.ChannelsInUse[j] && j<repChannel1 && j<6) repChannel1 = j;
				
				for(int j=0;j<this.BFLedIndicators.Length;j++) 
					if ( this.BFLedIndicators[j] && this.ChannelsInUse[j] && j<repChannel2 && j>=6) repChannel2 = j;

				// The range tests run first so the ChannelsInUse lookup never sees a negative or
				// too-large index; an invalid or unused camera 1 reference is replaced only if a
				// candidate was found, otherwise the configured value stays, possibly -1.
				if (CrossCameraReferenceChannelCam1 <0 || CrossCameraReferenceChannelCam1 >=6
					|| !ChannelsInUse[CrossCameraReferenceChannelCam1])
				{
					if (repChannel1<6 && repChannel1 >=0)
						this.CrossCameraReferenceChannelCam1 = repChannel1;
				}
				// Camera 2 must reference a channel from 6 to 11 that is in use; otherwise the
				// camera 2 candidate is used when one exists.
				if (CrossCameraReferenceChannelCam2 <6 || CrossCameraReferenceChannelCam2 >= CRODFile.MAX_NUM_CHANNELS
					|| !ChannelsInUse[CrossCameraReferenceChannelCam2])
				{
					if (repChannel2 >=6 && repChannel2 < CRODFile.MAX_NUM_CHANNELS)
					this.CrossCameraReferenceChannelCam2 = repChannel2;
				}
			}

			// The object cut setting is read from the assay only when IsObjectCutOn is already
			// true; otherwise it is forced false.
			this.InspireObjectCutEnabled = this.IsObjectCutOn? ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectCutEnabled.Get():false;
			this.Squelch = ConfigDBMC.IConfigDB.AssayDB.Imaging.Squelch.Get();

			try
			{
			// With twelve cameras' worth of channels the stored 12 by 12 matrix is used as is;
			// otherwise the top-left ArrayLength square is copied out of it.
			if (this.ArrayLength == MAX_NUM_CHANNELS) 
			 this.InspireCrossTalkMatrix = ConfigDBMC.IConfigDB.AssayDB.Imaging.InspireCrossTalkMatrix.Get();
			else
			{
				// The source rows are MAX_NUM_CHANNELS wide. With ArrayLength 6, entry row 2,
				// column 3 comes from arr[2*12+3] = arr[27] and lands at index 2*6+3 = 15.
				this.InspireCrossTalkMatrix = new double[this.ArrayLength*this.ArrayLength];
				double[] arr = ConfigDBMC.IConfigDB.AssayDB.Imaging.InspireCrossTalkMatrix.Get();
				for(int i=0;i<this.ArrayLength;i++)
					for(int j=0;j<this.ArrayLength;j++)
					this.InspireCrossTalkMatrix[i*this.ArrayLength+j] = arr[i*MAX_NUM_CHANNELS+j];
			}

			//
			//setting the crosstalkmatrix to unity when it is entirely 0
			//
			bool hasValues = false;
			// Looks for any nonzero entry in the square; a matrix that is entirely zero would zero
			// every corrected signal, so it is replaced by the identity below.
			for(int i=0;i<this.ArrayLength;i++)
				for(int j=0;j<this.ArrayLength;j++)
				{
					if (this.InspireCrossTalkMatrix[i*this.ArrayLength+j] != 0)
					{
						hasValues = true;
						break;
					}

				}

			
			if (!hasValues)
			{
				for(int i=0;i<this.ArrayLength;i++)
					for(int j=0;j<this.ArrayLength;j++)
					{
						// Identity: 1 on the diagonal (i equal to j), 0 elsewhere, so with
						// ArrayLength 6 indices 0, 7, 14, 21, 28 and 35 hold 1.
						this.InspireCrossTalkMatrix[i*this.ArrayLength+j] = i==j?1:0;
					}

			}
			}
			catch //this is a uniy matrix...in case the assay fails to have one
			{ 
				// Any exception inside the try block, whether from the configuration read or from
				// indexing into a matrix that is too short, leaves an ArrayLength by ArrayLength
				// identity matrix instead.
				this.InspireCrossTalkMatrix = new double[this.ArrayLength*this.ArrayLength];
				for (int i=0;i<this.ArrayLength;i++)
					for (int j=0;j<this.ArrayLength;j++)
					 this.InspireCrossTalkMatrix[i*this.ArrayLength+j] = i==j? 1:0;
			}

			//append the analysis into the file her for the futrue in the UI
			this.InspireAnalysisInfo = ConfigDBMC.IConfigDB.AssayDB.Imaging.DafFile.Get();
			// These two strings are stored as read, with no validation, and are read last, after
			// the crosstalk handling.
			this.InspireCollectedPopulations = ConfigDBMC.IConfigDB.AssayDB.Imaging.SavedPopulations.Get();
		}
	}

}
