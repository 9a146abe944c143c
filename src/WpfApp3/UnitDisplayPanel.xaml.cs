/*
 * Shows one remote unit as a clickable tile with its name, a model picture and an ok or error
 * indicator. OnLoad matches the shown name against the main window's units, binds the match to _r
 * and colours the tile from its timeout flag; DeleteUnit depends on that binding. A click other
 * than the right button opens or re-shows a properties window chosen from the unit's flags. Each
 * new window's Name is set to the unit key, so a later click finds it again. Pictures load from
 * pack resources named after the lowercased model, with a default logo when the resource is
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WpfApp1;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for UnitDisplayPanel.xaml
    /// </summary>
    public partial class UnitDisplayPanel : UserControl
    {
        /// <summary>
        /// Bit masks for a unit's flags: 1L&lt;&lt;9 is 512 and 1L&lt;&lt;10 is 1024. Only TIMEOUT2
        /// is tested in this class, in OnLoad.
        /// </summary>
        public const ulong UNITFLAG_TIMEOUT1 = (1L << 9);
        public const ulong UNITFLAG_TIMEOUT2 = (1L << 10);
        public string Capabilities;
        public MainWindow _m;
        public RemoteUnit _r;
        /// <summary>
        /// Wraps the unitName text block; OpenDeviceConfig and OnLoad match units against this
        /// text.
        /// </summary>
        public string uName
        {
            get
            {
                return unitName.Text;
            }
            set
            {
                unitName.Text = value;
            }
        }
        public string Model
        {
            get;
            set;
        }

        public int _channelsout = 2;
        public int _channelsin = 2;

        /// <summary>
        /// Only finds the main window; the unit itself is bound later by OnLoad.
        /// </summary>
        public UnitDisplayPanel()
        {
            InitializeComponent();
            this.Cursor = Cursors.Hand;
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            this.Name = "ddddd";
        }
        /// <summary>
        /// Loads only the picture. rn is not kept in _r and the name text is not set, so OnLoad
        /// still does the binding; with a null rn no picture is set.
        /// </summary>
        public UnitDisplayPanel(RemoteUnit rn)
        {
            InitializeComponent();
            this.Cursor = Cursors.Hand;
            string _imageName = "";
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            if (rn == null) return;

            // For example a model of "RU-NMP44" looks for the resource "ru-nmp44.png".
            _imageName = rn.model.ToLower();


            {
                // A pack URI with no matching resource throws when the BitmapImage is built, and
                // the catch below puts the default logo in its place.
                try
                {
                    myImage.Source = new BitmapImage(new Uri("pack://application:,,,/" + _imageName + ".png"));
                }
                catch (Exception)
                {
                    myImage.Source = new BitmapImage(new Uri("pack://application:,,,/" + "Shortcut Logo.png")); // fall back image                
                }
            }


        }




        /// <summary>
        /// Finds units whose userSuppliedName equals the tile text, ignoring case; null names
        /// become "" so ToUpper cannot throw. The three flag tests run in order and later ones
        /// overwrite earlier ones. A control unit gives 0, RN without control gives 1, and Dante
        /// without RN gives 2, so control plus Dante without RN ends as 2. If several units match,
        /// the last one wins; if none match, _windowType stays 99 and nothing opens.
        /// </summary>
        private void OpenDeviceConfig(object sender, RoutedEventArgs e)
        {
            int _windowType = 99;
            // Marks the routed event handled so it stops bubbling to parent elements.
            e.Handled = true;
            RemoteUnit found = new RemoteUnit();
            string key = "";
            bool _openWindow = true;

            foreach (var item in _m.units)
            {
                if (String.IsNullOrEmpty(item.Value.userSuppliedName)) item.Value.userSuppliedName = "";
                if (this.unitName.Text.ToUpper() == item.Value.userSuppliedName.ToUpper())
                {
                    if (_m.DU.checkUnitFlag(item.Value, RNAudioProperties.UNITFLAG_IS_CONTROL)) { _windowType = 0; key = item.Key; found = item.Value; }
                    if ((_m.DU.checkUnitFlag(item.Value, RNAudioProperties.UNITFLAG_IS_RN)) && !(_m.DU.checkUnitFlag(item.Value, RNAudioProperties.UNITFLAG_IS_CONTROL))) { _windowType = 1; key = item.Key; found = item.Value; }
                    if ((_m.DU.checkUnitFlag(item.Value, RNAudioProperties.UNITFLAG_IS_DANTE)) && !(_m.DU.checkUnitFlag(item.Value, RNAudioProperties.UNITFLAG_IS_RN))) { _windowType = 2; key = item.Key; found = item.Value; }
                    // Any open window named after the unit key is brought forward instead of
                    // opening a second one for the same unit.
                    foreach (Window win in Application.Current.Windows)
                    {
                        if (win.Name == key)
                        {
                            _openWindow = false;
                            win.Show();
                            win.Activate();
                            win.BringIntoView();
                        }
                    }
                }
            }
            if (_openWindow)
                switch (_windowType)
                {
                    case 0:
                        // Name and Title are set to the key, which is what the window search above
                        // compares against.
                        ControlProperties _controlProps = new ControlProperties(found); _controlProps.Name = key; _controlProps.Title = key; _controlProps.Show();
                        break;
                    case 1:
                        RNAudioProperties _rnProps = new RNAudioProperties(found); _rnProps.Name = key; _rnProps.Title = key; _rnProps.Show();
                        break;
                    case 2:
                        DanteAudioProperties _danteProps = new DanteAudioProperties(found); _danteProps.Name = key; _danteProps.Title = key; _danteProps.Show();
                        break;
                }

        }

        /// <summary>
        /// Removing the tile is queued on the panel's dispatcher, so it runs after this handler
        /// returns. The unit is then removed from _m.units by _r.key, so OnLoad must already have
        /// set _r. The three display refreshes run only when TryRemove succeeds.
        /// </summary>
        private void DeleteUnit(object sender, RoutedEventArgs e)
        {
            _m.viewRNUnits.Dispatcher.BeginInvoke(new Action(() =>
            {
                _m.viewRNUnits.Children.Remove(this);
            }));

            // OrderBy buffers all entries before the first item is returned, so removing from
            // units inside the loop does not disturb the iteration.
            foreach (var item in _m.units.OrderBy((KeyValuePair<string, RemoteUnit> cc) => cc.Key))
            {
                if (item.Key == this._r.key)
                {
                    RemoteUnit _rem;
                    if (_m.units.TryRemove(item.Key.ToString(), out _rem))
                    {
                       _m.updateDisplay_Controls(null);
                       _m.updateDisplay_Controllable(null);
                       _m.updateDisplay_Dante(null);
                    }

                }
            }

        }

        /// <summary>
        /// Runs when the control loads. Each unit is compared by its userSuppliedName, or by its
        /// key with '_' turned into '-' when that name is empty, so key "RU_NMP44_1" matches the
        /// text "ru-nmp44-1". A match becomes _r and sets either the red error look or the normal
        /// grey look with the ok widget.
        /// </summary>
        public void OnLoad(object sender, RoutedEventArgs e)
        {
            RemoteUnit found = new RemoteUnit();            
            foreach (var item in _m.units)
            {
                string _chk = item.Value.userSuppliedName;
                if (string.IsNullOrEmpty(item.Value.userSuppliedName)) _chk = item.Value.key.Replace('_', '-');
                
                if (this.unitName.Text.ToUpper() == _chk.ToUpper())
                {
                    this._r = item.Value;
                    if (_m.DU.checkUnitFlag(item.Value, UNITFLAG_TIMEOUT2))
                    {
                        this.Background = new SolidColorBrush(Colors.PaleVioletRed);
                        errWidget.Visibility = Visibility.Visible;
                        okWidget.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.Background = new SolidColorBrush((Color)Application.Current.Resources["Grey2"]);
                        errWidget.Visibility = Visibility.Collapsed;
                        okWidget.Visibility = Visibility.Visible;
                    }
                }
            }
            // "ff" is used when the model text is blank; the picture is then loaded the same way
            // as in the constructor, with the same fallback.
            string _imageName = "ff";
            if (!String.IsNullOrEmpty(unitModel.Text)) _imageName = unitModel.Text.ToLower();

            

            {
                try
                {
                    myImage.Source = new BitmapImage(new Uri("pack://application:,,,/" + _imageName + ".png"));
                }
                catch (Exception)
                {
                    myImage.Source = new BitmapImage(new Uri("pack://application:,,,/" + "Shortcut Logo.png")); // fall back image                
                }
            }


        }

        private void OpenDeviceConfigOnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Right-button releases are ignored; any other button opens the configuration.
            if (e.ChangedButton == MouseButton.Right) return;
            OpenDeviceConfig(sender, e);
        }
    }
}
