using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DanteUtilities;

namespace WpfApp3
{
    /// <summary>
    /// A single row describing a unit in one of the unit lists
    /// </summary>
    public class RNDescription
    {
        public string unitIp { get; set; }

        public string unitName { get; set; }

        public string unitModel { get; set; }

        public string unitMFR { get; set; }

        public ICommand OnClickCommand { get; set; }
    }

    /// <summary>
    /// The list of the maker's own units
    /// </summary>
    public class RNViewModel
    {
        public ObservableCollection<RNDescription> RNDescriptions { get; private set; }

        public RNViewModel()
        {
            RNDescriptions = new ObservableCollection<RNDescription>();
            // FirstOrDefault yields null when no MainWindow is open, and main.units then throws.
            // These lists must be built after the main window exists.
            MainWindow main = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            // Sorting on the upper-cased name groups names that differ only in case. A null name
            // throws here.
            foreach (KeyValuePair<string, RemoteUnit> unit in main.units.OrderBy(d => d.Value.userSuppliedName.ToUpper()))
            {
                RNDescription desc = new RNDescription() { unitName = unit.Value.userSuppliedName, unitIp = unit.Value.ip, unitModel = unit.Value.model, unitMFR = unit.Value.mfr };
                RNDescriptions.Add(desc);
            }
        }

        /// <summary>
        /// Rebuilds the list from the units that are flagged as the maker's own and are not remote
        /// </summary>
        public void refresh()
        {
            // Clear and then Add raise one Reset and one Add notification per unit. Bound WPF
            // views expect these on the UI thread, so refresh must be called from there.
            RNDescriptions.Clear();
            danteUtils du = new danteUtils();
            MainWindow main = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            foreach (KeyValuePair<string, RemoteUnit> unit in main.units.OrderBy(d => d.Value.userSuppliedName.ToUpper()))
            {
                if (du.checkUnitFlag(unit.Value, RNAudioProperties.UNITFLAG_IS_RN) && !du.checkUnitFlag(unit.Value, RNAudioProperties.UNITFLAG_IS_CONTROL))
                {
                    RNDescription desc = new RNDescription()
                    {
                        unitName = string.IsNullOrEmpty(unit.Value.userSuppliedName) ? unit.Value.hostName : unit.Value.userSuppliedName,
                        unitIp = unit.Value.ip,
                        unitModel = unit.Value.model,
                        unitMFR = unit.Value.mfr
                    };
                    RNDescriptions.Add(desc);
                }
            }
        }
    }

    /// <summary>
    /// The list of other dante units
    /// </summary>
    public class DanteViewModel
    {
        public ObservableCollection<RNDescription> DanteDescriptions { get; private set; }

        public DanteViewModel()
        {
            DanteDescriptions = new ObservableCollection<RNDescription>();
            MainWindow main = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            foreach (KeyValuePair<string, RemoteUnit> unit in main.units.OrderBy(d => d.Value.userSuppliedName.ToUpper()))
            {
                RNDescription desc = new RNDescription() { unitName = unit.Value.userSuppliedName, unitIp = unit.Value.ip, unitModel = unit.Value.model, unitMFR = unit.Value.mfr };
                DanteDescriptions.Add(desc);
            }
        }

        /// <summary>
        /// Rebuilds the list from the dante units that are neither the maker's own nor remote
        /// </summary>
        public void refresh()
        {
            DanteDescriptions.Clear();
            danteUtils du = new danteUtils();
            MainWindow main = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            foreach (KeyValuePair<string, RemoteUnit> unit in main.units.OrderBy(d => d.Value.userSuppliedName.ToUpper()))
            {
                // The three refresh filters never overlap: a unit passing the IS_CONTROL
                // check shows only in the remote list, and one passing the IS_RN check shows only in
                // the maker's list. A unit that passes none of the checks appears in no list.
                if (du.checkUnitFlag(unit.Value, RNAudioProperties.UNITFLAG_IS_DANTE) && !du.checkUnitFlag(unit.Value, RNAudioProperties.UNITFLAG_IS_RN) && !du.checkUnitFlag(unit.Value, RNAudioProperties.UNITFLAG_IS_CONTROL))
                {
                    RNDescription desc = new RNDescription() { unitName = unit.Value.userSuppliedName, unitIp = unit.Value.ip, unitModel = unit.Value.model, unitMFR = unit.Value.mfr };
                    DanteDescriptions.Add(desc);
                }
            }
        }
    }

    /// <summary>
    /// The list of remote units
    /// </summary>
    public class RemoteViewModel
    {
        public ObservableCollection<RNDescription> RemoteDescriptions { get; private set; }

        public RemoteViewModel()
        {
            RemoteDescriptions = new ObservableCollection<RNDescription>();
            MainWindow main = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            foreach (KeyValuePair<string, RemoteUnit> unit in main.units.OrderBy(d => d.Value.hostName.ToUpper()))
            {
                RNDescription desc = new RNDescription() { unitName = unit.Value.userSuppliedName, unitIp = unit.Value.ip, unitModel = unit.Value.model, unitMFR = unit.Value.mfr };
                RemoteDescriptions.Add(desc);
            }
        }

        /// <summary>
        /// Rebuilds the list from the units that are flagged as remote
        /// </summary>
        public void refresh()
        {
            RemoteDescriptions.Clear();
            danteUtils du = new danteUtils();
            MainWindow main = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            foreach (KeyValuePair<string, RemoteUnit> unit in main.units.OrderBy(d => d.Value.hostName))
            {
                if (du.checkUnitFlag(unit.Value, RNAudioProperties.UNITFLAG_IS_CONTROL))
                {
                    RNDescription desc = new RNDescription() { unitName = unit.Value.userSuppliedName, unitIp = unit.Value.ip, unitModel = unit.Value.model, unitMFR = unit.Value.mfr };
                    RemoteDescriptions.Add(desc);
                }
            }
        }
    }
}
