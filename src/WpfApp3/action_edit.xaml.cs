/*
 * Displays and edits one rule held as a raw byte buffer for a remote unit. The buffer is read
 * through the main window's DU helpers at fixed offsets: preset mask at 0, rule type at 18,
 * strings and channel numbers further on. When the user edits, a RuleEditor_2 window opens on this
 * control. Saving sends a "SetRule" command through the main window's command queue, closes the
 * editor view, and then queues a "GetRule" so the label can be rebuilt once the unit answers.
 */
namespace WpfApp3
{
  using System;
  using System.Linq;
  using System.Text;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using Microsoft.Web.WebView2.Core;
  using Microsoft.Web.WebView2.Wpf;

  /// <summary>
  /// Interaction logic for action_edit.xaml
  /// </summary>

  public partial class action_edit : UserControl
  {
    MainWindow _m;

    /// <summary>
    /// Rule body, 270 bytes, copied as-is after the command header in save_rule; every getter and
    /// pretty_print reads from it.
    /// </summary>
    public byte[] raw_data = new byte[270];
    public RemoteUnit _r;
    public RemoteUnit _c;
    public RemoteUnit _r_target;
    public nmc1rPresets _p;
    public nxc1rPresetEditor _pree;
    /// <summary>
    /// Sent as a single byte in both SetRule and GetRule, so only its low 8 bits reach the unit.
    /// </summary>
    public ushort _rule_id;
    public ushort _rule_type;
    public ushort rule_type;
    public ushort preset_map;

    public action_edit(RemoteUnit r)
    {
      InitializeComponent();
      _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

      _r = r;

      // raw_data is still all zero here, so the label shows the rule type 0 text, "Unknown Rule",
      // until the buffer is filled and refresh is called.
      description.Content = pretty_print();
    }

    private void edit_action_item(object sender, RoutedEventArgs e)
    {
      // Only one editor is opened at a time: a non-empty holder means an edit is already shown.
      // The label is refreshed first so the editor starts from the current buffer, and closing the
      // editor window only restores the description view, without a reload.
      if (rule_edit_holder.Children.Count == 0)
      {
        Thread.Sleep(550);
        refresh(); // make sure we are current 
        RuleEditor_2 editor = new RuleEditor_2(this, _pree);
        editor.Closed += (s, ev) => edit_action_item_close_no_save(null, null);

        editor.Show();
        rule_descr_holder.Visibility = Visibility.Collapsed;
        rule_edit_holder.Visibility = Visibility.Visible;

      }


    }

    public void edit_action_item_close(object sender, RoutedEventArgs e)
    {
      rule_edit_holder.Children.Clear();
      rule_descr_holder.Visibility = Visibility.Visible;
      rule_edit_holder.Visibility = Visibility.Collapsed;
      this.Height = 55;
      GC.Collect();

      // A reload is requested after closing unless the rule id is 99.
      if (_rule_id != 99)
      {
        reload_rule();
      }
    }

    public void edit_action_item_close_no_save(object sender, RoutedEventArgs e)
    {
      rule_edit_holder.Children.Clear();
      rule_descr_holder.Visibility = Visibility.Visible;
      rule_edit_holder.Visibility = Visibility.Collapsed;
      this.Height = 55;
    }

    public void save_rule()
    {
      int i = 0;
      // Packet layout: the 7 ASCII bytes "SetRule", then the rule id byte at index 7, then the
      // 270-byte raw_data at 8..277. The rest of the 280-byte array stays zero from Array.Clear.
      byte[] cmd = System.Text.Encoding.ASCII.GetBytes("SetRule");
      byte[] olist = new byte[280];

      Array.Clear(olist, 0, olist.Length);

      Buffer.BlockCopy(cmd, 0, olist, i, cmd.Length);
      i = i + cmd.Length;

      olist[i++] = (byte)_rule_id;

      Array.Copy(raw_data, 0, olist, i, raw_data.Length);

      GC.Collect();

      _m.cmdQ.add2Q(_r, olist, 1, 70, null);
      // The close runs later on the dispatcher, after the command is queued; because _rule_id is
      // not 99 in that case, it also queues a GetRule.
      this.Dispatcher.BeginInvoke(new Action(() => edit_action_item_close(null, null)));
    }

    public void reload_rule()
    {
      byte[] olist = Encoding.ASCII.GetBytes("GetRule ");
      ushort rule_id = get_rule_id();

      // "GetRule " is 8 bytes, and the trailing space at index 7 is overwritten with the rule id
      // byte.
      olist[7] = (byte)rule_id;
      _m.cmdQ.add2Q(_r, olist, 1, 0, null);
    }

