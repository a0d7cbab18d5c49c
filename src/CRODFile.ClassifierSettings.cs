/*
 * Moves per-channel classifier thresholds between the ObjectClassifier and BeadClassifier item
 * lists and the assay imaging settings in ConfigDBMC, in both directions. Each item carries a Name
 * for one of sixteen threshold kinds, plus per-channel string arrays of enabled flags
 * ("true"/"false") and numeric values. SetClassifierItemsFromDB builds items from the stored
 * settings and appends those with at least one enabled channel. SetClassifierItemsToDB reads the
 * items back, writes a bool array and a double array per name, and then drops items whose twelve
 * channel properties are all "false". ReadClassifierItem and ReadClassifierEnabledItem fill items
 * from space-separated strings: the first supplies values, the second sets flags on an item
 * already in a list and blanks the values of disabled channels.
 */
using System;
using System.Text.RegularExpressions;

namespace XIFF
{
public partial class CRODFile : CImageStreamTIFF
{
	//////////////////////////////////////////////////////////////////////////
	public void SetClassifierItemsToDB()
	{
		// Scratch arrays sized for MAX_NUM_CHANNELS are reused for every item of both lists. The
		// per-item loops write slots 0 to ArrayLength-1, so ArrayLength must not exceed
		// MAX_NUM_CHANNELS. Slots beyond ArrayLength stay at the false and zero set just below
		// when they are passed to the settings.
		bool[] tmpBoolList = new bool[MAX_NUM_CHANNELS];
		double[] tmpDoubleList = new double[MAX_NUM_CHANNELS];

		// Items to remove are gathered here and removed only after each foreach has finished, so
		// neither classifier list is changed while it is being enumerated.
		System.Collections.ArrayList tmpToDeleteList = new System.Collections.ArrayList();

		int i;
		for (i = 0; i < MAX_NUM_CHANNELS; i++)
		{
			tmpBoolList[i] = false;
			tmpDoubleList[i] = 0;
		}

		int j;
		// First pass: each object classifier item becomes one pair of Object-prefixed settings.
		foreach (CClassifierItem tmpItem in ObjectClassifier)
		{
			// Channel slots 0 to ArrayLength-1 are converted, so ChEnabledFlags and ChValues must
			// each hold at least ArrayLength entries.
			for (j = 0; j < ArrayLength; j++)
			{
				// Only the exact lowercase string "true" enables a channel. "True", null or any
				// other text yields false, which is why ReadClassifierEnabledItem lowercases the
				// flags it writes.
				tmpBoolList[j] = tmpItem.ChEnabledFlags[j] == "true";

				string tmpStr = tmpItem.ChValues[j];
				if (tmpStr != "")
					tmpDoubleList[j] = System.Xml.XmlConvert.ToDouble(tmpStr);
			}

			// Each recognised Name selects a pair of settings: the bool array takes the enable
			// flags and the double array takes the thresholds. A Name matching no case writes
			// nothing, but the item is still checked for removal below. Example: an item
			// "MinSizeEnabled" with flags "true","false" and values "20","" stores true and false
			// in the first two slots of ObjectClassifierMinSizeEnabled and 20 in slot 0 of
			// ObjectClassifierMinSize.
			switch (tmpItem.Name)
			{
				case "MaxMaxGradientIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxMaxGradientIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxMaxGradientIntensity.Set(tmpDoubleList);
					break;
				case "MinMaxGradientIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinMaxGradientIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinMaxGradientIntensity.Set(tmpDoubleList);
					break;
				case "MaxTotalSaturatedEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxTotalSaturatedEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxTotalSaturated.Set(tmpDoubleList);
					break;
				case "MinTotalSaturatedEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinTotalSaturatedEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinTotalSaturated.Set(tmpDoubleList);
					break;
				case "MaxPercentSaturatedEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxPercentSaturatedEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxPercentSaturated.Set(tmpDoubleList);
					break;
				case "MinPercentSaturatedEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinPercentSaturatedEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinPercentSaturated.Set(tmpDoubleList);
					break;
				case "MaxTotalIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxTotalIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxTotalIntensity.Set(tmpDoubleList);
					break;
				case "MinTotalIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinTotalIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinTotalIntensity.Set(tmpDoubleList);
					break;
				case "MaxPeakIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxPeakIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxPeakIntensity.Set(tmpDoubleList);
					break;
				case "MinPeakIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinPeakIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinPeakIntensity.Set(tmpDoubleList);
					break;
				case "MaxAverageIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxAverageIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxAverageIntensity.Set(tmpDoubleList);
					break;
				case "MinAverageIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinAverageIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinAverageIntensity.Set(tmpDoubleList);
					break;
				case "MaxMinimumIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxMinimumIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxMinimumIntensity.Set(tmpDoubleList);
					break;
				case "MinMinimumIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinMinimumIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinMinimumIntensity.Set(tmpDoubleList);
					break;
				case "MaxSizeEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxSizeEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxSize.Set(tmpDoubleList);
					break;
				case "MinSizeEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinSizeEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinSize.Set(tmpDoubleList);
					break;
			}
			// An item is dropped when all twelve per-channel properties equal exactly "false"; one
			// that is null, empty or "true" keeps the item in the list. The switch above has
			// already written the item's settings, so a fully disabled item still reaches the
			// settings before it is removed.
			if (( tmpItem.Channel_1Enabled == "false" ) &&
				( tmpItem.Channel_2Enabled == "false" ) &&
				( tmpItem.Channel_3Enabled == "false" ) &&
				( tmpItem.Channel_4Enabled == "false" ) &&
				( tmpItem.Channel_5Enabled == "false" ) &&
				( tmpItem.Channel_6Enabled == "false" ) &&
				( tmpItem.Channel_7Enabled == "false" ) &&
				( tmpItem.Channel_8Enabled == "false" ) &&
				( tmpItem.Channel_9Enabled == "false" ) &&
				( tmpItem.Channel_10Enabled == "false" ) &&
				( tmpItem.Channel_11Enabled == "false" ) &&
				( tmpItem.Channel_12Enabled == "false" ))
			{
				tmpToDeleteList.Add(tmpItem);
			}
		}

		// Removal happens after the loop, so ObjectClassifier is not changed during its own
		// enumeration.
		foreach (CClassifierItem tmpItem in tmpToDeleteList)
		{
			ObjectClassifier.Remove(tmpItem);
		}
		// The list is emptied before the bead pass so that object items are not handed to
		// BeadClassifier.Remove.
		tmpToDeleteList.Clear();

		// Second pass: the same conversion for BeadClassifier, writing the Bead-prefixed settings
		// instead.
		foreach (CClassifierItem tmpItem in BeadClassifier)
		{
			for (j = 0; j < ArrayLength; j++)
			{
				tmpBoolList[j] = tmpItem.ChEnabledFlags[j] == "true";

				string tmpStr = tmpItem.ChValues[j];
				if (tmpStr != "")
					tmpDoubleList[j] = System.Xml.XmlConvert.ToDouble(tmpStr);
			}

			// The case labels are the same sixteen names as in the object switch; only the target
			// settings differ.
			switch (tmpItem.Name)
			{
				case "MaxMaxGradientIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxMaxGradientIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxMaxGradientIntensity.Set(tmpDoubleList);
					break;
				case "MinMaxGradientIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinMaxGradientIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinMaxGradientIntensity.Set(tmpDoubleList);
					break;
				case "MaxTotalSaturatedEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxTotalSaturatedEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxTotalSaturated.Set(tmpDoubleList);
					break;
				case "MinTotalSaturatedEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinTotalSaturatedEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinTotalSaturated.Set(tmpDoubleList);
					break;
				case "MaxPercentSaturatedEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxPercentSaturatedEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxPercentSaturated.Set(tmpDoubleList);
					break;
				case "MinPercentSaturatedEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinPercentSaturatedEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinPercentSaturated.Set(tmpDoubleList);
					break;
				case "MaxTotalIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxTotalIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxTotalIntensity.Set(tmpDoubleList);
					break;
				case "MinTotalIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinTotalIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinTotalIntensity.Set(tmpDoubleList);
					break;
				case "MaxPeakIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxPeakIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxPeakIntensity.Set(tmpDoubleList);
					break;
				case "MinPeakIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinPeakIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinPeakIntensity.Set(tmpDoubleList);
					break;
				case "MaxAverageIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxAverageIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxAverageIntensity.Set(tmpDoubleList);
					break;
				case "MinAverageIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinAverageIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinAverageIntensity.Set(tmpDoubleList);
					break;
				case "MaxMinimumIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxMinimumIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxMinimumIntensity.Set(tmpDoubleList);
					break;
				case "MinMinimumIntensityEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinMinimumIntensityEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinMinimumIntensity.Set(tmpDoubleList);
					break;
				case "MaxSizeEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxSizeEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxSize.Set(tmpDoubleList);
					break;
				case "MinSizeEnabled":
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinSizeEnabled.Set(tmpBoolList);
					ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinSize.Set(tmpDoubleList);
					break;
			}

			// Same removal rule as in the object pass: all twelve channel properties must be
			// exactly "false".
			if (( tmpItem.Channel_1Enabled == "false" ) &&
				( tmpItem.Channel_2Enabled == "false" ) &&
				( tmpItem.Channel_3Enabled == "false" ) &&
				( tmpItem.Channel_4Enabled == "false" ) &&
				( tmpItem.Channel_5Enabled == "false" ) &&
				( tmpItem.Channel_6Enabled == "false" ) &&
				( tmpItem.Channel_7Enabled == "false" ) &&
				( tmpItem.Channel_8Enabled == "false" ) &&
				( tmpItem.Channel_9Enabled == "false" ) &&
				( tmpItem.Channel_10Enabled == "false" ) &&
				( tmpItem.Channel_11Enabled == "false" ) &&
				( tmpItem.Channel_12Enabled == "false" ))
			{
				tmpToDeleteList.Add(tmpItem);
			}
		}

		foreach (CClassifierItem tmpItem in tmpToDeleteList)
		{
			BeadClassifier.Remove(tmpItem);
		}
	}

