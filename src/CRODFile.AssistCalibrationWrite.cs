/*
 * Copies calibration data already held by this CRODFile into the ASSIST fields of
 * IConfigDB.InspireDB, plus the EDF1On flag in IConfigDB.AssayDB, so that these settings come from
 * the rod file rather than from a separate assist file. SetInfoToAssistDB runs in a fixed order.
 * It first fills in ChannelWidth when it is zero and Gains is present, because the dark-current
 * and gain sections both size and slice their arrays by it. It then writes alignment offsets, EDF
 * kernels and kernel geometry, the EDF flag, dark current, per-channel gains and cross-talk
 * coefficients. Destination fields are chosen by IsGen2System, by Magnification together with a
 * magnification-calibration flag, and by IsNewCamera equal to 2. The kernel, gain and cross-talk
 * fields for channels 7 to 12 are written only when ArrayLength equals MAX_NUM_CHANNELS.
 */
using System;
using ConfigDBMC;

namespace XIFF
{
    public partial class CRODFile : CImageStreamTIFF
    {
        /// <summary>
        /// Set the information in an rod file to the assist
        /// database variables so we do not have to load individual
        /// assist file
        /// </summary>
        public void SetInfoToAssistDB()
        {
            // Write left over info from CALR block different from VAR block
            if (this.ChannelWidth == 0 && this.Gains != null)
            {
                // The channel width and the array length were both read from
                // type 272 VAR layer, the channel width will only be read
                // from type 274 CALR layer when the existing version is not 
                // 0x0001
                this.ChannelWidth = Convert.ToUInt16(this.Gains.Length / this.ArrayLength);
            }

            // ChannelWidth is derived from Gains.Length / ArrayLength only when the file gave no
            // width. For example, 1536 gains over 12 channels gives 128. Integer division drops
            // any remainder. The result is still zero when Gains has fewer entries than
            // ArrayLength. Division by a zero ArrayLength throws, and a quotient above 65535 makes
            // Convert.ToUInt16 throw an overflow exception. With no gains either, it stays zero.
            ConfigDBMC.IConfigDB.InspireDB.ASSIST.ChannelWidth.Set(this.ChannelWidth);

            #region Write Align Offsets Information
            // Alignment offsets go to one of three field families. Gen2 systems use the _Gen2
            // fields and may split them by magnification. Other systems always use the plain
            // XOffsets/YOffsets pair. The X and Y arrays are always written together into the same
            // family, so a maintainer adding a magnification must add both fields.
            if (this.IsGen2System)
            {
                // Read spatial mag calibration flag and mag
                if ((!this.SpatialMagCalibration) || (this.Magnification == ASSIST.MAGNIFICATION_40X))
                {
                    // This branch is taken when spatial magnification calibration is off, whatever
                    // the magnification, or when Magnification equals ASSIST.MAGNIFICATION_40X.
                    // For example, a Gen2 file at magnification 20 with SpatialMagCalibration
                    // false still writes the unsuffixed _Gen2 fields, not the 20x ones.
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.XOffsets_Gen2.Set(this.SpatialXAlignOffsets);
                    // The offset arrays are handed to Set exactly as read, with no null or length
                    // check here, unlike the EDF kernels further down, which are replaced by a
                    // zero array when missing.
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.YOffsets_Gen2.Set(this.SpatialYAlignOffsets);
                }
                else
                {
                    // Reached only when SpatialMagCalibration is true and Magnification differs
                    // from ASSIST.MAGNIFICATION_40X. The switch matches the literal values 20 and
                    // 60, not named constants.
                    switch (this.Magnification)
                    {
                        // A Gen2 file calibrated per magnification at 20 writes into the 20x field
                        // pair, leaving the unsuffixed and 60x pairs as they were.
                        case 20:  // 20x
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.XOffsets20x_Gen2.Set(this.SpatialXAlignOffsets);
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.YOffsets20x_Gen2.Set(this.SpatialYAlignOffsets);
                            break;
                        // Magnification 60 writes the 60x pair. The unsuffixed and 20x pairs keep
                        // their stored values.
                        case 60:  // 60x
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.XOffsets60x_Gen2.Set(this.SpatialXAlignOffsets);
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.YOffsets60x_Gen2.Set(this.SpatialYAlignOffsets);
                            break;
                        // Any other magnification in this branch writes no alignment offsets at
                        // all, so every Gen2 offset field keeps whatever value the database
                        // already held.
                        default:
                            break;
                    }
                }
            } // this.IsGen2System
            else
            {
                // Non-Gen2 systems ignore both SpatialMagCalibration and Magnification. A single
                // pair of fields receives the offsets for every magnification.
                ConfigDBMC.IConfigDB.InspireDB.ASSIST.XOffsets.Set(this.SpatialXAlignOffsets);
                ConfigDBMC.IConfigDB.InspireDB.ASSIST.YOffsets.Set(this.SpatialYAlignOffsets);
            }
            #endregion Write Align Offsets Information

            #region Write EDF Kernels and Offsets

            // A newly created double array is zero-filled, so this is a kernel of 9216 zeros. The
            // same instance is passed to every kernel field whose source kernel is missing. Its
            // length is fixed and does not follow KernelWidth or KernelHeight.
            double[] kernelInitializer = new double[9216];
            // EDF kernels use the same choice rule as the Gen2 alignment offsets, but keyed on
            // EDFMagCalibration, and it applies to Gen2 and non-Gen2 systems alike. With
            // calibration off, or at ASSIST.MAGNIFICATION_40X, the unsuffixed EDFCalib_ fields are
            // written. Otherwise only magnification 20 or 60 writes anything.
            if ((!this.EDFMagCalibration) || (this.Magnification == ASSIST.MAGNIFICATION_40X))
            {
                #region 40x EDF kernels and offsets
                // Write exciatation channel 1
                if (this.ExcCh1Kernel != null && this.ExcCh1Kernel.Length > 0)
                {
                    // A kernel counts as present only when it is non-null and has at least one
                    // element. Its length is not checked against KernelWidth * KernelHeight or
                    // against the 9216-entry zero kernel before it is stored.
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh1Kernel.Set(this.ExcCh1Kernel);
                }
                else
                {
                    // When the kernel is missing or empty, the field is still overwritten, with
                    // zeros. A value stored earlier from another file is therefore cleared rather
                    // than kept. This differs from kernel width, height and offsets, which are
                    // left untouched when zero.
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh1Kernel.Set(kernelInitializer);
                }

                // Write exciatation channel 2
                if (this.ExcCh2Kernel != null && this.ExcCh2Kernel.Length > 0)
                {
                    // Channels 2 through 6 repeat the channel-1 rule, each into its own numbered
                    // field. All six are written on every pass through this branch, whatever
                    // ArrayLength is.
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh2Kernel.Set(this.ExcCh2Kernel);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh2Kernel.Set(kernelInitializer);
                }

                // Write exciatation channel 3
                if (this.ExcCh3Kernel != null && this.ExcCh3Kernel.Length > 0)
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh3Kernel.Set(this.ExcCh3Kernel);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh3Kernel.Set(kernelInitializer);
                }

                // Write exciatation channel 4
                if (this.ExcCh4Kernel != null && this.ExcCh4Kernel.Length > 0)
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh4Kernel.Set(this.ExcCh4Kernel);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh4Kernel.Set(kernelInitializer);
                }

