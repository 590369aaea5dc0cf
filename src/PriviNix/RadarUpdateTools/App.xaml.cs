/*
 * WPF application class whose constructor only runs the base Application constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace PriviNix.RadarUpdateTools
{
    public class App : System.Windows.Application
    {
        public App() : base() 
        {
        }
    }
}
