/*
 * Copies acquisition settings between this object's fields and two configuration stores, AssayDB
 * and InspireDB, which are reached through ConfigDBMC.IConfigDB. SetInfoToAssayDB pushes
 * illumination, fluidics, imaging and display settings into AssayDB. GetInfoFromInspireDB reads
 * instrument, camera and scatter settings from InspireDB and laser state from AssayDB into the
 * fields. SetInfoToInspireDB writes camera and scatter settings back to InspireDB and the
 * intensities of lasers that are on back to AssayDB. Each method picks either the wavelength-named
 * laser fields or the numbered ExLaserN fields according to the DBVersion string. SetInfoToAssayDB
 * indexes ChannelNames up to 11 and ScatterChIndicators at 5 and 11, so those arrays need at least
 * twelve entries before it runs.
 */
using System;
using System.Linq;
using ConfigDBMC;
using System.Xml;
using System.Xml.Serialization;

namespace XIFF
{
	/// <summary>
	/// XIFFFile wrapper
	/// </summary>
	public partial class CRODFile : CImageStreamTIFF
	{
		/// <summary>
		/// Writes every setting unconditionally, including lasers that are off, so the stored assay
		/// mirrors this object's fields after the call, apart from the shared laser fields handled
		/// below.
		/// </summary>
		public void SetInfoToAssayDB()
		{
			ConfigDBMC.IConfigDB.AssayDB.Illumination.BFIntensity.Set(IlluminationValue);
			ConfigDBMC.IConfigDB.AssayDB.Illumination.BFOnOff.Set(IlluminationOnOff);
			ConfigDBMC.IConfigDB.AssayDB.Illumination.EXBeamPosition.Set(ExcitationPosition);
			ConfigDBMC.IConfigDB.AssayDB.Illumination.CollectionMode.Set(CollectionMode);
			ConfigDBMC.IConfigDB.AssayDB.Illumination.BFMode.Set(BFMode);
			ConfigDBMC.IConfigDB.AssayDB.Illumination.BfLedIndicators.Set(BFLedIndicators);
			ConfigDBMC.IConfigDB.AssayDB.Illumination.BfLedIntensityWatts.Set(BFLedIntensities);
			// BFIntensity was already written from IlluminationValue above; this second write is
			// the one that remains stored.
			ConfigDBMC.IConfigDB.AssayDB.Illumination.BFIntensity.Set(BFIntensity);
			if (XmlConvert.ToDouble(ConfigDBMC.IConfigDB.InspireDB.Instrument.DBVersion.Get()) < 2.0)        
			{
				ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex405nmSourcePowerOn.Set(Ex405OnOff);
				ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex405nmSourceIntensityWatts.Set(Ex405Intensity);
				// 375 shares the 405 fields, and 642 and 730 share the 658 fields. Each is written
				// only when on, so a laser that is off does not overwrite the one that is on.
				if (Ex375OnOff)
				{
					ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex405nmSourcePowerOn.Set(Ex375OnOff);
					ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex405nmSourceIntensityWatts.Set(Ex375Intensity);
				}
				// The 488, 561 and 594 lasers each have their own fields here and are written
				// whether on or off.
				ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex488nmSourcePowerOn.Set(Ex488OnOff);
				ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex488nmSourceIntensityWatts.Set(Ex488Intensity);
				ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex561nmSourcePowerOn.Set(Ex561OnOff);
				ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex561nmSourceIntensityWatts.Set(Ex561Intensity);
				ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex594nmSourcePowerOn.Set(Ex594OnOff);
				ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex594nmSourceIntensityWatts.Set(Ex594Intensity);
				ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex658nmSourcePowerOn.Set(Ex658OnOff);
				ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex658nmSourceIntensityWatts.Set(Ex658Intensity);
				if (Ex642OnOff)
				{
					ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex658nmSourcePowerOn.Set(Ex642OnOff);
					ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex658nmSourceIntensityWatts.Set(Ex642Intensity);
				}
				if (Ex730OnOff)
				{
					ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex658nmSourcePowerOn.Set(Ex730OnOff);
					ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex658nmSourceIntensityWatts.Set(Ex730Intensity);
				}
				// The 785 and 830 lasers keep their own fields in this layout and are written
				// whether on or off.
				ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex785nmSourcePowerOn.Set(Ex785OnOff);
				ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex785nmSourceIntensityWatts.Set(Ex785Intensity);
				ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex830nmSourcePowerOn.Set(Ex830OnOff);
				ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex830nmSourceIntensityWatts.Set(Ex830Intensity);
			}
			else
			{
				// Numbered layout: lasers 1 to 5 take the 405, 488, 561, 592 and 658 values; here
				// the 375, 642 and 730 values are not written at all, and the 592 fields are used
				// instead of the 594 ones.
				ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser1SourcePowerOn.Set(Ex405OnOff);
				ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser1SourceIntensityWatts.Set(Ex405Intensity);

				ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser2SourcePowerOn.Set(Ex488OnOff);
				ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser2SourceIntensityWatts.Set(Ex488Intensity);

				ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser3SourcePowerOn.Set(Ex561OnOff);
				ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser3SourceIntensityWatts.Set(Ex561Intensity);

				ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser4SourcePowerOn.Set(Ex592OnOff);
				ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser4SourceIntensityWatts.Set(Ex592Intensity);

				ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser5SourcePowerOn.Set(Ex658OnOff);
				ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser5SourceIntensityWatts.Set(Ex658Intensity);

                // we need to take into account which laser 6/10 was selected as the scatter
                if (ScatterChIndicators[5])
				    {
					    // The 785 values go to laser 6 when channel index 5 is the scatter
					    // channel, and laser 10 is forced off at zero. If neither index 5 nor 11
					    // is marked, neither laser 6 nor laser 10 is written and both keep their
					    // stored values.
					    ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser6SourcePowerOn.Set(Ex785OnOff);
					    ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser6SourceIntensityWatts.Set(Ex785Intensity);

					    ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser10SourcePowerOn.Set(false);
					    ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser10SourceIntensityWatts.Set(0);
				    }
				    // If both indices 5 and 11 were marked, this block runs last, so laser 10 ends
				    // up holding the 785 values and laser 6 is zeroed.
				    if (ScatterChIndicators[11])
				    {
					    ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser6SourcePowerOn.Set(false);
					    ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser6SourceIntensityWatts.Set(0);

					    ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser10SourcePowerOn.Set(Ex785OnOff);
					    ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser10SourceIntensityWatts.Set(Ex785Intensity);
				    }

				    // Laser 7 takes the 830 values regardless of scatter selection.
				    ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser7SourcePowerOn.Set(Ex830OnOff);
				    ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser7SourceIntensityWatts.Set(Ex830Intensity);
			}
				// Fluidics, imaging and display settings below are written in both database
				// layouts.
				ConfigDBMC.IConfigDB.AssayDB.Fluidics.CoreSize.Set(CoreDiameter);
				ConfigDBMC.IConfigDB.AssayDB.Fluidics.CoreVelocity.Set(CoreVelocity);
				ConfigDBMC.IConfigDB.AssayDB.Fluidics.BeadFraction.Set(CorePercentBeads);
				ConfigDBMC.IConfigDB.AssayDB.Imaging.InspireBFGainsCorrected.Set(InspireBFGainsCorrected);
				ConfigDBMC.IConfigDB.AssayDB.Imaging.InspireDarkCurrentCorrected.Set(InspireDarkCurrentCorrected);
				ConfigDBMC.IConfigDB.AssayDB.Imaging.CameraStages.Set(CameraSensitivity);
				ConfigDBMC.IConfigDB.AssayDB.Imaging.Camera2Stages.Set(Camera2Sensitivity);
				ConfigDBMC.IConfigDB.AssayDB.Imaging.CameraBinning.Set(BinModeResolution);            
				ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierAuto.Set(AutoBeadDetect);
				ConfigDBMC.IConfigDB.AssayDB.Imaging.ChannelInUseIndicators.Set(ChannelsInUse);
				ConfigDBMC.IConfigDB.AssayDB.Imaging.Magnification.Set(Magnification);
				// Twelve channel names are written, one per fixed slot; a ChannelNames array
				// shorter than twelve throws IndexOutOfRangeException here.
				ConfigDBMC.IConfigDB.AssayDB.Display.Channel1Name.Set(ChannelNames[0]);
				ConfigDBMC.IConfigDB.AssayDB.Display.Channel2Name.Set(ChannelNames[1]);
				ConfigDBMC.IConfigDB.AssayDB.Display.Channel3Name.Set(ChannelNames[2]);
				ConfigDBMC.IConfigDB.AssayDB.Display.Channel4Name.Set(ChannelNames[3]);
				ConfigDBMC.IConfigDB.AssayDB.Display.Channel5Name.Set(ChannelNames[4]);
				ConfigDBMC.IConfigDB.AssayDB.Display.Channel6Name.Set(ChannelNames[5]);
				ConfigDBMC.IConfigDB.AssayDB.Display.Channel7Name.Set(ChannelNames[6]);
				ConfigDBMC.IConfigDB.AssayDB.Display.Channel8Name.Set(ChannelNames[7]);
				ConfigDBMC.IConfigDB.AssayDB.Display.Channel9Name.Set(ChannelNames[8]);
				ConfigDBMC.IConfigDB.AssayDB.Display.Channel10Name.Set(ChannelNames[9]);
				ConfigDBMC.IConfigDB.AssayDB.Display.Channel11Name.Set(ChannelNames[10]);
				ConfigDBMC.IConfigDB.AssayDB.Display.Channel12Name.Set(ChannelNames[11]);
				ConfigDBMC.IConfigDB.AssayDB.Imaging.ChannelColors.Set(ChannelColors);
				ConfigDBMC.IConfigDB.AssayDB.Imaging.CrossCameraReferenceChannel.Set(CrossCameraReferenceChannelCam1);
				ConfigDBMC.IConfigDB.AssayDB.Imaging.CrossCameraReferenceChannelCamera2.Set(CrossCameraReferenceChannelCam2);
                ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectCutEnabled.Set(InspireObjectCutEnabled);
				ConfigDBMC.IConfigDB.AssayDB.Imaging.Squelch.Set(Squelch);

				if (InspireCrossTalkMatrix == null)
				{
					// The matrix is stored flattened, row by row, and kept in the field, so later
					// calls reuse it instead of rebuilding it.
					InspireCrossTalkMatrix = new double[ArrayLength * ArrayLength]; // identity matrix of ArrayLength x ArrayLength
					for (int i = 0; i < ArrayLength; ++i)
					{
						for (int j = 0; j < ArrayLength; ++j)
						{
							// Entry (i, j) sits at i * ArrayLength + j; with ArrayLength 12 the
							// array has 144 entries and the ones fall at 0, 13, 26 and so on up to
							// 143.
							InspireCrossTalkMatrix[i * ArrayLength + j] = ((i != j) ? 0 : 1);
						}
					}
				}
				ConfigDBMC.IConfigDB.AssayDB.Imaging.InspireCrossTalkMatrix.Set(InspireCrossTalkMatrix);
                ConfigDBMC.IConfigDB.AssayDB.Imaging.DafFile.Set(InspireAnalysisInfo);
                ConfigDBMC.IConfigDB.AssayDB.Imaging.SavedPopulations.Set(InspireCollectedPopulations);

            }

