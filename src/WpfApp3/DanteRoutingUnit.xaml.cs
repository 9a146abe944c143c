/*
 * Shows a row of info labels, one for each input channel that has a name, built from the unit's
 * output names and receiver maps. The exception placeholder stays visible only when no channel has
 * a name.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for DanteRoutingUnit.xaml
    /// </summary>
    public partial class DanteRoutingUnit : UserControl
    {
        public RemoteUnit _r;
        private infoLabel t;
        public DanteRoutingUnit(RemoteUnit r)
        {
            InitializeComponent();
            _r = r;
            // The loop runs to inChans, so outNames and receiverMaps must each hold at least that
            // many entries.
            for (int i = 0; i < _r.inChans;i++)
            {
                if (!(string.IsNullOrEmpty(_r.outNames[i])))
                {
                    t = new infoLabel("rxnames" + i.ToString(), _r.outNames[i], _r.receiverMaps[i], "");
                    // Rows are placed by channel index, not by how many labels exist, so an
                    // unnamed channel leaves a gap; for example, channel 3 sits at Top 105.
                    t.SetValue(Canvas.TopProperty, 35 * (double)i);
                    canvass.Children.Add(t);
                    exception.Visibility = Visibility.Collapsed;
                }

                 
            }
        }
    }
}
