// Stand-in for the instrument's configuration database (ConfigDBMC, AssayDBMC, InspireDBMC),
// which the product does not ship here. It holds, in memory, only the settings that XIFF reads and
// writes, and saves or loads a whole database as a plain XML file.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace ConfigDBMC
{
    /// <summary>
    /// The two databases of the instrument, one object each.
    /// </summary>
    public static class IConfigDB
    {
        public static readonly AssayDBMC.AssayDB AssayDB = new AssayDBMC.AssayDB();
        public static readonly InspireDBMC.InspireDB InspireDB = new InspireDBMC.InspireDB();
    }

    /// <summary>
    /// One stored value, written to and read from its own element of the XML file.
    /// </summary>
    public abstract class Setting
    {
        internal abstract void Write(XmlWriter writer);
        internal abstract void Read(XmlElement element);

        protected static string Format(object value)
        {
            return value is double ? ((double)value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        protected static T Parse<T>(string text)
        {
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A setting of type T. Set keeps a copy of an array and Get hands back a fresh copy, so a
    /// caller's array is never shared with the store.
    /// </summary>
    public class Setting<T> : Setting
    {
        protected T myValue;

        public Setting(T initial = default(T))
        {
            myValue = initial;
        }

        public T Get()
        {
            return Copy(myValue);
        }

        public void Set(T value)
        {
            myValue = Copy(value);
        }

        private static T Copy(T value)
        {
            Array array = value as Array;
            return array == null ? value : (T)array.Clone();
        }

        internal override void Write(XmlWriter writer)
        {
            writer.WriteString(Format(myValue));
        }

        internal override void Read(XmlElement element)
        {
            myValue = Parse<T>(element.InnerText);
        }
    }

    /// <summary>
    /// An array setting, zero-filled at the length its callers index. Numbers and flags are
    /// written as one space-separated list, strings as one v element each.
    /// </summary>
    public class ArraySetting<T> : Setting<T[]>
    {
        public ArraySetting(int length, T fill = default(T))
            : base(Enumerable.Repeat(fill, length).ToArray())
        {
        }

        public T GetAt(int index)
        {
            return myValue[index];
        }

        internal override void Write(XmlWriter writer)
        {
            T[] values = myValue ?? new T[0];
            if (typeof(T) == typeof(string))
            {
                foreach (T value in values)
                {
                    writer.WriteElementString("v", value as string);
                }
            }
            else
            {
                writer.WriteString(string.Join(" ", values.Select(value => Format(value))));
            }
        }

        internal override void Read(XmlElement element)
        {
            if (typeof(T) == typeof(string))
            {
                myValue = element.SelectNodes("v").Cast<XmlNode>().Select(node => Parse<T>(node.InnerText)).ToArray();
            }
            else
            {
                myValue = element.InnerText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Parse<T>).ToArray();
            }
        }
    }

    /// <summary>
    /// A database: its public fields are the groups, and each group's public fields are its
    /// settings. Write saves every setting; Read loads a file that Write made for the same
    /// database and throws on anything else.
    /// </summary>
    public abstract class ConfigDatabase
    {
        public void Write(string path)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                writer.WriteStartElement(GetType().Name);
                foreach (FieldInfo group in GetType().GetFields())
                {
                    writer.WriteStartElement(group.Name);
                    foreach (FieldInfo field in Settings(group))
                    {
                        writer.WriteStartElement(field.Name);
                        ((Setting)field.GetValue(group.GetValue(this))).Write(writer);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        public void Read(string path)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(path);
            if (document.DocumentElement.Name != GetType().Name)
            {
                throw new InvalidDataException(path + " does not hold a " + GetType().Name);
            }

            foreach (FieldInfo group in GetType().GetFields())
            {
                XmlElement groupElement = document.DocumentElement[group.Name];
                foreach (FieldInfo field in Settings(group))
                {
                    XmlElement element = groupElement == null ? null : groupElement[field.Name];
                    if (element != null)
                    {
                        ((Setting)field.GetValue(group.GetValue(this))).Read(element);
                    }
                }
            }
        }

        private static FieldInfo[] Settings(FieldInfo group)
        {
            return group.FieldType.GetFields(BindingFlags.Public | BindingFlags.Instance);
        }
    }

    /// <summary>
    /// The calibration group of the instrument database, with the constants read off its type.
    /// </summary>
    public class ASSIST
    {
        public const int MAGNIFICATION_40X = 40;
        public const int MAX_NUM_CHANNELS = 12;
        public const int RAW_CHANNEL_WIDTH = 96;

        public enum CameraSensitivity
        {
            SENSITIVITY_LOW,
            SENSITIVITY_MEDIUM,
            SENSITIVITY_HIGH,
            SENSITIVITY_ULTRA
        }

        public enum Channel
        {
            CHANNEL_1, CHANNEL_2, CHANNEL_3, CHANNEL_4, CHANNEL_5, CHANNEL_6,
            CHANNEL_7, CHANNEL_8, CHANNEL_9, CHANNEL_10, CHANNEL_11, CHANNEL_12
        }

        public readonly ArraySetting<double> BFCrossTalkCoefficientsChan1 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> BFCrossTalkCoefficientsChan2 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> BFCrossTalkCoefficientsChan3 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> BFCrossTalkCoefficientsChan4 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> BFCrossTalkCoefficientsChan5 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> BFCrossTalkCoefficientsChan6 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> BFCrossTalkCoefficientsChan7 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> BFCrossTalkCoefficientsChan8 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> BFCrossTalkCoefficientsChan9 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> BFCrossTalkCoefficientsChan10 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> BFCrossTalkCoefficientsChan11 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> BFCrossTalkCoefficientsChan12 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> BFGainXChan1 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan1_GEN2 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan2 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan2_GEN2 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan3 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan3_GEN2 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan4 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan4_GEN2 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan5 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan5_GEN2 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan6 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan6_GEN2 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan7 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan7_GEN2 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan8 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan8_GEN2 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan9 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan9_GEN2 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan10 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan10_GEN2 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan11 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan11_GEN2 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan12 = new ArraySetting<double>(128);
        public readonly ArraySetting<double> BFGainXChan12_GEN2 = new ArraySetting<double>(128);
        public readonly Setting<int> ChannelWidth = new Setting<int>();
        public readonly ArraySetting<double> DarkCurrent0 = new ArraySetting<double>(0);
        public readonly ArraySetting<double> DarkCurrent0_Gen2 = new ArraySetting<double>(0);
        public readonly ArraySetting<double> DarkCurrent0_Gen2_2 = new ArraySetting<double>(0);
        public readonly ArraySetting<double> DarkCurrent1 = new ArraySetting<double>(0);
        public readonly ArraySetting<double> DarkCurrent1_Gen2 = new ArraySetting<double>(0);
        public readonly ArraySetting<double> DarkCurrent1_Gen2_2 = new ArraySetting<double>(0);
        public readonly ArraySetting<double> DarkCurrent2 = new ArraySetting<double>(0);
        public readonly ArraySetting<double> DarkCurrent2_Gen2 = new ArraySetting<double>(0);
        public readonly ArraySetting<double> DarkCurrent2_Gen2_2 = new ArraySetting<double>(0);
        public readonly ArraySetting<double> DarkCurrent3 = new ArraySetting<double>(0);
        public readonly ArraySetting<double> DarkCurrent3_Gen2 = new ArraySetting<double>(0);
        public readonly ArraySetting<double> DarkCurrent3_Gen2_2 = new ArraySetting<double>(0);
        public readonly ArraySetting<double> EDFCalib20x_BFCh1Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_BFCh2Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_BFCh3Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_BFCh4Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_BFCh5Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_BFCh6Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_BFCh7Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_BFCh8Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_BFCh9Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_BFCh10Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_BFCh11Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_BFCh12Kernel = new ArraySetting<double>(9216);
        public readonly Setting<int> EDFCalib20x_BFKernelXOffset = new Setting<int>();
        public readonly Setting<int> EDFCalib20x_BFKernelYOffset = new Setting<int>();
        public readonly ArraySetting<double> EDFCalib20x_ExCh1Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_ExCh2Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_ExCh3Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_ExCh4Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_ExCh5Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_ExCh6Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_ExCh7Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_ExCh8Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_ExCh9Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_ExCh10Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_ExCh11Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib20x_ExCh12Kernel = new ArraySetting<double>(9216);
        public readonly Setting<int> EDFCalib20x_ExKernelXOffset = new Setting<int>();
        public readonly Setting<int> EDFCalib20x_ExKernelYOffset = new Setting<int>();
        public readonly Setting<int> EDFCalib20x_KernelHeight = new Setting<int>();
        public readonly Setting<int> EDFCalib20x_KernelWidth = new Setting<int>();
        public readonly ArraySetting<double> EDFCalib60x_BFCh1Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_BFCh2Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_BFCh3Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_BFCh4Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_BFCh5Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_BFCh6Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_BFCh7Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_BFCh8Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_BFCh9Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_BFCh10Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_BFCh11Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_BFCh12Kernel = new ArraySetting<double>(9216);
        public readonly Setting<int> EDFCalib60x_BFKernelXOffset = new Setting<int>();
        public readonly Setting<int> EDFCalib60x_BFKernelYOffset = new Setting<int>();
        public readonly ArraySetting<double> EDFCalib60x_ExCh1Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_ExCh2Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_ExCh3Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_ExCh4Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_ExCh5Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_ExCh6Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_ExCh7Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_ExCh8Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_ExCh9Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_ExCh10Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_ExCh11Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib60x_ExCh12Kernel = new ArraySetting<double>(9216);
        public readonly Setting<int> EDFCalib60x_ExKernelXOffset = new Setting<int>();
        public readonly Setting<int> EDFCalib60x_ExKernelYOffset = new Setting<int>();
        public readonly Setting<int> EDFCalib60x_KernelHeight = new Setting<int>();
        public readonly Setting<int> EDFCalib60x_KernelWidth = new Setting<int>();
        public readonly ArraySetting<double> EDFCalib_BFCh1Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_BFCh2Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_BFCh3Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_BFCh4Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_BFCh5Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_BFCh6Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_BFCh7Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_BFCh8Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_BFCh9Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_BFCh10Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_BFCh11Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_BFCh12Kernel = new ArraySetting<double>(9216);
        public readonly Setting<int> EDFCalib_BFKernelXOffset = new Setting<int>();
        public readonly Setting<int> EDFCalib_BFKernelYOffset = new Setting<int>();
        public readonly ArraySetting<double> EDFCalib_ExCh1Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_ExCh2Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_ExCh3Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_ExCh4Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_ExCh5Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_ExCh6Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_ExCh7Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_ExCh8Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_ExCh9Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_ExCh10Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_ExCh11Kernel = new ArraySetting<double>(9216);
        public readonly ArraySetting<double> EDFCalib_ExCh12Kernel = new ArraySetting<double>(9216);
        public readonly Setting<int> EDFCalib_ExKernelXOffset = new Setting<int>();
        public readonly Setting<int> EDFCalib_ExKernelYOffset = new Setting<int>();
        public readonly Setting<int> EDFCalib_KernelHeight = new Setting<int>();
        public readonly Setting<int> EDFCalib_KernelWidth = new Setting<int>();
        public readonly ArraySetting<double> XOffsets = new ArraySetting<double>(12);
        public readonly ArraySetting<double> XOffsets20x_Gen2 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> XOffsets60x_Gen2 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> XOffsets_Gen2 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> YOffsets = new ArraySetting<double>(12);
        public readonly ArraySetting<double> YOffsets20x_Gen2 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> YOffsets60x_Gen2 = new ArraySetting<double>(12);
        public readonly ArraySetting<double> YOffsets_Gen2 = new ArraySetting<double>(12);
    }
}

namespace AssayDBMC
{
    using ConfigDBMC;

    /// <summary>
    /// The assay database: the settings of one acquisition.
    /// </summary>
    public class AssayDB : ConfigDatabase
    {
        public readonly Illumination Illumination = new Illumination();
        public readonly Imaging Imaging = new Imaging();
        public readonly Fluidics Fluidics = new Fluidics();
        public readonly Display Display = new Display();
    }

    /// <summary>Assay illumination settings.</summary>
    public class Illumination
    {
        public readonly Setting<double> BFIntensity = new Setting<double>();
        public readonly Setting<int> BFMode = new Setting<int>();
        public readonly Setting<bool> BFOnOff = new Setting<bool>();
        public readonly ArraySetting<bool> BfLedIndicators = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> BfLedIntensityWatts = new ArraySetting<double>(12);
        public readonly Setting<int> CollectionMode = new Setting<int>();
        public readonly Setting<bool> EDF1On = new Setting<bool>();
        public readonly Setting<bool> EDF2On = new Setting<bool>();
        public readonly Setting<bool> EDF3On = new Setting<bool>();
        public readonly Setting<double> EXBeamPosition = new Setting<double>();
        public readonly Setting<double> Ex405nmSourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> Ex405nmSourcePowerOn = new Setting<bool>();
        public readonly Setting<double> Ex488nmSourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> Ex488nmSourcePowerOn = new Setting<bool>();
        public readonly Setting<double> Ex561nmSourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> Ex561nmSourcePowerOn = new Setting<bool>();
        public readonly Setting<double> Ex594nmSourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> Ex594nmSourcePowerOn = new Setting<bool>();
        public readonly Setting<double> Ex658nmSourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> Ex658nmSourcePowerOn = new Setting<bool>();
        public readonly Setting<double> Ex785nmSourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> Ex785nmSourcePowerOn = new Setting<bool>();
        public readonly Setting<double> Ex830nmSourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> Ex830nmSourcePowerOn = new Setting<bool>();
        public readonly Setting<double> ExLaser1SourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> ExLaser1SourcePowerOn = new Setting<bool>();
        public readonly Setting<double> ExLaser2SourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> ExLaser2SourcePowerOn = new Setting<bool>();
        public readonly Setting<double> ExLaser3SourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> ExLaser3SourcePowerOn = new Setting<bool>();
        public readonly Setting<double> ExLaser4SourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> ExLaser4SourcePowerOn = new Setting<bool>();
        public readonly Setting<double> ExLaser5SourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> ExLaser5SourcePowerOn = new Setting<bool>();
        public readonly Setting<double> ExLaser6SourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> ExLaser6SourcePowerOn = new Setting<bool>();
        public readonly Setting<double> ExLaser7SourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> ExLaser7SourcePowerOn = new Setting<bool>();
        public readonly Setting<double> ExLaser8SourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> ExLaser8SourcePowerOn = new Setting<bool>();
        public readonly Setting<double> ExLaser9SourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> ExLaser9SourcePowerOn = new Setting<bool>();
        public readonly Setting<double> ExLaser10SourceIntensityWatts = new Setting<double>();
        public readonly Setting<bool> ExLaser10SourcePowerOn = new Setting<bool>();
    }

    /// <summary>Assay imaging settings and classifier limits.</summary>
    public class Imaging
    {
        public readonly Setting<bool> BeadClassifierAuto = new Setting<bool>();
        public readonly ArraySetting<double> BeadClassifierMaxAverageIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> BeadClassifierMaxAverageIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> BeadClassifierMaxMaxGradientIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> BeadClassifierMaxMaxGradientIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> BeadClassifierMaxMinimumIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> BeadClassifierMaxMinimumIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> BeadClassifierMaxPeakIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> BeadClassifierMaxPeakIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> BeadClassifierMaxPercentSaturated = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> BeadClassifierMaxPercentSaturatedEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> BeadClassifierMaxSize = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> BeadClassifierMaxSizeEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> BeadClassifierMaxTotalIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> BeadClassifierMaxTotalIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> BeadClassifierMaxTotalSaturated = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> BeadClassifierMaxTotalSaturatedEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> BeadClassifierMinAverageIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> BeadClassifierMinAverageIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> BeadClassifierMinMaxGradientIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> BeadClassifierMinMaxGradientIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> BeadClassifierMinMinimumIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> BeadClassifierMinMinimumIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> BeadClassifierMinPeakIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> BeadClassifierMinPeakIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> BeadClassifierMinPercentSaturated = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> BeadClassifierMinPercentSaturatedEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> BeadClassifierMinSize = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> BeadClassifierMinSizeEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> BeadClassifierMinTotalIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> BeadClassifierMinTotalIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> BeadClassifierMinTotalSaturated = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> BeadClassifierMinTotalSaturatedEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<int> Camera2Stages = new ArraySetting<int>(6);
        public readonly Setting<int> CameraBinning = new Setting<int>();
        public readonly ArraySetting<int> CameraStages = new ArraySetting<int>(6);
        public readonly ArraySetting<string> ChannelColors = new ArraySetting<string>(12, "");
        public readonly ArraySetting<bool> ChannelInUseIndicators = new ArraySetting<bool>(12);
        public readonly Setting<int> CrossCameraReferenceChannel = new Setting<int>();
        public readonly Setting<int> CrossCameraReferenceChannelCamera2 = new Setting<int>();
        public readonly Setting<string> DafFile = new Setting<string>("");
        public readonly Setting<bool> InspireBFGainsCorrected = new Setting<bool>();
        public readonly ArraySetting<double> InspireCrossTalkMatrix = new ArraySetting<double>(144);
        public readonly Setting<bool> InspireDarkCurrentCorrected = new Setting<bool>();
        public readonly Setting<int> Magnification = new Setting<int>();
        public readonly ArraySetting<double> ObjectClassifierMaxAverageIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> ObjectClassifierMaxAverageIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> ObjectClassifierMaxMaxGradientIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> ObjectClassifierMaxMaxGradientIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> ObjectClassifierMaxMinimumIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> ObjectClassifierMaxMinimumIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> ObjectClassifierMaxPeakIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> ObjectClassifierMaxPeakIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> ObjectClassifierMaxPercentSaturated = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> ObjectClassifierMaxPercentSaturatedEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> ObjectClassifierMaxSize = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> ObjectClassifierMaxSizeEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> ObjectClassifierMaxTotalIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> ObjectClassifierMaxTotalIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> ObjectClassifierMaxTotalSaturated = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> ObjectClassifierMaxTotalSaturatedEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> ObjectClassifierMinAverageIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> ObjectClassifierMinAverageIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> ObjectClassifierMinMaxGradientIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> ObjectClassifierMinMaxGradientIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> ObjectClassifierMinMinimumIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> ObjectClassifierMinMinimumIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> ObjectClassifierMinPeakIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> ObjectClassifierMinPeakIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> ObjectClassifierMinPercentSaturated = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> ObjectClassifierMinPercentSaturatedEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> ObjectClassifierMinSize = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> ObjectClassifierMinSizeEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> ObjectClassifierMinTotalIntensity = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> ObjectClassifierMinTotalIntensityEnabled = new ArraySetting<bool>(12);
        public readonly ArraySetting<double> ObjectClassifierMinTotalSaturated = new ArraySetting<double>(12);
        public readonly ArraySetting<bool> ObjectClassifierMinTotalSaturatedEnabled = new ArraySetting<bool>(12);
        public readonly Setting<bool> ObjectCutEnabled = new Setting<bool>();
        public readonly Setting<string> SavedPopulations = new Setting<string>("");
        public readonly Setting<double> Squelch = new Setting<double>();
    }

    /// <summary>Assay fluidics settings.</summary>
    public class Fluidics
    {
        public readonly Setting<double> BeadFraction = new Setting<double>();
        public readonly Setting<double> CoreSize = new Setting<double>();
        public readonly Setting<double> CoreVelocity = new Setting<double>();
    }

    /// <summary>Channel names shown to the user.</summary>
    public class Display
    {
        public readonly Setting<string> Channel1Name = new Setting<string>("");
        public readonly Setting<string> Channel2Name = new Setting<string>("");
        public readonly Setting<string> Channel3Name = new Setting<string>("");
        public readonly Setting<string> Channel4Name = new Setting<string>("");
        public readonly Setting<string> Channel5Name = new Setting<string>("");
        public readonly Setting<string> Channel6Name = new Setting<string>("");
        public readonly Setting<string> Channel7Name = new Setting<string>("");
        public readonly Setting<string> Channel8Name = new Setting<string>("");
        public readonly Setting<string> Channel9Name = new Setting<string>("");
        public readonly Setting<string> Channel10Name = new Setting<string>("");
        public readonly Setting<string> Channel11Name = new Setting<string>("");
        public readonly Setting<string> Channel12Name = new Setting<string>("");
    }
}

namespace InspireDBMC
{
    using ConfigDBMC;

    /// <summary>
    /// The instrument database: how the instrument is built and calibrated.
    /// </summary>
    public class InspireDB : ConfigDatabase
    {
        public readonly Instrument Instrument = new Instrument();
        public readonly Imaging Imaging = new Imaging();
        public readonly Camera Camera = new Camera();
        public readonly Illumination Illumination = new Illumination();
        public readonly ASSIST ASSIST = new ASSIST();
    }

    /// <summary>Instrument version and database version.</summary>
    public class Instrument
    {
        public readonly Setting<string> DBVersion = new Setting<string>("3.0");
        public readonly Setting<int> InstrumentVersion = new Setting<int>();
    }

    /// <summary>Instrument imaging settings.</summary>
    public class Imaging
    {
        public readonly Setting<int> CameraVersion = new Setting<int>();
        public readonly Setting<int> ChannelCount = new Setting<int>();
        public readonly Setting<double> MeasuredMag20X = new Setting<double>();
        public readonly Setting<double> MeasuredMag40X = new Setting<double>();
        public readonly Setting<double> MeasuredMag60X = new Setting<double>();
        public readonly Setting<double> ObjectMaskCoeffParam = new Setting<double>();
        public readonly Setting<double> ObjectMaskThresholdParam = new Setting<double>();
        public readonly Setting<int> ScatterChannel = new Setting<int>();
        public readonly Setting<bool> SecondCameraPresent = new Setting<bool>();
        public readonly ArraySetting<int> Width = new ArraySetting<int>(2);
    }

    /// <summary>Camera settings.</summary>
    public class Camera
    {
        public readonly Setting<int> CameraBitsPerPixel = new Setting<int>();
        public readonly Setting<double> CameraGain = new Setting<double>();
    }

    /// <summary>Laser wavelengths.</summary>
    public class Illumination
    {
        public readonly Setting<int> ExLaser1Wavelength = new Setting<int>();
        public readonly Setting<int> ExLaser5Wavelength = new Setting<int>();
    }
}