	//////////////////////////////////////////////////////////////////////////
	private void SetClassifierItemsFromDB()
	{
		// Builds one candidate item per threshold kind. Index k of this array, the Name given to
		// it and the k-th settings pair checked below must all line up; for example, index 14 is
		// MaxSize.
		CClassifierItem[] tmpItemList = new CClassifierItem[16];
		int i;
		for (i=0;i<tmpItemList.Length;i++)
            tmpItemList[i] = new CClassifierItem();

		// These names must match the case labels in SetClassifierItemsToDB character for
		// character. Otherwise an item loaded here would never be written back.
		tmpItemList[0].Name = "MaxMaxGradientIntensityEnabled";
		tmpItemList[1].Name = "MinMaxGradientIntensityEnabled";
		tmpItemList[2].Name = "MaxTotalSaturatedEnabled";
		tmpItemList[3].Name = "MinTotalSaturatedEnabled";
		tmpItemList[4].Name = "MaxPercentSaturatedEnabled";
		tmpItemList[5].Name = "MinPercentSaturatedEnabled";
		tmpItemList[6].Name = "MaxTotalIntensityEnabled";
		tmpItemList[7].Name = "MinTotalIntensityEnabled";
		tmpItemList[8].Name = "MaxPeakIntensityEnabled";
		tmpItemList[9].Name = "MinPeakIntensityEnabled";
		tmpItemList[10].Name = "MaxAverageIntensityEnabled";
		tmpItemList[11].Name = "MinAverageIntensityEnabled";
		tmpItemList[12].Name = "MaxMinimumIntensityEnabled";
		tmpItemList[13].Name = "MinMinimumIntensityEnabled";
		tmpItemList[14].Name = "MaxSizeEnabled";
		tmpItemList[15].Name = "MinSizeEnabled";

		// Marks which candidates received at least one enabled channel; only those are added to
		// the list.
		bool[] tmpItemAddedFlagList = new bool[16];
		int j;
		for (j=0;j<16;j++)
		{
			tmpItemAddedFlagList[j] = false;
		}

        // For each channel, a setting whose enabled flag is set copies "true" and the formatted
        // threshold into that channel's slots. Channels whose flag is off are not written, so they
        // keep whatever the new CClassifierItem holds for them.
        for (j = 0; j < ArrayLength; j++)
        {
            // Example: if only channels 0 and 2 have this flag set, with thresholds 5 and 7.5,
            // item 0 ends with "true" in ChEnabledFlags[0] and [2], ChValues "5" and "7.5" in
            // those slots, and is marked for adding.
            if (ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxMaxGradientIntensityEnabled.GetAt(j))
            {
                tmpItemList[0].ChEnabledFlags[j] = "true";
                // Values are written in the invariant culture, which SetClassifierItemsToDB
                // parses with XmlConvert, so 1.5 stays "1.5" under a locale with a decimal comma.
                tmpItemList[0].ChValues[j] = ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxMaxGradientIntensity.GetAt(j).ToString(System.Globalization.CultureInfo.InvariantCulture);
                tmpItemAddedFlagList[0] = true;
            }
            if (ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinMaxGradientIntensityEnabled.GetAt(j))
            {
                tmpItemList[1].ChEnabledFlags[j] = "true";
                tmpItemList[1].ChValues[j] = ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinMaxGradientIntensity.GetAt(j).ToString(System.Globalization.CultureInfo.InvariantCulture);
                tmpItemAddedFlagList[1] = true;
            }
            if (ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxTotalSaturatedEnabled.GetAt(j))
            {
                tmpItemList[2].ChEnabledFlags[j] = "true";
                tmpItemList[2].ChValues[j] = ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxTotalSaturated.GetAt(j).ToString(System.Globalization.CultureInfo.InvariantCulture);
                tmpItemAddedFlagList[2] = true;
            }
            if (ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinTotalSaturatedEnabled.GetAt(j))
            {
                tmpItemList[3].ChEnabledFlags[j] = "true";
                tmpItemList[3].ChValues[j] = ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinTotalSaturated.GetAt(j).ToString(System.Globalization.CultureInfo.InvariantCulture);
                tmpItemAddedFlagList[3] = true;
            }
            if (ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxPercentSaturatedEnabled.GetAt(j))
            {
                tmpItemList[4].ChEnabledFlags[j] = "true";
                tmpItemList[4].ChValues[j] = ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxPercentSaturated.GetAt(j).ToString(System.Globalization.CultureInfo.InvariantCulture);
                tmpItemAddedFlagList[4] = true;
            }
            if (ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinPercentSaturatedEnabled.GetAt(j))
            {
                tmpItemList[5].ChEnabledFlags[j] = "true";
                tmpItemList[5].ChValues[j] = ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinPercentSaturated.GetAt(j).ToString(System.Globalization.CultureInfo.InvariantCulture);
                tmpItemAddedFlagList[5] = true;
            }
            if (ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxTotalIntensityEnabled.GetAt(j))
            {
                tmpItemList[6].ChEnabledFlags[j] = "true";
                tmpItemList[6].ChValues[j] = ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxTotalIntensity.GetAt(j).ToString(System.Globalization.CultureInfo.InvariantCulture);
                tmpItemAddedFlagList[6] = true;
            }
            if (ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinTotalIntensityEnabled.GetAt(j))
            {
                tmpItemList[7].ChEnabledFlags[j] = "true";
                tmpItemList[7].ChValues[j] = ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinTotalIntensity.GetAt(j).ToString(System.Globalization.CultureInfo.InvariantCulture);
                tmpItemAddedFlagList[7] = true;
            }
            if (ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxPeakIntensityEnabled.GetAt(j))
            {
                tmpItemList[8].ChEnabledFlags[j] = "true";
                tmpItemList[8].ChValues[j] = ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxPeakIntensity.GetAt(j).ToString(System.Globalization.CultureInfo.InvariantCulture);
                tmpItemAddedFlagList[8] = true;
            }
            if (ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinPeakIntensityEnabled.GetAt(j))
            {
                tmpItemList[9].ChEnabledFlags[j] = "true";
                tmpItemList[9].ChValues[j] = ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinPeakIntensity.GetAt(j).ToString(System.Globalization.CultureInfo.InvariantCulture);
                tmpItemAddedFlagList[9] = true;
            }
            if (ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxAverageIntensityEnabled.GetAt(j))
            {
                tmpItemList[10].ChEnabledFlags[j] = "true";
                tmpItemList[10].ChValues[j] = ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxAverageIntensity.GetAt(j).ToString(System.Globalization.CultureInfo.InvariantCulture);
                tmpItemAddedFlagList[10] = true;
            }
            if (ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinAverageIntensityEnabled.GetAt(j))
            {
                tmpItemList[11].ChEnabledFlags[j] = "true";
                tmpItemList[11].ChValues[j] = ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinAverageIntensity.GetAt(j).ToString(System.Globalization.CultureInfo.InvariantCulture);
                tmpItemAddedFlagList[11] = true;
            }
            if (ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxMinimumIntensityEnabled.GetAt(j))
            {
                tmpItemList[12].ChEnabledFlags[j] = "true";
                tmpItemList[12].ChValues[j] = ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxMinimumIntensity.GetAt(j).ToString(System.Globalization.CultureInfo.InvariantCulture);
                tmpItemAddedFlagList[12] = true;
            }
            if (ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinMinimumIntensityEnabled.GetAt(j))
            {
                tmpItemList[13].ChEnabledFlags[j] = "true";
                tmpItemList[13].ChValues[j] = ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinMinimumIntensity.GetAt(j).ToString(System.Globalization.CultureInfo.InvariantCulture);
                tmpItemAddedFlagList[13] = true;
            }
            if (ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxSizeEnabled.GetAt(j))
            {
                tmpItemList[14].ChEnabledFlags[j] = "true";
                tmpItemList[14].ChValues[j] = ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMaxSize.GetAt(j).ToString(System.Globalization.CultureInfo.InvariantCulture);
                tmpItemAddedFlagList[14] = true;
            }
            if (ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinSizeEnabled.GetAt(j))
            {
                tmpItemList[15].ChEnabledFlags[j] = "true";
                tmpItemList[15].ChValues[j] = ConfigDBMC.IConfigDB.AssayDB.Imaging.ObjectClassifierMinSize.GetAt(j).ToString(System.Globalization.CultureInfo.InvariantCulture);
                tmpItemAddedFlagList[15] = true;
            }
        }
		
		// Appends the marked items to ObjectClassifier in index order. The list is not cleared
		// first, so entries already in it remain.
		for (j=0;j<16;j++)
		{
			if (tmpItemAddedFlagList[j])
				ObjectClassifier.Add(tmpItemList[j]);

			// Each flag is reset because the bead section reuses this array. A leftover true would
			// add a bead item that has no enabled channel.
			tmpItemAddedFlagList[j] = false;
		}

		// Bead candidates are separate new objects, so the two lists never share item instances.
		CClassifierItem[] tmpBeadList = new CClassifierItem[16];
		for (i = 0; i < tmpBeadList.Length; i++)
			tmpBeadList[i] = new CClassifierItem();
		
		tmpBeadList[0].Name = "MaxMaxGradientIntensityEnabled";
		tmpBeadList[1].Name = "MinMaxGradientIntensityEnabled";
		tmpBeadList[2].Name = "MaxTotalSaturatedEnabled";
		tmpBeadList[3].Name = "MinTotalSaturatedEnabled";
		tmpBeadList[4].Name = "MaxPercentSaturatedEnabled";
		tmpBeadList[5].Name = "MinPercentSaturatedEnabled";
		tmpBeadList[6].Name = "MaxTotalIntensityEnabled";
		tmpBeadList[7].Name = "MinTotalIntensityEnabled";
		tmpBeadList[8].Name = "MaxPeakIntensityEnabled";
		tmpBeadList[9].Name = "MinPeakIntensityEnabled";
		tmpBeadList[10].Name = "MaxAverageIntensityEnabled";
		tmpBeadList[11].Name = "MinAverageIntensityEnabled";
		tmpBeadList[12].Name = "MaxMinimumIntensityEnabled";
		tmpBeadList[13].Name = "MinMinimumIntensityEnabled";
		tmpBeadList[14].Name = "MaxSizeEnabled";
		tmpBeadList[15].Name = "MinSizeEnabled";

		// When BeadClassifierAuto is true, no bead items are loaded and BeadClassifier is left as
		// it was. The manual bead thresholds are read only when it is false.
		if (!ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierAuto.Get())
		{
			// Same per-channel copy as for objects, from the Bead-prefixed settings; this loop
			// uses i but covers the same ArrayLength channels.
			for (i = 0; i < ArrayLength; i++)
			{
				if (ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxMaxGradientIntensityEnabled.GetAt(i))
				{
					tmpBeadList[0].ChValues[i] = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxMaxGradientIntensity.GetAt(i).ToString(System.Globalization.CultureInfo.InvariantCulture);
					tmpBeadList[0].ChEnabledFlags[i] = "true";
					tmpItemAddedFlagList[0] = true;
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinMaxGradientIntensityEnabled.GetAt(i))
				{
					tmpBeadList[1].ChValues[i] = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinMaxGradientIntensity.GetAt(i).ToString(System.Globalization.CultureInfo.InvariantCulture);
					tmpBeadList[1].ChEnabledFlags[i] = "true";
					tmpItemAddedFlagList[1] = true;
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxTotalSaturatedEnabled.GetAt(i))
				{
					tmpBeadList[2].ChValues[i] = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxTotalSaturated.GetAt(i).ToString(System.Globalization.CultureInfo.InvariantCulture);
					tmpBeadList[2].ChEnabledFlags[i] = "true";
					tmpItemAddedFlagList[2] = true;
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinTotalSaturatedEnabled.GetAt(i))
				{
					tmpBeadList[3].ChValues[i] = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinTotalSaturated.GetAt(i).ToString(System.Globalization.CultureInfo.InvariantCulture);
					tmpBeadList[3].ChEnabledFlags[i] = "true";
					tmpItemAddedFlagList[3] = true;
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxPercentSaturatedEnabled.GetAt(i))
				{
					tmpBeadList[4].ChValues[i] = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxPercentSaturated.GetAt(i).ToString(System.Globalization.CultureInfo.InvariantCulture);
					tmpBeadList[4].ChEnabledFlags[i] = "true";
					tmpItemAddedFlagList[4] = true;
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinPercentSaturatedEnabled.GetAt(i))
				{
					tmpBeadList[5].ChValues[i] = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinPercentSaturated.GetAt(i).ToString(System.Globalization.CultureInfo.InvariantCulture);
					tmpBeadList[5].ChEnabledFlags[i] = "true";
					tmpItemAddedFlagList[5] = true;
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxTotalIntensityEnabled.GetAt(i))
				{
					tmpBeadList[6].ChValues[i] = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxTotalIntensity.GetAt(i).ToString(System.Globalization.CultureInfo.InvariantCulture);
					tmpBeadList[6].ChEnabledFlags[i] = "true";
					tmpItemAddedFlagList[6] = true;
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinTotalIntensityEnabled.GetAt(i))
				{
					tmpBeadList[7].ChValues[i] = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinTotalIntensity.GetAt(i).ToString(System.Globalization.CultureInfo.InvariantCulture);
					tmpBeadList[7].ChEnabledFlags[i] = "true";
					tmpItemAddedFlagList[7] = true;
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxPeakIntensityEnabled.GetAt(i))
				{
					tmpBeadList[8].ChValues[i] = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxPeakIntensity.GetAt(i).ToString(System.Globalization.CultureInfo.InvariantCulture);
					tmpBeadList[8].ChEnabledFlags[i] = "true";
					tmpItemAddedFlagList[8] = true;
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinPeakIntensityEnabled.GetAt(i))
				{
					tmpBeadList[9].ChValues[i] = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinPeakIntensity.GetAt(i).ToString(System.Globalization.CultureInfo.InvariantCulture);
					tmpBeadList[9].ChEnabledFlags[i] = "true";
					tmpItemAddedFlagList[9] = true;
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxAverageIntensityEnabled.GetAt(i))
				{
					tmpBeadList[10].ChValues[i] = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxAverageIntensity.GetAt(i).ToString(System.Globalization.CultureInfo.InvariantCulture);
					tmpBeadList[10].ChEnabledFlags[i] = "true";
					tmpItemAddedFlagList[10] = true;
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinAverageIntensityEnabled.GetAt(i))
				{
					tmpBeadList[11].ChValues[i] = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinAverageIntensity.GetAt(i).ToString(System.Globalization.CultureInfo.InvariantCulture);
					tmpBeadList[11].ChEnabledFlags[i] = "true";
					tmpItemAddedFlagList[11] = true;
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxMinimumIntensityEnabled.GetAt(i))
				{
					tmpBeadList[12].ChValues[i] = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxMinimumIntensity.GetAt(i).ToString(System.Globalization.CultureInfo.InvariantCulture);
					tmpBeadList[12].ChEnabledFlags[i] = "true";
					tmpItemAddedFlagList[12] = true;
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinMinimumIntensityEnabled.GetAt(i))
				{
					tmpBeadList[13].ChValues[i] = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinMinimumIntensity.GetAt(i).ToString(System.Globalization.CultureInfo.InvariantCulture);
					tmpBeadList[13].ChEnabledFlags[i] = "true";
					tmpItemAddedFlagList[13] = true;
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxSizeEnabled.GetAt(i))
				{
					tmpBeadList[14].ChValues[i] = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMaxSize.GetAt(i).ToString(System.Globalization.CultureInfo.InvariantCulture);
					tmpBeadList[14].ChEnabledFlags[i] = "true";
					tmpItemAddedFlagList[14] = true;
				}
				if (ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinSizeEnabled.GetAt(i))
				{
					tmpBeadList[15].ChValues[i] = ConfigDBMC.IConfigDB.AssayDB.Imaging.BeadClassifierMinSize.GetAt(i).ToString(System.Globalization.CultureInfo.InvariantCulture);
					tmpBeadList[15].ChEnabledFlags[i] = "true";
					tmpItemAddedFlagList[15] = true;
				}
			}

			// Adds only the bead items that have an enabled channel, again in index order and
			// without clearing BeadClassifier first.
			for (j=0;j<16;j++)
			{
				if (tmpItemAddedFlagList[j])
					BeadClassifier.Add(tmpBeadList[j]);
			}
		}
	}

