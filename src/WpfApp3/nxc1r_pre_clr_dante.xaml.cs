/*
 * Shows which of four receive channels a clear-routing rule clears. Each channel is a 16-bit value
 * in the rule data at offset 84, 150, 184 or 186. When read, any value above zero ticks the box.
 * form_2_data writes channel n's own number (1 to 4) when ticked and 0 when not, so the values
 * read back as ticked.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// The "clear Dante routing" rule widget: the receive channels (1-4) the rule clears
    /// </summary>
    public partial class nxc1r_pre_clr_dante : UserControl
    {
        public action_edit _ai;
        MainWindow _m;
        public int _pre;
        public RemoteUnit _r_target;
        public RemoteUnit _c;
        public ushort _rule_type;

        public nxc1r_pre_clr_dante(action_edit ai)
        {
            // _m is looked up before InitializeComponent because the checkbox setup below reads
            // the rule data through _m.DU.
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            InitializeComponent();
            _ai = ai;

            C1.IsChecked = _m.DU.danteGet16bitInt(84, _ai.raw_data) > 0;
            C2.IsChecked = _m.DU.danteGet16bitInt(150, _ai.raw_data) > 0;
            C3.IsChecked = _m.DU.danteGet16bitInt(184, _ai.raw_data) > 0;
            C4.IsChecked = _m.DU.danteGet16bitInt(186, _ai.raw_data) > 0;
        }

        public void form_2_data()
        {
            _m.DU.danteSet16bitInt(84, _ai.raw_data, (ushort)(C1.IsChecked == true ? 1 : 0));
            _m.DU.danteSet16bitInt(150, _ai.raw_data, (ushort)(C2.IsChecked == true ? 2 : 0));
            _m.DU.danteSet16bitInt(184, _ai.raw_data, (ushort)(C3.IsChecked == true ? 3 : 0));
            _m.DU.danteSet16bitInt(186, _ai.raw_data, (ushort)(C4.IsChecked == true ? 4 : 0));
        }
    }
}
