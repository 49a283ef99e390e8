using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using Microsoft.Win32;
using System.IO;

namespace Talsatia.Common
{
    /// <summary>
    /// A ListView that sorts by column with header arrows, stretches its last column to fill the
    /// width, copies with Ctrl+C, and exports to CSV.
    /// </summary>
    public class TalsatiaListView : System.Windows.Forms.ListView
    {
        /// <summary>
        /// Base constructor
        /// </summary>
        public TalsatiaListView()
        {
            ColumnClick += new ColumnClickEventHandler(ColumnClickHandler);
            KeyDown += new KeyEventHandler(KeyDownHandler);
            Resize += new EventHandler(ResizeHandler);
        }

        /// <summary>
        /// Save the control's column widths using the control's name as the 
        /// registry key
        /// </summary>
        public void SaveColumnWidths()
        {
            SaveColumnWidths(NVS.REG_PATH + "\\" + Name);
        }

        /// <summary>
        /// Save the control's column widths
        /// </summary>
        /// <param name="key">
        /// Registry key where information will be stored
        /// </param>
        public void SaveColumnWidths(string key)
        {
            // Writes one ColumnWidth_N value per column, indexed by column position.
            for (int i = 0; i < Columns.Count; i++)
            {
                RegistryKey regKey = Registry.CurrentUser.CreateSubKey(key);

                if (regKey != null)
                {
                    regKey.SetValue("ColumnWidth_" + i, Columns[i].Width);
                    regKey.Close();
                }
            }
        }

        /// <summary>
        /// Load the column widths from the registry with the control's name.
        /// </summary>
        public void LoadColumnWidths()
        {
            LoadColumnWidths(NVS.REG_PATH + "\\" + Name);
        }

        /// <summary>
        /// Load the column widhts from the registry
        /// </summary>
        /// <param name="key">
        /// Registry key where information was stored
        /// </param>
        public void LoadColumnWidths(string key)
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                RegistryKey regKey = Registry.CurrentUser.CreateSubKey(key);