    public void reset()
    {
      // Zeroes the whole rule, so the preset mask and rule type read back as 0, then closes the
      // editor view the same way a save does.
      Array.Clear(raw_data, 0, raw_data.Length);
      this.Dispatcher.BeginInvoke(new Action(() => edit_action_item_close(null, null)));


    }

    public void delete_action_item(object sender, RoutedEventArgs e)
    {
      ushort mask = get_preset_mask();
      // Clears the current preset's bit, taken from the editor's preset or else the presets
      // panel's. With preset 3 the bit is 1 << 2 = 0x0004, so mask 0x0007 becomes 0x0003. With
      // neither source, every bit is cleared. The cleared mask is then written back and saved.
      ushort pmask = (ushort)(_pree != null ? 1 << _pree._preset - 1 : _p != null ? 1 << _p.preset_current - 1 : 0xffff);
      mask &= (ushort)~pmask;
      _m.DU.danteSet16bitInt(0, raw_data, mask);
      save_rule();
    }

    public void refresh()
    {
      description.Content = pretty_print();
    }

    public ushort get_rule_id()
    {
      return _rule_id;
    }

    public void set_preset_mask(ushort preset)
    {
      ushort mask = get_preset_mask();
      // Presets are 1-based bit positions: preset 1 sets 0x0001 and preset 4 sets 0x0008. Bits
      // already set are kept.
      mask |= (ushort)(1 << (preset - 1));
      _m.DU.danteSet16bitInt(0, raw_data, mask);
    }

    public ushort get_preset_mask()
    {
       return ((ushort)_m.DU.danteGet16bitInt(0, raw_data));
    }

    public ushort get_rule_type()
    {
      // The rule type occupies the 16-bit field at offset 18; the values 1 to 4 are the ones the
      // two switches below name.
      return ((ushort)_m.DU.danteGet16bitInt(18, raw_data));
    }

    public string get_rule_type_string()
    {
      switch (get_rule_type())
      {
        case 1: return "ELRIVEL Config Commands";
        case 2: return "Set Dante Routing";
        case 3: return "Clear Dante Routing";
        case 4: return "Local Config Command";
      }
      return "Unknown Rule";
    }

    public string pretty_print()
    {
      if (get_rule_type() == 1)
        return "ELRIVEL Config Commands to " + _m.DU.danteGetString(20, raw_data);
      if (get_rule_type() == 2)
        return pretty_print_route();
      if (get_rule_type() == 3)
        return pretty_print_clear();
      if (get_rule_type() == 4)
        return "Local Config Command";
      return "Unknown Rule";
    }

    private string pretty_print_route()
    {
      string result = "Set Dante Routing on " + _m.DU.danteGetString(20, raw_data);

      // Also fills the two detail labels, one per route. The channel at 84 goes with the strings
      // at 52 and 86, and the channel at 150 goes with the strings at 118 and 152.
      description_1.Content = " Chan " + _m.DU.danteGet16bitInt(84, raw_data).ToString() + " to " + _m.DU.danteGetString(52, raw_data) + "/" + _m.DU.danteGetString(86, raw_data);
      description_2.Content = " Chan " + _m.DU.danteGet16bitInt(150, raw_data).ToString() + " to " + _m.DU.danteGetString(118, raw_data) + "/" + _m.DU.danteGetString(152, raw_data);

      return result;
    }

    private string pretty_print_clear()
    {
      this.Height = 55;
      string c1 = _m.DU.danteGet16bitInt(84, raw_data).ToString();
      string c2 = _m.DU.danteGet16bitInt(150, raw_data).ToString();
      string c3 = _m.DU.danteGet16bitInt(184, raw_data).ToString();
      string c4 = _m.DU.danteGet16bitInt(186, raw_data).ToString();

      // Four 16-bit channel fields at 84, 150, 184 and 186 are listed, and any that read 0 are
      // left out. For example, 3, 0, 0, 7 gives "... channel(s) 3 7 ".
      string result = "Clear Dante Routing on " + _m.DU.danteGetString(20, raw_data) + " channel(s) ";

      if (c1 != "0")
        result = result + c1 + " ";

      if (c2 != "0")
        result = result + c2 + " ";

      if (c3 != "0")
        result = result + c3 + " ";

      if (c4 != "0")
        result = result + c4 + " ";


      return result;
    }
  }
}
