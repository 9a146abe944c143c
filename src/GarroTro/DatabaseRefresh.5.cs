namespace GarroTro;

using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using GarroTro;
using System.Windows;
using System.Windows.Controls;
using WpfApp3;

internal partial class DatabaseRefresh
{
}
