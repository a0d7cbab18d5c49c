/*
 * Loads one record's image and mask from TIFF image file directories into this object's fields,
 * and parses the collection-information XML string into instrument settings. ReadImageIFD and
 * ReadMaskIFD each take the size from directory entries, decide from the compression tag whether
 * and how the pixel bytes are read, and pass the data buffer and its length by ref to a
 * lower-level reader. ReadImageIFD then fills per-object tags and per-channel background and
 * saturation arrays sized to ChannelCount. Both IFD readers write the shared Width, Height and
 * CompressionType, so whichever runs last leaves its values. ParseCollectionInformation maps XML
 * element names to properties and classifier lists, then derives brightfield LED state from
 * BFMode.
 */
using System;
using System.Xml;
using System.Text.RegularExpressions;

namespace XIFF
{
    /// <summary>
    /// Reads ROD files from an imaging flow cytometer.
    /// </summary>
    public partial class CRODFile : CImageStreamTIFF
    {
        #region Methods

        /// <summary>
        /// Populates the object from an image IFD.
        /// </summary>
        /// <param name="ifd">The image IFD to read.</param>
        public virtual void ReadImageIFD(ImageFileDirectory ifd, UInt16 compressFlag)
        {
            // IFD defines an IFD that was just read, and how it is to be used

            // first get image characteristics
            Width = BitConverter.ToUInt32(ifd.GetDirEntry((UInt16)XIFFTAGID.IMAGEWIDTH), 8);
            // Directory-entry values are read from byte offset 8 of the bytes GetDirEntry returns.
            // Width, height and strip byte count have no null check, so these tags must be present
            // or BitConverter throws.
            Height = BitConverter.ToUInt32(ifd.GetDirEntry((UInt16)XIFFTAGID.IMAGELENGTH), 8);
            // This length goes by ref into ReadISImageIFD below, so after the read it holds
            // whatever value that call leaves, not necessarily the tag's count.
            myImageByteLength = BitConverter.ToUInt32(ifd.GetDirEntry((UInt16)XIFFTAGID.STRIPBYTECOUNTS), 8);

            // The image data is loaded only when the compression tag is absent, is
            // COMPRESSION_TYPE_NONE, or is COMPRESSION_TYPE_XGS; any other value leaves
            // ImageDataBytes null and the length 0.
            bool includeImage = false;
            // Unlike the size tags, the compression tag is optional and is checked for null before
            // use.
            byte[] directoryEntry = ifd.GetDirEntry((UInt16)XIFFTAGID.COMPRESSION);
            if (directoryEntry != null)
            {
                // Only a 16-bit value is taken from offset 8. CompressionType is a shared field,
                // so ReadMaskIFD may overwrite it later.
                CompressionType = BitConverter.ToUInt16(directoryEntry, 8);
                if (CompressionType == COMPRESSION_TYPE_NONE || CompressionType == COMPRESSION_TYPE_XGS)
                {
                    includeImage = true;
                }
            }
            else
            {
                // A missing compression tag is treated as COMPRESSION_TYPE_NONE, the TIFF default
                // for uncompressed data.
                CompressionType = COMPRESSION_TYPE_NONE;
                includeImage = true;
            }

            if (includeImage)
            {
                // DECOMPRESS is passed for COMPRESSION_TYPE_XGS and NO_DECOMPRESS for every other
                // accepted value, which here means COMPRESSION_TYPE_NONE.
                if (CompressionType == COMPRESSION_TYPE_XGS)
                {
                    // ImageDataBytes is a field passed by ref, so the loaded or decompressed
                    // buffer lands directly on this object.
                    ReadISImageIFD(ifd, ref ImageDataBytes, ref myImageByteLength, DECOMPRESS);
                }
                else
                {
                    ReadISImageIFD(ifd, ref ImageDataBytes, ref myImageByteLength, NO_DECOMPRESS);
                }
            }
            else
            {
                // A rejected compression type clears any image left by an earlier record, so stale
                // pixels are never paired with this record's tags.
                ImageDataBytes = null;
                myImageByteLength = 0;
            }

            // SPECIFIC TAG READS
            ObjectID = BitConverter.ToInt32(ifd.GetDirEntry((UInt16)XIFFTAGID.OBJECT_NUMBER_DISTRIBUTED), 8);
            // Flow speed is a double read from the start of the entry's data bytes through
            // GetEntryData, not from offset 8 of the directory entry as the integer tags are.
            FlowSpeed = BitConverter.ToDouble(ifd.GetEntryData((UInt16)XIFFTAGID.FLOW_SPEED_INSPIRE), 0);
            // Camera line and line time are unsigned 32-bit values; like ObjectID they have no
            // null check, so the tags are required.
            CameraLine = BitConverter.ToUInt32(ifd.GetDirEntry((UInt16)XIFFTAGID.CAMERA_LINE_INSPIRE), 8);
            CameraTime = BitConverter.ToUInt32(ifd.GetDirEntry((UInt16)XIFFTAGID.CAMERA_LINE_TIME_INSPIRE), 8);

            // The centroid and the four per-channel arrays are reset first, so a record without
            // background means ends with zeros rather than the previous record's values.
            RawCentroidX = RawCentroidY = 0;
            BackgroundMeans = new double[ChannelCount];
            BackgroundStds = new double[ChannelCount];
            SaturationCounts = new double[ChannelCount];
            SaturationPercents = new double[ChannelCount];
            // This starting value is only a default; the count that limits the copy is recomputed
            // inside the branch below.
            int numPopulateChannels = ChannelCount;
            // Only the background means are checked; the standard deviations and saturation
            // tags are read on the assumption that they appear alongside them.
            if (ifd.GetEntryData(TIFF_IMAGESTREAM_BG_MEAN) != null)
            {
                // The four locals start null and are filled by retDoubleData through ref, one
                // array per tag.
                double[] bgmeans = null, bgstds = null, satcnts = null, satperc = null;
                retDoubleData(ifd.GetEntryData(TIFF_IMAGESTREAM_BG_MEAN), ref bgmeans);
                retDoubleData(ifd.GetEntryData(TIFF_IMAGESTREAM_BG_STD), ref bgstds);
                retDoubleData(ifd.GetEntryData(TIFF_IMAGESTREAM_SATURATION_COUNT), ref satcnts);
                retDoubleData(ifd.GetEntryData(TIFF_IMAGESTREAM_SATURATION_PERCENT), ref satperc);
                RawCentroidX = RawCentroidY = 0;
                // The copy count is the smaller of ChannelCount and the number of stored means.
                // For example ChannelCount 12 and six stored means copies channels 0 to 5 and
                // leaves 6 to 11 at zero; eight means with ChannelCount 6 copies six and ignores
                // the rest.
                numPopulateChannels = ChannelCount <= bgmeans.Length ? ChannelCount : bgmeans.Length;
                // The arrays are allocated again here, so every slot at or beyond the copy count
                // is zero.
                BackgroundMeans = new double[ChannelCount];
                BackgroundStds = new double[ChannelCount];
                SaturationCounts = new double[ChannelCount];
                SaturationPercents = new double[ChannelCount];
                // The standard deviation and saturation arrays are indexed with the same bound as
                // the means, so each must hold at least that many values.
                for (int cc = 0; cc < numPopulateChannels; ++cc)
                {
                    BackgroundMeans[cc] = bgmeans[cc];
                    BackgroundStds[cc] = bgstds[cc];
                    SaturationCounts[cc] = satcnts[cc];
                    SaturationPercents[cc] = satperc[cc];
                }
                // Only the raw centroid X is checked, and Y is read with it. The centroid stays at
                // zero unless both the background tags and the raw centroid X are present.
                if (ifd.GetEntryData(TIFF_IMAGESTREAM_RAW_CENTROID_X) != null)
                {
                    // Both centroid values are doubles read from offset 0 of the entry data.
                    RawCentroidX = BitConverter.ToDouble(ifd.GetEntryData(TIFF_IMAGESTREAM_RAW_CENTROID_X), 0);
                    RawCentroidY = BitConverter.ToDouble(ifd.GetEntryData(TIFF_IMAGESTREAM_RAW_CENTROID_Y), 0);
                }
            }
            // The raw object number is optional and is read only after ObjectID, because ObjectID
            // is the fallback.
            byte[] dirEntry = ifd.GetDirEntry((UInt16)XIFFTAGID.RAWOBJNUM);
            if (dirEntry != null)
            {
                RawObjectID = BitConverter.ToInt32(dirEntry, 8);
            }
            else
            {
                // Without the tag, the raw and distributed object numbers are equal.
                RawObjectID = ObjectID;
            }

        }

