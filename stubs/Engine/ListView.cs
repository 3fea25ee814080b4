// Stand-in for the Endgame ListView package: a list of items with sub-item texts, column headers,
// an image list, a sorter, and click events the host raises (not the real package; nothing is drawn).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Endgame
{
    public delegate void ColumnClickEventHandler(object sender, ListView.ColumnClickEventArgs e);

    public delegate void SubItemClickedHandler(PointerEventData data, ListViewItem.ListViewSubItem subItem, bool isImageClicked);

    public class ListView : MonoBehaviour
    {
        IComparer sorter;

        public ListViewItemCollection Items { get; } = new ListViewItemCollection();
        public ColumnHeaderCollection Columns { get; } = new ColumnHeaderCollection();
        public ImageList SmallImageList { get; set; }

        public event ColumnClickEventHandler ColumnClick;
        public event SubItemClickedHandler SubItemClicked;

        /// <summary>
        /// Does nothing in this stub, since nothing is laid out or drawn; in the package it holds
        /// back layout updates until ResumeLayout.
        /// </summary>
        public void SuspendLayout()
        {
        }

        public void ResumeLayout()
        {
        }

        /// <summary>Setting a sorter sorts the items (stable) with it.</summary>
        public IComparer ListViewItemSorter
        {
            get { return sorter; }
            set
            {
                sorter = value;
                if (value != null) Items.Sort(value);
            }
        }

        /// <summary>Stand-in only: a click on row index (on its icon when icon is true).</summary>
        public void ClickRow(int index, bool icon = false)
        {
            ListViewItem item = Items[index];
            if (item.SubItems.Count == 0) item.SubItems.Add("");
            SubItemClicked?.Invoke(new PointerEventData(), item.SubItems[0], icon);
        }

        /// <summary>Stand-in only: a click on the header of column index.</summary>
        public void ClickColumn(int index)
        {
            ColumnClick?.Invoke(this, new ColumnClickEventArgs(index));
        }

        public class ColumnClickEventArgs : EventArgs
        {
            public ColumnClickEventArgs(int column)
            {
                Column = column;
            }

            public int Column { get; }
        }
    }

    public class ListViewItemCollection : IEnumerable<ListViewItem>
    {
        List<ListViewItem> items = new List<ListViewItem>();

        public int Count { get { lock (this) return items.Count; } }

        public ListViewItem this[int index] { get { lock (this) return items[index]; } }

        public void Add(ListViewItem item)
        {
            lock (this) items.Add(item);
        }

        public void Clear()
        {
            lock (this) items.Clear();
        }

        internal void Sort(IComparer comparer)
        {
            lock (this) items = items.OrderBy(i => (object)i, Comparer<object>.Create(comparer.Compare)).ToList();
        }

        public IEnumerator<ListViewItem> GetEnumerator()
        {
            lock (this) return new List<ListViewItem>(items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ColumnHeaderCollection
    {
        readonly List<ColumnHeader> headers = new List<ColumnHeader>();

        public void Add(ColumnHeader header)
        {
            headers.Add(header);
        }
    }

    public class ColumnHeader
    {
        public string Text { get; set; } = "";
    }

    /// <summary>Images by key.</summary>
    public class ImageList
    {
        public ImageCollection Images { get; } = new ImageCollection();

        public class ImageCollection
        {
            readonly Dictionary<string, Sprite> images = new Dictionary<string, Sprite>();

            public void Add(string key, Sprite image)
            {
                images[key] = image;
            }
        }
    }

    /// <summary>A row: sub-item 0 is Text, 1 Location, 2 Distance.</summary>
    public class ListViewItem
    {
        public ListViewItem()
        {
            SubItems = new ListViewSubItemCollection(this);
        }

        public ListViewItem(params string[] subItems) : this()
        {
            foreach (var s in subItems) SubItems.Add(s);
        }

        public string Name { get; set; }
        public string ImageKey { get; set; } = "";
        public object Tag { get; set; }
        public ListViewSubItemCollection SubItems { get; }

        public string Text
        {
            get { return SubItems.TextAt(0); }
            set { SubItems.SetTextAt(0, value); }
        }

        public string Location
        {
            get { return SubItems.TextAt(1); }
            set { SubItems.SetTextAt(1, value); }
        }

        public string Distance
        {
            get { return SubItems.TextAt(2); }
            set { SubItems.SetTextAt(2, value); }
        }

        public class ListViewSubItem
        {
            public string Text { get; set; } = "";
            public ListViewItem ListViewItem { get; internal set; }
        }

        public class ListViewSubItemCollection : IEnumerable<ListViewSubItem>
        {
            readonly ListViewItem owner;
            readonly List<ListViewSubItem> subItems = new List<ListViewSubItem>();

            internal ListViewSubItemCollection(ListViewItem owner)
            {
                this.owner = owner;
            }

            public int Count { get { return subItems.Count; } }

            public ListViewSubItem this[int index] { get { return subItems[index]; } }

            public ListViewSubItem Add(string text)
            {
                var s = new ListViewSubItem { Text = text ?? "", ListViewItem = owner };
                subItems.Add(s);
                return s;
            }

            internal string TextAt(int index)
            {
                return index < subItems.Count ? subItems[index].Text : "";
            }

            internal void SetTextAt(int index, string text)
            {
                while (subItems.Count <= index) Add("");
                subItems[index].Text = text ?? "";
            }

            public IEnumerator<ListViewSubItem> GetEnumerator()
            {
                return subItems.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
