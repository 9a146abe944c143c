/*
 * Builds a settings list for one remote unit and keeps it in step with the unit's property bytes.
 * init_fields creates each editor widget, wires its save or selection handler, and wraps it in an
 * infoLabel row in configList. While the control is loaded, it listens to the unit's propsUpdated
 * event and copies prop_data into the widgets. User edits go out as "SetVar(name=value)" text
 * commands through the main window's cmdQ, and loading also queues a "GetProps()" request.
 */
using System;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;

using System.Linq;
using System.Windows.Media;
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
using static WpfApp3.RuleEditor_2;
using Renci.SshNet.Messages;
using System.Windows.Markup;

namespace WpfApp3
{
  /// <summary>
  /// Interaction logic for nxc1rSettings.xaml
  /// </summary>

  public partial class nxc1rSettings : UserControl
  {
    /// <summary>
    /// Unit whose prop_data is read here and to which every command is addressed.
    /// </summary>
    RemoteUnit _r;
    /// <summary>
    /// First MainWindow among the application's windows; its cmdQ carries every command sent from
    /// this control.
    /// </summary>
    MainWindow _m;

    ToggleSwitch ipMode;
    txtSaveWidget timeoutLED;
    txtSaveWidget dimlevelLED;
    txtSaveWidget timeoutMenu;
    ComboBox dispTheme;
    ComboBox dispDefault;
    txtSaveWidget cmdPort;
    txtSaveWidget evtPort;

    public nxc1rSettings(RemoteUnit r)
    {
      InitializeComponent();

      _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

      _r = r;
      init_timeout_menu();

      init_fields();
    
    }
    void updateProps(object sender, EventArgs e) {

      // BeginInvoke runs the update on the dispatcher thread that owns the widgets and returns
      // without waiting.
      this.Dispatcher.BeginInvoke(new Action(() => {
     
      // Byte 1 is a flag, and any non-zero value turns the switch on.
      ipMode.state = (_r.prop_data[1] == 0) ? false : true;

      // the device's own values are shown without being sent back to it
      dispTheme.SelectionChanged -= sendDispTheme;
      dispDefault.SelectionChanged -= sendDispDflt;
      // The bytes are used straight as indexes, which works because each combo's items are added
      // in the order of their Value strings, so index 2 is Value "2".
      dispTheme.SelectedIndex = _r.prop_data[0];
      dispDefault.SelectedIndex = _r.prop_data[4];
      dispTheme.SelectionChanged += sendDispTheme;
      dispDefault.SelectionChanged += sendDispDflt;
      // Bytes 2 and 3 are single bytes, so these timeouts show as 0 to 255.
      timeoutLED.txt.Text = _r.prop_data[2].ToString();
      timeoutMenu.txt.Text = _r.prop_data[3].ToString();

      // Each port is two bytes with the low byte first. On a little-endian machine BitConverter
      // reads index 0 as the low byte, so bytes 0x10 and 0x27 give 0x2710, which is shown as
      // 10000.
      byte [] port_bytes = new byte[2];
      port_bytes[1] = _r.prop_data[8];
      port_bytes[0] = _r.prop_data[7];

      evtPort.txt.Text = BitConverter.ToUInt16(port_bytes, 0).ToString();

      port_bytes[1] = _r.prop_data[10];
      port_bytes[0] = _r.prop_data[9];

      cmdPort.txt.Text = BitConverter.ToUInt16(port_bytes, 0).ToString();

      }));

    }

    public void init_fields()
    {
      // Each row is built the same way: create the widget with its handler wired, then wrap it
      // with an id and a caption and append it, so rows appear in this order.
      infoLabel holder;

      holder = new infoLabel("ncxName", "Name", _r.hostName, "hn");
      configList.Children.Add(holder);

      ipMode = new ToggleSwitch();
      holder = new infoLabel("nxcIPMode", "Static IP", ipMode, "gg");
      configList.Children.Add(holder);

      init_timeout_led();
      holder = new infoLabel("nxcDispTO", "Display Timeout", timeoutLED, "gg");
      configList.Children.Add(holder);

      init_timeout_menu();
      holder = new infoLabel("nxcMenuTO", "Menu Timeout", timeoutMenu, "gg");
      configList.Children.Add(holder);

      init_evtPort();
      holder = new infoLabel("nxcRNEvtPort", "RN Event Port", evtPort, "dd");
      configList.Children.Add(holder);

      init_cmdPort();
      holder = new infoLabel("ncxRNCmdPort", "RN Command Port", cmdPort, "dd");
      configList.Children.Add(holder);

      init_disp_theme();
      holder = new infoLabel("nxcColorTheme", "LCD Color Theme", dispTheme, "dd");
      configList.Children.Add(holder);

      init_disp_dflt();
      holder = new infoLabel("nxcLCDMode", "LCD Mode Default", dispDefault, "dd");
      configList.Children.Add(holder);
    }

    public void init_dimlevel_led()
    {
      dimlevelLED = new txtSaveWidget(_r);
    }

    public void init_timeout_led()
    {
      timeoutLED = new txtSaveWidget(_r);
      // The value is sent only when the widget's save button is clicked, not as it is typed.
      timeoutLED.saveMe.Click += sendDispTimeout;
    }

    public void init_timeout_menu()
    {
      timeoutMenu = new txtSaveWidget(_r);
      timeoutMenu.saveMe.Click += sendMenuTimeout;

    }