        /// <summary>
        /// Reads the mask IFD of the same record, storing dimensions and mask bytes in
        /// MaskDataBytes and myMaskByteLength. Width and Height are written again, so they end up
        /// as the mask's values.
        /// </summary>
        public void ReadMaskIFD(ImageFileDirectory ifd, UInt16 compressFlag)
        {
            // IFD defines an IFD that was just read, and how it is to be used

            // first get image characteristics
            Width = BitConverter.ToUInt32(ifd.GetDirEntry((UInt16)XIFFTAGID.IMAGEWIDTH), 8);
            Height = BitConverter.ToUInt32(ifd.GetDirEntry((UInt16)XIFFTAGID.IMAGELENGTH), 8);
            // As with the image, this length is passed by ref and may be changed by ReadISMaskIFD.
            myMaskByteLength = BitConverter.ToUInt32(ifd.GetDirEntry((UInt16)XIFFTAGID.STRIPBYTECOUNTS), 8);

            // The compression tag is checked only when compressFlag is DECOMPRESS. For any other
            // flag, the mask is always read with NO_DECOMPRESS.
            if (compressFlag == DECOMPRESS)
            {
                // A mask whose compression is neither none nor RLE is not loaded at all; the
                // buffer is cleared below.
                bool includeImage = false;
                byte[] directoryEntry = ifd.GetDirEntry((UInt16)XIFFTAGID.COMPRESSION);
                if (directoryEntry != null)
                {
                    // Writes the shared CompressionType field, replacing the value ReadImageIFD
                    // set for the image.
                    CompressionType = BitConverter.ToUInt16(directoryEntry, 8);
                    // The mask accepts COMPRESSION_TYPE_RLE, where the image accepts
                    // COMPRESSION_TYPE_XGS. DECOMPRESS is used for RLE and NO_DECOMPRESS for an
                    // uncompressed mask.
                    if (CompressionType == COMPRESSION_TYPE_NONE || CompressionType == COMPRESSION_TYPE_RLE)
                    {
                        includeImage = true;
                    }
                }
                else
                {
                    // A missing tag counts as uncompressed, as in ReadImageIFD.
                    CompressionType = COMPRESSION_TYPE_NONE;
                    includeImage = true;
                }

                if (includeImage)
                {
                    if (CompressionType == COMPRESSION_TYPE_RLE)
                    {
                        // MaskDataBytes is passed by ref, so the decoded mask is stored directly
                        // on this object.
                        ReadISMaskIFD(ifd, ref MaskDataBytes, ref myMaskByteLength, DECOMPRESS);
                    }
                    else
                    {
                        ReadISMaskIFD(ifd, ref MaskDataBytes, ref myMaskByteLength, NO_DECOMPRESS);
                    }
                }
                else
                {
                    // Clearing the buffer and length keeps a previous record's mask from remaining
                    // after an unsupported compression type.
                    MaskDataBytes = null;
                    myMaskByteLength = 0;
                }
            }
            else
            {
                // On this path the compression tag is not read, so CompressionType keeps whatever
                // value an earlier call set.
                ReadISMaskIFD(ifd, ref MaskDataBytes, ref myMaskByteLength, NO_DECOMPRESS);
            }
        }

