/*
 * Loads calibration settings from the ConfigDBMC InspireDB.ASSIST store into CRODFile's fields:
 * spatial alignment offsets, EDF kernels with their size and offsets, dark current offsets, BF
 * gains and BF crosstalk coefficients. Which table is read depends on fields already set on the
 * instance, chiefly IsGen2System, IsNewCamera, Magnification, ArrayLength, ChannelWidth,
 * CameraSensitivity and ScatterChIndicators, so these must be filled before GetInfoFromAssistDB
 * runs. The spatial, dark current and gain stages each read nothing when their Inspire...Corrected
 * flag is true. The EDF stage first probes the 20x and 60x kernels through the same fields it
 * later loads the working kernels into, so its steps depend on their order.
 */
using System;
using ConfigDBMC;

namespace XIFF
{
    public partial class CRODFile : CImageStreamTIFF
    {
        #region "Assist Calibration Read"
		/// <summary>
		/// Takes no arguments and returns nothing; every result goes into instance fields. Fields
		/// that a branch does not reach keep whatever they held before the call, because only
		/// DCOffsets and Gains are reallocated here.
		/// </summary>
		public void GetInfoFromAssistDB()
        {
            double[] dXOffsets = null;
            double[] dYOffsets = null;
            int i;

            double ExcCh20xKernelSizeCheck;
            double ExcCh60xKernelSizeCheck;
            double[] DarkCurrentValues;
            int iDCorrSize;
            double[] BFGainValues;

            // Spatial offsets are read only when this flag is false; otherwise
            // SpatialXAlignOffsets and SpatialYAlignOffsets are not touched at all.
            if (this.InspireSpatialAlignmentCorrected == false)
            {
                if (this.IsGen2System)
                {
                    // On Gen2 a 20x or 60x magnification first tries its own offset table; any
                    // other magnification falls to the default case and leaves both arrays null.
                    switch (this.Magnification)
                    {
                        case 20:
                            dXOffsets = ConfigDBMC.IConfigDB.InspireDB.ASSIST.XOffsets20x_Gen2.Get();
                            dYOffsets = ConfigDBMC.IConfigDB.InspireDB.ASSIST.YOffsets20x_Gen2.Get();
                            break;
                        case 60:
                            dXOffsets = ConfigDBMC.IConfigDB.InspireDB.ASSIST.XOffsets60x_Gen2.Get();
                            dYOffsets = ConfigDBMC.IConfigDB.InspireDB.ASSIST.YOffsets60x_Gen2.Get();
                            break;
                        default:
                            break;
                    }

                    // The null check covers magnifications with no table of their own. A table
                    // counts as calibrated if any index holds a nonzero X or Y offset. An all-zero
                    // pair such as X {0,0,0} and Y {0,0,0} leaves SpatialMagCalibration as it was,
                    // since this method never sets it to false. Y is read with X's indices, so it
                    // must be at least as long as X.
                    if (dXOffsets != null && dYOffsets != null)
                    {
                        for (i = 0; i < dXOffsets.Length; i++)
                        {
                            if (Math.Abs(dXOffsets[i]) > 0.0 || Math.Abs(dYOffsets[i]) > 0.0)
                            {
                                SpatialMagCalibration = true;
                                break;
                            }
                        }
                    }

                    // With no per-magnification calibration found, or at 40x, the Gen2 tables
                    // shared by all magnifications are used instead.
                    if (SpatialMagCalibration == false || this.Magnification == ASSIST.MAGNIFICATION_40X)
                    {
                        dXOffsets = ConfigDBMC.IConfigDB.InspireDB.ASSIST.XOffsets_Gen2.Get();
                        dYOffsets = ConfigDBMC.IConfigDB.InspireDB.ASSIST.YOffsets_Gen2.Get();
                    }
                }
                else
                {
                    // Non-Gen2 systems read one offset table for every magnification and never
                    // consult SpatialMagCalibration.
                    dXOffsets = ConfigDBMC.IConfigDB.InspireDB.ASSIST.XOffsets.Get();
                    dYOffsets = ConfigDBMC.IConfigDB.InspireDB.ASSIST.YOffsets.Get();
                }

                // Only the first ArrayLength entries are copied, one per channel, so each source
                // table must hold at least ArrayLength values. For example, with ArrayLength 6,
                // indices 0 to 5 are taken and any further entries are ignored.
                for (i = 0; i < ArrayLength; i++)
                {
                    SpatialXAlignOffsets[i] = dXOffsets[i];
                    SpatialYAlignOffsets[i] = dYOffsets[i];
                }
            }

            // The shared EDF kernel width acts as a gate. If it is zero or negative, neither
            // magnification is probed and EDFMagCalibration keeps its earlier value.
            KernelWidth = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_KernelWidth.Get());

