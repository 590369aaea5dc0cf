/*
 * Declares one cdecl native call into STM32F3XX_Upgrded_Online.dll that takes comName, comBaud,
 * passwd and fileName and returns an int.
 */
using System.Runtime.InteropServices;

namespace PriviNix.RadarUpdateTools.Radar
{
    class RadarCAR25SDK
    {
        [DllImport("STM32F3XX_Upgrded_Online.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int stm32f3xx_upgrade_file(char[] comName, int comBaud, char[] passwd, char[] fileName);
    }
}