                // Write exciatation channel 5
                if (this.ExcCh5Kernel != null && this.ExcCh5Kernel.Length > 0)
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh5Kernel.Set(this.ExcCh5Kernel);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh5Kernel.Set(kernelInitializer);
                }

                // Write exciatation channel 6
                if (this.ExcCh6Kernel != null && this.ExcCh6Kernel.Length > 0)
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh6Kernel.Set(this.ExcCh6Kernel);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh6Kernel.Set(kernelInitializer);
                }

                // Excitation channels 7 to 12 exist only for a full-width array. When ArrayLength
                // is anything other than MAX_NUM_CHANNELS, these six fields are not touched at
                // all. They are neither filled with the file's kernels nor cleared to zeros, so
                // earlier values remain.
                if (this.ArrayLength == MAX_NUM_CHANNELS)
                {
                    // Write exciatation channel 7
                    if (this.ExcCh7Kernel != null && this.ExcCh7Kernel.Length > 0)
                    {
                        // Inside the full-width block, channels 7 to 12 follow the same
                        // present-or-zero rule as channels 1 to 6.
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh7Kernel.Set(this.ExcCh7Kernel);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh7Kernel.Set(kernelInitializer);
                    }

                    // Write exciatation channel 8
                    if (this.ExcCh8Kernel != null && this.ExcCh8Kernel.Length > 0)
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh8Kernel.Set(this.ExcCh8Kernel);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh8Kernel.Set(kernelInitializer);
                    }

                    // Write exciatation channel 9
                    if (this.ExcCh9Kernel != null && this.ExcCh9Kernel.Length > 0)
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh9Kernel.Set(this.ExcCh9Kernel);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh9Kernel.Set(kernelInitializer);
                    }

                    // Write exciatation channel 10
                    if (this.ExcCh10Kernel != null && this.ExcCh10Kernel.Length > 0)
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh10Kernel.Set(this.ExcCh10Kernel);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh10Kernel.Set(kernelInitializer);
                    }

                    // Write exciatation channel 11
                    if (this.ExcCh11Kernel != null && this.ExcCh11Kernel.Length > 0)
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh11Kernel.Set(this.ExcCh11Kernel);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh11Kernel.Set(kernelInitializer);
                    }

                    // Write exciatation channel 12
                    if (this.ExcCh12Kernel != null && this.ExcCh12Kernel.Length > 0)
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh12Kernel.Set(this.ExcCh12Kernel);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExCh12Kernel.Set(kernelInitializer);
                    }
                } // if (this.ArrayLength == MAX_NUM_CHANNELS)

                // Write background channel 1
                if (this.BFCh1Kernel != null && this.BFCh1Kernel.Length > 0)
                {
                    // The BF kernel set mirrors the excitation set. Channels 1 to 6 are always
                    // written, using the source kernel when it is non-null and non-empty and the
                    // shared zero kernel otherwise.
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh1Kernel.Set(this.BFCh1Kernel);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh1Kernel.Set(kernelInitializer);
                }

                // Write background channel 2
                if (this.BFCh2Kernel != null && this.BFCh2Kernel.Length > 0)
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh2Kernel.Set(this.BFCh2Kernel);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh2Kernel.Set(kernelInitializer);
                }

                // Write background channel 3
                if (this.BFCh3Kernel != null && this.BFCh3Kernel.Length > 0)
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh3Kernel.Set(this.BFCh3Kernel);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh3Kernel.Set(kernelInitializer);
                }

                // Write background channel 4
                if (this.BFCh4Kernel != null && this.BFCh4Kernel.Length > 0)
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh4Kernel.Set(this.BFCh4Kernel);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh4Kernel.Set(kernelInitializer);
                }

                // Write background channel 5
                if (this.BFCh5Kernel != null && this.BFCh5Kernel.Length > 0)
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh5Kernel.Set(this.BFCh5Kernel);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh5Kernel.Set(kernelInitializer);
                }

                // Write background channel 6
                if (this.BFCh6Kernel != null && this.BFCh6Kernel.Length > 0)
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh6Kernel.Set(this.BFCh6Kernel);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh6Kernel.Set(kernelInitializer);
                }

                // As with the excitation kernels, BF channels 7 to 12 are written only for a
                // MAX_NUM_CHANNELS array and are otherwise left at their stored values.
                if (this.ArrayLength == MAX_NUM_CHANNELS)
                {
                    // Write background channel 7
                    if (this.BFCh7Kernel != null && this.BFCh7Kernel.Length > 0)
                    {
                        // A full-width file with no BF kernel for channel 7 still overwrites this
                        // field with zeros, because the zero fallback applies inside this block
                        // too.
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh7Kernel.Set(this.BFCh7Kernel);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh7Kernel.Set(kernelInitializer);
                    }

                    // Write background channel 8
                    if (this.BFCh8Kernel != null && this.BFCh8Kernel.Length > 0)
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh8Kernel.Set(this.BFCh8Kernel);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh8Kernel.Set(kernelInitializer);
                    }

                    // Write background channel 9
                    if (this.BFCh9Kernel != null && this.BFCh9Kernel.Length > 0)
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh9Kernel.Set(this.BFCh9Kernel);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh9Kernel.Set(kernelInitializer);
                    }

                    // Write background channel 10
                    if (this.BFCh10Kernel != null && this.BFCh10Kernel.Length > 0)
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh10Kernel.Set(this.BFCh10Kernel);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh10Kernel.Set(kernelInitializer);
                    }

                    // Write background channel 11
                    if (this.BFCh11Kernel != null && this.BFCh11Kernel.Length > 0)
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh11Kernel.Set(this.BFCh11Kernel);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh11Kernel.Set(kernelInitializer);
                    }

                    // Write background channel 12
                    if (this.BFCh12Kernel != null && this.BFCh12Kernel.Length > 0)
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh12Kernel.Set(this.BFCh12Kernel);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFCh12Kernel.Set(kernelInitializer);
                    }
                } // if (this.ArrayLength == MAX_NUM_CHANNELS)

                // Common writing
                if (this.KernelWidth > 0)
                {
                    // Kernel geometry is written only when positive. A file that reports a width
                    // of zero leaves the previously stored width in place instead of storing zero.
                    // This is unlike the kernels just above, which are always overwritten.
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_KernelWidth.Set(this.KernelWidth);
                }

                if (this.KernelHeight > 0)
                {
                    // Width and height are tested separately. A file with a nonzero width and a
                    // zero height updates the width and keeps the old height.
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_KernelHeight.Set(this.KernelHeight);
                }

                if (this.ExcXKernelOffset > 0)
                {
                    // Each of the four kernel offsets is guarded the same way. An offset equal to
                    // zero is skipped, so a zero in the file never reaches the database and the
                    // earlier stored offset remains.
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExKernelXOffset.Set(this.ExcXKernelOffset);
                }

                if (this.ExcYKernelOffset > 0)
                {
                    // The excitation Y offset is independent of the X offset written just before.
                    // Either can be updated while the other keeps its stored value.
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_ExKernelYOffset.Set(this.ExcYKernelOffset);
                }

                if (this.BFXKernelOffset > 0)
                {
                    // BF kernel offsets are kept apart from the excitation offsets, each in its
                    // own field, under the same rule that only positive values are written.
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFKernelXOffset.Set(this.BFXKernelOffset);
                }

                if (this.BFYKernelOffset > 0)
                {
                    // This is the last write of the unsuffixed EDF branch. Nothing here touches
                    // the 20x or 60x fields.
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib_BFKernelYOffset.Set(this.BFYKernelOffset);
                }

                #endregion 40x EDF kernels and offsets
            }
            else
            {
                // Reached only when EDFMagCalibration is true and Magnification differs from
                // ASSIST.MAGNIFICATION_40X. Each matched case writes the full kernel set and
                // geometry into fields prefixed EDFCalib20x_ or EDFCalib60x_. The unsuffixed 40x
                // fields stay as they were.
                switch (this.Magnification)
                {
                    case 20:  // 20x EDF kernels and offsets
                        #region 20x EDF kernels and offsets
                        // Write exciatation channel 1
                        if (this.ExcCh1Kernel != null && this.ExcCh1Kernel.Length > 0)
                        {
                            // The 20x case repeats the unsuffixed layout field by field:
                            // excitation kernels, BF kernels, then geometry, with the same
                            // zero-kernel fallback and the same MAX_NUM_CHANNELS gate for channels
                            // 7 to 12.
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh1Kernel.Set(this.ExcCh1Kernel);
                        }
                        else
                        {
                            // A missing channel-1 kernel at 20x stores the shared zero kernel in
                            // the 20x field, clearing any earlier 20x calibration for that
                            // channel.
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh1Kernel.Set(kernelInitializer);
                        }

                        // Write exciatation channel 2
                        if (this.ExcCh2Kernel != null && this.ExcCh2Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh2Kernel.Set(this.ExcCh2Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh2Kernel.Set(kernelInitializer);
                        }

                        // Write exciatation channel 3
                        if (this.ExcCh3Kernel != null && this.ExcCh3Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh3Kernel.Set(this.ExcCh3Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh3Kernel.Set(kernelInitializer);
                        }

                        // Write exciatation channel 4
                        if (this.ExcCh4Kernel != null && this.ExcCh4Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh4Kernel.Set(this.ExcCh4Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh4Kernel.Set(kernelInitializer);
                        }

                        // Write exciatation channel 5
                        if (this.ExcCh5Kernel != null && this.ExcCh5Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh5Kernel.Set(this.ExcCh5Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh5Kernel.Set(kernelInitializer);
                        }

                        // Write exciatation channel 6
                        if (this.ExcCh6Kernel != null && this.ExcCh6Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh6Kernel.Set(this.ExcCh6Kernel);
                        }
                        else
                        {
                            // Channel 6 at 20x is the one place where the fallback branch does
                            // more than a single write. A second conditional follows it.
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh6Kernel.Set(kernelInitializer);
                            // Because && short-circuits, ScatterChIndicators is indexed only on
                            // Gen2 systems. There it must hold at least six entries, or the access
                            // to index 5 throws IndexOutOfRangeException and the remaining writes
                            // in this method do not run.
                            if ((this.IsGen2System) && !this.ScatterChIndicators[5])
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh6Kernel.Set(kernelInitializer);
                            }
                        }

                        // At 20x, excitation channels 7 to 12 are gated on ArrayLength exactly as
                        // in the unsuffixed branch.
                        if (this.ArrayLength == MAX_NUM_CHANNELS)
                        {
                            // Write exciatation channel 7
                            if (this.ExcCh7Kernel != null && this.ExcCh7Kernel.Length > 0)
                            {
                                // Full-width 20x files store channel 7 under the 20x prefix. The
                                // unsuffixed channel-7 field is not touched in this case.
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh7Kernel.Set(this.ExcCh7Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh7Kernel.Set(kernelInitializer);
                            }

                            // Write exciatation channel 8
                            if (this.ExcCh8Kernel != null && this.ExcCh8Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh8Kernel.Set(this.ExcCh8Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh8Kernel.Set(kernelInitializer);
                            }

                            // Write exciatation channel 9
                            if (this.ExcCh9Kernel != null && this.ExcCh9Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh9Kernel.Set(this.ExcCh9Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh9Kernel.Set(kernelInitializer);
                            }

                            // Write exciatation channel 10
                            if (this.ExcCh10Kernel != null && this.ExcCh10Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh10Kernel.Set(this.ExcCh10Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh10Kernel.Set(kernelInitializer);
                            }

                            // Write exciatation channel 11
                            if (this.ExcCh11Kernel != null && this.ExcCh11Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh11Kernel.Set(this.ExcCh11Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh11Kernel.Set(kernelInitializer);
                            }

                            // Write exciatation channel 12
                            if (this.ExcCh12Kernel != null && this.ExcCh12Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh12Kernel.Set(this.ExcCh12Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExCh12Kernel.Set(kernelInitializer);
                            }
                        } // if (this.ArrayLength == MAX_NUM_CHANNELS)

                        // Write background channel 1
                        if (this.BFCh1Kernel != null && this.BFCh1Kernel.Length > 0)
                        {
                            // BF kernels at 20x follow the excitation pattern: channels 1 to 6 are
                            // always written, with zeros when absent.
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh1Kernel.Set(this.BFCh1Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh1Kernel.Set(kernelInitializer);
                        }

                        // Write background channel 2
                        if (this.BFCh2Kernel != null && this.BFCh2Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh2Kernel.Set(this.BFCh2Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh2Kernel.Set(kernelInitializer);
                        }

                        // Write background channel 3
                        if (this.BFCh3Kernel != null && this.BFCh3Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh3Kernel.Set(this.BFCh3Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh3Kernel.Set(kernelInitializer);
                        }

                        // Write background channel 4
                        if (this.BFCh4Kernel != null && this.BFCh4Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh4Kernel.Set(this.BFCh4Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh4Kernel.Set(kernelInitializer);
                        }

                        // Write background channel 5
                        if (this.BFCh5Kernel != null && this.BFCh5Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh5Kernel.Set(this.BFCh5Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh5Kernel.Set(kernelInitializer);
                        }

                        // Write background channel 6
                        if (this.BFCh6Kernel != null && this.BFCh6Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh6Kernel.Set(this.BFCh6Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh6Kernel.Set(kernelInitializer);
                        }

                        // BF channels 7 to 12 at 20x are written only for a MAX_NUM_CHANNELS array
                        // and are left unchanged otherwise.
                        if (this.ArrayLength == MAX_NUM_CHANNELS)
                        {
                            // Write background channel 7
                            if (this.BFCh7Kernel != null && this.BFCh7Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh7Kernel.Set(this.BFCh7Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh7Kernel.Set(kernelInitializer);
                            }

                            // Write background channel 8
                            if (this.BFCh8Kernel != null && this.BFCh8Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh8Kernel.Set(this.BFCh8Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh8Kernel.Set(kernelInitializer);
                            }

                            // Write background channel 9
                            if (this.BFCh9Kernel != null && this.BFCh9Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh9Kernel.Set(this.BFCh9Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh9Kernel.Set(kernelInitializer);
                            }

                            // Write background channel 10
                            if (this.BFCh10Kernel != null && this.BFCh10Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh10Kernel.Set(this.BFCh10Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh10Kernel.Set(kernelInitializer);
                            }

                            // Write background channel 11
                            if (this.BFCh11Kernel != null && this.BFCh11Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh11Kernel.Set(this.BFCh11Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh11Kernel.Set(kernelInitializer);
                            }

                            // Write background channel 12
                            if (this.BFCh12Kernel != null && this.BFCh12Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh12Kernel.Set(this.BFCh12Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFCh12Kernel.Set(kernelInitializer);
                            }
                        } // if (this.ArrayLength == MAX_NUM_CHANNELS)

                        // Common writing
                        if (this.KernelWidth > 0)
                        {
                            // The 20x geometry fields use the same positive-only rule. A zero
                            // width or offset in a 20x file leaves the stored 20x value in place.
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_KernelWidth.Set(this.KernelWidth);
                        }

                        if (this.KernelHeight > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_KernelHeight.Set(this.KernelHeight);
                        }

                        if (this.ExcXKernelOffset > 0)
                        {
                            // Excitation and BF offsets at 20x are each guarded separately. Any
                            // subset of the four can be updated in one call.
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExKernelXOffset.Set(this.ExcXKernelOffset);
                        }

                        if (this.ExcYKernelOffset > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_ExKernelYOffset.Set(this.ExcYKernelOffset);
                        }

                        if (this.BFXKernelOffset > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFKernelXOffset.Set(this.BFXKernelOffset);
                        }

                        if (this.BFYKernelOffset > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib20x_BFKernelYOffset.Set(this.BFYKernelOffset);
                        }
                        #endregion 20x EDF kernels and offsets
                        // Ends the 20x case. No 60x or unsuffixed EDF fields are written on this
                        // path.
                        break;
                    // The 60x case repeats the 20x layout with the EDFCalib60x_ prefix. It covers
                    // the same channel set, zero fallback, ArrayLength gate and positive-only
                    // geometry.
                    case 60:  // 60x EDF kernels and offsets
                        #region 60x EDF kernels and offsets
                        // Write exciatation channel 1
                        if (this.ExcCh1Kernel != null && this.ExcCh1Kernel.Length > 0)
                        {
                            // A 60x file with EDF magnification calibration on stores its
                            // channel-1 kernel here. The 20x and unsuffixed channel-1 fields are
                            // not touched.
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh1Kernel.Set(this.ExcCh1Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh1Kernel.Set(kernelInitializer);
                        }

                        // Write exciatation channel 2
                        if (this.ExcCh2Kernel != null && this.ExcCh2Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh2Kernel.Set(this.ExcCh2Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh2Kernel.Set(kernelInitializer);
                        }

                        // Write exciatation channel 3
                        if (this.ExcCh3Kernel != null && this.ExcCh3Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh3Kernel.Set(this.ExcCh3Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh3Kernel.Set(kernelInitializer);
                        }

                        // Write exciatation channel 4
                        if (this.ExcCh4Kernel != null && this.ExcCh4Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh4Kernel.Set(this.ExcCh4Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh4Kernel.Set(kernelInitializer);
                        }

                        // Write exciatation channel 5
                        if (this.ExcCh5Kernel != null && this.ExcCh5Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh5Kernel.Set(this.ExcCh5Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh5Kernel.Set(kernelInitializer);
                        }

                        // Write exciatation channel 6
                        if (this.ExcCh6Kernel != null && this.ExcCh6Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh6Kernel.Set(this.ExcCh6Kernel);
                        }
                        else
                        {
                            // As at 20x, a missing 60x channel-6 kernel is written as zeros before
                            // the Gen2 scatter-indicator test.
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh6Kernel.Set(kernelInitializer);
                            // The same short-circuit rule applies. ScatterChIndicators is indexed
                            // only when IsGen2System is true and then needs at least six entries.
                            if ((this.IsGen2System) && !this.ScatterChIndicators[5])
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh6Kernel.Set(kernelInitializer);
                            }
                        }

                        // Excitation channels 7 to 12 at 60x depend on ArrayLength equalling
                        // MAX_NUM_CHANNELS, like every other per-channel block in this method.
                        if (this.ArrayLength == MAX_NUM_CHANNELS)
                        {
                            // Write exciatation channel 7
                            if (this.ExcCh7Kernel != null && this.ExcCh7Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh7Kernel.Set(this.ExcCh7Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh7Kernel.Set(kernelInitializer);
                            }

                            // Write exciatation channel 8
                            if (this.ExcCh8Kernel != null && this.ExcCh8Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh8Kernel.Set(this.ExcCh8Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh8Kernel.Set(kernelInitializer);
                            }

                            // Write exciatation channel 9
                            if (this.ExcCh9Kernel != null && this.ExcCh9Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh9Kernel.Set(this.ExcCh9Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh9Kernel.Set(kernelInitializer);
                            }

                            // Write exciatation channel 10
                            if (this.ExcCh10Kernel != null && this.ExcCh10Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh10Kernel.Set(this.ExcCh10Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh10Kernel.Set(kernelInitializer);
                            }

                            // Write exciatation channel 11
                            if (this.ExcCh11Kernel != null && this.ExcCh11Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh11Kernel.Set(this.ExcCh11Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh11Kernel.Set(kernelInitializer);
                            }

                            // Write exciatation channel 12
                            if (this.ExcCh12Kernel != null && this.ExcCh12Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh12Kernel.Set(this.ExcCh12Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExCh12Kernel.Set(kernelInitializer);
                            }
                        } // if (this.ArrayLength == MAX_NUM_CHANNELS)

                        // Write background channel 1
                        if (this.BFCh1Kernel != null && this.BFCh1Kernel.Length > 0)
                        {
                            // BF channel kernels at 60x are stored with the zero fallback,
                            // channels 1 to 6 unconditionally.
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh1Kernel.Set(this.BFCh1Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh1Kernel.Set(kernelInitializer);
                        }

                        // Write background channel 2
                        if (this.BFCh2Kernel != null && this.BFCh2Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh2Kernel.Set(this.BFCh2Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh2Kernel.Set(kernelInitializer);
                        }

                        // Write background channel 3
                        if (this.BFCh3Kernel != null && this.BFCh3Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh3Kernel.Set(this.BFCh3Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh3Kernel.Set(kernelInitializer);
                        }

                        // Write background channel 4
                        if (this.BFCh4Kernel != null && this.BFCh4Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh4Kernel.Set(this.BFCh4Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh4Kernel.Set(kernelInitializer);
                        }

                        // Write background channel 5
                        if (this.BFCh5Kernel != null && this.BFCh5Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh5Kernel.Set(this.BFCh5Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh5Kernel.Set(kernelInitializer);
                        }

                        // Write background channel 6
                        if (this.BFCh6Kernel != null && this.BFCh6Kernel.Length > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh6Kernel.Set(this.BFCh6Kernel);
                        }
                        else
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh6Kernel.Set(kernelInitializer);
                        }

                        // BF channels 7 to 12 at 60x are skipped entirely for arrays shorter than
                        // MAX_NUM_CHANNELS.
                        if (this.ArrayLength == MAX_NUM_CHANNELS)
                        {
                            // Write background channel 7
                            if (this.BFCh7Kernel != null && this.BFCh7Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh7Kernel.Set(this.BFCh7Kernel);

                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh7Kernel.Set(kernelInitializer);
                            }

                            // Write background channel 8
                            if (this.BFCh8Kernel != null && this.BFCh8Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh8Kernel.Set(this.BFCh8Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh8Kernel.Set(kernelInitializer);
                            }

                            // Write background channel 9
                            if (this.BFCh9Kernel != null && this.BFCh9Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh9Kernel.Set(this.BFCh9Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh9Kernel.Set(kernelInitializer);
                            }

                            // Write background channel 10
                            if (this.BFCh10Kernel != null && this.BFCh10Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh10Kernel.Set(this.BFCh10Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh10Kernel.Set(kernelInitializer);
                            }

                            // Write background channel 11
                            if (this.BFCh11Kernel != null && this.BFCh11Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh11Kernel.Set(this.BFCh11Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh11Kernel.Set(kernelInitializer);
                            }

                            // Write background channel 12
                            if (this.BFCh12Kernel != null && this.BFCh12Kernel.Length > 0)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh12Kernel.Set(this.BFCh12Kernel);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFCh12Kernel.Set(kernelInitializer);
                            }
                        } // if (this.ArrayLength == MAX_NUM_CHANNELS)

                        // Common writing
                        if (this.KernelWidth > 0)
                        {
                            // The 60x kernel width and height are stored only when positive,
                            // independently of each other.
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_KernelWidth.Set(this.KernelWidth);
                        }

                        if (this.KernelHeight > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_KernelHeight.Set(this.KernelHeight);
                        }

                        if (this.ExcXKernelOffset > 0)
                        {
                            // The four 60x kernel offsets are stored only when positive, each on
                            // its own.
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExKernelXOffset.Set(this.ExcXKernelOffset);
                        }

                        if (this.ExcYKernelOffset > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_ExKernelYOffset.Set(this.ExcYKernelOffset);
                        }

                        if (this.BFXKernelOffset > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFKernelXOffset.Set(this.BFXKernelOffset);
                        }

                        if (this.BFYKernelOffset > 0)
                        {
                            ConfigDBMC.IConfigDB.InspireDB.ASSIST.EDFCalib60x_BFKernelYOffset.Set(this.BFYKernelOffset);
                        }

                        #endregion 60x EDF kernels and offsets
                        // Ends the 60x case, after which control continues to the EDF flag test.
                        break;
                    // With EDF magnification calibration on, a magnification other than 20 or 60
                    // (and not ASSIST.MAGNIFICATION_40X) writes no kernels or geometry at all.
                    default:
                        break;
                }
            } // if (!this.EDFMagCalibration || (this.Magnification == ASSIST.MAGNIFICATION_40X))

            // This test runs after the kernel section whichever branch ran, including the case
            // where no kernels were written. It needs both kernel dimensions positive and EDFFlag
            // set. For example, width 9 and height 9 with EDFFlag true turns EDF1On on, while
            // width 9 and height 0 does not.
            if (this.KernelWidth > 0 && this.KernelHeight > 0 && this.EDFFlag)
            {
                // The flag goes to AssayDB rather than InspireDB, and is only ever set to true
                // here. When the condition fails, an earlier true value is not cleared.
                ConfigDBMC.IConfigDB.AssayDB.Illumination.EDF1On.Set(true);
            }

            #endregion Write EDF Kernels and Offsets

            #region Write DC Offsets
            // Dark current is skipped entirely when DCOffsets is null, leaving every DarkCurrent
            // field at its stored value.
            if (this.DCOffsets != null)
            {
                // Write DC offset per channel
                int dcOffsetsLength = this.ChannelWidth * this.ArrayLength;
                // if the dark current read from XIFF is less than the expected,
                // then padding 0 for the extra array                
                double[] tempDC;
                // The buffer is sized to the larger of the expected length, ChannelWidth *
                // ArrayLength, and the actual DCOffsets length, so neither truncation nor an
                // out-of-range copy can happen. For example, width 128 and 6 channels expect 768.
                // A 700-entry DCOffsets gives a 768-entry buffer whose entries 700 to 767 stay
                // zero, and an 800-entry DCOffsets gives an 800-entry buffer.
                if (dcOffsetsLength < this.DCOffsets.Length)
                {
                    // DCOffsets is longer than expected, so the buffer takes its length and every
                    // read value is kept.
                    tempDC = new double[this.DCOffsets.Length];
                }
                else
                {
                    // The expected length wins, including when the lengths are equal. Entries past
                    // DCOffsets.Length are left at the zero the new array starts with.
                    tempDC = new double[dcOffsetsLength];
                }

                // CameraSensitivity must be non-null here, since its Length is read whenever
                // DCOffsets is present. Each listed sensitivity receives the same dark-current
                // content, so an array with two sensitivity entries stores one identical array in
                // two fields. An empty CameraSensitivity writes no dark current.
                for (int s = 0; s < this.CameraSensitivity.Length; s++)
                {
                    // Although DCOffsets is an array, it points to the first 
                    // applicable one by this.CameraSensitivity  after reading 
                    // done, there is only one dark current in the field
                    Array.Copy(this.DCOffsets, 0, tempDC, 0, this.DCOffsets.Length);

                    // Each sensitivity value selects a numbered DarkCurrent field: LOW selects 0,
                    // MEDIUM 1, HIGH 2 and ULTRA 3. The camera variant then picks the suffix.
                    switch (this.CameraSensitivity[s])
                    {
                        case (int)ASSIST.CameraSensitivity.SENSITIVITY_LOW:
                            // The variant test is ordered so the narrower case comes first. Gen2
                            // with IsNewCamera 2 goes to _Gen2_2, any other Gen2 goes to _Gen2,
                            // and non-Gen2 goes to the plain field. For non-Gen2 systems,
                            // IsNewCamera is ignored.
                            if (this.IsGen2System && this.IsNewCamera == 2)
                            {
                                // New GEN2 CCD2
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent0_Gen2_2.Set(tempDC);
                            }
                            else if (IsGen2System)
                            {
                                // A Gen2 system whose IsNewCamera is anything but 2 uses the _Gen2
                                // field for this sensitivity.
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent0_Gen2.Set(tempDC);
                            }
                            else
                            {
                                // Non-Gen2 systems always land here, even when IsNewCamera is 2.
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent0.Set(tempDC);
                            }
                            break;
                        // The medium-sensitivity entry writes DarkCurrent1 under the same
                        // three-way variant rule.
                        case (int)ASSIST.CameraSensitivity.SENSITIVITY_MEDIUM:
                            if (this.IsGen2System && this.IsNewCamera == 2)
                            {
                                // New GEN2 CCD2
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent1_Gen2_2.Set(tempDC);
                            }
                            else if (this.IsGen2System)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent1_Gen2.Set(tempDC);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent1.Set(tempDC);
                            }
                            break;
                        // The high-sensitivity entry writes DarkCurrent2 under the same three-way
                        // variant rule.
                        case (int)ASSIST.CameraSensitivity.SENSITIVITY_HIGH:
                            if (this.IsGen2System && this.IsNewCamera == 2)
                            {
                                // New GEN2 CCD2
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent2_Gen2_2.Set(tempDC);
                            }
                            else if (this.IsGen2System)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent2_Gen2.Set(tempDC);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent2.Set(tempDC);
                            }
                            break;
                        // The ultra-sensitivity entry writes DarkCurrent3 under the same three-way
                        // variant rule.
                        case (int)ASSIST.CameraSensitivity.SENSITIVITY_ULTRA:
                            if (this.IsGen2System && this.IsNewCamera == 2)
                            {
                                // New GEN2 CCD2
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent3_Gen2_2.Set(tempDC);
                            }
                            else if (this.IsGen2System)
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent3_Gen2.Set(tempDC);
                            }
                            else
                            {
                                ConfigDBMC.IConfigDB.InspireDB.ASSIST.DarkCurrent3.Set(tempDC);
                            }
                            break;
                        // A sensitivity value outside the four known levels writes nothing. The
                        // loop then moves to the next entry.
                        default:
                            break;
                    } //switch CameraSensitivity
                } //for s CameraSensitivity.Length
            }     // if (this.DCOffsets != null)
            #endregion Write DC Offsets

            // if these two parameters do not exist, the right way is not to 
            // change them.

            #region Write Gains
            if (this.Gains != null)
            {
                // The channel width may be 75/125, where each gain array
                // holds 128 values.
                int gainArrayLen = RAW_CHANNEL_WIDTH;
                // The buffer length follows ChannelWidth. A width of 120 or more, such as 125,
                // gets a 128-entry buffer, and entries 125 to 127 stay zero for every channel. A
                // smaller width, such as 75, uses RAW_CHANNEL_WIDTH entries.
                if (this.ChannelWidth >= 120)
                {
                    gainArrayLen = 128;
                }

                // One buffer serves every channel. Each copy overwrites only its first
                // ChannelWidth entries, so any tail beyond ChannelWidth keeps its initial zeros
                // throughout.
                double[] gains = new double[gainArrayLen];
                // Each channel's gains occupy a block of ChannelWidth entries in Gains: channel n
                // (counting from 1) reads the block at offset (n - 1) * ChannelWidth into its DB
                // field. For example, with ChannelWidth 120, channel 1 reads Gains[0..119],
                // channel 2 reads Gains[120..239] and channel 12 reads Gains[1320..1439]. Gains
                // must hold at least n * ChannelWidth entries for the highest channel n copied,
                // and the gains buffer must hold at least ChannelWidth entries. Otherwise
                // Array.Copy throws.
                Array.Copy(this.Gains, 0, gains, 0, this.ChannelWidth);
                // For gains, the field variant depends only on IsNewCamera equalling 2. This
                // differs from dark current, where IsGen2System is also tested, so a non-Gen2 file
                // with IsNewCamera 2 still writes the _GEN2 gain fields.
                if (this.IsNewCamera == 2)
                {
                    // New GEN2 CCD2
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan1_GEN2.Set(gains);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan1.Set(gains);
                }
                // The buffer handed to the channel-1 field is now refilled in place with the
                // channel-2 block before its own Set.
                Array.Copy(this.Gains, this.ChannelWidth, gains, 0, this.ChannelWidth);
                if (this.IsNewCamera == 2)
                {
                    // New GEN2 CCD2
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan2_GEN2.Set(gains);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan2.Set(gains);
                }
                // Channel 3 reads the block starting at 2 * ChannelWidth. With a width of 128,
                // that is Gains[256..383].
                Array.Copy(this.Gains, 2 * this.ChannelWidth, gains, 0, this.ChannelWidth);
                if (this.IsNewCamera == 2)
                {
                    // New GEN2 CCD2
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan3_GEN2.Set(gains);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan3.Set(gains);
                }
                Array.Copy(this.Gains, 3 * this.ChannelWidth, gains, 0, this.ChannelWidth);
                if (this.IsNewCamera == 2)
                {
                    // New GEN2 CCD2
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan4_GEN2.Set(gains);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan4.Set(gains);
                }
                Array.Copy(this.Gains, 4 * this.ChannelWidth, gains, 0, this.ChannelWidth);
                if (this.IsNewCamera == 2)
                {
                    // New GEN2 CCD2
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan5_GEN2.Set(gains);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan5.Set(gains);
                }
                // Channel 6 is the last gain block written unconditionally. It needs Gains to hold
                // at least 6 * ChannelWidth entries.
                Array.Copy(this.Gains, 5 * this.ChannelWidth, gains, 0, this.ChannelWidth);
                if (this.IsNewCamera == 2)
                {
                    // New GEN2 CCD2
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan6_GEN2.Set(gains);
                }
                else
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan6.Set(gains);
                }

                // Gain channels 7 to 12 need a MAX_NUM_CHANNELS array. When ArrayLength differs,
                // those gain fields keep their stored values and Gains entries past the sixth
                // block are not read.
                if (this.ArrayLength == MAX_NUM_CHANNELS)
                {
                    // Channel 7 starts at 6 * ChannelWidth. From here to channel 12, Gains must
                    // reach 12 * ChannelWidth entries. With a width of 128 that is 1536, or the
                    // copy throws.
                    Array.Copy(this.Gains, 6 * this.ChannelWidth, gains, 0, this.ChannelWidth);
                    if (this.IsNewCamera == 2)
                    {
                        // New GEN2 CCD2
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan7_GEN2.Set(gains);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan7.Set(gains);
                    }
                    Array.Copy(this.Gains, 7 * this.ChannelWidth, gains, 0, this.ChannelWidth);
                    if (this.IsNewCamera == 2)
                    {
                        // New GEN2 CCD2
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan8_GEN2.Set(gains);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan8.Set(gains);
                    }
                    Array.Copy(this.Gains, 8 * this.ChannelWidth, gains, 0, this.ChannelWidth);
                    if (this.IsNewCamera == 2)
                    {
                        // New GEN2 CCD2
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan9_GEN2.Set(gains);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan9.Set(gains);
                    }
                    Array.Copy(this.Gains, 9 * this.ChannelWidth, gains, 0, this.ChannelWidth);
                    if (this.IsNewCamera == 2)
                    {
                        // New GEN2 CCD2
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan10_GEN2.Set(gains);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan10.Set(gains);
                    }
                    Array.Copy(this.Gains, 10 * this.ChannelWidth, gains, 0, this.ChannelWidth);
                    if (this.IsNewCamera == 2)
                    {
                        // New GEN2 CCD2
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan11_GEN2.Set(gains);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan11.Set(gains);
                    }
                    // The final block starts at 11 * ChannelWidth and is the last entry read from
                    // Gains.
                    Array.Copy(this.Gains, 11 * this.ChannelWidth, gains, 0, this.ChannelWidth);
                    if (this.IsNewCamera == 2)
                    {
                        // New GEN2 CCD2
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan12_GEN2.Set(gains);
                    }
                    else
                    {
                        ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFGainXChan12.Set(gains);
                    }
                }
            }
            #endregion Write Gain

            #region Write Cross Talk Coefficients fields
            // Cross-talk coefficients are written only on Gen2 systems. On other systems every
            // cross-talk field keeps its stored value. The arrays are passed to Set as read,
            // without the null or empty fallback used for kernels.
            if (this.IsGen2System)
            {
                ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan1.Set(this.BFCrossTalkCoefficientsChan1);
                ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan2.Set(this.BFCrossTalkCoefficientsChan2);
                ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan3.Set(this.BFCrossTalkCoefficientsChan3);
                ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan4.Set(this.BFCrossTalkCoefficientsChan4);
                ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan5.Set(this.BFCrossTalkCoefficientsChan5);
                ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan6.Set(this.BFCrossTalkCoefficientsChan6);

                // As elsewhere, coefficients for channels 7 to 12 are written only when
                // ArrayLength equals MAX_NUM_CHANNELS.
                if (this.ArrayLength == MAX_NUM_CHANNELS)
                {
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan7.Set(this.BFCrossTalkCoefficientsChan7);
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan8.Set(this.BFCrossTalkCoefficientsChan8);
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan9.Set(this.BFCrossTalkCoefficientsChan9);
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan10.Set(this.BFCrossTalkCoefficientsChan10);
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan11.Set(this.BFCrossTalkCoefficientsChan11);
                    ConfigDBMC.IConfigDB.InspireDB.ASSIST.BFCrossTalkCoefficientsChan12.Set(this.BFCrossTalkCoefficientsChan12);
                }
            }
            #endregion Write Cross Talk Coefficients fields
        }
    }
}