                if (regKey != null)
                {
                    object val = regKey.GetValue("ColumnWidth_" + i);
                    // Only DWORD values are applied. Missing or differently typed values leave the
                    // current width unchanged.
                    if (val != null && val is int)
                    {
                        Columns[i].Width = Convert.ToInt32(val);
                    }
                    regKey.Close();
                }
            }
        }

        /// <summary>
        /// Writes the title, a blank line, a header row, then one row per item, with fields
        /// separated by ", ".
        /// </summary>
        public void Export(string title, string filename)
        {
            StreamWriter writer = null;
            try
            {
                writer = new StreamWriter(filename);

                // Write title
                writer.WriteLine(title);

                // Write a blank line
                writer.WriteLine("");

                // write headers
                bool first = true;
                foreach (ColumnHeader header in Columns)
                {
                    if (first)
                    {
                        writer.Write(header.Text);
                        first = false;
                    }
                    else
                    {
                        // Header text is written as-is, so a comma in a header adds an extra
                        // field.
                        writer.Write(", " + header.Text);
                    }
                }
                writer.WriteLine("");

                // write data
                foreach (ListViewItem item in Items)
                {
                    first = true;
                    foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
                    {
                        // Commas are stripped from cell text rather than quoted, so values like
                        // "1,024" export as "1024" and the columns stay aligned.
                        String txt = subItem.Text.Replace(",", "");
                        if (first)
                        {
                            writer.Write(txt);
                            first = false;
                        }
                        else
                        {
                            writer.Write(", " + txt);
                        }
                    }
                    writer.WriteLine("");
                }
                // The writer is closed in finally so the file is released even if a write throws.
                writer.Flush();
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        #region Event Handlers

        /// <summary>
        /// Override to specialize the handling of events on the control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void KeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.C && SelectedItems.Count > 0)
            {
                // Copies the selected rows, a line each, with their cells separated by ", " as
                // Export writes them.
                string text = "";
                foreach (ListViewItem item in SelectedItems)
                {
                    foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
                        text += (subItem == item.SubItems[0] ? "" : ", ") + subItem.Text;
                    text += "\r\n";
                }
                Clipboard.SetDataObject(text);
            }
        }

        /// <summary>
        /// Sort the list by the clicked column. Clicking the current sort
        /// column again reverses the sort direction.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnClickHandler(object sender, ColumnClickEventArgs e)
        {
            // The cursor is reset after the catch, so it returns to normal even when sorting
            // fails.
            Cursor = Cursors.WaitCursor;
            try
            {
                TalsatiaListViewSorter sorter = ListViewItemSorter as TalsatiaListViewSorter;
                if (sorter != null)
                {
                    // Clicking the current column toggles the direction. A new column keeps the
                    // previous direction.
                    if (sorter.column == e.Column)
                    {
                        sorter.sortAscending = !sorter.sortAscending;
                    }
                    sorter.column = e.Column;
                    // Sorting only happens when the item sorter is a TalsatiaListViewSorter. Any
                    // other comparer is ignored here.
                    Sort();
                    SetIcons(sorter.sortAscending, sorter.column);
                }
            }
            catch (Exception ex)
            {
                TalsatiaMsg.DisplayError(null, ex.Message);
            }
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Stretch the last column so the columns fill the client area
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResizeHandler(object sender, EventArgs e)
        {
            if (Columns.Count == 0)
            {
                return;
            }

            int usedWidth = 0;
            for (int i = 0; i < Columns.Count - 1; i++)
            {
                usedWidth += Columns[i].Width;
            }
            // The last column takes whatever width remains, so it can become very narrow or
            // negative if the other columns already exceed the client width.
            Columns[Columns.Count - 1].Width = ClientSize.Width - usedWidth;
        }
        #endregion

        #region WinAPI

        /// <summary>
        /// Managed mirrors of the native LVITEM and HDITEM. Field order must match the native
        /// layout because they are marshalled sequentially.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class LVITEM
        {
            public uint mask = 0;
            public int iItem = 0;
            public int iSubItem = 0;
            public uint state = 0;
            public uint stateMask = 0;
            public IntPtr pszText = IntPtr.Zero;
            public int cchTextMax = 0;
            public int iImage = 0;
            public IntPtr lParam = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class HDITEM
        {
            public uint mask = 0;
            public int cxy = 0;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pszText = null;
            public IntPtr hbm = IntPtr.Zero;
            public int cchTextMax = 0;
            public int fmt = 0;
            public int lParam = 0;
            public int iImage = 0;
            public int iOrder = 0;
        }

        /// <summary>
        /// These constants are used when calling the WIN32 API functions.
        /// </summary>
        private const uint LVIF_IMAGE = 0x0002;
        /// <summary>
        /// LVM_ messages are offsets from 0x1000 and HDM_ messages offsets from 0x1200.
        /// </summary>
        private const uint LVM_SETITEM = 0x1000 + 6;
        private const uint LVM_GETHEADER = 0x1000 + 31;
        private const uint LVM_SETEXTENDEDLISTVIEWSTYLE = 0x1000 + 54;
        private const uint LVS_EX_SUBITEMIMAGES = 0x0002;
        private const uint HDM_GETITEM = 0x1200 + 11;
        private const uint HDM_SETITEM = 0x1200 + 12;
        private const uint HDI_TEXT = 0x0002;
        private const uint HDI_FORMAT = 0x0004;
        private const uint HDI_BITMAP = 0x0010;
        private const uint HDF_SORTDOWN = 0x0200;
        private const uint HDF_SORTUP = 0x0400;
        private const int HDF_BITMAP_ON_RIGHT = 0x1000;
        private const int HDF_BITMAP = 0x2000;
        private const int HDF_STRING = 0x4000;

        /// <summary>
        /// To call WIN32 API functions you need to access the native 
        /// Windows GDI object handle that is stored in the WIN32 controls.
        /// In this case, we need the Handle for the Listview control so we can
        /// call W32SetLVItem.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern uint W32SetLVItem(IntPtr hwnd, uint msg, uint zero, LVITEM item);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern uint W32SetLVStyleEx(IntPtr hwnd, uint msg, uint wparam, uint lparam);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr W32GetLVHeader(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr W32GetLVHeaderItem(IntPtr hwnd, uint msg, IntPtr wParam, HDITEM lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr W32SetLVHeaderItem(IntPtr hwnd, uint msg, IntPtr wParam, HDITEM lParam);

        /// <summary>
        /// Set the control's style so that it understand the LVITEM.iImage
        /// attribute.
        /// </summary>
        public void SetSubItemImages()
        {
            uint mask = LVS_EX_SUBITEMIMAGES;
            // The wParam mask limits the change to the sub-item image bit, so other extended
            // styles are kept.
            W32SetLVStyleEx(Handle, LVM_SETEXTENDEDLISTVIEWSTYLE, mask, mask);
        }

        /// <summary>
        /// Invokes WIN32 API function using the control's window handle 
        /// to set the sub-item's image.  Use the native interface since 
        /// the .NET inteface doesn't support setting sub-item images.
        /// </summary>
        /// <param name="lvItem">
        /// ListViewItem to set
        /// </param>
        /// <param name="subItemIndex">
        /// Sub-item index to set to -1 unsets the sub-item
        /// </param>
        /// <param name="imageIndex">
        /// Index into the control's Small Image List
        /// </param>
        public void SetLVItemImage(ListViewItem lvItem, int subItemIndex, int imageIndex)
        {
            LVITEM item = new LVITEM();
            item.mask = LVIF_IMAGE;
            item.iItem = lvItem.Index;
            item.iSubItem = subItemIndex;
            // LVIF_IMAGE is the only mask flag set, so only the image changes. imageIndex refers
            // to the small image list.
            item.iImage = imageIndex;

            W32SetLVItem(Handle, LVM_SETITEM, 0, item);
        }

        /// <summary>
        /// Clear a sub-items image
        /// </summary>
        /// <param name="lvItem"></param>
        /// <param name="subItemIndex"></param>
        public void ClearLVItemImage(ListViewItem lvItem, int subItemIndex)
        {
            LVITEM item = new LVITEM();
            item.mask = LVIF_IMAGE;
            item.iItem = lvItem.Index;
            item.iSubItem = subItemIndex;
            // An image index of -1 shows no image in that cell.
            item.iImage = -1;

            W32SetLVItem(Handle, LVM_SETITEM, 0, item);
        }
        #endregion

        #region Column Sorting

        /// <summary>
        /// Update the column headers so they show the correct icons
        /// </summary>
        public void UpdateHeaders()
        {
            TalsatiaListViewSorter sorter = ListViewItemSorter as TalsatiaListViewSorter;
            if (sorter != null)
            {
                SetIcons(sorter.sortAscending, sorter.column);
            }
        }

        private Bitmap upBM = null;
        private Bitmap downBM = null;
        private IntPtr upHbm = IntPtr.Zero;
        private IntPtr downHbm = IntPtr.Zero;

        /// <summary>
        /// Draws an 8x8 triangle arrow with system colours.
        /// </summary>
        private Bitmap GetBitmap(bool Ascending)
        {
            Bitmap bm = new Bitmap(8, 8);
            Graphics g = Graphics.FromImage(bm);

            g.FillRectangle(SystemBrushes.ControlLightLight, 0, 0, 8, 8);
            Pen lightPen = SystemPens.ControlLight;
            Pen darkPen = SystemPens.ControlDarkDark;

            if (Ascending)
            {
                g.DrawLine(lightPen, 0, 7, 7, 7);
                g.DrawLine(lightPen, 7, 7, 4, 0);
                g.DrawLine(darkPen, 3, 0, 0, 7);
            }
            else
            {
                g.DrawLine(lightPen, 4, 7, 7, 0);
                g.DrawLine(darkPen, 3, 7, 0, 0);
                g.DrawLine(darkPen, 0, 0, 7, 0);
            }
            g.Dispose();

            return bm;
        }

        /// <summary>
        /// Set the icons in the column headers
        /// </summary>
        /// <param name="sortAscending"></param>
        /// <param name="column"></param>
        private void SetIcons(bool sortAscending, int column)
        {
            IntPtr headerHandle = W32GetLVHeader(Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);

            if (headerHandle.Equals(IntPtr.Zero))
            {
                return;
            }

            // Both bitmaps and their GDI handles are created once on first use and reused.
            if( upBM == null )
            {
                upBM = GetBitmap( true );
                downBM = GetBitmap( false );
                upHbm = upBM.GetHbitmap();
                downHbm = downBM.GetHbitmap();
            }

            HDITEM hditem = new HDITEM();
            hditem.mask = (HDI_FORMAT | HDI_BITMAP);

            for (int i = 0; i < Columns.Count; i++)
            {
                // HDM_GETITEM reads the current fmt first so the OR below keeps the column's
                // existing alignment flags.
                if (W32GetLVHeaderItem(headerHandle, HDM_GETITEM, new IntPtr(i), hditem).ToInt32() > 0)
                {
                    hditem.mask = (HDI_FORMAT | HDI_BITMAP);
                    // Clearing hbm removes the arrow from every column except the sorted one.
                    hditem.hbm = IntPtr.Zero;
                    if (i == column)
                    {
                        hditem.fmt |= (HDF_STRING | HDF_BITMAP | HDF_BITMAP_ON_RIGHT);
                        if (sortAscending)
                        {
                            hditem.hbm = upHbm;
                        }
                        else
                        {
                            hditem.hbm = downHbm;
                        }
                    }
                    else
                    {
                        hditem.fmt |= HDF_STRING;
                    }
                    W32SetLVHeaderItem(headerHandle, HDM_SETITEM, new IntPtr(i), hditem);
                }
            }
        }
        #endregion
    }
}