            if (KernelWidth > 0)
            {
                // This is the 20x probe. Its ExCh2 kernel and geometry are loaded into the working
                // fields only long enough to read one value, because the fields are reloaded below
                // with the kernel that is actually used.
                ExcCh2Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh2Kernel.Get();
                KernelWidth = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_KernelWidth.Get());
                KernelHeight = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_KernelHeight.Get());
                ExcXKernelOffset = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExKernelXOffset.Get());
                ExcYKernelOffset = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExKernelYOffset.Get());

                // The kernel is stored row by row, so the value at the excitation offset is at row
                // ExcYKernelOffset, column ExcXKernelOffset. For example, width 5 with X offset 2
                // and Y offset 2 reads index 2 * 5 + 2 = 12. The index must fall inside the array,
                // or the read throws IndexOutOfRangeException.
                ExcCh20xKernelSizeCheck = ExcCh2Kernel[(ExcYKernelOffset) * KernelWidth + (ExcXKernelOffset)];

                // The 60x probe overwrites the 20x values. After it runs, ExcCh2Kernel,
                // KernelWidth, KernelHeight and both excitation offsets hold the 60x settings
                // until a later step replaces them.
                ExcCh2Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh2Kernel.Get();
                KernelWidth = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_KernelWidth.Get());
                KernelHeight = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_KernelHeight.Get());
                ExcXKernelOffset = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExKernelXOffset.Get());
                ExcYKernelOffset = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExKernelYOffset.Get());

                ExcCh60xKernelSizeCheck =  ExcCh2Kernel[(ExcYKernelOffset) * KernelWidth + (ExcXKernelOffset)];

                // A nonzero value at the offset in either probe marks magnification-specific EDF
                // calibration as present. Two zeros leave EDFMagCalibration unchanged.
                if (ExcCh20xKernelSizeCheck != 0.0 ||
                    ExcCh60xKernelSizeCheck != 0.0 )
                {
                    this.EDFMagCalibration = true;
                }
            }

            // Chooses the kernel width for the magnification in use, and this width gates the
            // kernel load below. For a magnification other than 20, 40 or 60 the switch sets
            // nothing, so KernelWidth keeps the value left by the steps above.
            if (this.EDFMagCalibration)
            {
                switch (this.Magnification)
                {
                    case 20:               
                        KernelWidth = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_KernelWidth.Get());
                        break;

                    case 40:
                        KernelWidth = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_KernelWidth.Get());
                        break;

                    case 60:
                        KernelWidth = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_KernelWidth.Get());
                        break;

                    default:
                        break;
                }
            }
            else
            {
                // Without magnification-specific calibration, the shared width applies to every
                // magnification.
                KernelWidth = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_KernelWidth.Get());
            }


            // A width of zero or less skips every kernel load and the EDFFlag check. The kernel
            // fields then keep their earlier values, apart from those the probe may have replaced.
            if (KernelWidth > 0)
            {
                // The shared tables are used when there is no magnification-specific EDF
                // calibration, and at 40x. Calibrated 20x and 60x use their own tables in the else
                // branch.
                if (this.EDFMagCalibration == false || this.Magnification == ASSIST.MAGNIFICATION_40X)
                {
                    ExcCh1Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh1Kernel.Get();
                    ExcCh2Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh2Kernel.Get();
                    ExcCh3Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh3Kernel.Get();
                    ExcCh4Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh4Kernel.Get();
                    ExcCh5Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh5Kernel.Get();
                    ExcCh6Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh6Kernel.Get();
                    BFCh1Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh1Kernel.Get();
                    BFCh2Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh2Kernel.Get();
                    BFCh3Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh3Kernel.Get();
                    BFCh4Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh4Kernel.Get();
                    BFCh5Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh5Kernel.Get();
                    BFCh6Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh6Kernel.Get();
                    //ASSIST 2.9 Bin Cutting:
                    if (this.IsGen2System && ScatterChIndicators[5] == false)
                    {
                        ExcCh6Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh2Kernel.Get();
                    }
                    if (this.IsGen2System && ScatterChIndicators[11] == false)
                    {
                        ExcCh12Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh8Kernel.Get();
                    }
                    //End ASSIST 2.9 Bin Cutting
                    if (this.ArrayLength == ASSIST.MAX_NUM_CHANNELS)
                    {
                        // Channels 7 to 12 are loaded only when ArrayLength equals the maximum
                        // channel count. Otherwise those kernel fields keep their earlier values.
                        ExcCh7Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh7Kernel.Get();
                        ExcCh8Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh8Kernel.Get();
                        ExcCh9Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh9Kernel.Get();
                        ExcCh10Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh10Kernel.Get();
                        ExcCh11Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh11Kernel.Get();
                        ExcCh12Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh12Kernel.Get();

                        BFCh7Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh7Kernel.Get();
                        BFCh8Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh8Kernel.Get();
                        BFCh9Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh9Kernel.Get();
                        BFCh10Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh10Kernel.Get();
                        BFCh11Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh11Kernel.Get();
                        BFCh12Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh12Kernel.Get();
                    }
                    // The geometry comes from the shared table so it matches the kernels just
                    // loaded. BF kernels have their own X and Y offsets, separate from the
                    // excitation offsets.
                    KernelWidth = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_KernelWidth.Get());
                    KernelHeight = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_KernelHeight.Get());
                    ExcXKernelOffset = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExKernelXOffset.Get());
                    ExcYKernelOffset = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExKernelYOffset.Get());
                    BFXKernelOffset = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFKernelXOffset.Get());
                    BFYKernelOffset = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFKernelYOffset.Get());
                }
                else
                {
                    // Magnification-specific tables. A magnification other than 20 or 60 loads
                    // nothing here, so every kernel field keeps its prior or probe value.
                    switch (this.Magnification)
                    {
                        case 20:
                            ExcCh1Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh1Kernel.Get();
                            ExcCh2Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh2Kernel.Get();
                            ExcCh3Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh3Kernel.Get();
                            ExcCh4Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh4Kernel.Get();
                            ExcCh5Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh5Kernel.Get();
                            ExcCh6Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh6Kernel.Get();
                            BFCh1Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh1Kernel.Get();
                            BFCh2Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh2Kernel.Get();
                            BFCh3Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh3Kernel.Get();
                            BFCh4Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh4Kernel.Get();
                            BFCh5Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh5Kernel.Get();
                            BFCh6Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh6Kernel.Get();
                            //ASSIST 2.9 Bin Cutting:
                            if (this.IsGen2System && ScatterChIndicators[5] == false)
                            {
                                // Same substitution as in the shared branch, taken from the 20x
                                // tables.
                                ExcCh6Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh2Kernel.Get();
                            }
                            if (this.IsGen2System && ScatterChIndicators[11] == false)
                            {
                                ExcCh12Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh8Kernel.Get();
                            }
                            //End ASSIST 2.9 Bin Cutting

                            if (this.ArrayLength == ASSIST.MAX_NUM_CHANNELS)
                            {
                                ExcCh7Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh7Kernel.Get();
                                ExcCh8Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh8Kernel.Get();
                                ExcCh9Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh9Kernel.Get();
                                ExcCh10Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh10Kernel.Get();
                                ExcCh11Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh11Kernel.Get();
                                ExcCh12Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh12Kernel.Get();

                                BFCh7Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh7Kernel.Get();
                                BFCh8Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh8Kernel.Get();
                                BFCh9Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh9Kernel.Get();
                                BFCh10Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh10Kernel.Get();
                                BFCh11Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh11Kernel.Get();
                                BFCh12Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh12Kernel.Get();
                            }
                            // KernelWidth is not reread here, because the switch on Magnification
                            // above already took it from the 20x table. Height and both pairs of
                            // offsets still hold 60x probe values until these lines replace them.
                            KernelHeight = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_KernelHeight.Get());
                            ExcXKernelOffset = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExKernelXOffset.Get());
                            ExcYKernelOffset = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExKernelYOffset.Get());
                            BFXKernelOffset = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFKernelXOffset.Get());
                            BFYKernelOffset = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFKernelYOffset.Get());
                            break;

                        case 60:
                            ExcCh1Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh1Kernel.Get();
                            ExcCh2Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh2Kernel.Get();
                            ExcCh3Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh3Kernel.Get();
                            ExcCh4Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh4Kernel.Get();
                            ExcCh5Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh5Kernel.Get();
                            ExcCh6Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh6Kernel.Get();
                            BFCh1Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh1Kernel.Get();
                            BFCh2Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh2Kernel.Get();
                            BFCh3Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh3Kernel.Get();
                            BFCh4Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh4Kernel.Get();
                            BFCh5Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh5Kernel.Get();
                            BFCh6Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh6Kernel.Get();

                            //ASSIST 2.9 Bin Cutting:
                            if (this.IsGen2System && ScatterChIndicators[5] == false)
                            {
                                // Same substitution as in the shared branch, taken from the 60x
                                // tables.
                                ExcCh6Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh2Kernel.Get();
                            }
                            if (this.IsGen2System && ScatterChIndicators[11] == false)
                            {
                                ExcCh12Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh8Kernel.Get();
                            }
                            //End ASSIST 2.9 Bin Cutting

                            if (this.ArrayLength == ASSIST.MAX_NUM_CHANNELS)
                            {
                                ExcCh7Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh7Kernel.Get();
                                ExcCh8Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh8Kernel.Get();
                                ExcCh9Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh9Kernel.Get();
                                ExcCh10Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh10Kernel.Get();
                                ExcCh11Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh11Kernel.Get();
                                ExcCh12Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh12Kernel.Get();

                                BFCh7Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh7Kernel.Get();
                                BFCh8Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh8Kernel.Get();
                                BFCh9Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh9Kernel.Get();
                                BFCh10Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh10Kernel.Get();
                                BFCh11Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh11Kernel.Get();
                                BFCh12Kernel = ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh12Kernel.Get();
                            }
                            // As in the 20x case, the width was already set from the 60x table
                            // above. The remaining geometry is reloaded from the same table as the
                            // kernels.
                            KernelHeight = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_KernelHeight.Get());
                            ExcXKernelOffset = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExKernelXOffset.Get());
                            ExcYKernelOffset = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExKernelYOffset.Get());
                            BFXKernelOffset = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFKernelXOffset.Get());
                            BFYKernelOffset = System.Convert.ToInt16(ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFKernelYOffset.Get());
                            break;

                        default:
                            break;
                    }
                }

                // EDFFlag is set when any of the three EDF illumination settings in the assay
                // database is on. This method never clears it, and the check is not reached when
                // KernelWidth is not positive.
                if (ConfigDBMC.IConfigDB.AssayDB.Illumination.EDF1On.Get() == true ||
                   ConfigDBMC.IConfigDB.AssayDB.Illumination.EDF2On.Get() == true ||
                   ConfigDBMC.IConfigDB.AssayDB.Illumination.EDF3On.Get() == true)
                {
                    this.EDFFlag = true;
                }
            }

            // iDCorrSize counts ChannelWidth entries for each of ArrayLength channels. For
            // example, ChannelWidth 128 and ArrayLength 6 give 768.
            iDCorrSize = this.ChannelWidth * this.ArrayLength;

            DarkCurrentValues = null;
            // A new zero-filled array is made on every call. When correction is skipped, or no
            // usable table is found, every offset stays zero.
            this.DCOffsets = new double[iDCorrSize];

            //Get dark current correction offsets
            if (this.InspireDarkCurrentCorrected == false)
            {
                // Each CameraSensitivity entry selects a table, but each iteration overwrites
                // DarkCurrentValues. So the last entry with a recognised sensitivity decides the
                // one table used, and an unrecognised value keeps the previous choice. An empty
                // CameraSensitivity leaves DarkCurrentValues null.
                for (i = 0; i < CameraSensitivity.Length; i++)
                {
                     switch (CameraSensitivity[i])
                     {
                         case (Int16)ASSIST.CameraSensitivity.SENSITIVITY_LOW:
                             // Gen2 with IsNewCamera equal to 2 uses the _Gen2_2 table, other Gen2
                             // systems use the _Gen2 table, and non-Gen2 systems use the base
                             // table. The same three-way choice repeats for every sensitivity
                             // level.
                             if (this.IsGen2System && this.IsNewCamera == 2)
                             {
                                 DarkCurrentValues = ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent0_Gen2_2.Get();
                             }
                             else if (this.IsGen2System)
                             {
                                 DarkCurrentValues = ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent0_Gen2.Get();
                             }
                             else
                             {
                                 DarkCurrentValues = ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent0.Get();
                             }
                             break;
                         case (Int16)ASSIST.CameraSensitivity.SENSITIVITY_MEDIUM:
                             if (this.IsGen2System && this.IsNewCamera == 2)
                             {
                                 DarkCurrentValues = ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent1_Gen2_2.Get();
                             }
                             else if (this.IsGen2System)
                             {
                                 DarkCurrentValues = ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent1_Gen2.Get();
                             }
                             else
                             {
                                 DarkCurrentValues = ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent1.Get();
                             }
                             break;
                         case (Int16)ASSIST.CameraSensitivity.SENSITIVITY_HIGH:
                             if (this.IsGen2System && this.IsNewCamera == 2)
                             {
                                 DarkCurrentValues = ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent2_Gen2_2.Get();
                             }
                             else if (this.IsGen2System)
                             {
                                 DarkCurrentValues = ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent2_Gen2.Get();
                             }
                             else
                             {
                                 DarkCurrentValues = ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent2.Get();
                             }
                             break;
                         case (Int16)ASSIST.CameraSensitivity.SENSITIVITY_ULTRA:
                             if (this.IsGen2System && this.IsNewCamera == 2)
                             {
                                 DarkCurrentValues = ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent3_Gen2_2.Get();
                             }
                             else if (this.IsGen2System)
                             {
                                 DarkCurrentValues = ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent3_Gen2.Get();
                             }
                             else
                             {
                                 DarkCurrentValues = ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent3.Get();
                             }
                             break;
                         default:
                             break;
                     }               
                }

                // The table is used only if it covers all iDCorrSize entries. A shorter or missing
                // table leaves DCOffsets entirely zero rather than partly filled, and entries past
                // iDCorrSize are ignored.
                if ((DarkCurrentValues != null) && (DarkCurrentValues.Length >= iDCorrSize))
                {
                    Array.Copy(DarkCurrentValues, 0, DCOffsets, 0, iDCorrSize);
                }
            }

            //Get BF gain correction corefficients
            BFGainValues = null;
            // Gains starts at 1.0 in every entry, so when correction is skipped each position gets
            // unit gain.
            this.Gains = new double[this.ArrayLength * this.ChannelWidth];
           
            for (i = 0; i < this.Gains.Length; i++)
            {
                this.Gains[i] = 1.0;
            }

            if (this.InspireBFGainsCorrected == false)
            {
                // Unlike the dark current choice, this branch tests IsNewCamera alone, without
                // IsGen2System.
                if (this.IsNewCamera == 2)
                {
                    // The staging buffer holds 128 entries per channel, while each copy moves
                    // ChannelWidth entries to offset k * ChannelWidth. So ChannelWidth must not
                    // exceed 128; for example, ChannelWidth 128 puts channel 3 at 256 to 383.
                    // Array.Copy throws ArgumentException if a source table holds fewer than
                    // ChannelWidth values.
                    BFGainValues = new double[ArrayLength * 128];
                    Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan1_GEN2.Get(), 0, BFGainValues, 0, ChannelWidth);                    
                    Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan2_GEN2.Get(), 0, BFGainValues, ChannelWidth, ChannelWidth);                    
                    Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan3_GEN2.Get(), 0, BFGainValues, 2 * ChannelWidth, ChannelWidth);                    
                    Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan4_GEN2.Get(), 0, BFGainValues, 3 * ChannelWidth, ChannelWidth);                    
                    Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan5_GEN2.Get(), 0, BFGainValues, 4 * ChannelWidth, ChannelWidth);                    
                    Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan6_GEN2.Get(), 0, BFGainValues, 5 * ChannelWidth, ChannelWidth);
                    
                    // Channels 7 to 12 are filled only at the maximum channel count. For any other
                    // count, blocks after the sixth are not written.
                    if (ArrayLength == ASSIST.MAX_NUM_CHANNELS)
                    {
                        Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan7_GEN2.Get(), 0, BFGainValues, 6 * ChannelWidth, ChannelWidth);    
                        Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan8_GEN2.Get(), 0, BFGainValues, 7 * ChannelWidth, ChannelWidth);    
                        Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan9_GEN2.Get(), 0, BFGainValues, 8 * ChannelWidth, ChannelWidth);    
                        Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan10_GEN2.Get(), 0, BFGainValues, 9 * ChannelWidth, ChannelWidth);
                        Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan11_GEN2.Get(), 0, BFGainValues, 10 * ChannelWidth, ChannelWidth);
                        Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan12_GEN2.Get(), 0, BFGainValues, 11 * ChannelWidth, ChannelWidth);
                    }
                    // Each channel's block goes to the same offset in Gains, replacing the 1.0
                    // defaults. The result equals copying the first ArrayLength * ChannelWidth
                    // buffer entries in one step.
                    for (i = 0; i < ArrayLength; i++)
                    {
                        Array.Copy(BFGainValues, ChannelWidth * i, Gains, ChannelWidth * i, ChannelWidth);
                    }

                }
                else
                {
                    // Same layout as the new-camera branch, with RAW_CHANNEL_WIDTH entries per
                    // channel in the buffer. ChannelWidth must therefore not exceed
                    // RAW_CHANNEL_WIDTH.
                    BFGainValues = new double[ArrayLength * ASSIST.RAW_CHANNEL_WIDTH];
                    Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan1.Get(), 0, BFGainValues, 0, ChannelWidth);
                    Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan2.Get(), 0, BFGainValues, ChannelWidth, ChannelWidth);
                    Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan3.Get(), 0, BFGainValues, 2 * ChannelWidth, ChannelWidth);
                    Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan4.Get(), 0, BFGainValues, 3 * ChannelWidth, ChannelWidth);
                    Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan5.Get(), 0, BFGainValues, 4 * ChannelWidth, ChannelWidth);
                    Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan6.Get(), 0, BFGainValues, 5 * ChannelWidth, ChannelWidth);

                    if (ArrayLength == ASSIST.MAX_NUM_CHANNELS)
                    {
                       Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan7.Get(), 0, BFGainValues, 6 * ChannelWidth, ChannelWidth);    
                       Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan8.Get(), 0, BFGainValues, 7 * ChannelWidth, ChannelWidth);    
                       Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan9.Get(), 0, BFGainValues, 8 * ChannelWidth, ChannelWidth);    
                       Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan10.Get(), 0, BFGainValues, 9 * ChannelWidth, ChannelWidth);
                       Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan11.Get(), 0, BFGainValues, 10 * ChannelWidth, ChannelWidth);
                       Array.Copy(ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan12.Get(), 0, BFGainValues, 11 * ChannelWidth, ChannelWidth);
                    }
                    // Each channel block is copied to the same position in Gains, as for the new
                    // camera.
                    for (i = 0; i < ArrayLength; i++)
                    {
                        Array.Copy(BFGainValues, ChannelWidth * i, Gains, ChannelWidth * i, ChannelWidth);
                    }
                }
            }

            //Get Coefficient
            if (this.IsGen2System)
            {
                // Crosstalk coefficients are read only on Gen2 systems; on other systems these
                // fields keep their earlier values. Each array is indexed by the ASSIST.Channel
                // value of the channel it refers to.
                BFCrossTalkCoefficientsChan1 = ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan1.Get();
                BFCrossTalkCoefficientsChan2 = ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan2.Get();
                BFCrossTalkCoefficientsChan3 = ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan3.Get();
                BFCrossTalkCoefficientsChan4 = ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan4.Get();
                BFCrossTalkCoefficientsChan5 = ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan5.Get();
                BFCrossTalkCoefficientsChan6 = ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan6.Get();

                // Each channel's coefficient for itself is forced to 1.0 whatever the stored
                // value, while the entries for other channels come from the database. Each array
                // must be long enough to include its own channel's index.
                BFCrossTalkCoefficientsChan1[(int)ASSIST.Channel.CHANNEL_1] = 1.0;
                BFCrossTalkCoefficientsChan2[(int)ASSIST.Channel.CHANNEL_2] = 1.0;
                BFCrossTalkCoefficientsChan3[(int)ASSIST.Channel.CHANNEL_3] = 1.0;
                BFCrossTalkCoefficientsChan4[(int)ASSIST.Channel.CHANNEL_4] = 1.0;
                BFCrossTalkCoefficientsChan5[(int)ASSIST.Channel.CHANNEL_5] = 1.0;
                BFCrossTalkCoefficientsChan6[(int)ASSIST.Channel.CHANNEL_6] = 1.0;

                if (ArrayLength == ASSIST.MAX_NUM_CHANNELS)
                {
                    // Channels 7 to 12 follow the same rule, with their own coefficient set to
                    // 1.0. They are read only when ArrayLength equals the maximum channel count.
                    BFCrossTalkCoefficientsChan7 = ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan7.Get();
                    BFCrossTalkCoefficientsChan8 = ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan8.Get();
                    BFCrossTalkCoefficientsChan9 = ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan9.Get();
                    BFCrossTalkCoefficientsChan10 = ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan10.Get();
                    BFCrossTalkCoefficientsChan11 = ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan11.Get();
                    BFCrossTalkCoefficientsChan12 = ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan12.Get();

                    BFCrossTalkCoefficientsChan7[(int)ASSIST.Channel.CHANNEL_7] = 1.0;
                    BFCrossTalkCoefficientsChan8[(int)ASSIST.Channel.CHANNEL_8] = 1.0;
                    BFCrossTalkCoefficientsChan9[(int)ASSIST.Channel.CHANNEL_9] = 1.0;
                    BFCrossTalkCoefficientsChan10[(int)ASSIST.Channel.CHANNEL_10] = 1.0;
                    BFCrossTalkCoefficientsChan11[(int)ASSIST.Channel.CHANNEL_11] = 1.0;
                    BFCrossTalkCoefficientsChan12[(int)ASSIST.Channel.CHANNEL_12] = 1.0;
                }
            }
        }
        #endregion
    }
}