        private void printImageIFD()
        {
        }

        /// <summary>
        /// Parses the XML text in CollectionInformation and copies each recognised element's text
        /// into the matching property, list or array. Unrecognised elements are skipped, and when a
        /// name appears more than once the last value read wins for scalar properties. BFMode is
        /// applied to the LED arrays only after the whole document has been read.
        /// </summary>
        private void ParseCollectionInformation()
        {
            // A fresh name table and namespace manager are built for each call and carry no state
            // between parses.
            NameTable nt = new NameTable();
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
            XmlParserContext context = new XmlParserContext(null, nsmgr, null, XmlSpace.None);
            // With XmlNodeType.Element and a parser context, the string is read as a fragment, so
            // it may hold several top-level elements instead of one root.
            XmlTextReader reader = new XmlTextReader(this.CollectionInformation, XmlNodeType.Element, context);
            // A null resolver means external DTDs and entities referenced by the text are not
            // fetched.
            reader.XmlResolver = null;
            // Whitespace-only text nodes are dropped, so the loop sees mostly elements and their
            // text.
            reader.WhitespaceHandling = WhitespaceHandling.None;
            // Read walks every node in document order, nested ones included, so an element is
            // matched by name wherever it sits.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Matching uses the full element name, prefix included, and is case-sensitive.
                    switch (reader.Name)
                    {
                        case "Version":
                            // ReadString consumes the element's text and moves the reader past it.
                            // The same string is stored as both version properties.
                            this.Version = reader.ReadString();
                            this.InspireVersion = this.Version;
                            break;
                        // Either element name sets BFMode; if both appear, the later one wins.
                        case "BFMode":
                        case "BrightfieldMode":
                            this.BFMode = System.Xml.XmlConvert.ToInt32(reader.ReadString());
                            break;
                        case "BFIntensity":
                        case "BrightfieldIntensity":
                            this.IlluminationValue = System.Xml.XmlConvert.ToDouble(reader.ReadString());
                            break;

                        case "EXIntensity":
                        case "ExcitationIntensity":
                            this.Ex488Intensity = System.Xml.XmlConvert.ToDouble(reader.ReadString());
                            break;

                        case "BFOnOff":
                            // Only the exact text "1" becomes "true"; any other text, such as "0",
                            // "true" or "yes", becomes "false" before XmlConvert parses it.
                            this.IlluminationOnOff = System.Xml.XmlConvert.ToBoolean((reader.ReadString() == "1").ToString().ToLower());
                            break;
                        case "BrightfieldOnOff":
                            // The raw text goes to XmlConvert.ToBoolean, which accepts "true",
                            // "false", "1" and "0" and throws on other text such as "True".
                            IlluminationOnOff = System.Xml.XmlConvert.ToBoolean(reader.ReadString());
                            break;

                        case "EXLaserOnOff":
                            // Same rule as BFOnOff: only "1" enables the excitation laser.
                            this.Ex488OnOff = System.Xml.XmlConvert.ToBoolean((reader.ReadString() == "1").ToString().ToLower());
                            break;
                        case "ExcitationLaserOnOff":
                            // As with BrightfieldOnOff, the text is not lower-cased, so a
                            // capitalised value throws.
                            this.Ex488OnOff = System.Xml.XmlConvert.ToBoolean(reader.ReadString());
                            break;

                        case "EXBeamPosition":
                            this.ExcitationPosition = System.Xml.XmlConvert.ToDouble(reader.ReadString());
                            break;

                        case "RedLaserOnOff":
                            // Only "1" turns the red laser on.
                            this.Ex658OnOff = System.Xml.XmlConvert.ToBoolean((reader.ReadString() == "1").ToString().ToLower());
                            break;
                        case "ExcitationLaserOnOff_Red":
                            // The text is lower-cased first, so "True" and "FALSE" are accepted
                            // here, unlike in ExcitationLaserOnOff.
                            this.Ex658OnOff = System.Xml.XmlConvert.ToBoolean((reader.ReadString().ToLower()));
                            break;


                        case "RedIntensity":
                        case "ExcitationIntensity_Red":
                            this.Ex658Intensity = System.Xml.XmlConvert.ToDouble(reader.ReadString());
                            break;
                        case "RedLaser":
                            // The wavelength is kept as the raw string, with no numeric parsing.
                            this.RedLaserWavelengthValue = reader.ReadString();
                            break;

                        case "UVLaserOnOff":
                            // Only "1" turns the UV laser on.
                            this.Ex405OnOff = System.Xml.XmlConvert.ToBoolean((reader.ReadString() == "1").ToString().ToLower());
                            break;
                        case "ExcitationLaserOnOff_UV":
                            // Lower-cased like the red-laser form, so case doesn't matter.
                            this.Ex405OnOff = System.Xml.XmlConvert.ToBoolean((reader.ReadString().ToLower()));
                            break;

                        case "UVIntensity":
                        case "ExcitationIntensity_UV":
                            this.Ex405Intensity = System.Xml.XmlConvert.ToDouble(reader.ReadString());
                            break;
                        case "VioletLaser":
                            // The VioletLaser element fills the UV wavelength property, stored as
                            // text.
                            this.UVLaserWavelengthValue = reader.ReadString();
                            break;

                        case "CollectionMode":
                            // XmlConvert.ToInt32 throws on empty or non-numeric text, which ends
                            // the parse.
                            this.CollectionMode = System.Xml.XmlConvert.ToInt32(reader.ReadString());
                            break;

                        case "BFIllumNameMode1":
                            // The six mode elements write indexes 0 to 5, so BFIllumNameMode must
                            // already hold at least six entries.
                            this.BFIllumNameMode[0] = reader.ReadString();
                            break;
                        case "BFIllumNameMode2":
                            this.BFIllumNameMode[1] = reader.ReadString();
                            break;
                        case "BFIllumNameMode3":
                            this.BFIllumNameMode[2] = reader.ReadString();
                            break;
                        case "BFIllumNameMode4":
                            this.BFIllumNameMode[3] = reader.ReadString();
                            break;
                        case "BFIllumNameMode5":
                            this.BFIllumNameMode[4] = reader.ReadString();
                            break;
                        case "BFIllumNameMode6":
                            this.BFIllumNameMode[5] = reader.ReadString();
                            break;

                        case "CoreSize":
                            // Core size, velocity and bead fraction are parsed with XmlConvert,
                            // which uses invariant formatting, so "12.5" parses the same under any
                            // culture.
                            this.CoreDiameter = System.Xml.XmlConvert.ToDouble(reader.ReadString());
                            break;

                        case "CoreVelocity":
                            this.CoreVelocity = System.Xml.XmlConvert.ToDouble(reader.ReadString());
                            break;

                        case "BeadFraction":
                            this.CorePercentBeads = System.Xml.XmlConvert.ToDouble(reader.ReadString());
                            break;

                        case "CameraStages_0_5":
                            // The text is split on single spaces and the loop stops one short of
                            // the piece count. For "3 4 5 " the split gives "3", "4", "5" and an
                            // empty piece, and three values are stored at indexes 0 to 2.
                            string[] SensitivityArray = System.Text.RegularExpressions.Regex.Split(reader.ReadString(), " ");
                            for (int i = 0; i < SensitivityArray.Length - 1; i++)
                            {
                                // CameraSensitivity must have at least as many slots as the pieces
                                // parsed.
                                this.CameraSensitivity[i] = XmlConvert.ToInt32(SensitivityArray[i]);
                            }
                            break;

                        case "CameraStagesMode":
                            // The first attribute is used whatever its name, and its value is the
                            // target index. For a CameraStagesMode element with attribute value
                            // "2" and text "7", CameraSensitivity[2] becomes 7.
                            reader.MoveToFirstAttribute();
                            int SensitivityMode = XmlConvert.ToInt32(reader.Value);
                            // Moving back to the element is needed so ReadString reads the
                            // element's text, not the attribute.
                            reader.MoveToElement();
                            this.CameraSensitivity[SensitivityMode] = XmlConvert.ToInt32(reader.ReadString());
                            break;

                        case "CameraBinning":
                            // Binning is stored as an integer resolution value.
                            this.BinModeResolution = XmlConvert.ToInt32(reader.ReadString());
                            break;

                        case "CameraGain10X":
                            // Camera gain is kept as the raw string.
                            this.CameraGain = reader.ReadString();
                            break;

                        case "ObjectClassifierMaxMaxGradientIntensity_0_5":
                            // Each value element appends a new item built from its text and a
                            // feature name, so repeated elements add repeated items.
                            this.ObjectClassifier.Add(ReadClassifierItem(reader.ReadString(), "MaxMaxGradientIntensity"));
                            break;

                        case "ObjectClassifierMaxMaxGradientIntensityEnabled_0_5":
                            // The enabled flag is handed the list and the same feature name as the
                            // value element above, rather than adding a new item.
                            ReadClassifierEnabledItem(this.ObjectClassifier, reader.ReadString(), "MaxMaxGradientIntensity");
                            break;

                        case "ObjectClassifierMinMaxGradientIntensity_0_5":
                            // Max and Min variants share this pattern; only the feature name
                            // string differs.
                            this.ObjectClassifier.Add(ReadClassifierItem(reader.ReadString(), "MinMaxGradientIntensity"));
                            break;

                        case "ObjectClassifierMinMaxGradientIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.ObjectClassifier, reader.ReadString(), "MinMaxGradientIntensity");
                            break;

                        case "ObjectClassifierMaxTotalSaturated_0_5":
                            // Saturation limits use the same append-then-enable pattern.
                            this.ObjectClassifier.Add(ReadClassifierItem(reader.ReadString(), "MaxTotalSaturated"));
                            break;

                        case "ObjectClassifierMaxTotalSaturatedEnabled_0_5":
                            ReadClassifierEnabledItem(this.ObjectClassifier, reader.ReadString(), "MaxTotalSaturated");
                            break;

                        case "ObjectClassifierMinTotalSaturated_0_5":
                            this.ObjectClassifier.Add(ReadClassifierItem(reader.ReadString(), "MinTotalSaturated"));
                            break;

                        case "ObjectClassifierMinTotalSaturatedEnabled_0_5":
                            ReadClassifierEnabledItem(this.ObjectClassifier, reader.ReadString(), "MinTotalSaturated");
                            break;

                        case "ObjectClassifierMaxPercentSaturated_0_5":
                            // Percent-saturated limits also use it.
                            this.ObjectClassifier.Add(ReadClassifierItem(reader.ReadString(), "MaxPercentSaturated"));
                            break;

                        case "ObjectClassifierMaxPercentSaturatedEnabled_0_5":
                            ReadClassifierEnabledItem(this.ObjectClassifier, reader.ReadString(), "MaxPercentSaturated");
                            break;

                        case "ObjectClassifierMinPercentSaturated_0_5":
                            this.ObjectClassifier.Add(ReadClassifierItem(reader.ReadString(), "MinPercentSaturated"));
                            break;

                        case "ObjectClassifierMinPercentSaturatedEnabled_0_5":
                            ReadClassifierEnabledItem(this.ObjectClassifier, reader.ReadString(), "MinPercentSaturated");
                            break;

                        case "ObjectClassifierMaxTotalIntensity_0_5":
                            // Total-intensity limits also use it.
                            this.ObjectClassifier.Add(ReadClassifierItem(reader.ReadString(), "MaxTotalIntensity"));
                            break;

                        case "ObjectClassifierMaxTotalIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.ObjectClassifier, reader.ReadString(), "MaxTotalIntensity");
                            break;

                        case "ObjectClassifierMinTotalIntensity_0_5":
                            this.ObjectClassifier.Add(ReadClassifierItem(reader.ReadString(), "MinTotalIntensity"));
                            break;

                        case "ObjectClassifierMinTotalIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.ObjectClassifier, reader.ReadString(), "MinTotalIntensity");
                            break;

                        case "ObjectClassifierMaxPeakIntensity_0_5":
                            // Peak-intensity limits also use it.
                            this.ObjectClassifier.Add(ReadClassifierItem(reader.ReadString(), "MaxPeakIntensity"));
                            break;

                        case "ObjectClassifierMaxPeakIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.ObjectClassifier, reader.ReadString(), "MaxPeakIntensity");
                            break;

                        case "ObjectClassifierMinPeakIntensity_0_5":
                            this.ObjectClassifier.Add(ReadClassifierItem(reader.ReadString(), "MinPeakIntensity"));
                            break;

                        case "ObjectClassifierMinPeakIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.ObjectClassifier, reader.ReadString(), "MinPeakIntensity");
                            break;

                        case "ObjectClassifierMaxAverageIntensity_0_5":
                            // Average-intensity limits also use it.
                            this.ObjectClassifier.Add(ReadClassifierItem(reader.ReadString(), "MaxAverageIntensity"));
                            break;

                        case "ObjectClassifierMaxAverageIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.ObjectClassifier, reader.ReadString(), "MaxAverageIntensity");
                            break;

                        case "ObjectClassifierMinAverageIntensity_0_5":
                            this.ObjectClassifier.Add(ReadClassifierItem(reader.ReadString(), "MinAverageIntensity"));
                            break;

                        case "ObjectClassifierMinAverageIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.ObjectClassifier, reader.ReadString(), "MinAverageIntensity");
                            break;

                        case "ObjectClassifierMaxMinimumIntensity_0_5":
                            // Minimum-intensity limits also use it.
                            this.ObjectClassifier.Add(ReadClassifierItem(reader.ReadString(), "MaxMinimumIntensity"));
                            break;

                        case "ObjectClassifierMaxMinimumIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.ObjectClassifier, reader.ReadString(), "MaxMinimumIntensity");
                            break;

                        case "ObjectClassifierMinMinimumIntensity_0_5":
                            this.ObjectClassifier.Add(ReadClassifierItem(reader.ReadString(), "MinMinimumIntensity"));
                            break;

                        case "ObjectClassifierMinMinimumIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.ObjectClassifier, reader.ReadString(), "MinMinimumIntensity");
                            break;

                        case "ObjectClassifierMaxSize_0_5":
                            // Size limits also use it.
                            this.ObjectClassifier.Add(ReadClassifierItem(reader.ReadString(), "MaxSize"));
                            break;

                        case "ObjectClassifierMaxSizeEnabled_0_5":
                            ReadClassifierEnabledItem(this.ObjectClassifier, reader.ReadString(), "MaxSize");
                            break;

                        case "ObjectClassifierMinSize_0_5":
                            this.ObjectClassifier.Add(ReadClassifierItem(reader.ReadString(), "MinSize"));
                            break;

                        case "ObjectClassifierMinSizeEnabled_0_5":
                            ReadClassifierEnabledItem(this.ObjectClassifier, reader.ReadString(), "MinSize");
                            break;

                        case "BeadClassifierAuto":
                            {
                                // Only the exact text "1" turns automatic bead detection on.
                                this.AutoBeadDetect = reader.ReadString() == "1";
                                break;
                            }
                        case "BeadClassifierMaxMaxGradientIntensity_0_5":
                            // The bead cases mirror the object cases feature for feature but write
                            // to BeadClassifier.
                            this.BeadClassifier.Add(ReadClassifierItem(reader.ReadString(), "MaxMaxGradientIntensity"));
                            break;

                        case "BeadClassifierMaxMaxGradientIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.BeadClassifier, reader.ReadString(), "MaxMaxGradientIntensity");
                            break;

                        case "BeadClassifierMinMaxGradientIntensity_0_5":
                            this.BeadClassifier.Add(ReadClassifierItem(reader.ReadString(), "MinMaxGradientIntensity"));
                            break;

                        case "BeadClassifierMinMaxGradientIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.BeadClassifier, reader.ReadString(), "MinMaxGradientIntensity");
                            break;

                        case "BeadClassifierMaxTotalSaturated_0_5":
                            // Saturation limits for beads, same append-then-enable pattern.
                            this.BeadClassifier.Add(ReadClassifierItem(reader.ReadString(), "MaxTotalSaturated"));
                            break;

                        case "BeadClassifierMaxTotalSaturatedEnabled_0_5":
                            ReadClassifierEnabledItem(this.BeadClassifier, reader.ReadString(), "MaxTotalSaturated");
                            break;

                        case "BeadClassifierMinTotalSaturated_0_5":
                            this.BeadClassifier.Add(ReadClassifierItem(reader.ReadString(), "MinTotalSaturated"));
                            break;

                        case "BeadClassifierMinTotalSaturatedEnabled_0_5":
                            ReadClassifierEnabledItem(this.BeadClassifier, reader.ReadString(), "MinTotalSaturated");
                            break;

                        case "BeadClassifierMaxPercentSaturated_0_5":
                            // Percent-saturated bead limits, same pattern.
                            this.BeadClassifier.Add(ReadClassifierItem(reader.ReadString(), "MaxPercentSaturated"));
                            break;

                        case "BeadClassifierMaxPercentSaturatedEnabled_0_5":
                            ReadClassifierEnabledItem(this.BeadClassifier, reader.ReadString(), "MaxPercentSaturated");
                            break;

                        case "BeadClassifierMinPercentSaturated_0_5":
                            this.BeadClassifier.Add(ReadClassifierItem(reader.ReadString(), "MinPercentSaturated"));
                            break;

                        case "BeadClassifierMinPercentSaturatedEnabled_0_5":
                            ReadClassifierEnabledItem(this.BeadClassifier, reader.ReadString(), "MinPercentSaturated");
                            break;

                        case "BeadClassifierMaxTotalIntensity_0_5":
                            // Total-intensity bead limits, same pattern.
                            this.BeadClassifier.Add(ReadClassifierItem(reader.ReadString(), "MaxTotalIntensity"));
                            break;

                        case "BeadClassifierMaxTotalIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.BeadClassifier, reader.ReadString(), "MaxTotalIntensity");
                            break;

                        case "BeadClassifierMinTotalIntensity_0_5":
                            this.BeadClassifier.Add(ReadClassifierItem(reader.ReadString(), "MinTotalIntensity"));
                            break;

                        case "BeadClassifierMinTotalIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.BeadClassifier, reader.ReadString(), "MinTotalIntensity");
                            break;

                        case "BeadClassifierMaxPeakIntensity_0_5":
                            // Peak-intensity bead limits, same pattern.
                            this.BeadClassifier.Add(ReadClassifierItem(reader.ReadString(), "MaxPeakIntensity"));
                            break;

                        case "BeadClassifierMaxPeakIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.BeadClassifier, reader.ReadString(), "MaxPeakIntensity");
                            break;

                        case "BeadClassifierMinPeakIntensity_0_5":
                            this.BeadClassifier.Add(ReadClassifierItem(reader.ReadString(), "MinPeakIntensity"));
                            break;

                        case "BeadClassifierMinPeakIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.BeadClassifier, reader.ReadString(), "MinPeakIntensity");
                            break;

                        case "BeadClassifierMaxAverageIntensity_0_5":
                            // Average-intensity bead limits, same pattern.
                            this.BeadClassifier.Add(ReadClassifierItem(reader.ReadString(), "MaxAverageIntensity"));
                            break;

                        case "BeadClassifierMaxAverageIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.BeadClassifier, reader.ReadString(), "MaxAverageIntensity");
                            break;

                        case "BeadClassifierMinAverageIntensity_0_5":
                            this.BeadClassifier.Add(ReadClassifierItem(reader.ReadString(), "MinAverageIntensity"));
                            break;

                        case "BeadClassifierMinAverageIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.BeadClassifier, reader.ReadString(), "MinAverageIntensity");
                            break;

                        case "BeadClassifierMaxMinimumIntensity_0_5":
                            // Minimum-intensity bead limits, same pattern.
                            this.BeadClassifier.Add(ReadClassifierItem(reader.ReadString(), "MaxMinimumIntensity"));
                            break;

                        case "BeadClassifierMaxMinimumIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.BeadClassifier, reader.ReadString(), "MaxMinimumIntensity");
                            break;

                        case "BeadClassifierMinMinimumIntensity_0_5":
                            this.BeadClassifier.Add(ReadClassifierItem(reader.ReadString(), "MinMinimumIntensity"));
                            break;

                        case "BeadClassifierMinMinimumIntensityEnabled_0_5":
                            ReadClassifierEnabledItem(this.BeadClassifier, reader.ReadString(), "MinMinimumIntensity");
                            break;

                        case "BeadClassifierMaxSize_0_5":
                            // Size bead limits, same pattern.
                            this.BeadClassifier.Add(ReadClassifierItem(reader.ReadString(), "MaxSize"));
                            break;

                        case "BeadClassifierMaxSizeEnabled_0_5":
                            ReadClassifierEnabledItem(this.BeadClassifier, reader.ReadString(), "MaxSize");
                            break;

                        case "BeadClassifierMinSize_0_5":
                            this.BeadClassifier.Add(ReadClassifierItem(reader.ReadString(), "MinSize"));
                            break;

                        case "BeadClassifierMinSizeEnabled_0_5":
                            ReadClassifierEnabledItem(this.BeadClassifier, reader.ReadString(), "MinSize");
                            break;


                        case "ObjectClassifier":
                            {
                                bool autoBeadResult = false;
                                // The whole list is replaced, so any items appended earlier by the
                                // per-feature object cases are discarded. The auto-detect result
                                // ReadClassifier returns is ignored here.
                                this.ObjectClassifier = ReadClassifier(reader, ref autoBeadResult);
                                break;
                            }
                        case "BeadClassifier":
                            {
                                // The bead reader starts from the current auto-detect setting and
                                // its result is written back, so a BeadClassifierAuto element read
                                // earlier can be changed by the block.
                                bool autoBeadResult = this.AutoBeadDetect;
                                this.BeadClassifier = ReadClassifier(reader, ref autoBeadResult);
                                this.AutoBeadDetect = autoBeadResult;
                                break;
                            }
                    }
                }
            }

