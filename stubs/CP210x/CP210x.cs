// Stand-in for the USB bridge maker's .NET wrapper of its CP210x manufacturing library, which can't be had here.
// It holds only what the program calls: Open, bound by P/Invoke to the native library's open function
// (CP210xManufacturing.dll, installed with the maker's driver on Windows).
using System;
using System.Runtime.InteropServices;

namespace CP210x
{
    public class CP210x
    {
        [DllImport("CP210xManufacturing.dll", EntryPoint = "CP210x_Open")]
        public static extern int Open(int deviceNum, ref IntPtr handle);
    }
}