	//////////////////////////////////////////////////////////////////////////
	private CClassifierItem ReadClassifierItem(string inString, string inName)
	{
		// Regex.Split on a single space yields one token per space-separated field. Doubled spaces
		// give empty tokens, and an empty input gives one empty token. The input must not hold
		// more tokens than ChValues has slots. Example: "1.5 20 3" gives ChValues "1.5", "20" and
		// "3" for channels 0 to 2.
		string[] tmpStrArray = Regex.Split(inString," ");
		CClassifierItem tmpItem = new CClassifierItem();
		// The "Enabled" suffix makes the name match the case labels in SetClassifierItemsToDB and
		// the lookup in ReadClassifierEnabledItem; for example, inName "MinSize" becomes
		// "MinSizeEnabled".
		tmpItem.Name = inName + "Enabled";
		// Only values are filled here. ChEnabledFlags stays as constructed until
		// ReadClassifierEnabledItem runs on this item, and channels past the last token keep their
		// initial values.
		for (int i=0; i < tmpStrArray.Length; i++)
			tmpItem.ChValues[i] = tmpStrArray[i];
		return tmpItem;		
	}

	//////////////////////////////////////////////////////////////////////////
	private void ReadClassifierEnabledItem(CClassifierBindableList inClassifier, string inString, string inName)
	{
		// Acts only on an item already present in inClassifier, so the item must be built and
		// placed in that list before this runs. If no name matches, nothing changes.
		string[] tmpStrArray = Regex.Split(inString," ");

		foreach (CClassifierItem tmpItem in inClassifier)
		{
			// Only the first item with the matching name is updated. The break ends the search, so
			// a later item with the same name is left untouched.
			if (tmpItem.Name == inName + "Enabled")
			{
				for (int i=0; i < tmpStrArray.Length; i++)
				{
					// Only the token "1" enables a channel; "0", "true", an empty token from a
					// doubled space or any other text disables it. bool.ToString gives "True" or
					// "False", which is lowered to the exact forms SetClassifierItemsToDB compares
					// against.
					bool tmpBoolValue = tmpStrArray[i] == "1";
					tmpItem.ChEnabledFlags[i] = tmpBoolValue.ToString().ToLower();
					// A disabled channel loses its value, which makes SetClassifierItemsToDB skip
					// parsing it. Example: flags "1 0 1" applied to values "5 6 7" leave
					// ChEnabledFlags "true","false","true" and ChValues "5","","7".
					if (tmpItem.ChEnabledFlags[i] == "false")
						tmpItem.ChValues[i] = "";
				}
				break;
			}
		}
	}
};
}