		/// <summary>
		/// Laser flags are only ever set to true here; a laser that the database reports as off
		/// leaves its OnOff and Intensity fields as they were before the call.
		/// </summary>
		public void GetInfoFromInspireDB()
		{
			//Read from database
			InstrumentVersion = ConfigDBMC.IConfigDB.InspireDB.Instrument.InstrumentVersion.Get();           

            // IsGen2System is only raised, never cleared, so an object already marked stays marked
            // for an older instrument.
            if (InstrumentVersion >= 2)
            {
                IsGen2System = true;
            }

            SecondCameraPresent = ConfigDBMC.IConfigDB.InspireDB.Imaging.SecondCameraPresent.Get();
            // this is a workaround for corrupted data having been written. if there is no 
            // value in the database, then we should look to the channel setting to determine 
            // if there is a second camera present
            if (SecondCameraPresent == false)
            {                
                // The fallback only applies to instrument version 3 and only when the stored
                // channel count equals MAX_NUM_CHANNELS; other versions keep the stored false.
                if (InstrumentVersion == 3)
                {
                    int ChannelNumber = ConfigDBMC.IConfigDB.InspireDB.Imaging.ChannelCount.Get();
                    if (ChannelNumber == MAX_NUM_CHANNELS)
                    {
                        SecondCameraPresent = true;
                    }
                }
            }
            if (SecondCameraPresent == true)
            {
                // Without a second camera ArrayLength keeps its current value; in both cases
                // ArrayLength and ChannelWidth are settled before InitializeArrays is called.
                this.ArrayLength = MAX_NUM_CHANNELS;
            }

			// Convert.ToUInt16 throws OverflowException for values outside 0 to 65535, so a
			// negative or oversized stored value stops the read here.
			IsNewCamera = System.Convert.ToUInt16(ConfigDBMC.IConfigDB.InspireDB.Imaging.CameraVersion.Get());
			NofBitsPerPixel = System.Convert.ToUInt16(ConfigDBMC.IConfigDB.InspireDB.Camera.CameraBitsPerPixel.Get());
			ChannelWidth = System.Convert.ToUInt16(ConfigDBMC.IConfigDB.InspireDB.Imaging.Width.GetAt(0));

			if (IsNewCamera < 2)
			{
				// A camera version below 2 overrides the width read from the database just above.
				ChannelWidth = 88; // Processed Image Spec for Gen1 full image is 88 x 1424
			}
            InitializeArrays();


			//Determine if Camera Gain mode is On/Off
			double cameraGainDb = ConfigDBMC.IConfigDB.InspireDB.Camera.CameraGain.Get();
			// Gain is reduced to a text flag: any stored value above 1 becomes "true".
			// SetInfoToInspireDB writes 10 for "true" and 1 otherwise, so 10 reads back as "true"
			// and 1 as "false".
			if (cameraGainDb > 1)
			{
				CameraGain = "true";
			}
			else
			{
				CameraGain = "false";
			}

			//Determine which is the scatter channel
			int scChIndex = ConfigDBMC.IConfigDB.InspireDB.Imaging.ScatterChannel.Get();

			MaskThreshold = ConfigDBMC.IConfigDB.InspireDB.Imaging.ObjectMaskThresholdParam.Get();
			MaskCoeff = ConfigDBMC.IConfigDB.InspireDB.Imaging.ObjectMaskCoeffParam.Get();

			//Check db version to see if laser 830 is version 2
			bool dbversion2 = true;
			// Matches exact text, not a number: "2.0" uses the wavelength fields only when the
			// AssayDB 830 laser is on, "3.0" always uses the numbered fields, and any other text
			// such as "1.0" or "3.5" uses the wavelength fields.
			switch (ConfigDBMC.IConfigDB.InspireDB.Instrument.DBVersion.Get())
			{
				case "2.0":
					dbversion2 = ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex830nmSourcePowerOn.Get();
					break;
				case "3.0":
					dbversion2 = false;
					break;
				default:
					dbversion2 = true;
					break;
			}

			if (dbversion2)
			{
				//Read from AssayDB Illumination Group
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex405nmSourcePowerOn.Get())
				{
					Ex405OnOff = true;
					Ex405Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex405nmSourceIntensityWatts.Get();
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex488nmSourcePowerOn.Get())
				{
					Ex488OnOff = true;
					Ex488Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex488nmSourceIntensityWatts.Get();
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex561nmSourcePowerOn.Get())
				{
					Ex561OnOff = true;
					Ex561Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex561nmSourceIntensityWatts.Get();
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex594nmSourcePowerOn.Get())
				{
					Ex594OnOff = true;
					Ex594Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex594nmSourceIntensityWatts.Get();
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex658nmSourcePowerOn.Get())
				{
					Ex658OnOff = true;
					Ex658Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex658nmSourceIntensityWatts.Get();
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex785nmSourcePowerOn.Get())
				{
					Ex785OnOff = true;
					Ex785Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex785nmSourceIntensityWatts.Get();
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex830nmSourcePowerOn.Get())
				{
					Ex830OnOff = true;
					Ex830Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex830nmSourceIntensityWatts.Get();
				}
			}
			else
			{
				// Laser 1 feeds the 375 fields only when its configured wavelength is 375; every
				// other wavelength, not just 405, is treated as 405.
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser1SourcePowerOn.Get())
				{
					switch (ConfigDBMC.IConfigDB.InspireDB.Illumination.ExLaser1Wavelength.Get())
					{
						case 375:
							Ex375OnOff = true;
							Ex375Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser1SourceIntensityWatts.Get();
							break;
						case 405:
							Ex405OnOff = true;
							Ex405Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser1SourceIntensityWatts.Get();
							break;
						default:
							Ex405OnOff = true;
							Ex405Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser1SourceIntensityWatts.Get();
							break;
					}
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser2SourcePowerOn.Get())
				{
					Ex488OnOff = true;
					Ex488Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser2SourceIntensityWatts.Get();
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser3SourcePowerOn.Get())
				{
					Ex561OnOff = true;
					Ex561Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser3SourceIntensityWatts.Get();
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser4SourcePowerOn.Get())
				{
					Ex592OnOff = true;
					Ex592Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser4SourceIntensityWatts.Get();
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser5SourcePowerOn.Get())
				{
					// Laser 5 feeds the 642, 730 or 658 fields by configured wavelength; any
					// unlisted wavelength is treated as 658.
					switch (ConfigDBMC.IConfigDB.InspireDB.Illumination.ExLaser5Wavelength.Get())
					{
						case 642:
							Ex642OnOff = true;
							Ex642Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser5SourceIntensityWatts.Get();
							break;
						case 730:
							Ex730OnOff = true;
							Ex730Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser5SourceIntensityWatts.Get();
							break;
						case 658:
							Ex658OnOff = true;
							Ex658Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser5SourceIntensityWatts.Get();
							break;
						default:
							Ex658OnOff = true;
							Ex658Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser5SourceIntensityWatts.Get();
							break;
					}
				}
				// Lasers 6 and 10 both feed the 785 fields; when both are on, laser 10 is read
				// later and its intensity is the one kept.
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser6SourcePowerOn.Get())
				{
					Ex785OnOff = true;
					Ex785Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser6SourceIntensityWatts.Get();
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser7SourcePowerOn.Get())
				{
					Ex830OnOff = true;
					Ex830Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser7SourceIntensityWatts.Get();
				}
				// Laser 8 also feeds the 375 fields and laser 9 the 730 fields; read after lasers
				// 1 and 5, they override those intensities when both are on.
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser8SourcePowerOn.Get())
				{
					Ex375OnOff = true;
					Ex375Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser8SourceIntensityWatts.Get();
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser9SourcePowerOn.Get())
				{
					Ex730OnOff = true;
					Ex730Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser9SourceIntensityWatts.Get();
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser10SourcePowerOn.Get())
				{
					Ex785OnOff = true;
					Ex785Intensity = ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser10SourceIntensityWatts.Get();
				}
			}

			//Read from InspireDB
			bool cnlFound = false;

			// At most one indicator ends up true: the stored scatter index, and only when the 785
			// laser is on with positive intensity. All other entries are cleared, and an index
			// outside the array marks none.
			for (int i = 0; i < this.ScatterChIndicators.Length; ++i)
			{
				if ( (i == scChIndex) && (Ex785OnOff == true) && (Ex785Intensity > 0))
				{
					ScatterChIndicators[i] = true;					
					cnlFound = true;
				}
				else
				{
					ScatterChIndicators[i] = false;
				}
			}

			if (!cnlFound)
			{
				// Default is channel 0, if Instrument version is 1
				if (InstrumentVersion == 1)
				{
					// For instrument version 1 channel 0 becomes the scatter channel when none was
					// found; for other versions every indicator stays false.
					ScatterChIndicators[0] = true;
				}
            }            
		}


		/// <summary>
		/// Writes InspireDB camera and scatter settings, then only the intensities, not the power
		/// flags, of lasers that are on; lasers that are off keep their stored intensities.
		/// </summary>
		public void SetInfoToInspireDB()
		{
			// Write to Inspire.dll - Image Group so that You know How many channels there are

			ConfigDBMC.IConfigDB.InspireDB.Imaging.ChannelCount.Set(ChannelCount);
			ConfigDBMC.IConfigDB.InspireDB.Camera.CameraBitsPerPixel.Set(NofBitsPerPixel);
			ConfigDBMC.IConfigDB.InspireDB.Imaging.SecondCameraPresent.Set(SecondCameraPresent);
			ConfigDBMC.IConfigDB.InspireDB.Imaging.CameraVersion.Set(this.IsNewCamera);
	        ConfigDBMC.IConfigDB.InspireDB.Imaging.ObjectMaskThresholdParam.Set(MaskThreshold);
	        ConfigDBMC.IConfigDB.InspireDB.Imaging.ObjectMaskCoeffParam.Set(MaskCoeff);

			//Store Camera Gain db
			double cameraGainDb = 1;
			if (CameraGain == "true")
			{
				cameraGainDb = 10;
			}
			// Round-trips with the read side: "true" stores 10 and anything else stores 1.
			ConfigDBMC.IConfigDB.InspireDB.Camera.CameraGain.Set(cameraGainDb);

			// Determine Scatter Channel from (0,1,2,3,4, 5(785), 6, 7, 8, 9, 10, 11(785) and so on correspond to (1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12) 
			// depending on how many channels are measured
			//
			// This is used for mutually exclusive case
			// if Ex785 OnOff is true
			int scatExcChNo = -1;
			for (int i = 0; i < ScatterChIndicators.Length; ++i)
			{
				if (ScatterChIndicators[i])
				{
					// The loop keeps the last marked index, so with indices 5 and 11 both true the
					// scatter channel becomes 11; with none marked it stays -1.
					scatExcChNo = i;
				}
			}

			if (scatExcChNo >= 0)
			{
				// When no indicator is set, the stored scatter channel is left unchanged.
				ConfigDBMC.IConfigDB.InspireDB.Imaging.ScatterChannel.Set(scatExcChNo);
			}

			// Write to AssayDB of Illumination Group, for Exc Laser Intensities, Filter
			if (XmlConvert.ToDouble(ConfigDBMC.IConfigDB.InspireDB.Instrument.DBVersion.Get()) < 2.0)
			{
				// Wavelength layout: each laser that is on writes only its own intensity field;
				// the 375, 592, 642 and 730 values are not written in this branch.
				if (Ex405OnOff == true)
				{
					ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex405nmSourceIntensityWatts.Set(Ex405Intensity);
				}
				if (Ex488OnOff == true)
				{
					ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex488nmSourceIntensityWatts.Set(Ex488Intensity);
				}
				if (Ex561OnOff == true)
				{
					ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex561nmSourceIntensityWatts.Set(Ex561Intensity);
				}
				if (Ex594OnOff == true)
				{
					ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex594nmSourceIntensityWatts.Set(Ex594Intensity);
				}
				if (Ex658OnOff == true)
				{
					ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex658nmSourceIntensityWatts.Set(Ex658Intensity);
				}
				if (Ex785OnOff == true)
				{
					ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex785nmSourceIntensityWatts.Set(Ex785Intensity);
				}
				if (Ex830OnOff == true)
				{
					ConfigDBMC.IConfigDB.AssayDB.Illumination.Ex830nmSourceIntensityWatts.Set(Ex830Intensity);
				}
			}
			else
			{
				if (Ex405OnOff == true)
				{
					// Laser 1 receives the 405 intensity first; the 375 block below may overwrite
					// it when laser 1 is configured as 375.
					ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser1SourceIntensityWatts.Set(Ex405Intensity);
				}
				if (Ex488OnOff == true)
				{
					ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser2SourceIntensityWatts.Set(Ex488Intensity);
				}
				if (Ex561OnOff == true)
				{
					ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser3SourceIntensityWatts.Set(Ex561Intensity);
				}
				if (Ex592OnOff == true)
				{
					ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser4SourceIntensityWatts.Set(Ex592Intensity);
				}
				if (Ex658OnOff == true)
				{
					// 658 and 642 both target laser 5; with both on, the 642 write comes later and
					// is the one kept, and the 730 block below can overwrite it again.
					ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser5SourceIntensityWatts.Set(Ex658Intensity);
				}
				if (Ex642OnOff == true)
				{
					ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser5SourceIntensityWatts.Set(Ex642Intensity);
				}
				if (Ex730OnOff == true)
				{
					// The 730 intensity goes to laser 5 when that laser is configured as 730,
					// otherwise to laser 9, matching how GetInfoFromInspireDB reads lasers 5 and
					// 9.
					if (ConfigDBMC.IConfigDB.InspireDB.Illumination.ExLaser5Wavelength.Get() == 730)
					{
						ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser5SourceIntensityWatts.Set(Ex730Intensity);
					}
					else
					{
						ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser9SourceIntensityWatts.Set(Ex730Intensity);
					}
				}
				if (Ex375OnOff == true)
				{
					// The 375 intensity goes to laser 1 when it is configured as 375, otherwise to
					// laser 8, mirroring the read of lasers 1 and 8.
					if (ConfigDBMC.IConfigDB.InspireDB.Illumination.ExLaser1Wavelength.Get() == 375)
					{
						ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser1SourceIntensityWatts.Set(Ex375Intensity);
					}
					else
					{
						ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser8SourceIntensityWatts.Set(Ex375Intensity);
					}
				}
				if (Ex785OnOff == true)
				{
					// we need to take into account which laser 6/10 was selected as the scatter when the daf file was
					// created. However, we must check which scatter channel has been actuall chosen for this file.
					if (scatExcChNo == 5)
					{
						// Uses the scatter index found above: 5 writes laser 6, 11 writes laser
						// 10, and any other index, including -1, writes neither.
						ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser6SourceIntensityWatts.Set(Ex785Intensity);
					}
					if (scatExcChNo == 11)
					{
						ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser10SourceIntensityWatts.Set(Ex785Intensity);
					}
				
				}
				
				if (Ex830OnOff == true)
				{
					// Laser 7 always takes the 830 intensity when that laser is on.
					ConfigDBMC.IConfigDB.AssayDB.Illumination.ExLaser7SourceIntensityWatts.Set(Ex830Intensity);
				}
			}

			// The measured magnification goes to the field matching the nominal one; 20 and 60
			// have their own fields and every other value, 40 included, is stored in the 40X
			// field.
			if (Magnification == 20)
			{
				ConfigDBMC.IConfigDB.InspireDB.Imaging.MeasuredMag20X.Set(this.MeasuredMagnification);
			}
			else if (Magnification == 60)
			{
				ConfigDBMC.IConfigDB.InspireDB.Imaging.MeasuredMag60X.Set(this.MeasuredMagnification);
			}
			else
			{
				ConfigDBMC.IConfigDB.InspireDB.Imaging.MeasuredMag40X.Set(this.MeasuredMagnification);
			}
		}
	}
}
