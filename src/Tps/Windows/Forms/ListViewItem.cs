/*
 * Represents one row of the list view: its own flags (checked, check box shown, enabled,
 * selected), an image index, a tag and a sub-item collection whose entry 0 holds the row's text.
 * The owning ListView is kept in _listView, which Index and ImageList read. Index searches the
 * owner's Items, and ImageList picks the owner's large or small image list according to its View.
 * Construction always creates the sub-item collection with one empty entry, so Text can read and
 * write index 0 straight away.
 */
using System;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// Summary description for ListViewItem.
    /// </summary>
    public class ListViewItem : System.ComponentModel.Component
    {
        private bool _checked;
        private bool _checkBoxVisible;
        private bool _enabled;
        /// <summary>
        /// Default name given to every new item until ItemName is assigned.
        /// </summary>
        private string _name = "LVItem";
        private object _tag;
        private bool _selected;
        private int _imageIndex;

        /// <summary>
        /// Internal so assembly code can attach the item without going through the public ListView
        /// setter; Index and ImageList both treat null as having no owner.
        /// </summary>
        internal ListView _listView;
        private ListViewSubItemCollection _subItems;
        /// <summary>
        /// Assembly code sets this through the internal field; Bounds only exposes it read-only,
        /// and it starts as Rectangle.Empty.
        /// </summary>
        internal System.Drawing.Rectangle _bounds;

        /// <summary>
        /// Reads and writes sub-item 0, so it relies on the collection holding at least one entry;
        /// the constructor adds it, and the collection adds an empty one back whenever a removal
        /// empties it.
        /// </summary>
        public string Text
        {
            get
            {
                return _subItems[0].Text;
            }
            set
            {
                _subItems[0].Text = value;
            }
        }

        public string ItemName
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public bool CheckBoxVisible
        {
            get
            {
                return _checkBoxVisible;
            }
            set
            {
                _checkBoxVisible = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }

        public bool Checked
        {
            get
            {
                return _checked;
            }
            set
            {
                _checked = value;
            }
        }

        public object Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }

        /// <summary>
        /// Found by searching the owner's Items on every read; -1 when no ListView is set, or when
        /// the handler returns after an error.
        /// </summary>
        public int Index
        {
            get
            {
                try
                {
                    if (_listView != null)
                    {
                        return _listView.Items.IndexOf(this);
                    }
                }
                catch (Exception exc)
                {
                    ExceptionHandler.GenerateException(this, "get Index", exc);
                }
                return -1;
            }
        }

        public int ImageIndex 
        {
            get
            {
                return _imageIndex;
            }
            set
            {
                _imageIndex = value;
            }
        }
        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
            }
        }

        /// <summary>
        /// LargeIcon view gives LargeImageList and SmallIcon view gives SmallImageList; any other
        /// view, or no owner, gives null.
        /// </summary>
        public System.Windows.Forms.ImageList ImageList
        {
            get
            {
                if(ListView!=null)
                {
                    switch(ListView.View)
                    {
                        case System.Windows.Forms.View.LargeIcon:
                            return ListView.LargeImageList;
                        case System.Windows.Forms.View.SmallIcon:
                            return ListView.SmallImageList;
                    }
                }
                return null;
            }
        }

        public ListView ListView
        {
            get
            {
                return _listView;

            }
            set
            {
                _listView = value;
            }
        }

        /// <summary>
        /// A replacement collection needs an entry at index 0 for Text to work.
        /// </summary>
        public ListViewSubItemCollection SubItems
        {
            get
            {
                return _subItems;
            }
            set
            {
                _subItems = value;
            }
        }

        public System.Drawing.Rectangle Bounds
        {
            get
            {
                return _bounds;
            }
        }

        /// <summary>
        /// Sets the defaults and then adds the empty sub-item 0; the collection's insert hook links
        /// that sub-item back to this item.
        /// </summary>
        public ListViewItem()
        {
            try
            {
                _checked = false;
                _checkBoxVisible = true;
                _enabled = true;
                _tag = null;
                _selected = false;
                _imageIndex = -1;
                _bounds = System.Drawing.Rectangle.Empty;

                _subItems = new ListViewSubItemCollection(this);
                _subItems.Add("");
            }
            catch (Exception exc)
            {
                ExceptionHandler.GenerateException(this, "ListViewItem", exc);
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so sub-item 0 exists before Text writes
        /// to it.
        /// </summary>
        public ListViewItem(string text):this()
        {
            this.Text = text;
        }

        /// <summary>
        /// Lets code that names the nested type still compile, with an obsolete warning; it adds
        /// nothing to the namespace-level ListViewSubItem.
        /// </summary>
        [Obsolete("This class is obsolete. Use DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewSubItem instead.")]
		public class ListViewSubItem : DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewSubItem
        {
		}
    }
}
