using System.Collections.Generic;
using System.ComponentModel;
using ConfigDBMC;
using Xunit;

namespace XIFF.Tests
{
    public class ClassifierTests
    {
        /// <summary>
        /// A null value leaves that channel disabled with its value untouched.
        /// </summary>
        static CClassifierItem Item(string name, params string[] valuesOfChannels)
        {
            CClassifierItem item = new CClassifierItem();
            item.Name = name;
            for (int i = 0; i < valuesOfChannels.Length; i++)
            {
                if (valuesOfChannels[i] != null)
                {
                    item.ChEnabledFlags[i] = "true";
                    item.ChValues[i] = valuesOfChannels[i];
                }
            }
            return item;
        }

        [Fact]
        public void ListReportsEveryChange()
        {
            CClassifierBindableList list = new CClassifierBindableList();
            List<string> changes = new List<string>();
            list.ListChanged += (sender, e) => changes.Add(e.ListChangedType + " " + e.NewIndex);
            CClassifierItem first = Item("MinSizeEnabled"), second = Item("MaxSizeEnabled");
            list.Add(first);
            list.Add(second);
            // Assigning over index 1 is reported as a change there, not as a delete and an add.
            list[1] = first;
            // The first item now sits at both 0 and 1; only the occurrence at 0 is removed.
            list.Remove(first);
            // Clear is reported once as a Reset with index -1, not as one delete per item.
            list.Clear();
            Assert.Equal(new[] { "ItemAdded 0", "ItemAdded 1", "ItemChanged 1", "ItemDeleted 0", "Reset -1" }, changes);
            Assert.Equal(0, list.ListCount());
        }

        [Fact]
        public void ClassifierItemsGoToStoreAndComeBackFromFileHeader()
        {
            Host.Configure();
            CRODFile rod = Host.Scratch();
            rod.ObjectClassifier = new CClassifierBindableList();
            rod.ObjectClassifier.Add(Item("MinSizeEnabled", "10", null, "30"));
            rod.ObjectClassifier.Add(Item("MaxSizeEnabled"));
            rod.BeadClassifier = new CClassifierBindableList();
            rod.BeadClassifier.Add(Item("MaxTotalIntensityEnabled", null, "5000"));
            // Store arrays hold twelve channels; channels not set here read as false and 0.
            rod.SetClassifierItemsToDB();

            // A rule with every channel off still clears the store, then leaves the list.
            CClassifierItem kept = Assert.Single(rod.ObjectClassifier.Cast());
            Assert.Equal("MinSizeEnabled", kept.Name);
            Assert.Equal(new[] { true, false, true, false }, IConfigDB.AssayDB.Imaging.ObjectClassifierMinSizeEnabled.Get().Head(4));
            Assert.Equal(new double[] { 10, 0, 30, 0 }, IConfigDB.AssayDB.Imaging.ObjectClassifierMinSize.Get().Head(4));
            Assert.Equal(new bool[12], IConfigDB.AssayDB.Imaging.ObjectClassifierMaxSizeEnabled.Get());
            // Bead channel index 1 is the item's Channel_2.
            Assert.True(IConfigDB.AssayDB.Imaging.BeadClassifierMaxTotalIntensityEnabled.GetAt(1));
            Assert.Equal(5000, IConfigDB.AssayDB.Imaging.BeadClassifierMaxTotalIntensity.GetAt(1));

            CRODFile back = Host.ReadRawFile(Host.WriteRawFile(1));
            CClassifierItem minSize = Assert.Single(back.ObjectClassifier.Cast());
            Assert.Equal("MinSizeEnabled", minSize.Name);
            Assert.Equal(new[] { "true", "false", "true", "false" }, minSize.ChEnabledFlags.Head(4));
            // Disabled channels come back from the header with flag "false" and an empty value.
            Assert.Equal(new[] { "10", "", "30", "" }, minSize.ChValues.Head(4));
            CClassifierItem bead = Assert.Single(back.BeadClassifier.Cast());
            Assert.Equal("MaxTotalIntensityEnabled", bead.Name);
            Assert.Equal("5000", bead.Channel_2);
            back.finalize();

            // Fractional limits come back from the header and go to the store again under a
            // locale with a decimal comma.
            IConfigDB.AssayDB.Imaging.ObjectClassifierMinSize.Set(new double[] { 10.5, 0, 30, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                CRODFile comma = Host.ReadRawFile(Host.WriteRawFile(1));
                comma.SetClassifierItemsToDB();
                // The header text must not be written or parsed by the thread culture, or 10.5
                // would become "10,5" or 105.
                Assert.Equal(10.5, IConfigDB.AssayDB.Imaging.ObjectClassifierMinSize.GetAt(0));
                comma.finalize();
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            // With automatic bead detection no bead rules are loaded.
            IConfigDB.AssayDB.Imaging.BeadClassifierAuto.Set(true);
            CRODFile auto = Host.ReadRawFile(Host.WriteRawFile(1));
            Assert.Empty(auto.BeadClassifier);
            Assert.Single(auto.ObjectClassifier.Cast());
            auto.finalize();
        }
    }
}
