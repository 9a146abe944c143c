/*
 * Edits one preset rule stored in the action's raw byte buffer: the buttons that trigger it, the
 * target unit, the rule type and, for config rules, a semicolon-separated command string. The
 * constructor fills the target and type combo boxes and then loads the stored values from the
 * buffer. Changing the target or type rebuilds the detail panel with widgets chosen by the
 * target's model and the rule type. Saving gathers the widget data, rewrites the buffer, asks the
 * action to save, refreshes the preset editor and closes. Bytes 0-1 hold the pattern, 2-17 are
 * filled with 0xEF, 18-19 hold the type, 20-51 the target name, 52-53 the entry count, and 54
 * onward the command text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WpfApp3.Properties;

using MahApps.Metro.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for RuleEditor_2.xaml
    /// </summary>
    public partial class RuleEditor_2 : MetroWindow
    {
        public string rn_string;
        public string[,] _rn_map = 
                {
                    { "SML",                "Mixer" },
                    { "CB",                 "BlueTooth" },
                    { "SG",                 "Gain" },
                };
        public UInt16 _rule_id;
        private MainWindow _m;
        private RemoteUnit _r;
        public action_edit _ai;

        /// <summary>
        /// This may be null. Saves call init_preset only when it is set.
        /// </summary>
        private nxc1rPresetEditor _pree;

        public List<nxc1r_pre_clr_dante> danteClr = new List<nxc1r_pre_clr_dante>();
        public List<nxc1r_pre_set_dante> danteSet = new List<nxc1r_pre_set_dante>();
        public List<object> rn_widgets = new List<object>();


        /// <summary>
        /// Widget counts per target model, set by do_form_update. A model it does not list keeps
        /// the counts left by the previous target.
        /// </summary>
        public int _pre_dante_clear, _pre_dante_set;
        public int _pre_rn_bt,_pre_rn_nmc, _pre_rn_mixers, _pre_rn_levels, _pre_rn_gains,_pre_rn_gains_mini, _pre_rn_phtm, _pre_rn_remotes;

       
        
        public RuleEditor_2( action_edit ai , nxc1rPresetEditor pree)
        {
            InitializeComponent();

            // The first open MainWindow supplies the unit list, the buffer helpers and
            // set_combo_box.
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            _rule_id = ai.get_rule_id();
            _ai = ai;
            _pree = pree;

            // The first two bytes of raw_data hold the button pattern that triggers the rule.
            int t=_m.DU.danteGet16bitInt(0, _ai.raw_data);
            pre_select.setBtnPattern((uint)t);

            bool new_d = true;
            // The bytes from offset 20 hold the target device name saved with the rule.
            string d=_m.DU.danteGetString(20, _ai.raw_data);

            // Units are sorted by hostName, and only Dante or control units are listed. Each item
            // shows the user-supplied name but carries the hostName as its value. The stored name
            // may match either one.
            foreach (KeyValuePair<string, RemoteUnit> entry in _m.units.OrderBy(u=>u.Value.hostName))
            {
                if (_m.DU.checkUnitFlag(entry.Value, RNAudioProperties.UNITFLAG_IS_DANTE) || _m.DU.checkUnitFlag(entry.Value, RNAudioProperties.UNITFLAG_IS_CONTROL))
                {

                    if (entry.Value.hostName == d || entry.Value.userSuppliedName == d)
                    {
                        new_d = false;
                    }
                    r_ComboBoxItem t1 = new r_ComboBoxItem()
                    {
                        Text = entry.Value.userSuppliedName,
                        Value = entry.Value.hostName
                    };
                    cbdest_dev.Items.Add(t1);

                }
            }
            // When the stored name matches no listed unit, it gets its own item, with text and
            // value both set to the name, so do_rule_process can still select it.
            if (new_d)
            {
                r_ComboBoxItem t1 = new r_ComboBoxItem()
                {
                    Text = d,
                    Value = d
                };
                cbdest_dev.Items.Add(t1);
                Console.WriteLine("adding {0}", d);

            }

            rule_num.Content = _rule_id.ToString();
            pre_select.enableButtons(255);
            r_ComboBoxItem t2 = new r_ComboBoxItem();

            // Values are 1-based rule types: index 0 is "0001". So SelectedIndex + 1 equals the
            // stored type, and _type2form can parse the value as an int.
            t2 = new r_ComboBoxItem
            {
                Text = "ELRIVEL Config Commands",
                Value = "0001",

            };
            rule_type.Items.Add(t2);
            t2 = new r_ComboBoxItem
            {
                Text = "Set Dante Routing",
                Value = "0002",

            };
            rule_type.Items.Add(t2);

            t2 = new r_ComboBoxItem
            {
                Text = "Clear Dante Routing",
                Value = "0003",

            };
            rule_type.Items.Add(t2);


            // This runs after both combo boxes are filled, so the stored target and type can be
            // found among their items.
            do_rule_process(_ai.raw_data);

        }


        public void do_rule_process(byte[] a)
        {
           
           
                string t=_m.DU.danteGetString(20, a);
                _m.set_combo_box(cbdest_dev, t);

                // The type is read from offset 18. A stored 0 gives SelectedIndex -1, which leaves
                // no type selected.
                int rt = _m.DU.danteGet16bitInt(18, a);
                rule_type.SelectedIndex = rt - 1;

        }

        public void set_combo_box_ex2(ComboBox b, string s)
        {
            // The match is case-insensitive on Text. There is no break, so the last match wins,
            // and no match leaves the selection unchanged.
            foreach (r_ComboBoxItem t in b.Items)
            {
                if (t.Text.ToString().ToLower() == s.ToLower())
                {
                    b.SelectedItem = t;
                }

            }
        }
        

        /// <summary>
        /// The target name is written first. Each type branch then gathers its widget data,
        /// rewrites the header in do_form_2_data, saves the action, refreshes the preset editor and
        /// closes. The window closes at the end even when no type is selected.
        /// </summary>
        private void clk_bt_save_rule(object sender, RoutedEventArgs e)
        {

            rn_string = "";
            if (cbdest_dev.SelectedItem != null )
            {
                string d = ((r_ComboBoxItem)cbdest_dev.SelectedItem).Value.ToString() ;
                // All 32 bytes of the name field are cleared before the copy, so a shorter name
                // leaves no tail of the old one.
                _m.DU.danteSetBlock(20, _ai.raw_data,0, 32);
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(d);
                Buffer.BlockCopy(bytes, 0, _ai.raw_data, 20, bytes.Length);
            }

            if (rule_type.SelectedIndex == 0)
            {
                int t = 0;
                // Only the BT, mixer, gain, mini gain, nmc1r and level widgets contribute. Their
                // text is appended in rn_widgets order, which is the order the panel built them.
                foreach (object o in rn_widgets)
                {
                    if (o.GetType().ToString() == "WpfApp3.nxc1r_pre_rn_bt")
                    {
                       rn_string += (o as nxc1r_pre_rn_bt).form_2_data();

                    }
                    if (o.GetType().ToString() == "WpfApp3.nxc1r_pre_rn_mixer")
                    {
                       rn_string += (o as nxc1r_pre_rn_mixer).form_2_data();
                    }
                    if (o.GetType().ToString() == "WpfApp3.nxc1r_pre_rn_gain")
                    {
                        rn_string += (o as nxc1r_pre_rn_gain).form_2_data();

                    }                    
                    if (o.GetType().ToString() == "WpfApp3.nxc1r_pre_rn_gain_mini")
                    {
                        rn_string += (o as nxc1r_pre_rn_gain_mini).form_2_data();

                    }
                    if (o.GetType().ToString() == "WpfApp3.nxc1r_pre_rn_nmc1r")
                    {
                        rn_string += (o as nxc1r_pre_rn_nmc1r).form_2_data();
                    }
                    if (o.GetType().ToString() == "WpfApp3.nxc1r_pre_rn_level")
                    {
                        rn_string += (o as nxc1r_pre_rn_level).form_2_data();
                    }


                }

                // The count is the number of ';'-separated pieces. "A;B" gives 2, and an empty
                // string still gives 1.
                t = rn_string.Split(';').Length; //this is the HOW MANY field of pre-struct

                // Everything from offset 54 to the end is zeroed, then the text is written cut to
                // the space left. A 200-byte buffer takes at most 146 bytes of text.
                _m.DU.danteSetBlock(54, _ai.raw_data,0, _ai.raw_data.Length - 54);
                _m.DU.danteSetString(54, _ai.raw_data, System.Text.Encoding.ASCII.GetBytes(rn_string).Take(_ai.raw_data.Length - 54).ToArray());
                _m.DU.danteSet16bitInt(52, _ai.raw_data, (UInt16)t);
                
                // The header is rewritten after the text, so the pattern, type and name stored
                // with the rule reflect the current form.
                do_form_2_data();

                _ai.save_rule();
                _pree?.init_preset();
                this.Close();

                
            }
            if (rule_type.SelectedIndex == 2)
            {
                // Only children of the Dante clear widget type are asked for their data. Each
                // writes into the action itself through form_2_data.
                foreach (object o in rule_detail.Children)
                {
                    if (o.GetType().ToString() == "WpfApp3.nxc1r_pre_clr_dante")
                    {
                        (o as nxc1r_pre_clr_dante).form_2_data();
                    }


                }
                do_form_2_data();
                _ai.save_rule();
                _pree?.init_preset();
                this.Close();
            }
            if (rule_type.SelectedIndex == 1)
            {
                foreach (object o in rule_detail.Children)
                {
                    if (o.GetType().ToString() == "WpfApp3.nxc1r_pre_set_dante")
                    {
                        (o as nxc1r_pre_set_dante).form_2_data();
                    }
                }

                do_form_2_data();
                _ai.save_rule();
                _pree?.init_preset();
                this.Close();

            }
            this.Close();
        }
        public int do_form_2_data_clear()
        {
            
            return 0;
        }

        /// <summary>
        /// Writes the pattern at 0, fills the 16 bytes at offset 2 with 0xEF, clears the name and
        /// writes it at 20, and stores SelectedIndex + 1 at 18. Index 1 stores type 2, Set Dante
        /// Routing. It reads the target selection, so a target must be selected, and it returns 0
        /// every time.
        /// </summary>
        public int do_form_2_data()
        {
            string d = ((r_ComboBoxItem)cbdest_dev.SelectedItem).Value.ToString();
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(d);

            

            _m.DU.danteSet16bitInt(0, _ai.raw_data, (UInt16)pre_select.getBtnPattern());
            _m.DU.danteSetBlock(2, _ai.raw_data, 0xEF, 16); //we reset all to be safe
            _m.DU.danteSetBlock(20, _ai.raw_data, 0, 32);
            _m.DU.danteSetString(20, _ai.raw_data, bytes);
            _m.DU.danteSet16bitInt(18, _ai.raw_data, (UInt16)(rule_type.SelectedIndex+1));

            
            return 0;
        }
       

        private void close_rule_editor_no_save(object sender, RoutedEventArgs e) //cancel
        {
            

        }

        /// <summary>
        /// Nothing happens until both a target and a rule type are selected. Then the detail panel
        /// is rebuilt for that pair.
        /// </summary>
        private void do_form_update_target(object sender, SelectionChangedEventArgs e)
        {
            string t = "";
            string r = "";
            if (cbdest_dev.SelectedItem != null)
            {
                t = cbdest_dev.SelectedValue.ToString();
            }
           
            if (rule_type.SelectedItem != null)
            {

                r = ((r_ComboBoxItem)rule_type.SelectedItem).Value.ToString();
            }
            if (string.IsNullOrEmpty(t) || string.IsNullOrEmpty(r))
            {
                return;                
            }
            do_form_update(t, r);


        }
        private void do_form_update(string _target,string _type)
        {

            // The unit is looked up by the target combo box's selected value.
            RemoteUnit _rn = _m.GetUnitByAssignedName(_target);

            // Each model branch sets all seven counts. D-RN2ML, for example, gets one gain, one
            // mini gain and two level widgets.
            if (_rn.model == "D-BTN44")
            {
                _pre_rn_nmc = 0; _pre_rn_bt = 1; _pre_rn_levels = 0; _pre_rn_mixers = 0; _pre_rn_remotes = 0; _pre_rn_gains_mini = 0; _pre_rn_gains = 0;
            }
            if ((_rn.model == "D-BTN21") || (_rn.model =="EU-BTN21"))
            {
                _pre_rn_nmc = 0; _pre_rn_bt = 1; _pre_rn_levels = 2; _pre_rn_mixers = 0; _pre_rn_remotes = 0; _pre_rn_gains_mini = 0; _pre_rn_gains = 0;
            }
            if (_rn.model == "RU-NMP44")
            {
                _pre_rn_nmc = 0; _pre_rn_bt = 0; _pre_rn_levels = 6; _pre_rn_mixers = 6; _pre_rn_gains = 0; _pre_rn_gains_mini = 0 ; _pre_rn_remotes = 0;
            }
            if (_rn.model == "D-RN12")
            {
                 _pre_rn_nmc = 0; _pre_rn_bt = 0; _pre_rn_levels = 2; _pre_rn_mixers = 0; _pre_rn_gains = 1; _pre_rn_gains_mini = 0; _pre_rn_remotes = 0;
            }
            if (_rn.model == "D-RN22")
            {
                _pre_rn_nmc = 0; _pre_rn_bt = 0; _pre_rn_levels = 2; _pre_rn_mixers = 0; _pre_rn_gains = 2; _pre_rn_remotes = 0; _pre_rn_gains_mini = 0;
            }
            if (_rn.model == "D-RN02")
            {
                _pre_rn_nmc = 0; _pre_rn_bt = 0; _pre_rn_levels = 2; _pre_rn_mixers = 0; _pre_rn_gains = 0; _pre_rn_gains_mini = 0; _pre_rn_remotes = 0;
            }
            if (_rn.model == "D-RN2ML")
            {
                 _pre_rn_nmc = 0; _pre_rn_bt = 0; _pre_rn_levels = 2; _pre_rn_mixers = 0; _pre_rn_gains = 1; _pre_rn_gains_mini = 1; _pre_rn_remotes = 0;
            }
            if (_rn.model == "DD-RN40")
            {
                 _pre_rn_nmc = 0; _pre_rn_bt = 0; _pre_rn_levels = 2; _pre_rn_mixers = 0;  _pre_rn_gains = 4; _pre_rn_gains_mini = 0; _pre_rn_remotes = 0;
            }
            if (_rn.model == "DD-RN42")
            {
                _pre_rn_nmc = 0; _pre_rn_bt = 0; _pre_rn_levels = 4; _pre_rn_mixers = 0; _pre_rn_gains = 2; _pre_rn_gains_mini = 0; _pre_rn_remotes = 0;
            }
            if (_rn.model == "DD-RN31")
            {
                _pre_rn_nmc = 0; _pre_rn_bt = 0; _pre_rn_levels = 2; _pre_rn_mixers = 0; _pre_rn_gains = 2; _pre_rn_gains_mini = 0; _pre_rn_remotes = 0;
            }
            if ((_rn.model == "D-NMC1R") || (_rn.model=="D-NLC1R"))
            {
                _pre_rn_nmc = 1; _pre_rn_bt = 0; _pre_rn_levels = 0; _pre_rn_mixers = 0; _pre_rn_gains = 0; _pre_rn_gains_mini = 0; _pre_rn_remotes = 1;
            }
            if ((_rn.model == "D-NVC2"))
            {
                _pre_rn_nmc = 1; _pre_rn_bt = 0; _pre_rn_levels = 2; _pre_rn_mixers = 0; _pre_rn_gains = 0; _pre_rn_gains_mini = 0; _pre_rn_remotes = 0;
            }



            string s = _type2form(_rn, _type);

            // Both the panel and rn_widgets are cleared, so a save gathers only the widgets built
            // for the current target and type.
            rule_detail.Children.Clear();
            rn_widgets.Clear();

            switch (s)
            {
                case "rn_bt":
                    nxc1r_pre_rn_bt bt = new nxc1r_pre_rn_bt(_ai);
                    rule_detail.Children.Add(bt);
                    rn_widgets.Add(bt);

                    for (int i = 0; i < _pre_rn_levels; i++)
                    {
                        nxc1r_pre_rn_level wlmb = new nxc1r_pre_rn_level(_ai,i);
                        rule_detail.Children.Add(wlmb);
                        rn_widgets.Add(wlmb);

                    }

                    break;

                case "rn_mixer":
                    // The mixer form always builds six mixer widgets, instances 0 to 5, whatever
                    // _pre_rn_mixers holds.
                    for (int i = 0; i < 6; i++)
                    {
                        nxc1r_pre_rn_mixer d = new nxc1r_pre_rn_mixer(_ai,i);
                        d.set_instance(i);
                        rule_detail.Children.Add(d);
                        rn_widgets.Add(d);
                    }


                    for (int i = 0; i < _pre_rn_levels; i++)
                    {
                        nxc1r_pre_rn_level wlmb = new nxc1r_pre_rn_level(_ai,i);
                        rule_detail.Children.Add(wlmb);
                        rn_widgets.Add(wlmb);

                    }
                    break;
                case "rn_rn":
                    
                    if (_pre_rn_nmc > 0)
                    {
                        nxc1r_pre_rn_nmc1r nr = new nxc1r_pre_rn_nmc1r(_ai);
                        rule_detail.Children.Add(nr);
                        rn_widgets.Add(nr);
                    }

                    for (int i = 0; i < _pre_rn_gains; i++)
                    {
                        nxc1r_pre_rn_gain sg = new nxc1r_pre_rn_gain(_ai, i);
                        rule_detail.Children.Add(sg);
                        rn_widgets.Add(sg);
                    }
                    for (int i = 0; i < _pre_rn_gains_mini; i++)
                    {
                        // Mini gain instances are 1-based, so the first one is built with 1.
                        nxc1r_pre_rn_gain_mini sg_m = new nxc1r_pre_rn_gain_mini(_ai, i+1);
                        rule_detail.Children.Add(sg_m);
                        rn_widgets.Add(sg_m);
                    }
                    for (int i = 0; i < _pre_rn_levels; i++)
                    {
                        nxc1r_pre_rn_level wlmb = new nxc1r_pre_rn_level(_ai,i);
                        rule_detail.Children.Add(wlmb);
                        rn_widgets.Add(wlmb);

                    }
                    break;

                case "dante_set":
                    nxc1r_pre_set_dante sd = new nxc1r_pre_set_dante(_ai);
                    rule_detail.Children.Add(sd);
                    rn_widgets.Add(sd);
                    break;
                case "dante_clear":
                    nxc1r_pre_clr_dante dc = new nxc1r_pre_clr_dante(_ai);
                    rule_detail.Children.Add(dc);
                    rn_widgets.Add(dc);
                    break;
                // Both names build the same nmc1r widget. "na" matches no case and leaves the
                // panel empty.
                case "rn_nmc1r":
                case "rn_nlc1r":
                    nxc1r_pre_rn_nmc1r nr1 = new nxc1r_pre_rn_nmc1r(_ai);
                    rule_detail.Children.Add(nr1);
                    rn_widgets.Add(nr1);
                    break;
            }






        }
        /// <summary>
        /// Picks the model's '~'-separated form list, falling back to the default for an unknown
        /// model, and returns the entry for the type. DD-RN40 with "0001" gives "rn_rn", D-NMC1R
        /// with "0002" gives "na", and an unknown model with "0003" gives "dante_clear".
        /// </summary>
        private string _type2form(RemoteUnit _rn, string _type)
        {
            string _form = "na~dante_set~dante_clear";
            int _t = Convert.ToInt32(_type);

            string[][] tt = new string[][]
            {
                //target                //forms
               new string[]{"RU-NMP44","rn_mixer~dante_set~dante_clear"},

               new string[]{"DD-RN31","rn_rn~dante_set~dante_clear"},
               new string[]{"DD-RN40","rn_rn~dante_set~dante_clear"},
               new string[]{"DD-RN42","rn_rn~dante_set~dante_clear"},

               new string[]{"D-RN22","rn_rn~dante_set~dante_clear"},
               new string[]{"D-RN12","rn_rn~dante_set~dante_clear"},
               new string[]{"D-RN2ML","rn_rn~dante_set~dante_clear"},
               new string[]{"D-NVC2","rn_rn~dante_set~dante_clear"},
               new string[]{"D-RN02","rn_rn~dante_set~dante_clear"},

               new string[]{"D-BTN44","rn_bt~dante_set~dante_clear"},
               new string[]{"D-BTN21","rn_bt~dante_set~dante_clear"},
               new string[]{"EU-BTN21","rn_bt~dante_set~dante_clear"},
               new string[]{"D-NMC1R","rn_rn~na~na~rn_nmc1r"},
               new string[]{"D-NLC1R","rn_rn~na~na~rn_rn"},

            };
            for (int i = 0; i < tt.Length; i++)
            {
                
                if (tt[i][0] == _rn.model)
                {
                    _form = tt[i][1];
                    break;
                }

            }
            // _type must parse to a number from 1 to the list's length. "0001" reads index 0. A
            // non-numeric value throws FormatException, and an out-of-range value throws
            // IndexOutOfRangeException.
            return _form.Split('~')[_t-1];
        }


        public class r_ComboBoxItem
        {
            public string Text { get; set; }
            public object Value { get; set; }

            /// <summary>
            /// The combo boxes display Text while Value carries the key, and set_combo_box_ex2
            /// matches on this Text.
            /// </summary>
            public override string ToString()
            {
                return Text;
            }

        }
    }
}
