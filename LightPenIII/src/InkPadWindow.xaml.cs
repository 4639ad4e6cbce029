/*
 * Declares the shared constants and interop shapes for the ink pad window: the canvas size, the
 * SetWindowPos flag bits and topmost handle, a routed Clear command, custom window message
 * numbers, and the layouts for a shell-execute record, a stroke container and a window rectangle.
 * It holds declarations only, with no logic.
 */
using System;
using System.Drawing;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SDText = System.Drawing.Text;
using System.Windows.Ink;
using System.Printing;
using System.Windows.Media;
using Image = System.Windows.Controls.Image;
using System.Timers;

namespace LightPenIII {
    /// <summary>
    /// InkPadWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class InkPadWindow : Window {
        /// <summary>
        /// The fixed canvas is 1536 by 960, a 8:5 aspect ratio.
        /// </summary>
        public static readonly double widthCanvas = 1536;
        public static readonly double heightCanvas = 960;
        /// <summary>
        /// These match the Win32 SetWindowPos flag bits and combine with bitwise OR; for example,
        /// NOMOVE | NOSIZE gives 0x3.
        /// </summary>
        public static readonly uint SWP_NOMOVE = 0x2;
        public static readonly uint SWP_NOSIZE = 0x1;
        public static readonly uint SWP_ASYNCWINDOWPOS = 0x4000;
        public static readonly uint SWP_NOZORDER = 0x4;
        public static readonly uint SWP_FRAMECHANGED = 0x20;
        /// <summary>
        /// Minus one is the Win32 handle value that places a window above all non-topmost windows.
        /// </summary>
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        public static readonly RoutedCommand ClearCommand =
          new RoutedCommand("Clear", typeof(InkPadWindow));

        /// <summary>
        /// The side messages use decimal values, and the rest use hex values from 0x8002, inside
        /// the 0x8000–0xBFFF application range; WM_AP2 is therefore 0x8010, not 0x800A.
        /// </summary>
        public enum SideMessages {
            WM_RIGHTSIDE = 1111,
            WM_LEFTSIDE = 1112,
            WM_TOPSIDE = 1113,
            WM_BOTTOMSIDE = 1114,
            WM_LP3CLOSE = 0x8002,
            WM_SPOTLIGHT = 0x8003,
            WM_TRANSFER = 0x8004,
            WM_CLEAR = 0x8005,
            WM_Capture = 0x8006,
            WM_ReDraw = 0x8007,
            WM_AP = 0x8008,
            WM_AP1 = 0x8009,
            WM_AP2 = 0x8010,
            WM_MouseMode = 0x8011,
            WM_PenMode = 0x8012,
            WM_SendUndo = 0x8013,
            WM_SendRedo = 0x8014,
            WM_ShowToolBar = 0x8015,
            WM_HideToolBar = 0x8016,
            WM_ReStart = 0x8017,
        }
        /// <summary>
        /// Each inner array holds the points of one stroke.
        /// </summary>
        public sealed class MyCustomStrokes {
            public System.Windows.Point[][] StrokeCollection;
        }
        /// <summary>
        /// Sequential layout keeps this field order when the class is marshaled to native code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SHELLEXECUTEINFO {
            public int cbSize = 60;
            public int fMask;
            public int hwnd;
            public string lpVerb;
            public string lpFile;
            public string lpParameters;
            public string lpDirectory;
            public int nShow;
            public int hInstApp;
            public int lpIDList;
            public string lpClass;
            public int hkeyClass;
            public int dwHotKey;
            public int hIcon;
            public int hProcess;
        }
        /// <summary>
        /// Width is right minus left; for example, left 100 and right 1636 give 1536.
        /// </summary>
        public struct RECT {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
    }
}
