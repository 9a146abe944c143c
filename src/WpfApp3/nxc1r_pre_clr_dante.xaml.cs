using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// The "clear Dante routing" rule widget: the receive channels (1-4) the rule clears
    /// </summary>
    public partial class nxc1r_pre_clr_dante : UserControl
    {
        public action_edit _ai;
        public int _pre;
        public RemoteUnit _r_target;
        public RemoteUnit _c;
        public ushort _rule_type;

        public nxc1r_pre_clr_dante(action_edit ai)
        {
            InitializeComponent();
            _ai = ai;
        }

        public void form_2_data()
        {
        }
    }
}
