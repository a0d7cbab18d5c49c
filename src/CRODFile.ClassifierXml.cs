/*
 * Reads a block of classifier settings from an XML stream into a list of classifier items. Each
 * item is keyed by the name of an "...Enabled" element and holds an enable flag and a value for
 * each of up to six channels. The reader moves forward element by element. "Auto" sets the
 * caller's flag through the ref parameter, enable elements create or update items, and a value
 * element is stored only when its item already has that channel enabled as "true". Reading stops
 * at the first closing tag whose name is not a known setting name. A nested enum names the two
 * configuration databases that the derived file class reads info strings from.
 */
namespace XIFF
{
    using System;
    using System.Data;
    using System.Xml;
    using System.Data.Common;
    using ConfigDBMC;
    using AssayDBMC;
    using InspireDBMC;

    // IRODFile class contains information about single object analysis
    // IRODFile class also provides method to write and read from IRODFile.
    public partial class CRODFile : CImageStreamTIFF
    {
        #region Read Classifier
        /// <summary>
        /// Starts at the reader's current position and returns a new list. autoDetection is written
        /// only when an "Auto" element is met, so otherwise the caller's value stays as it was.
        /// Values find their item by adding "Enabled" to their own name, so a setting's enable
        /// element must come before its value element in the stream, or the value is dropped.
        /// </summary>
        private CClassifierBindableList ReadClassifier(XmlTextReader reader, ref Boolean autoDetection)
        {
            CClassifierBindableList classifier = new CClassifierBindableList();
            // The channel index is shared by both element kinds and is set again from each
            // element's attribute before it is used.
            int channel = 0;
            Boolean alreadyListed;
            string nodeName = "";
            string enableFlag = "false";
            // done is set only in the closing-tag branch; the loop also ends when the reader has
            // no more nodes.
            Boolean done = false;

            while (!done && reader.Read())
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // For enable elements nodeName becomes the item name, so each distinct enable
                    // element name gets one item that holds all six channels.
                    nodeName = reader.Name;
                    switch (reader.Name)
                    {
                        case "Auto":
                            // Only the exact lowercase text "true" sets the flag; any other text,
                            // including "True" or an empty element, clears it.
                            string autoflag = reader.ReadString();
                            if (autoflag == "true")
                                autoDetection = true;
                            else
                                autoDetection = false;
                            break;
                        case "MaxMaxGradientIntensityEnabled":
                        case "MinMaxGradientIntensityEnabled":
                        case "MaxTotalSaturatedEnabled":
                        case "MinTotalSaturatedEnabled":
                        case "MaxPercentSaturatedEnabled":
                        case "MinPercentSaturatedEnabled":
                        case "MaxTotalIntensityEnabled":
                        case "MinTotalIntensityEnabled":
                        case "MaxPeakIntensityEnabled":
                        case "MinPeakIntensityEnabled":
                        case "MaxAverageIntensityEnabled":
                        case "MinAverageIntensityEnabled":
                        case "MaxMinimumIntensityEnabled":
                        case "MinMinimumIntensityEnabled":
                        case "MaxSizeEnabled":
                        case "MinSizeEnabled":
                        case "MinIntensityRatio56Enabled":
                        case "MaxIntensityRatio56Enabled":
                        case "MinIntensityRatio46Enabled":
                        case "MaxIntensityRatio46Enabled":
                        case "MinIntensityRatio45Enabled":
                        case "MaxIntensityRatio45Enabled":
                        case "MinIntensityRatio36Enabled":
                        case "MaxIntensityRatio36Enabled":
                        case "MinIntensityRatio35Enabled":
                        case "MaxIntensityRatio35Enabled":
                        case "MinIntensityRatio34Enabled":
                        case "MaxIntensityRatio34Enabled":
                        case "MinIntensityRatio26Enabled":
                        case "MaxIntensityRatio26Enabled":
                        case "MinIntensityRatio25Enabled":
                        case "MaxIntensityRatio25Enabled":
                        case "MinIntensityRatio24Enabled":
                        case "MaxIntensityRatio24Enabled":
                        case "MinIntensityRatio23Enabled":
                        case "MaxIntensityRatio23Enabled":
                            // When an item with this name already exists in the list, it is
                            // updated in place and not added again.
                            alreadyListed = false;
                            // A fresh item is built first and swapped for the existing one when
                            // found, so later channels of the same setting update one item instead
                            // of adding duplicates.
                            CClassifierItem classifierItem = new CClassifierItem();

                            for (int i = 0; i < classifier.Count; i++)
                            {
                                if (classifier[i].Name == nodeName)
                                {
                                    classifierItem = classifier[i];
                                    alreadyListed = true;
                                    break;
                                }
                            }

                            classifierItem.Name = nodeName;
                            // The channel index comes from the element's first attribute, whatever
                            // its name; an empty value maps to channel 0.
                            reader.MoveToFirstAttribute();
                            string channelName = reader.Value;

                            if (channelName.Length > 0)
                            {
                                // Convert.ToInt32 throws FormatException on non-numeric text, and
                                // the exception leaves this method.
                                channel = Convert.ToInt32(channelName);
                            }
                            else
                            {
                                channel = 0;
                            }

                            reader.MoveToElement();
                            // The enable text is stored as read; value reads later compare it with
                            // "true", so any other spelling leaves that channel disabled.
                            enableFlag = reader.ReadString();

                            // Indexes 0 to 5 map to Channel_1 to Channel_6, and any other index
                            // stores nothing. For example, MinSizeEnabled with first attribute "2"
                            // and text "true" sets Channel_3Enabled of the "MinSizeEnabled" item.
                            switch (channel)
                            {
                                case 0:
                                    classifierItem.Channel_1Enabled = enableFlag;
                                    break;
                                case 1:
                                    classifierItem.Channel_2Enabled = enableFlag;
                                    break;
                                case 2:
                                    classifierItem.Channel_3Enabled = enableFlag;
                                    break;
                                case 3:
                                    classifierItem.Channel_4Enabled = enableFlag;
                                    break;
                                case 4:
                                    classifierItem.Channel_5Enabled = enableFlag;
                                    break;
                                case 5:
                                    classifierItem.Channel_6Enabled = enableFlag;
                                    break;
                            }

                            // Only new items are added; an existing item was already updated in
                            // place through the reference taken from the list.
                            if (!alreadyListed)
                                classifier.Add(classifierItem);
                            break;
                        case "MaxMaxGradientIntensity":
                        case "MinMaxGradientIntensity":
                        case "MaxTotalSaturated":
                        case "MinTotalSaturated":
                        case "MaxPercentSaturated":
                        case "MinPercentSaturated":
                        case "MaxTotalIntensity":
                        case "MinTotalIntensity":
                        case "MaxPeakIntensity":
                        case "MinPeakIntensity":
                        case "MaxAverageIntensity":
                        case "MinAverageIntensity":
                        case "MaxMinimumIntensity":
                        case "MinMinimumIntensity":
                        case "MaxSize":
                        case "MinSize":
                        case "MinIntensityRatio56":
                        case "MaxIntensityRatio56":
                        case "MinIntensityRatio46":
                        case "MaxIntensityRatio46":
                        case "MinIntensityRatio45":
                        case "MaxIntensityRatio45":
                        case "MinIntensityRatio36":
                        case "MaxIntensityRatio36":
                        case "MinIntensityRatio35":
                        case "MaxIntensityRatio35":
                        case "MinIntensityRatio34":
                        case "MaxIntensityRatio34":
                        case "MinIntensityRatio26":
                        case "MaxIntensityRatio26":
                        case "MinIntensityRatio25":
                        case "MaxIntensityRatio25":
                        case "MinIntensityRatio24":
                        case "MaxIntensityRatio24":
                        case "MinIntensityRatio23":
                        case "MaxIntensityRatio23":
                            // The value is matched to its item by appending "Enabled" to this
                            // name, so MinSize looks for the item named MinSizeEnabled.
                            nodeName = reader.Name;
                            reader.MoveToFirstAttribute();
                            string chName = reader.Value;

                            if (chName.Length > 0)
                            {
                                channel = Convert.ToInt32(chName);
                            }
                            else
                            {
                                channel = 0;
                            }

                            reader.MoveToElement();

                            // Continuing the example above, MinSize with first attribute "2" and
                            // text "10" sets Channel_3 to "10". If Channel_3Enabled is not "true",
                            // or no MinSizeEnabled item exists yet, the text is not read and the
                            // list is unchanged.
                            for (int i = 0; i < classifier.Count; i++)
                            {
                                if (classifier[i].Name == nodeName + "Enabled")
                                {
                                    switch (channel)
                                    {
                                        case 0:
                                            if (classifier[i].Channel_1Enabled == "true")
                                                classifier[i].Channel_1 = reader.ReadString();
                                            break;
                                        case 1:
                                            if (classifier[i].Channel_2Enabled == "true")
                                                classifier[i].Channel_2 = reader.ReadString();
                                            break;
                                        case 2:
                                            if (classifier[i].Channel_3Enabled == "true")
                                                classifier[i].Channel_3 = reader.ReadString();
                                            break;
                                        case 3:
                                            if (classifier[i].Channel_4Enabled == "true")
                                                classifier[i].Channel_4 = reader.ReadString();
                                            break;
                                        case 4:
                                            if (classifier[i].Channel_5Enabled == "true")
                                                classifier[i].Channel_5 = reader.ReadString();
                                            break;
                                        case 5:
                                            if (classifier[i].Channel_6Enabled == "true")
                                                classifier[i].Channel_6 = reader.ReadString();
                                            break;
                                    }
                                    // Item names are unique in the list, so the search stops at
                                    // the first match.
                                    break;
                                }
                            }

                            break;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    // Closing tags of every known setting element are passed over so the loop
                    // keeps going. This matters for value elements whose text was skipped, because
                    // the reader then reaches their closing tags.
                    switch (reader.Name)
                    {
                        case "MaxMaxGradientIntensityEnabled":
                        case "MinMaxGradientIntensityEnabled":
                        case "MaxTotalSaturatedEnabled":
                        case "MinTotalSaturatedEnabled":
                        case "MaxPercentSaturatedEnabled":
                        case "MinPercentSaturatedEnabled":
                        case "MaxTotalIntensityEnabled":
                        case "MinTotalIntensityEnabled":
                        case "MaxPeakIntensityEnabled":
                        case "MinPeakIntensityEnabled":
                        case "MaxAverageIntensityEnabled":
                        case "MinAverageIntensityEnabled":
                        case "MaxMinimumIntensityEnabled":
                        case "MinMinimumIntensityEnabled":
                        case "MaxSizeEnabled":
                        case "MinSizeEnabled":
                        case "MinIntensityRatio56Enabled":
                        case "MaxIntensityRatio56Enabled":
                        case "MinIntensityRatio46Enabled":
                        case "MaxIntensityRatio46Enabled":
                        case "MinIntensityRatio45Enabled":
                        case "MaxIntensityRatio45Enabled":
                        case "MinIntensityRatio36Enabled":
                        case "MaxIntensityRatio36Enabled":
                        case "MinIntensityRatio35Enabled":
                        case "MaxIntensityRatio35Enabled":
                        case "MinIntensityRatio34Enabled":
                        case "MaxIntensityRatio34Enabled":
                        case "MinIntensityRatio26Enabled":
                        case "MaxIntensityRatio26Enabled":
                        case "MinIntensityRatio25Enabled":
                        case "MaxIntensityRatio25Enabled":
                        case "MinIntensityRatio24Enabled":
                        case "MaxIntensityRatio24Enabled":
                        case "MinIntensityRatio23Enabled":
                        case "MaxIntensityRatio23Enabled":
                        case "MaxMaxGradientIntensity":
                        case "MinMaxGradientIntensity":
                        case "MaxTotalSaturated":
                        case "MinTotalSaturated":
                        case "MaxPercentSaturated":
                        case "MinPercentSaturated":
                        case "MaxTotalIntensity":
                        case "MinTotalIntensity":
                        case "MaxPeakIntensity":
                        case "MinPeakIntensity":
                        case "MaxAverageIntensity":
                        case "MinAverageIntensity":
                        case "MaxMinimumIntensity":
                        case "MinMinimumIntensity":
                        case "MaxSize":
                        case "MinSize":
                        case "MinIntensityRatio56":
                        case "MaxIntensityRatio56":
                        case "MinIntensityRatio46":
                        case "MaxIntensityRatio46":
                        case "MinIntensityRatio45":
                        case "MaxIntensityRatio45":
                        case "MinIntensityRatio36":
                        case "MaxIntensityRatio36":
                        case "MinIntensityRatio35":
                        case "MaxIntensityRatio35":
                        case "MinIntensityRatio34":
                        case "MaxIntensityRatio34":
                        case "MinIntensityRatio26":
                        case "MaxIntensityRatio26":
                        case "MinIntensityRatio25":
                        case "MaxIntensityRatio25":
                        case "MinIntensityRatio24":
                        case "MaxIntensityRatio24":
                        case "MinIntensityRatio23":
                        case "MaxIntensityRatio23":
                            break;
                        default:
                            // Any other closing tag, such as the parent element's, ends the read
                            // and leaves the reader positioned on that tag for the caller.
                            done = true;
                            break;
                    }
                }
            return classifier;
        }
        #endregion
        /// <summary>
        /// Inside CRODFile and its subclasses, this nested enum hides System.Data.DbType, which the
        /// using directive also brings in, so an unqualified DbType here means this enum. CSODFile
        /// passes these members to GetInfoStringFromConfigDB to choose between the Inspire and the
        /// Assay info string.
        /// </summary>
        public enum DbType
        {
            Assay,
            Inspire
        }
    }
}
