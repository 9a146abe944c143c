/*
 * Builds the filter panel for a remote unit. It defines three read-only text properties, then adds
 * a filter-spec widget filled from the unit's first filter parameter set. That widget goes into
 * the FilterList panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for ncx4filters.xaml
    /// </summary>
    public partial class ncx4filters : UserControl
    {
        public RemoteUnit _r;
        public List<propertydefs> properties_v2;
        public ncx4filters(RemoteUnit r)
        {
            _r = r;
            InitializeComponent();
            properties_v2 = new List<propertydefs>();
            // The three entries share group 0x801 and use indices 0, 1 and 2 to show the Dante
            // name, the friendly name and the model as ASCII.
            properties_v2.Add(new propertydefs("default", 0x801, 0, "", "txtROWidget", "Dante Name", "FilterList", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("default", 0x801, 0x1, "", "txtROWidget", "Dante Friendly Name", "FilterList", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("default", 0x801, 2, "", "txtROWidget", "Model", "FilterList", "ASCII", "ASCII"));
            txtSaveWidgetipFilterSpec filterSpec = new txtSaveWidgetipFilterSpec(_r);
            // This assumes _filter_params has at least one entry, and the widget is given its raw
            // bytes before it is placed in the panel.
            filterSpec.set_prop_val(_r._filter_params[0]._raw_bytes, null);
            FilterList.Children.Add(filterSpec);
        }
        private void saveFilterPreset(object sender, RoutedEventArgs e)
        {
        }
        private void updateFilters(object s, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
            }));
        }
    }
}
