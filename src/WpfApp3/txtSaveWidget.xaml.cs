/*
 * Shows one editable value for a remote unit in its txt box next to a save button. The owning
 * control wires the button and reads txt back. set_prop_val can also fill txt from raw bytes in a
 * named format.
 */
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;

using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Policy;
using Microsoft.Win32;
using Page = System.Windows.Controls.Page;
using System.Windows.Media.TextFormatting;
using System.Net.NetworkInformation;
using Microsoft.Web.WebView2.Wpf;
using System.Net.WebSockets;
using Renci.SshNet.Common;
using Microsoft.Web.WebView2.Core;
using static WpfApp3.MainWindow;
using Renci.SshNet.Messages;
using System.Windows.Markup;

namespace WpfApp3
{
  /// <summary>
  /// Interaction logic for txtSaveWidget.xaml
  /// </summary>

  public partial class txtSaveWidget : UserControl
  {
    RemoteUnit _r;
    MainWindow _m;

    public txtSaveWidget(RemoteUnit r)
    {
      InitializeComponent();
      _r = r;
      _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
    }

    public void set_prop_val (byte[] _data, string disp_fmt)
    {
      // Formats are checked one by one, reading from byte 0. A name that matches none leaves txt
      // unchanged, and U8 uses only the first byte.
      if (disp_fmt == "U8")
      {
        uint temp8 = _data[0];
        txt.Text = temp8.ToString();
      }
      if (disp_fmt == "U16")
      {
        ushort temp16 = (ushort)_m.DU.danteGet16bitInt(0, _data);
        txt.Text = temp16.ToString();
      }
      if (disp_fmt == "HEX32")
      {
        uint temp32 = (uint)_m.DU.danteGet32bitInt(0, _data);
        // X08 pads the value to eight upper-case hex digits, so 255 shows as 0x000000FF.
        txt.Text = "0x" + temp32.ToString("X08");
      }
      if (disp_fmt == "ASCII")
      {
        string temp32 = _m.DU.danteGetString(0, _data);
        txt.Text = temp32;
      }
    }

  }
}
