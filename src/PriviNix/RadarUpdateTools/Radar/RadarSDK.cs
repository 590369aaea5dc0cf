/*
 * Declares cdecl P/Invoke entry points into DSP28335_Upgrade_Online.dll. Each takes a char-array
 * port name and an int baud rate, plus a password, file name or sector where needed, and returns
 * an int status or a VER_TYPE. UpdateError turns one of those int statuses into a message box and
 * reports whether it was 0.
 */
using System.Runtime.InteropServices;
using System.Windows;
using PriviNix.RadarUpdateTools.Multilanguage;

namespace PriviNix.RadarUpdateTools.Radar
{
    internal class RadarSDK
    {
        /// <summary>
        /// Sequential struct returned by value from read_version_user_api; str carries no MarshalAs
        /// attribute, so no inline length is declared for it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VER_TYPE
        {
            public int version;
            public byte[] str;
        }

        /// <summary>
        /// With no CharSet given, the char[] arguments marshal as Ansi. Under Cdecl the caller
        /// cleans the stack, and every import in this class shares both settings.
        /// </summary>
        [DllImport("DSP28335_Upgrade_Online.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int upgraded_online_file(char[] comName, int comBaud, char[] passwd, char[] fileName);

        [DllImport("DSP28335_Upgrade_Online.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int stop_sample_api(char[] comName, int comBaud);

        [DllImport("DSP28335_Upgrade_Online.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int enter_update_api(char[] comName, int comBaud);

        [DllImport("DSP28335_Upgrade_Online.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int send_csm_api(char[] comName, int comBaud, char[] passwd);

        [DllImport("DSP28335_Upgrade_Online.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int erase_flash_api(char[] comName, int comBaud, int sector);

        [DllImport("DSP28335_Upgrade_Online.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int send_app_api(char[] comName, int comBaud, char[] fileName);

        [DllImport("DSP28335_Upgrade_Online.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int start_update_api(char[] comName, int comBaud);

        [DllImport("DSP28335_Upgrade_Online.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int read_version_api(char[] comName, int comBaud);

        [DllImport("DSP28335_Upgrade_Online.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int read_user_api(char[] comName, int comBaud);

        [DllImport("DSP28335_Upgrade_Online.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern VER_TYPE read_version_user_api(char[] comName, int comBaud);

        /// <summary>
        /// Calls MainWindow.Multi first, then shows one message per listed code. Several codes
        /// share a message: -3 and -13 show ErrorDevice, -6 and -16 ErrorFormat, and -19 and -20
        /// ErrorNormal. Codes not listed, such as -12 or 1, show nothing.
        /// </summary>
        public static bool UpdateError(int upgraded)
        {

            MainWindow.Multi();
            switch (upgraded)
            {
                case 0:
                    MessageBox.Show(StringResource.ErrorSuccessful);
                    break;
                case -1:
                    MessageBox.Show(StringResource.ErrorWrong);
                    break;
                case -2:
                    MessageBox.Show(StringResource.ErrorCurrent);
                    break;
                case -3:
                    MessageBox.Show(StringResource.ErrorDevice);
                    break;
                case -4:
                    MessageBox.Show(StringResource.ErrorErase);
                    break;
                case -5:
                    MessageBox.Show(StringResource.ErrorWrite);
                    break;
                case -6:
                    MessageBox.Show(StringResource.ErrorFormat);
                    break;
                case -7:
                    MessageBox.Show(StringResource.Error);
                    break;
                case -8:
                    MessageBox.Show(StringResource.ErrorOther);
                    break;
                case -9:
                    MessageBox.Show(StringResource.ErrorConn);
                    break;
                case -10:
                    MessageBox.Show(StringResource.ErrorUpGrade);
                    break;
                case -11:
                    MessageBox.Show(StringResource.ErrorReturn);
                    break;
                case -13:
                    MessageBox.Show(StringResource.ErrorDevice);
                    break;
                case -16:
                    MessageBox.Show(StringResource.ErrorFormat);
                    break;
                case -19:
                    MessageBox.Show(StringResource.ErrorNormal);
                    break;
                case -20:
                    MessageBox.Show(StringResource.ErrorNormal);
                    break;
            }
            // The return does not depend on the switch: only 0 (which shows ErrorSuccessful) gives
            // true, and every other value gives false.
            if (upgraded == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
