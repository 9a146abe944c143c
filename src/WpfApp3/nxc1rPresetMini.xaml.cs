/*
 * Edits one unit's part of a preset action. The constructor sets how many sub-editors of each kind
 * the unit gets, from its Dante flag and its model. _update_property_pane then rebuilds a given
 * panel with those sub-editors and records them in the matching lists. form_2_data writes the
 * unit's host name and the rn_recs and res values into the action's raw_data at fixed offsets.
 * Delete and edit pass the work to the action and the preset editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WpfApp1;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for nxc1rPresetMini.xaml
    /// </summary>
    public partial class nxc1rPresetMini : UserControl
    {
        private MainWindow _m;
        public RemoteUnit _r;
        public RemoteUnit _c;
        public int _pre;
        /// <summary>
        /// Loop bounds for _update_property_pane; each one stays 0, so no editors of that kind are
        /// made, unless the constructor sets it.
        /// </summary>
        public int _pre_dante_clear;
        public int _pre_dante_set;
        public int _pre_rn_bt;
        public int _pre_rn_mixers;
        public int _pre_rn_levels;
        public int _pre_rn_gains;
        public int _pre_rn_ctrls;
        /// <summary>
        /// Written as ASCII at offset 0x36 by form_2_data.
        /// </summary>
        public string res = "";
        public List<nxc1r_pre_clr_dante> danteClr = new List<nxc1r_pre_clr_dante>();
        public List<nxc1r_pre_set_dante> danteSet = new List<nxc1r_pre_set_dante>();
        public List<nxc1r_pre_rn_mixer> mixers = new List<nxc1r_pre_rn_mixer>();
        public List<nxc1r_pre_rn_bt> bts = new List<nxc1r_pre_rn_bt>();
        /// <summary>
        /// Written as a 16-bit value at offset 0x34 by form_2_data.
        /// </summary>
        public int rn_recs;
        public action_edit _ae;
        public nxc1rPresetEditor _pree;

        // mini construction for edit state
        public nxc1rPresetMini(RemoteUnit r, RemoteUnit c, action_edit ae, nxc1rPresetEditor pree )
        {
            InitializeComponent();
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            _r = r;
            _c = c;
            _ae = ae;
            _pree = pree;
            unitName.Text = _r.userSuppliedName;
            ruleName.Text = ae.get_rule_type_string();
            // Dante units get one clear editor and one set editor. Model names must match exactly,
            // case included: RU-NMP44 gets 6 mixers and D-BTN44 or D-BTN21 gets one bt editor.
            if (_m.DU.checkUnitFlag(_r, RNAudioProperties.UNITFLAG_IS_DANTE)) { _pre_dante_clear = 1; _pre_dante_set = 1; }
            if (_r.model == "RU-NMP44") { _pre_rn_mixers = 6; _pre_rn_levels = 1; }
            if (_r.model == "D-BTN44" || _r.model == "D-BTN21") { _pre_rn_bt = 1; }

        }      

        public void _update_property_pane(StackPanel pane)
        {
            // The panel and all four lists are cleared first, so calling this again rebuilds the
            // same set without duplicates.
            pane.Children.Clear();
            danteClr.Clear();
            danteSet.Clear();
            bts.Clear();
            mixers.Clear();
            for (int _a = 0; _a < _pre_dante_clear; _a++)
            {
                // Dante editors also get the target unit, _pre and _c, with rule type 3 for clear
                // and 2 for set. The bt and mixer editors get only the action.
                nxc1r_pre_clr_dante _temp = new nxc1r_pre_clr_dante(_ae);
                _temp._r_target = _r;
                _temp._pre = _pre;
                _temp._c = _c;
                _temp._rule_type = 3;
                pane.Children.Add(_temp);
                danteClr.Add(_temp);
            }
            for (int _a = 0; _a < _pre_dante_set; _a++)
            {
                nxc1r_pre_set_dante _temp = new nxc1r_pre_set_dante(_ae);
                _temp._r_target = _r;
                _temp._pre = _pre;
                _temp._c = _c;
                _temp._rule_type = 2;
                pane.Children.Add(_temp);
                danteSet.Add(_temp);
            }
            for (int _a = 0; _a < _pre_rn_bt; _a++)
            {
                nxc1r_pre_rn_bt _temp = new nxc1r_pre_rn_bt(_ae);
                pane.Children.Add(_temp);
                bts.Add(_temp);
            }
            nxc1r_pre_rn_mixer mixer;
            for (int _a = 0; _a < _pre_rn_mixers; _a++)
            {
                // The mixer index goes both to the constructor and to set_instance, so mixers are
                // numbered 0 to 5 for an RU-NMP44.
                mixer = new nxc1r_pre_rn_mixer(_ae, _a);
                mixer.set_instance(_a);
                pane.Children.Add(mixer);
                mixers.Add(mixer);
            }
        }

        /// <summary>
        /// Writes into _ae.raw_data: host name ASCII at 0x14, the constant 1 at 0x12, rn_recs at
        /// 0x34 and res at 0x36. Nothing is checked, so the values must fit the buffer.
        /// </summary>
        public void form_2_data()
        {
            _m.DU.danteSetString(0x14, _ae.raw_data, System.Text.Encoding.ASCII.GetBytes(this._r.hostName));
            _m.DU.danteSet16bitInt(0x12, _ae.raw_data, 1);
            _m.DU.danteSet16bitInt(0x34, _ae.raw_data, (UInt16)rn_recs);
            _m.DU.danteSetString(0x36, _ae.raw_data, System.Text.Encoding.ASCII.GetBytes(res));
        }

        public void SaveMe(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// After the action item is deleted, the preset editor reinitialises so the removed entry
        /// disappears.
        /// </summary>
        private void DeleteMe(object sender, RoutedEventArgs e)
        {
            _ae.delete_action_item(sender, e);
            _pree.init_preset();
        }

        private void EditMe(object sender, RoutedEventArgs e)
        {
            // Opens the rule editor without waiting for it to close.
            RuleEditor_2 _re = new RuleEditor_2(_ae, _pree);
            _re.Show();
        }
    }
}