            // This runs after the loop, so BFMode takes effect wherever its element appeared.
            // Values outside 0 to 5 change nothing, and entries set by an earlier call are never
            // cleared.
            switch (this.BFMode)
            {
                // transmitted
                case 0:
                    {
                        // Transmitted mode lights only LED slot 1, at the brightfield intensity.
                        this.BFLedIndicators[1] = true;
                        this.BFLedIntensities[1] = this.IlluminationValue;
                        break;
                    }

                // oblique
                case 1:
                    {
                        // Oblique mode lights every LED slot, but only when brightfield
                        // illumination is on; otherwise nothing is set.
                        if (this.IlluminationOnOff == true)
                            for (int i = 0; i < BFLedIndicators.Length; ++i) // oblique
                            {
                                this.BFLedIndicators[i] = true;
                                this.BFLedIntensities[i] = this.IlluminationValue;
                            }
                        break;
                    }

                // Red
                case 2:
                    {
                        // Modes 2 to 5 each light the LED slot with the same index as the mode.
                        this.BFLedIndicators[2] = true;
                        this.BFLedIntensities[2] = this.IlluminationValue;
                        break;
                    }

                // Brown
                case 3:
                    {
                        this.BFLedIndicators[3] = true;
                        this.BFLedIntensities[3] = this.IlluminationValue;
                        break;
                    }

                // Green
                case 4:
                    {
                        this.BFLedIndicators[4] = true;
                        this.BFLedIntensities[4] = this.IlluminationValue;
                        break;
                    }

                // Cyan/Teal/Blue-Green
                case 5:
                    {
                        this.BFLedIndicators[5] = true;
                        this.BFLedIntensities[5] = this.IlluminationValue;
                        break;
                    }
            }

            // The reader is closed only when the whole parse succeeds; an exception in the loop
            // skips this line.
            reader.Close();
        }

        #endregion


    }
}