    public void init_cmdPort()
    {
      cmdPort = new txtSaveWidget(_r);
      cmdPort.saveMe.Click += saveCmdPort;
    }

    public void init_evtPort()
    {
      evtPort = new txtSaveWidget(_r);
      evtPort.saveMe.Click += saveEvtPort;
    }

    public void init_disp_theme()
    {
      // The theme options go to the device as their Value strings 0 to 4.
      dispTheme = new ComboBox();
      r_ComboBoxItem p = new r_ComboBoxItem();

      p.Text = "Green";
      p.Value = "0";
      dispTheme.Items.Add(p);

      p = new r_ComboBoxItem();
      p.Text = "Grey";
      p.Value = "1";
      dispTheme.Items.Add(p);

      p = new r_ComboBoxItem();
      p.Text = "Yellow";
      p.Value = "2";
      dispTheme.Items.Add(p);


      p = new r_ComboBoxItem();
      p.Text = "Red";
      p.Value = "3";
      dispTheme.Items.Add(p);

      p = new r_ComboBoxItem();
      p.Text = "Blue";
      p.Value = "4";
      dispTheme.Items.Add(p);

      // The handler is wired after the items are added, and adding items leaves the selection
      // empty, so setup alone sends no command.
      dispTheme.SelectionChanged += sendDispTheme;

    }

    public void init_disp_dflt()
    {
      dispDefault = new ComboBox();
      r_ComboBoxItem p = new r_ComboBoxItem();

      p.Text = "Menu";
      p.Value = "0";
      dispDefault.Items.Add(p);

      p = new r_ComboBoxItem();
      p.Text = "Volume";
      p.Value = "1";
      dispDefault.Items.Add(p);

      p = new r_ComboBoxItem();
      p.Text = "Bluetooth";
      p.Value = "2";
      dispDefault.Items.Add(p);


      dispDefault.SelectionChanged += sendDispDflt;
    }

    private void sendDispTheme(object sender, SelectionChangedEventArgs e)
    {
      var item = (r_ComboBoxItem)((ComboBox)sender).SelectedItem;

      // Sends the chosen item's Value, so picking Red queues "SetVar(dispTheme=3)".
      _m.cmdQ.add2Q(_r, "SetVar(dispTheme=" + item.Value + ")", 1, 0, null);
    }

    private void sendDispDflt(object sender, SelectionChangedEventArgs e)
    {
      var item = (r_ComboBoxItem)((ComboBox)sender).SelectedItem;

      // Picking Bluetooth queues "SetVar(dispModeDflt=2)".
      _m.cmdQ.add2Q(_r, "SetVar(dispModeDflt=" + item.Value + ")", 1, 0, null);
    }

    private void sendMenuTimeout(object sender, RoutedEventArgs e)
    {
      // The button sits inside a txtSaveWidget. Walking up the logical tree to the first
      // UserControl finds that widget, and its txt holds the value to send.
      DependencyObject parent = ((Button)sender).Parent;
      while (!(parent is UserControl))
      {
        parent = LogicalTreeHelper.GetParent(parent);
      }
      // The text goes out as typed, so "30" queues "SetVar(menuTO=30)".
      _m.cmdQ.add2Q(_r, "SetVar(menuTO=" + ((txtSaveWidget)parent).txt.Text + ")", 1, 0, null);
    }

    private void sendDispTimeout(object sender, RoutedEventArgs e)
    {
      DependencyObject parent = ((Button)sender).Parent;
      while (!(parent is UserControl))
      {
        parent = LogicalTreeHelper.GetParent(parent);
      }
      _m.cmdQ.add2Q(_r, "SetVar(dispTO=" + ((txtSaveWidget)parent).txt.Text + ")", 1, 0, null);
    }

    private void saveEvtPort(object sender, RoutedEventArgs e)
    {
      DependencyObject parent = ((Button)sender).Parent;
      while (!(parent is UserControl))
      {
        parent = LogicalTreeHelper.GetParent(parent);
      }
      // Uses the same ancestor walk as the timeout handlers. The port is sent as decimal text, not
      // as the two bytes it is read back as.
      _m.cmdQ.add2Q(_r, "SetVar(evtPort=" + ((txtSaveWidget)parent).txt.Text + ")", 1, 0, null);
    }

    private void saveCmdPort(object sender, RoutedEventArgs e)
    {
      DependencyObject parent = ((Button)sender).Parent;
      while (!(parent is UserControl))
      {
        parent = LogicalTreeHelper.GetParent(parent);
      }
      _m.cmdQ.add2Q(_r, "SetVar(cmdPort=" + ((txtSaveWidget)parent).txt.Text + ")", 1, 0, null);
    }

    private void _Loaded(object sender, RoutedEventArgs e)
    {
      // followed while loaded, so a reload subscribes again after _Unloaded
      _r.propsUpdated += updateProps;
      // Subscribing before GetProps is queued means any propsUpdated raised after the request
      // reaches updateProps.
      _m.cmdQ.add2Q(_r, "GetProps()", 1, 0, null);
    }

    private void _Unloaded(object sender, RoutedEventArgs e)
    {
      // Detaching here stops a control that has left the tree from being updated by the unit.
      _r.propsUpdated -= updateProps;
    }

  }

}
