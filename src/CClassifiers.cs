/*
 * Holds named classifier records, each with twelve string channel values and twelve matching
 * string enabled flags, exposed as one property per slot so data-binding controls see a column for
 * each channel. CClassifierBindableList stores these records through CollectionBase and implements
 * IBindingList so a bound control can edit and remove rows. Each insert, remove, replace or clear
 * on the inner list reaches CollectionBase's completion hooks, which raise ListChanged. Creating
 * rows through the binding interface, sorting, searching and indexing are not offered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;

namespace XIFF
{
    #region CClassifierItem
    public class CClassifierItem
    {
        /// <summary>
        /// Sizes both arrays, while the Channel_N properties hard-code indexes 0 to 11. If this is
        /// lowered, the higher properties throw IndexOutOfRangeException. If it is raised, the
        /// extra slots have no property.
        /// </summary>
        private const int MAX_NUM_CHANNELS = 12;
        private string myName = "";
        /// <summary>
        /// The flags are strings rather than bools, and any text can be stored. The public arrays
        /// are the same storage the properties use, so writing ChEnabledFlags[0] changes
        /// Channel_1Enabled.
        /// </summary>
        public string[] ChEnabledFlags = new string[MAX_NUM_CHANNELS];
        public string[] ChValues = new string[MAX_NUM_CHANNELS];

        /// <summary>
        /// Fills every slot so no element starts as null: each flag becomes "false" and each value
        /// an empty string.
        /// </summary>
        public CClassifierItem()
        {
            for (int i = 0; i < MAX_NUM_CHANNELS; i++)
            {
                ChEnabledFlags[i] = "false";
                ChValues[i] = "";
            }
        }

        public string Name
        {
            get { return myName; }
            set { myName = value; }
        }

        /// <summary>
        /// Channel_NEnabled reads and writes ChEnabledFlags[N-1]; for example, Channel_3Enabled
        /// uses index 2.
        /// </summary>
        public string Channel_1Enabled
        { get { return ChEnabledFlags[0]; } set { ChEnabledFlags[0] = value; } }

        public string Channel_2Enabled
        { get { return ChEnabledFlags[1]; } set { ChEnabledFlags[1] = value; } }

        public string Channel_3Enabled
        { get { return ChEnabledFlags[2]; } set { ChEnabledFlags[2] = value; } }

        public string Channel_4Enabled
        { get { return ChEnabledFlags[3]; } set { ChEnabledFlags[3] = value; } }

        public string Channel_5Enabled
        { get { return ChEnabledFlags[4]; } set { ChEnabledFlags[4] = value; } }

        public string Channel_6Enabled
        { get { return ChEnabledFlags[5]; } set { ChEnabledFlags[5] = value; } }

        public string Channel_7Enabled
        { get { return ChEnabledFlags[6]; } set { ChEnabledFlags[6] = value; } }

        public string Channel_8Enabled
        { get { return ChEnabledFlags[7]; } set { ChEnabledFlags[7] = value; } }

        public string Channel_9Enabled
        { get { return ChEnabledFlags[8]; } set { ChEnabledFlags[8] = value; } }

        public string Channel_10Enabled
        { get { return ChEnabledFlags[9]; } set { ChEnabledFlags[9] = value; } }

        public string Channel_11Enabled
        { get { return ChEnabledFlags[10]; } set { ChEnabledFlags[10] = value; } }

        public string Channel_12Enabled
        { get { return ChEnabledFlags[11]; } set { ChEnabledFlags[11] = value; } }

        /// <summary>
        /// Channel_N reads and writes ChValues[N-1], mirroring the enabled-flag properties.
        /// </summary>
        public string Channel_1
        { get { return ChValues[0]; } set { ChValues[0] = value; } }

        public string Channel_2
        { get { return ChValues[1]; } set { ChValues[1] = value; } }

        public string Channel_3
        { get { return ChValues[2]; } set { ChValues[2] = value; } }

        public string Channel_4
        { get { return ChValues[3]; } set { ChValues[3] = value; } }

        public string Channel_5
        { get { return ChValues[4]; } set { ChValues[4] = value; } }

        public string Channel_6
        { get { return ChValues[5]; } set { ChValues[5] = value; } }

        public string Channel_7
        { get { return ChValues[6]; } set { ChValues[6] = value; } }

        public string Channel_8
        { get { return ChValues[7]; } set { ChValues[7] = value; } }

        public string Channel_9
        { get { return ChValues[8]; } set { ChValues[8] = value; } }

        public string Channel_10
        { get { return ChValues[9]; } set { ChValues[9] = value; } }

        public string Channel_11
        { get { return ChValues[10]; } set { ChValues[10] = value; } }

        public string Channel_12
        { get { return ChValues[11]; } set { ChValues[11] = value; } }
    }

    #endregion

    #region CClassifierBindableList

    /// <summary>
    /// A CollectionBase list of CClassifierItem that reports its own changes to binding controls.
    /// Only replacing or moving whole elements raises events. Setting a property on an item already
    /// in the list raises nothing.
    /// </summary>
    public class CClassifierBindableList : CollectionBase, IBindingList
    {
        private ListChangedEventHandler onListChanged;
        /// <summary>
        /// Built once and reused for every clear, since a reset carries no per-call data; index -1
        /// means no single row.
        /// </summary>
        private ListChangedEventArgs resetEvent = new ListChangedEventArgs(ListChangedType.Reset, -1);

        public CClassifierBindableList()
        {
        }
        /// <summary>
        /// Gives the same number as the inherited Count.
        /// </summary>
        public int ListCount()
        {
            return List.Count;
        }

		/// <summary>
		/// Handlers run synchronously on the caller's thread, and nothing is raised when none are
		/// attached.
		/// </summary>
		protected virtual void OnListChanged(ListChangedEventArgs e)
		{
			if (onListChanged != null)
				onListChanged(this, e);
		}

        #region IBindingList Members

        /// <summary>
        /// Explicit accessors keep the handlers in onListChanged so OnListChanged can invoke them.
        /// </summary>
        public event ListChangedEventHandler ListChanged
        {
            add { onListChanged += value; }
            remove { onListChanged -= value; }
        }

        /// <summary>
        /// The setter goes through List, so OnSetComplete raises ItemChanged for that index.
        /// </summary>
        public CClassifierItem this[int index]
        {
            get { return (CClassifierItem)this.List[index]; }
            set { this.List[index] = value; }
        }

        /// <summary>
        /// Returns the index the item took; the insert hook raises ItemAdded with that same index.
        /// </summary>
        public int Add(CClassifierItem data)
        {
            return List.Add(data);
        }

        /// <summary>
        /// Removes the first element equal to data; CClassifierItem keeps reference equality, so
        /// the instance must be the one stored. ItemDeleted carries its former index.
        /// </summary>
        public void Remove(CClassifierItem data)
        {
            List.Remove(data);
        }

        #endregion


        #region IBindingList Members

        bool IBindingList.AllowEdit
        {
            get { return true; }
        }

        /// <summary>
        /// With AllowNew false, binders do not call AddNew, which only returns null.
        /// </summary>
        bool IBindingList.AllowNew
        {
            get { return false; }
        }

        bool IBindingList.AllowRemove
        {
            get { return true; }
        }

        /// <summary>
        /// True because the CollectionBase overrides below raise ListChanged for every list
        /// mutation.
        /// </summary>
        bool IBindingList.SupportsChangeNotification
        {
            get { return true; }
        }

        bool IBindingList.SupportsSearching
        {
            get { return false; }
        }

        bool IBindingList.SupportsSorting
        {
            get { return false; }
        }

        object IBindingList.AddNew()
        {
            return null;
        }

        #endregion

        #region CollectionBase Overrides
        /// <summary>
        /// A clear invalidates every index, so it is reported as a reset instead of per-row
        /// deletions.
        /// </summary>
        protected override void OnClearComplete()
        {
            OnListChanged(resetEvent);
        }
        protected override void OnRemoveComplete(int index, object value)
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
        }
        protected override void OnInsertComplete(int index, object value)
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
        }
        /// <summary>
        /// Raised only when an element is replaced in the list, not when an item's own fields
        /// change.
        /// </summary>
        protected override void OnSetComplete(int index, object oldValue, object newValue)
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
        }
        #endregion

        #region Unsupported Overrides
        /// <summary>
        /// These members throw because SupportsSorting and SupportsSearching report false, so
        /// binders that check those flags do not call them.
        /// </summary>
        bool IBindingList.IsSorted
        {
            get { throw new System.NotSupportedException(); }
        }
        ListSortDirection IBindingList.SortDirection
        {
            get { throw new System.NotSupportedException(); }
        }
        PropertyDescriptor IBindingList.SortProperty
        {
            get { throw new System.NotSupportedException(); }
        }
        void IBindingList.AddIndex(PropertyDescriptor property)
        {
            throw new System.NotSupportedException();
        }
        int IBindingList.Find(PropertyDescriptor property, object key)
        {
            throw new System.NotSupportedException();
        }
        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            throw new System.NotSupportedException();

        }
        void IBindingList.RemoveIndex(PropertyDescriptor property)
        {
            throw new System.NotSupportedException();

        }
        void IBindingList.RemoveSort()
        {
            throw new System.NotSupportedException();
        }
        #endregion

    }
    #endregion

}
