/*
 * Sends a numbered notice and a token to a platform window through WM_COPYDATA. One shared
 * instance is made on the first call to Instance and keeps the window handle and token that Init
 * stores. SendMsg reads them, so Init must come first; until then, or while the handle is 0,
 * SendMsg sends nothing.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace GameLuncher
{
    //通知平台窗口
    public class MsgHandler
    {
        public enum SendMsgType
        {
            PATCH_DOWNDING = 1,
        }

        private const int WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        [DllImport("user32")]
        private static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        private static MsgHandler instance = null;
        private int winid;
        private string token;

        public static MsgHandler Instance()
        {
            if (instance == null)
            {
                instance = new MsgHandler();
            }
            return instance;
        }

        public void Init(int winid, string token)
        {
            this.winid = winid;
            this.token = token;
        }

        public void SendMsg(SendMsgType type)
        {
            if (winid == 0)
            {
                return;
            }
            COPYDATASTRUCT data = new COPYDATASTRUCT();
            data.dwData = (IntPtr)(int)type;
            data.lpData = token;
            // The token's byte length in the system ANSI code page, plus one for the terminating
            // null that LPStr marshaling adds; the token abc gives 4 and a null token gives 0.
            data.cbData = token == null ? 0 : Encoding.Default.GetByteCount(token) + 1;
            SendMessage((IntPtr)winid, WM_COPYDATA, IntPtr.Zero, ref data);
        }
    }
}
