/*
 * Shows one control action for rule index _idx, and its load_ActionEditor handler puts an
 * action_edit for that rule into the parent ControlActions pane.
 */
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.Dynamic;
using System.Timers;

namespace WpfApp3
{
  public partial class ControlActionMain : UserControl
  {
    ushort _idx;
    RemoteUnit _r;
    ControlActions _p;

    public ControlActionMain(ushort idx, RemoteUnit r, ControlActions p)
    {
      InitializeComponent();
      _r = r;
      _idx = idx;
      _p = p;
    }

    private void load_ActionEditor(object sender, RoutedEventArgs e)
    {
      action_edit ae = new action_edit(_r);
      ae._rule_id = _idx;
      // Clearing the pane first means only this rule's editor is shown.
      _p.action_edit_pane.Children.Clear();
      _p.action_edit_pane.Children.Add(ae);
      ae.reload_rule();
    }
  }
}
