/*
 * Stores the owning settings form, then downloads the server's version, help and model data while
 * the object is constructed.
 */
namespace GarroTro;

using MahApps.Metro.Controls;
using Newtonsoft.Json;
using GarroTro;
using System.Windows;
using System.Windows.Controls;
using WpfApp3;

internal partial class DatabaseRefresh
{
    public DatabaseRefresh(SettingsForm p)
    {
        _p = p;
        LoadVersions();
    }
}
