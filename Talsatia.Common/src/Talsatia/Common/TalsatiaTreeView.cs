using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Talsatia.Common
{
    /// <summary>
    /// This class extended the C# TreeView class in order to allow
    /// users to explicitly set the checked state of a node.
    /// The IChecked interface does not get the latest state form the
    /// native WIN32 TreeView widget. The IChecked interface was causing
    /// the UI to lock up on larger trees.
    /// </summary>
    public class TalsatiaTreeView : TreeView
    {
        #region WinAPI

        /// <summary>
        /// WIN32 GDI structures that are required to work with native WIN32
        /// widgets that we are accessing.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class TVITEMA
        {
            /// <summary>
            /// Managed mirror of the native ANSI TVITEM. Field order must match, because it is
            /// marshalled sequentially.
            /// </summary>
            public uint mask = 0;
            public IntPtr hItem = IntPtr.Zero;
            public uint state = 0;
            public uint stateMask = 0;
            public uint pszText = 0;
            public int cchTextMax = 0;
            public int iImage = 0;
            public int iSelectedImage = 0;
            public int cChildren = 0;
            public uint lParam = 0;
        }

        /// <summary>
        /// WIN32 GDI constants for the TreeView control API
        /// </summary>
        private const uint TVSIL_STATE = 2;
        private const uint TVIF_STATE = 0x0008;
        private const uint TVIF_HANDLE = 0x0010;
        private const uint TV_FIRST = 0x1100;
        private const uint TVM_GETITEMA = TV_FIRST + 12;
        private const uint TVM_SETITEMA = TV_FIRST + 13;
        private const uint TVM_SETIMAGELIST = TV_FIRST + 9;
        /// <summary>
        /// Bits 12-15 of the item state hold the state image index, which the checkbox image list
        /// uses for the check state.
        /// </summary>
        private const uint TVIS_STATEIMAGEMASK = 0xF000;

        /// <summary>
        /// Import WIN32 GDI into the .NET world. This function allows us to retrieve
        /// and set the native check state of the TreeView nodes
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="zero"></param>
        /// <param name="item"> TVITEM struct </param>
        /// <returns></returns>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern uint W32GetSetCheckState(IntPtr hwnd, uint msg, uint zero, TVITEMA item);
        #endregion

        /// <summary>
        /// Set the checked state of the node
        /// </summary>
        /// <param name="node">
        /// TreeNode to modify
        /// </param>
        /// <param name="state">
        /// State to set.
        /// UnChecked
        /// Checked
        /// Indeterminate
        /// </param>
        public void SetCheckState(TreeNode node, TreeViewCheckState state)
        {
            TVITEMA tvItem = new TVITEMA();
            tvItem.mask = TVIF_STATE | TVIF_HANDLE;    // We are accessing the check state
            tvItem.hItem = node.Handle;  // Handle to the tree node we want to access
            tvItem.stateMask = TVIS_STATEIMAGEMASK; // Where the image is stored for the tree node.
            // The enum value is shifted into the state image bits. The value sent is the enum's
            // number as it stands.
            tvItem.state = (uint)IndexToStateImageMask((int)state);// The state value we want to set.

            // Set the state of the node	
            W32GetSetCheckState(Handle, TVM_SETITEMA, 0, tvItem);
        }

        /// <summary>
        /// IndexToStateImage - Take an index and return the correct state
        /// image mask.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        protected int IndexToStateImageMask(int i)
        {
            // Shifts the index into bits 12-15, e.g. index 2 gives 0x2000. Only indexes 0-15 fit
            // in TVIS_STATEIMAGEMASK.
            return i << 12;
        }
    }
}
