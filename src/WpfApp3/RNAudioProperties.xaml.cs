/*
 * Builds and runs the settings window for one remote audio unit. The constructor fills
 * properties_v2, a table of property definitions keyed by model string, property id and instance.
 * It then creates a widget in the named tab panel for each row that applies, and fills the
 * read-only status rows from RemoteUnit fields. Device values come back two ways: binary v2
 * replies reach v2Handler and are parsed into the matching definition, while named v1 variable
 * updates go through update_control_by_name_v1; fireEvent is cleared while both are pushed into
 * widgets. Menu buttons whose Tag appears in the model's settings entry are shown, and clicking
 * one shows the DockPanel of that name and re-queries the unit through OnLoad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Diagnostics;
using WpfApp1;
using System.Text;
using DanteUtilities;
using System.IO;
using GalnoTor;
using Renci.SshNet;


namespace WpfApp3 {
    /// <summary>
    /// Interaction logic for RNAudioProperties.xaml
    /// </summary>
    public partial class RNAudioProperties : MahApps.Metro.Controls.MetroWindow {

        /// <summary>
        /// Rows describing every property the window can show. Each row starts with a model string
        /// or one of the pseudo-models ("default" and the filter set). Then come the property id,
        /// an instance number, a v1 variable name, the widget kind that create_control_v2 switches
        /// on, the label, the name of the tab DockPanel that receives the widget, and the value
        /// format that the save and combo handlers parse. Lookups scan rows in insertion order.
        /// </summary>
        public List<propertydefs> properties_v2;

        /// <summary>
        /// The unit being edited. It is set from the constructor argument after the dictionary
        /// lookup, so the argument always wins. Most handlers read and write its fields directly.
        /// </summary>
        public RemoteUnit _r;  //pointer back to our own remote unit reference
        /// <summary>
        /// Main window found in Application.Current.Windows. It supplies the shared command queue
        /// (cmdQ), the byte helpers (DU) and the factoryMode switch. ResetDashboardButtons fetches
        /// it again before using its resources.
        /// </summary>
        MainWindow _m;

        public string strFileName;

        /// <summary>
        /// Every infoLabel built by the createInfoLabel*_v2 helpers is appended here, in creation
        /// order.
        /// </summary>
        private List<infoLabel> my_controls = new List<infoLabel>();
        /// <summary>
        /// Four lists of command ids. getDeviceConfigParams_v2_list packs each list into one
        /// request with one frame per id. OnLoad empties all four before it queries the unit.
        /// </summary>
        private List<UInt16> _cmds_1 = new List<UInt16>();
        private List<UInt16> _cmds_2 = new List<UInt16>();
        private List<UInt16> _cmds_3 = new List<UInt16>();
        private List<UInt16> _cmds_4 = new List<UInt16>();

        public danteUtils DU = new danteUtils();
        public string bt_name = "Bluetooth";
        /// <summary>
        /// Buffer of 5242880 bytes, that is 5 × 1024 × 1024.
        /// </summary>
        private byte[] VirtualFlash = new byte[5242880];
        /// <summary>
        /// While this is false, the combo widget's SelectionChanged handler does not send.
        /// v2Handler, the varUpdated lambda and create_control clear it before pushing values into
        /// widgets and set it back to true afterwards. A selection made by code therefore does not
        /// echo back to the unit.
        /// </summary>
        public bool fireEvent = true;


        /// <summary>
        /// Construction order matters. The property table must exist before any control is created,
        /// and controls must exist before values are loaded into them. The v2 handler must also be
        /// attached before the first property request is sent, so that the reply finds it.
        /// </summary>
        public RNAudioProperties(RemoteUnit r)
        {
            InitializeComponent();
            // FirstOrDefault yields null when no MainWindow is open, and the constructor then
            // throws at the first use of m. This window can only be built while the main window
            // exists.
            MainWindow m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            _m = m;
            // The key for m.units is the host name with every '-' turned into '_'; for example
            // "unit-a-1" becomes "unit_a_1".
            string ck = r.hostName;
            ck = ck.Replace('-', '_');


            

            // ControlUpdater._r is static, so it points at the unit of whichever properties window
            // was constructed last.
            ControlUpdater._r = r;

            
            // The table is rebuilt for every window, and row order is significant.
            // prop_v2_id_to_control returns the first row that matches model, id and instance.
            // load_controls_vx creates widgets in row order, which sets their order in each tab.
            properties_v2 = new List<propertydefs>();
            // Sixteen filter rows share id 0x801 and differ only by instance 0-15. Instances 0-3
            // are the four inputs, and 4-15 are three EQ slots for each of four outputs: instance
            // = 4 + 3 × (output − 1) + (slot − 1), so output 2 slot 3 is 9. parse_v2_filters picks
            // the row from the first reply byte. createInfoLabelFilterSpec_v2 writes the instance
            // back as the first byte it sends.
            properties_v2.Add(new propertydefs("filters-nvc4", 0x801, 0, "", "txtSaveWidgetipFilterSpec", "Input 1", "ncx4filters", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("filters-nvc4", 0x801, 1, "", "txtSaveWidgetipFilterSpec", "Input 2", "ncx4filters", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("filters-nvc4", 0x801, 2, "", "txtSaveWidgetipFilterSpec", "Input 3", "ncx4filters", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("filters-nvc4", 0x801, 3, "", "txtSaveWidgetipFilterSpec", "Input 4", "ncx4filters", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("filters-nvc4", 0x801, 4, "", "txtSaveWidgetipFilterSpec", "Output 1 EQ 1", "ncx4filters", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("filters-nvc4", 0x801, 5, "", "txtSaveWidgetipFilterSpec", "Output 1 EQ 2", "ncx4filters", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("filters-nvc4", 0x801, 6, "", "txtSaveWidgetipFilterSpec", "Output 1 EQ 3", "ncx4filters", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("filters-nvc4", 0x801, 7, "", "txtSaveWidgetipFilterSpec", "Output 2 EQ 1", "ncx4filters", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("filters-nvc4", 0x801, 8, "", "txtSaveWidgetipFilterSpec", "Output 2 EQ 2", "ncx4filters", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("filters-nvc4", 0x801, 9, "", "txtSaveWidgetipFilterSpec", "Output 2 EQ 3", "ncx4filters", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("filters-nvc4", 0x801, 10, "", "txtSaveWidgetipFilterSpec", "Output 3 EQ 1", "ncx4filters", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("filters-nvc4", 0x801, 11, "", "txtSaveWidgetipFilterSpec", "Output 3 EQ 2", "ncx4filters", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("filters-nvc4", 0x801, 12, "", "txtSaveWidgetipFilterSpec", "Output 3 EQ 3", "ncx4filters", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("filters-nvc4", 0x801, 13, "", "txtSaveWidgetipFilterSpec", "Output 4 EQ 1", "ncx4filters", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("filters-nvc4", 0x801, 14, "", "txtSaveWidgetipFilterSpec", "Output 4 EQ 2", "ncx4filters", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("filters-nvc4", 0x801, 15, "", "txtSaveWidgetipFilterSpec", "Output 4 EQ 3", "ncx4filters", "ASCII", "ASCII"));

            // Pseudo-model "default" rows use ids from 0xFFFF downward. The constructor fills them
            // from RemoteUnit string fields. prop_v2_id_to_control falls back to them when no row
            // for the model matches the requested id and instance.
            properties_v2.Add(new propertydefs("default", 0xFFFF, 0, "", "txtROWidget", "Dante Name", "status", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("default", 0xFFFE, 0, "", "txtROWidget", "Dante Friendly Name", "status", "ASCII", "ASCII"));  //friendly name
            properties_v2.Add(new propertydefs("default", 0xFFFD, 0, "", "txtROWidget", "Model", "status", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("default", 0xFFFC, 0, "", "txtROWidget", "ELRIVEL Firmware", "status", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("default", 0xFFFB, 0, "", "txtROWidget", "IP Address", "status", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("default", 0xFFFA, 0, "", "txtROWidget", "Dante Model", "status", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("default", 0xFFF9, 0, "", "txtROWidget", "Dante FW Ver", "status", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("default", 0xFFF8, 0, "", "txtROWidget", "Dante HW Ver", "status", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("default", 0xFFF7, 0, "", "txtROWidget", "Dante Boot Ver", "status", "ASCII", "ASCII"));


            properties_v2.Add(new propertydefs("default", 0xFFF6, 0, "", "txtROWidget", "MAC Addr", "status", "ASCII", "ASCII"));


            // Model rows carry a v1 variable name, which prop_v1_name_to_control matches against
            // the names in v1 variable updates. dev_ctl reads the data of the ledDIM, ledTO and
            // pairTO rows, and clk_bt_name reads the btName row. The "(0-8)" in the label is not
            // enforced: the U8 save branch accepts any byte from 0 to 255.
            properties_v2.Add(new propertydefs("D-BTN44", 0x505, 0, "linkback", "txtToggleWidget", "Linkback", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-BTN44", 0x101, 0, "ledDIM", "txtSaveWidget", "LED Dim Level (0-8)", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-BTN44", 0x100, 0, "ledTO", "txtSaveWidget", "LED Dim Timeout", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-BTN44", 0x106, 0, "pairTO", "txtSaveWidget", "Pair Timeout", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-BTN44", 0x510, 0, "btName", "txtSaveWidget", "BT Name", "v2Settings", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("D-BTN44", 0x507, 0, "pairMode", "txtToggleWidget", "Pin Pair Enable", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-BTN44", 0x302, 0, "pinCode", "txtSaveWidget", "PIN Code", "v2Settings", "ASCII", "ASCII"));

            // Advanced-tab rows repeated across most models. 0x705 takes an IPv4 address, stored
            // as one 32-bit value by the IPv4 save handler. 0x706 takes a port parsed by the U16
            // branch of the text save handler (0-65535). 0x8 is the boot loader version that
            // parse_v2_properties inspects.
            properties_v2.Add(new propertydefs("D-BTN44", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-BTN44", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("D-BTN44", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("D-BTN44", 0x511, 0, "btReportPosition", "txtToggleWidget", "Track Position", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-BTN44", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));





            properties_v2.Add(new propertydefs("EU-BTN21", 0x505, 0, "linkback", "txtToggleWidget", "Linkback", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-BTN21", 0x506, 0, "btSum", "txtToggleWidget", "Channel Summing", "v2Settings", "U8", "HEX8"));
      
            properties_v2.Add(new propertydefs("EU-BTN21", 0x020A, 0, "btPairDisable", "txtToggleWidget", "Button Disable", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-BTN21", 0x101, 0, "ledDIM", "txtSaveWidget", "LED Dim Level (0-8)", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-BTN21", 0x100, 0, "ledTO", "txtSaveWidget", "LED Dim Timeout", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-BTN21", 0x106, 0, "pairTO", "txtSaveWidget", "Pair Timeout", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-BTN21", 0x510, 0, "btName", "txtSaveWidget", "BT Name", "v2Settings", "ASCII", "ASCII"));

            properties_v2.Add(new propertydefs("EU-BTN21", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-BTN21", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("EU-BTN21", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("EU-BTN21", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));



            
            properties_v2.Add(new propertydefs("D-BTN21", 0x505, 0, "linkback", "txtToggleWidget", "Linkback", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-BTN21", 0x506, 0, "btSum", "txtToggleWidget", "Channel Summing", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-BTN21", 0x020A, 0, "btPairDisable", "txtToggleWidget", "Button Disable", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-BTN21", 0x101, 0, "ledDIM", "txtSaveWidget", "LED Dim Level (0-8)", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-BTN21", 0x100, 0, "ledTO", "txtSaveWidget", "LED Dim Timeout", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-BTN21", 0x106, 0, "pairTO", "txtSaveWidget", "Pair Timeout", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-BTN21", 0x510, 0, "btName", "txtSaveWidget", "BT Name", "v2Settings", "ASCII", "ASCII"));
            properties_v2.Add(new propertydefs("D-BTN21", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-BTN21", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("D-BTN21", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("D-BTN21", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));








            properties_v2.Add(new propertydefs("EU-RN20", 0x101, 0, "ledDIM", "txtSaveWidget", "LED Dim Level (0-8)", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-RN20", 0x100, 0, "ledTO", "txtSaveWidget", "LED Dim Timeout (s)", "v2Settings", "U8", "HEX8"));

            properties_v2.Add(new propertydefs("EU-RN20", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-RN20", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("EU-RN20", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("EU-RN20", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));








            properties_v2.Add(new propertydefs("EU-RN2ML", 0x101, 0, "ledDIM", "txtSaveWidget", "LED Dim Level (0-8)", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-RN2ML", 0x100, 0, "ledTO", "txtSaveWidget", "LED Dim Timeout", "v2Settings", "U8", "HEX8"));

            properties_v2.Add(new propertydefs("EU-RN2ML", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-RN2ML", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("EU-RN2ML", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("EU-RN2ML", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));






            properties_v2.Add(new propertydefs("EU-RN02", 0x101, 0, "ledDIM", "txtSaveWidget", "LED Dim Level (0-8)", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-RN02", 0x100, 0, "ledTO", "txtSaveWidget", "LED Dim Timeout", "v2Settings", "U8", "HEX8"));

            properties_v2.Add(new propertydefs("EU-RN02", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-RN02", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("EU-RN02", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("EU-RN02", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));






            properties_v2.Add(new propertydefs("EU-RN02L", 0x101, 0, "ledDIM", "txtSaveWidget", "LED Dim Level (0-8)", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-RN02L", 0x100, 0, "ledTO", "txtSaveWidget", "LED Dim Timeout", "v2Settings", "U8", "HEX8"));

            properties_v2.Add(new propertydefs("EU-RN02L", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-RN02L", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("EU-RN02L", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("EU-RN02L", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));






            properties_v2.Add(new propertydefs("EU-RN02M", 0x101, 0, "ledDIM", "txtSaveWidget", "LED Dim Level (0-8)", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-RN02M", 0x100, 0, "ledTO", "txtSaveWidget", "LED Dim Timeout", "v2Settings", "U8", "HEX8"));

            properties_v2.Add(new propertydefs("EU-RN02M", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-RN02M", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("EU-RN02M", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("EU-RN02M", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));




            properties_v2.Add(new propertydefs("D-RN02", 0x101, 0, "ledDIM", "txtSaveWidget", "LED Dim Level (0-8)", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-RN02", 0x100, 0, "ledTO", "txtSaveWidget", "LED Dim Timeout", "v2Settings", "U8", "HEX8"));

            properties_v2.Add(new propertydefs("D-RN02", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-RN02", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("D-RN02", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("D-RN02", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));





            properties_v2.Add(new propertydefs("D-RN12", 0x101, 0, "ledDIM", "txtSaveWidget", "LED Dim Level (0-8)", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-RN12", 0x100, 0, "ledTO", "txtSaveWidget", "LED Dim Timeout", "v2Settings", "U8", "HEX8"));

            properties_v2.Add(new propertydefs("D-RN12", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-RN12", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("D-RN12", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("D-RN12", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));




            properties_v2.Add(new propertydefs("D-RN22", 0x101, 0, "ledDIM", "txtSaveWidget", "LED Dim Level (0-8)", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-RN22", 0x100, 0, "ledTO", "txtSaveWidget", "LED Dim Timeout", "v2Settings", "U8", "HEX8"));

            properties_v2.Add(new propertydefs("D-RN22", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-RN22", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("D-RN22", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("D-RN22", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));




            properties_v2.Add(new propertydefs("D-RN2ML", 0x101, 0, "ledDIM", "txtSaveWidget", "LED Dim Level (0-8)", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-RN2ML", 0x100, 0, "ledTO", "txtSaveWidget", "LED Dim Timeout", "v2Settings", "U8", "HEX8"));

            properties_v2.Add(new propertydefs("D-RN2ML", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-RN2ML", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("D-RN2ML", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("D-RN2ML", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));
            properties_v2.Add(new propertydefs("D-RN2ML", 0x2, 0, "isssr", "txtROWidget", "Audio Sample Rate", "advSettings", "HEX32", "HEX32"));











            // Combo format: entries separated by '/', each written "[Text+Value]".
            // createInfoLabelCombo_v2 strips the brackets and splits on '+', so "[Grey+1]" shows
            // "Grey", and selecting it stores byte 1.
            properties_v2.Add(new propertydefs("D-NVC2", 0x103, 0, "", "txtComboWidget", "Display Theme", "v2Settings", "[Green+0]/[Grey+1]/[Yellow+2]/[Red+3]/[Blue+4]", "HEX8"));
            properties_v2.Add(new propertydefs("D-NVC2", 0x200, 0, "", "txtSaveWidget", "Long Press Timeout", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-NVC2", 0x201, 0, "", "txtToggleWidget", "Long Press disable", "v2Settings", "U8", ""));
            // This row has the same id as the Display Theme row above, with an empty format.
            // Lookups by this model and id return the earlier row, and both rows map to the widget
            // name CTL_259_0.
            properties_v2.Add(new propertydefs("D-NVC2", 0x103, 0, "", "txtComboWidget", "Display Default", "v2Settings", "", ""));

            properties_v2.Add(new propertydefs("D-NVC2", 0x210, 0, "", "txtComboWidget", "Enc Accel", "v2Settings", "[Slow+2]/[Medium+3]/[Fast+4]", "HEX8"));

            // Two rows share id 0x102 (258) here as well; only the first is returned by id
            // lookups.
            properties_v2.Add(new propertydefs("D-NVC2", 0x102, 0, "", "txtSaveWidget", "Display Timeout(d)", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-NVC2", 0x102, 0, "", "txtSaveWidget", "Display Timeout", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-NVC2", 0x105, 0, "", "txtSaveWidget", "Menu Timeout", "v2Settings", "U8", "HEX8"));


            properties_v2.Add(new propertydefs("D-NVC2", 0x300, 0, "", "txtToggleWidget", "Volume Lock Enable", "v2Settings", "U8", ""));
            properties_v2.Add(new propertydefs("D-NVC2", 0x301, 0, "", "txtToggleWidget", "Config Select Enable", "v2Settings", "U8", ""));
            properties_v2.Add(new propertydefs("D-NVC2", 0x302, 0, "", "txtSaveWidget", "Lock Code", "v2Settings", "ASCII", "ASCII"));

            properties_v2.Add(new propertydefs("D-NVC2", 0x506, 0, "", "txtToggleWidget", "Sum Audio Channels", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-NVC2", 0x2, 0, "", "txtROWidget", "Audio Sample Rate", "advSettings", "U32", "HEX32"));
            // Widget kind "byte" has no case in create_control_v2, so this row produces no widget,
            // though it can still be found by id.
            properties_v2.Add(new propertydefs("D-NVC2", 0x400, 0, "", "byte", "Audio Levels", "v2Settings", "", ""));



            properties_v2.Add(new propertydefs("D-NVC2", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-NVC2", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("D-NVC2", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("D-NVC2", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));







            properties_v2.Add(new propertydefs("EU-NVC2", 0x103, 0, "", "txtComboWidget", "Display Theme", "v2Settings", "[Green+0]/[Grey+1]/[Yellow+2]/[Red+3]/[Blue+4]", "HEX8"));
            properties_v2.Add(new propertydefs("EU-NVC2", 0x200, 0, "", "txtSaveWidget", "Long Press Timeout", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-NVC2", 0x201, 0, "", "txtToggleWidget", "Long Press disable", "v2Settings", "U8", ""));
            properties_v2.Add(new propertydefs("EU-NVC2", 0x103, 0, "", "txtComboWidget", "Display Default", "v2Settings", "", ""));

            properties_v2.Add(new propertydefs("EU-NVC2", 0x210, 0, "", "txtComboWidget", "Enc Accel", "v2Settings", "[Slow+2]/[Medium+3]/[Fast+4]", "HEX8"));

            properties_v2.Add(new propertydefs("EU-NVC2", 0x102, 0, "", "txtSaveWidget", "Display Timeout(d)", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-NVC2", 0x102, 0, "", "txtSaveWidget", "Display Timeout", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-NVC2", 0x105, 0, "", "txtSaveWidget", "Menu Timeout", "v2Settings", "U8", "HEX8"));


            properties_v2.Add(new propertydefs("EU-NVC2", 0x300, 0, "", "txtToggleWidget", "Volume Lock Enable", "v2Settings", "U8", ""));
            properties_v2.Add(new propertydefs("EU-NVC2", 0x301, 0, "", "txtToggleWidget", "Config Select Enable", "v2Settings", "U8", ""));
            properties_v2.Add(new propertydefs("EU-NVC2", 0x302, 0, "", "txtSaveWidget", "Lock Code", "v2Settings", "ASCII", "ASCII"));

            properties_v2.Add(new propertydefs("EU-NVC2", 0x506, 0, "", "txtToggleWidget", "Sum Audio Channels", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-NVC2", 0x2, 0, "", "txtROWidget", "Audio Sample Rate", "advSettings", "U32", "HEX32"));
            properties_v2.Add(new propertydefs("EU-NVC2", 0x400, 0, "", "byte", "Audio Levels", "v2Settings", "", ""));



            properties_v2.Add(new propertydefs("EU-NVC2", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("EU-NVC2", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("EU-NVC2", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("EU-NVC2", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));








            //ru-rn22 items
            properties_v2.Add(new propertydefs("RU-RN22", 0x2, 0, "iissr", "txtROWidget", "Audio Sample Rate", "advSettings", "U32", "HEX32"));
            properties_v2.Add(new propertydefs("RU-RN22", 0x400, 0, "", "byte", "Audio Levels", "v2Settings", "", ""));

            properties_v2.Add(new propertydefs("RU-RN22", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("RU-RN22", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("RU-RN22", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("RU-RN22", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));

            
            properties_v2.Add(new propertydefs("RU-RN40", 0x2, 0, "iissr", "txtROWidget", "Audio Sample Rate", "advSettings", "U32", "HEX32"));
            properties_v2.Add(new propertydefs("RU-RN40", 0x400, 0, "", "byte", "Audio Levels", "v2Settings", "", ""));

            properties_v2.Add(new propertydefs("RU-RN40", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("RU-RN40", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("RU-RN40", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("RU-RN40", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));






            properties_v2.Add(new propertydefs("RU-RN44", 0x2, 0, "iissr", "txtROWidget", "Audio Sample Rate", "advSettings", "U32", "HEX32"));
            properties_v2.Add(new propertydefs("RU-RN44", 0x400, 0, "", "byte", "Audio Levels", "v2Settings", "", ""));
            properties_v2.Add(new propertydefs("RU-RN44", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("RU-RN44", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("RU-RN44", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("RU-RN44", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));







            properties_v2.Add(new propertydefs("RU-RN04", 0x2, 0, "iissr", "txtROWidget", "Audio Sample Rate", "advSettings", "U32", "HEX32"));
            properties_v2.Add(new propertydefs("RU-RN04", 0x400, 0, "", "byte", "Audio Levels", "v2Settings", "", ""));
            properties_v2.Add(new propertydefs("RU-RN04", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("RU-RN04", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("RU-RN04", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("RU-RN04", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));


            //nmc1r items
            properties_v2.Add(new propertydefs("D-NMC1R", 0x103, 0, "dispTheme", "txtComboWidget", "Display Theme", "v2Settings", "[Green+0]/[Grey+1]/[Yellow+2]/[Red+3]/[Blue+4]", "HEX8"));
            properties_v2.Add(new propertydefs("D-NMC1R", 0x104, 0, "dispModeDflt", "txtComboWidget", "Display Default", "v2Settings", "[Menu+0]/[Volume+1]/[BlueTooth+2]/[Presets+3]", "HEX8"));
            // Kind "none" also creates no widget. The row still gives a reply carrying id 0x0310 a
            // definition to load into.
            properties_v2.Add(new propertydefs("D-NMC1R", 0x0310, 0, "zoneIndex", "none", "Selected config", "v2Settings", "HEX8", "HEX8"));
            properties_v2.Add(new propertydefs("D-NMC1R", 0x102, 0, "dispTO", "txtSaveWidget", "Display Timeout", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-NMC1R", 0x105, 0, "menuTO", "txtSaveWidget", "Menu Timeout", "v2Settings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("D-NMC1R", 0x300, 0, "btVolLockEn", "txtToggleWidget", "Volume Lock Enable", "v2Settings", "HEX8", "HEX8"));
            properties_v2.Add(new propertydefs("D-NMC1R", 0x303, 0, "btBTLockEn", "txtToggleWidget", "BlueTooth Lock Enable", "v2Settings", "HEX8", "HEX8"));
            properties_v2.Add(new propertydefs("D-NMC1R", 0x304, 0, "btPreLockEn", "txtToggleWidget", "Preset Lock Enable", "v2Settings", "HEX8", "HEX8"));
            properties_v2.Add(new propertydefs("D-NMC1R", 0x302, 0, "lockCode", "txtSaveWidget", "Lock Code", "v2Settings", "ASCII", "ASCII"));


            // Static address settings: 0x704 is a toggle, and 0x702 and 0x703 hold the address and
            // mask as 32-bit values through the IPv4 widget.
            properties_v2.Add(new propertydefs("D-NMC1R", 0x704, 0, "ipMode", "txtToggleWidget", "Static Ip", "advSettings", "HEX8", "HEX8"));
            properties_v2.Add(new propertydefs("D-NMC1R", 0x702, 0, "staticIP", "txtSaveWidgetipv4", "Static Ip Addr", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("D-NMC1R", 0x703, 0, "staticMask", "txtSaveWidgetipv4", "Static Ip Mask", "advSettings", "IPV4", "IPV4"));




            //nlc1r entries


            properties_v2.Add(new propertydefs("D-NLC1R", 0x102, 0, "dispTO", "txtSaveWidget", "Display Timeout", "v2Settings", "U8", "HEX8"));
        

            properties_v2.Add(new propertydefs("D-NLC1R", 0x704, 0, "ipMode", "txtToggleWidget", "Static Ip", "advSettings", "HEX8", "HEX8"));
            properties_v2.Add(new propertydefs("D-NLC1R", 0x702, 0, "staticIP", "txtSaveWidgetipv4", "Static Ip Addr", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("D-NLC1R", 0x703, 0, "staticMask", "txtSaveWidgetipv4", "Static Ip Mask", "advSettings", "IPV4", "IPV4"));









            //dante devices

            properties_v2.Add(new propertydefs("DD-RN40", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("DD-RN40", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("DD-RN40", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("DD-RN40", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));






            properties_v2.Add(new propertydefs("DD-RN42", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("DD-RN42", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("DD-RN42", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("DD-RN42", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));






            properties_v2.Add(new propertydefs("DD-RN31", 0x800, 0, "rnRespMode", "txtToggleWidget", "Unicast Response", "advSettings", "U8", "HEX8"));
            properties_v2.Add(new propertydefs("DD-RN31", 0x705, 0, "uCastEvtChannel", "txtSaveWidgetipv4", "Event Chan IPv4", "advSettings", "IPV4", "IPV4"));
            properties_v2.Add(new propertydefs("DD-RN31", 0x706, 0, "uCastEvtChannelPort", "txtSaveWidget", "Event Chan Port", "advSettings", "U16", "HEX16"));
            properties_v2.Add(new propertydefs("DD-RN31", 0x8, 0, "blVersion", "txtROWidget", "Boot Loader Ver", "advSettings", "HEX32", "HEX32"));








            // The looked-up value is replaced on the next statement by the argument, so _r is
            // always the unit passed in.
            m.units.TryGetValue(ck, out _r);
            _r = r;
            // Only this model has report_v1_value called for its rows right away.
            // load_controls_vx, called next, creates the same widgets for every model, and
            // create_control skips widgets that already exist. Other models get report_v1_value
            // only from the two-second fallback.
            if (_r.model == "D-BTN44")
            {
                load_controls_v1(_r.model);
            }
            load_controls_vx(_r.model);
            // Status rows follow one pattern. Fetch the default row by id, create its read-only
            // widget, and ASCII-encode the RemoteUnit field, where null becomes an empty array.
            // Then store the byte count in len and load the bytes from offset 0.
            propertydefs p = prop_v2_id_to_control("default", 0xFFFF, 0);
            create_control(p);
            
            // Encoding.ASCII turns characters above 0x7F into '?', so a name such as "Café" shows
            // as "Caf?".
            byte[] value = Encoding.ASCII.GetBytes((_r.hostName == null ? "" : _r.hostName));
            p.len = value.Length;
            p.load_data_v2(value, 0);
            p = prop_v2_id_to_control("default", 0xFFFE, 0);
            create_control(p);
            value = Encoding.ASCII.GetBytes((_r.userSuppliedName == null ? "" : _r.userSuppliedName));
            p.len = value.Length;
            p.load_data_v2(value, 0);
            p = prop_v2_id_to_control("default", 0xFFFD, 0);
            create_control(p);
            value = Encoding.ASCII.GetBytes((_r.model == null ? "" : _r.model));
            p.len = value.Length;
            p.load_data_v2(value, 0);
            p = prop_v2_id_to_control("default", 0xFFFC, 0);
            create_control(p);
            value = Encoding.ASCII.GetBytes((_r.version == null ? "" : _r.version));
            p.len = value.Length;
            p.load_data_v2(value, 0);
            p = prop_v2_id_to_control("default", 0xFFFB, 0);
            create_control(p);
            value = Encoding.ASCII.GetBytes((_r.ip == null ? "" : _r.ip));
            p.len = value.Length;
            p.load_data_v2(value, 0);



            //dante stuff
            if ( m.DU.checkUnitFlag(_r, UNITFLAG_IS_DANTE) == true )
            {
                // The four module version rows are added only when checkUnitFlag reports the
                // UNITFLAG_IS_DANTE bit (0x1); other units never get these widgets.
                p = prop_v2_id_to_control("default", 0xFFFA, 0);
                create_control(p);
                byte[] danteModel = Encoding.ASCII.GetBytes((_r.dantemodel == null ? "" : _r.dantemodel));
                p.len = danteModel.Length;
                p.load_data_v2(danteModel, 0);
                p = prop_v2_id_to_control("default", 0xFFF9, 0);
                create_control(p);
                byte[] danteFirmware = Encoding.ASCII.GetBytes((_r.dantefw == null ? "" : _r.dantefw));
                p.len = danteFirmware.Length;
                p.load_data_v2(danteFirmware, 0);
                p = prop_v2_id_to_control("default", 0xFFF8, 0);
                create_control(p);
                byte[] danteHardware = Encoding.ASCII.GetBytes((_r.dantehw == null ? "" : _r.dantehw));
                p.len = danteHardware.Length;
                p.load_data_v2(danteHardware, 0);
                p = prop_v2_id_to_control("default", 0xFFF7, 0);
                create_control(p);
                byte[] danteBoot = Encoding.ASCII.GetBytes((_r.danteboot == null ? "" : _r.danteboot));
                p.len = danteBoot.Length;
                p.load_data_v2(danteBoot, 0);

            }

            // The MAC row is filled for every unit, from the text form held in _r.mac.
            p = prop_v2_id_to_control("default", 0xFFF6, 0);
            create_control(p);
            byte[] mac = Encoding.ASCII.GetBytes((_r.mac == null ? "" : _r.mac));
            p.len = mac.Length;
            p.load_data_v2(mac, 0);




            if (_m.factoryMode == true)
            {
                factory_printLabel.Visibility = Visibility.Visible;
                factory_program.Visibility = Visibility.Visible;
            }


            // outChansAvailable is a bit mask tested from bit 0 upward, one bit per channel index
            // i. With outChans = 4 and mask 0b1011 (11), channels 0, 1 and 3 get an Attenuator and
            // channel 2 is skipped. updateLevels and updateOutAttens later index _l and _oa by
            // child position. That position equals the channel index only while no lower bit is
            // clear.
            int bb = _r.outChansAvailable;
            for (int i = 0; i < _r.outChans; i++)
            {
                if ((bb & 1) == 1)
                {
                    Attenuator a = new Attenuator(_r, i);
                    a.s1.Value = _r._l[i];
                    a.Width = 95;
                    // For these two models, channel names come from inNames, and channels 4 and 5
                    // are relabelled "Analog 1" and "Analog 2".
                    if (_r.model == "RU-NMP44" ||
                        _r.model == "D-BTN21" )
                    {
                        a.channel.Text = _r.inNames[i];
                        if (i == 4) a.channel.Text = "Analog 1";
                        if (i == 5) a.channel.Text = "Analog 2";
                    } else {
                        a.channel.Text = _r.outNames[i];
                    }
                    LevelControls.Children.Add(a);
                }
                bb >>= 1;
            }

            //dante unit routing
            DanteRoutingUnit u1 = new DanteRoutingUnit(_r);
            // The routing control is added for every model, with the same unit reference.
            danteRouter.Children.Add(u1);




            //nxc1 specific
            if (_r.model == "D-NMC1" ||
                _r.model == "D-NLC1" )
            {
                nxc1config.Visibility = Visibility.Visible;
            }

            //nca1 specific
            if (_r.model == "RU-NMP44" )
            {
                an_out_header.Visibility = Visibility.Visible;

                ncx4vad vad = new ncx4vad(_r);
                VADControls.Children.Add(vad);


                //send a bunch of queries
                m.cmdQ.add2Q(_r, "QL", 8, 80, (RNCommand)null); System.Threading.Thread.Sleep(5);
                // Each query is queued and then the UI thread sleeps 5 ms. The six sleeps block
                // the window for about 30 ms during construction.
                m.cmdQ.add2Q(_r, "QVPC", 8, 80, (RNCommand)null); System.Threading.Thread.Sleep(5);
                m.cmdQ.add2Q(_r, "QVTH", 8, 80, (RNCommand)null); System.Threading.Thread.Sleep(5);
                m.cmdQ.add2Q(_r, "QVMO", 8, 80, (RNCommand)null); System.Threading.Thread.Sleep(5);
                m.cmdQ.add2Q(_r, "QVOO", 8, 80, (RNCommand)null); System.Threading.Thread.Sleep(5);
                m.cmdQ.add2Q(_r, "QVRT", 8, 80, (RNCommand)null); System.Threading.Thread.Sleep(5);
                m.cmdQ.add2Q(_r, "QVRR", 8, 80, (RNCommand)null);


                Mixer a = new Mixer(_r);
                MixerControls.Children.Add(a);

                ncx4Presets b = new ncx4Presets(_r);
                presetControls.Children.Add(b);

            }

            if (_r.model == "BOOT" || 
                 _r.model == "D-NMC1R" ||
                  _r.model == "D-NLC1R" )
                 
            {
                // Boot-mode units and the two listed models get the firmware updater in the
                // fwupdate panel. They also subscribe updateMedia, which doClosing removes.
                BTN44Updater b = new BTN44Updater(_r);
                this.fwupdate.Children.Add(b);
                _r.mediaUpdated += updateMedia;
            }

            if (_r.model == "D-BTN21" || 
                 _r.model == "EU-BTN21" ||
                  _r.model == "DD-BTN44" ||
                   _r.model == "D-BTN44" )

            {
              
                // These models subscribe updateMedia so the track, artist, pairing and play/pause
                // controls follow the unit.
                _r.mediaUpdated += updateMedia;
            }


            if (_r.model == "RU-RN22")
            {
                Config_RURN22 c = new Config_RURN22(_r);
                rurnconfig.Children.Add(c);
                // Each of these four models adds its own configuration control and also builds the
                // sixteen filter widgets. v2Handler fills those widgets as 0x8800 replies arrive.
                load_controls_vx("filters-nvc4");
            }

            if (_r.model == "RU-RN40")
            {
                Config_RURN40 c = new Config_RURN40(_r);
                rurnconfig.Children.Add(c);
                load_controls_vx("filters-nvc4");
            }

            if (_r.model == "RU-RN04")
            {
                Config_RURN04 c = new Config_RURN04(_r);
                rurnconfig.Children.Add(c);
                load_controls_vx("filters-nvc4");
            }

            if (_r.model == "RU-RN44")
            {
                Config_RURN44_1 c = new Config_RURN44_1(_r);
                rurnconfig.Children.Add(c);
                load_controls_vx("filters-nvc4");
            }


            //dante MC reconfig
            if (_r.model == "D-NVC2" ||
                _r.model == "D-NVC4" || 
                 _r.model == "EU-NVC2")
            {
                nvc2ConfigSettings v = new nvc2ConfigSettings(_r);
                config.Children.Add(v);
                // Only one of these three models also gets the sixteen filter widgets.
                if (_r.model == "D-NVC4") load_controls_vx("filters-nvc4");
            }

            //nxc1r timeouts
            if (_r.model == "D-NMC1R" ||
                _r.model == "D-NLC1R")
            {
                // The two listed models get both the ControlSettings panel and the presets panel.
                ControlSettings s = new ControlSettings(_r);
                nxc1rconfig.Children.Add(s);
                nmc1rPresets presets = new nmc1rPresets(_r);
                nmc1rpresets.Children.Add(presets);

                
            }
            


            // Shows the model's menu buttons from the settings table, plus the factory button in
            // factory mode.
            initMenu();

           
            // Each bootloaderUpdated event re-runs the tab reconciliation, which picks the updater
            // control in univ_bl_v2 from _bl_version and _bl_fixed. {0:X} prints the version in
            // hex, so 65541 appears as 10005.
            _r.bootloaderUpdated += (s, ex) =>
            {
                reconcile_bootloader_tabs();
                Console.WriteLine("bootloader = {0:X}", _r._bl_version);
            };



            // The body touches WPF controls, which must be used from their own thread, so it is
            // queued on the window's dispatcher. playPosition values go to the progress bar; every
            // other name is matched to a row by its v1 variable name.
            _r.varUpdated += (s, ex) =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    //set a flag so we know to ignore this stuff
                    fireEvent = false;
                    // The event args must be rn_v1_var_EventArgs. Any other type makes the as-cast
                    // yield null, and the property access then throws.
                    if ((ex as rn_v1_var_EventArgs).Var_Name == "playPosition")
                    {
                        
                        string stat = (ex as rn_v1_var_EventArgs).Var_Val;
                        update_btn_play_stat(stat);
                    } else
                    {
                        update_control_by_name_v1((ex as rn_v1_var_EventArgs).Var_Name, (ex as rn_v1_var_EventArgs).Var_Val);

                    }
                   
                
                    
                    fireEvent = true;
                }));
            };


            // Attached before the request below so that the reply to it reaches v2Handler.
            _r.rnV2Received += v2Handler;
            // Sends the 0x0104 request straight to the unit over UDP rather than through cmdQ.
            getDeviceConfigParams_v2(0x0104);
            // This call is not awaited, so the constructor carries on. After 2000 ms the task
            // builds and reports the v1 rows if props_received is still 0. Because it starts on
            // the dispatcher thread, the continuation after the delay runs back on the UI thread.
            task_check_for_props_received();

            _r.versionUpdated += updateRNVersion;
            _r.levelsUpdated += updateLevels;
            _r.outAttensUpdated += updateOutAttens;
            // Runs once at startup so the boot loader tabs match whatever _bl_version the unit
            // already holds; the bootloaderUpdated handler covers later changes.
            reconcile_bootloader_tabs();
        }

        private void LaunchWeb(object sender, RoutedEventArgs e)
        {
            Process.Start("http://" + _r.hostName + ".local");
        }

        /// <summary>
        /// Runs on the dispatcher because the parsers update widgets. Any v2 message switches the
        /// unit to v2 properties (use_v2_props 1, use_v1_props 0). The handled codes are the ids
        /// 0x104, 0x105, 0x800 and 0x309 with 0x8000 added. Property, filter and mixer payloads
        /// each go to their own parser with fireEvent cleared. Other codes change nothing but those
        /// two flags.
        /// </summary>
        private void v2Handler(object s, rn_v2_EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => {
                _r.use_v2_props = 1;
                _r.use_v1_props = 0;
                switch (e.V2_Command) {
                    case 0x8104:
                        fireEvent = false;
                        parse_v2_properties(e.Message, e.V2_Length);
                        fireEvent = true;
                        break;
                    
                    case 0x8105:
                        fireEvent = false;
                        parse_v2_properties(e.Message, e.V2_Length);
                        fireEvent = true;
                        break;

                    case 0x8800:
                        fireEvent = false;
                        parse_v2_filters(e.Message, e.V2_Length);
                        fireEvent = true;
                        break;
                    case 0x8309:
                        fireEvent = false;
                        parse_v2_mixers(e.Message, e.V2_Length);
                        fireEvent = true;
                        break;
                }
            }));
        }


        /// <summary>
        /// Builds four batched requests, one from each _cmds list, and queues them on cmdQ with 8,
        /// 70. Each batch gets a fresh header and then one frame per id, each frame with a 2-byte
        /// body of zeros. _ptr is read as the count of bytes written, so exactly that many bytes of
        /// _raw_cmd are copied into each payload.
        /// </summary>
        private void getDeviceConfigParams_v2_list()
        {




            rn_v2_packet_builder b = new rn_v2_packet_builder();
            b.build_header();
            byte[] noData = new byte[2];
            foreach (UInt16 _cmd in _cmds_1)
            {
                b.add_cmd_frame(_cmd, noData);
            }

            byte[] payload2 = new byte[b._ptr];
            Array.Copy(b._raw_cmd, 0, payload2, 0, b._ptr);
            _m.cmdQ.add2Q(_r, payload2, 8, 70, (RNCommand)null);

            b.build_header();
            foreach (UInt16 _cmd in _cmds_2)
            {
                b.add_cmd_frame(_cmd, noData);
            }
            byte[] payload3 = new byte[b._ptr];
            Array.Copy(b._raw_cmd, 0, payload3, 0, b._ptr);
            _m.cmdQ.add2Q(_r, payload3, 8, 70, (RNCommand)null);

            b.build_header();
            foreach (UInt16 _cmd in _cmds_3)
            {
                b.add_cmd_frame(_cmd, noData);
            }
            byte[] payload4 = new byte[b._ptr];
            Array.Copy(b._raw_cmd, 0, payload4, 0, b._ptr);
            _m.cmdQ.add2Q(_r, payload4, 8, 70, (RNCommand)null);

            b.build_header();
            foreach (UInt16 _cmd in _cmds_4)
            {
                b.add_cmd_frame(_cmd, noData);
            }
            byte[] payload5 = new byte[b._ptr];
            Array.Copy(b._raw_cmd, 0, payload5, 0, b._ptr);
            _m.cmdQ.add2Q(_r, payload5, 8, 70, (RNCommand)null);
        }
        /// <summary>
        /// Sends a single-frame request for one command id over UDP to port 18700 of the unit's IP,
        /// bypassing cmdQ. A new mdnsListener is created for every call and disposed right after
        /// the send. Nothing here waits for an answer.
        /// </summary>
        private void getDeviceConfigParams_v2(UInt16 _cmd_param)
        {
            rn_v2_packet_builder b = new rn_v2_packet_builder();
            b.build_header();
            byte[] noData = new byte[2];

            b.add_cmd_frame(_cmd_param, noData);
            
            byte[] payload2 = new byte[b._ptr];
            Array.Copy(b._raw_cmd, 0, payload2, 0, b._ptr);

            mdnsListener m = new mdnsListener(_r.ip,18700,false,"");
            m.sendBytes(payload2, _r.ip, 18700);
            m.Dispose();
        }


        /// <summary>
        /// Mixer payload layout: byte 0 is the row of _r._mix, and bytes 1-4 are its four values.
        /// Payloads shorter than 5 bytes, rows past the first dimension, and a matrix with fewer
        /// than 4 columns are dropped. For example {2, 10, 20, 30, 40} sets _mix[2,0..3] to 10, 20,
        /// 30 and 40 and then raises OnMixerLevelUpdated.
        /// </summary>
        private void parse_v2_mixers(byte[] message, UInt16 len)
        {

            if (message == null || message.Length < 5)
                return;
            UInt16 ctl_ind = (UInt16)message[0];
            if (ctl_ind >= _r._mix.GetLength(0) || _r._mix.GetLength(1) < 4)
                return;
            _r._mix[ctl_ind, 0] = message[1];
            _r._mix[ctl_ind, 1] = message[2];
            _r._mix[ctl_ind, 2] = message[3];
            _r._mix[ctl_ind, 3] = message[4];
            _r.OnMixerLevelUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Filter payload layout: byte 0 selects the filter instance, and 14 bytes are loaded into
        /// that row. 14 is the size createInfoLabelFilterSpec_v2 writes: an instance byte, a type
        /// byte, then three 4-byte floats at offsets 2, 6 and 10 (2 + 3 × 4 = 14). Payloads under
        /// 14 bytes, and instances with no row, are ignored.
        /// </summary>
        private void parse_v2_filters(byte[] message, UInt16 len)
        {
            
            //try to find a command with a control
            if (message == null || message.Length < 14)
                return;
            UInt16 ctl_ind = (UInt16)message[0];
            propertydefs p1 = prop_v2_id_to_control("filters-nvc4", 0x801, ctl_ind);
            if (p1 != null)
            {
                p1.len = 14;
                p1.load_data_v2(message, 0);
            }
        }

        /// <summary>
        /// Walks a packed list of records, each a 2-byte id, a 2-byte length and that many value
        /// bytes. Every record whose id matches a row for the current model at instance 0, or a
        /// default row, is loaded. props_received is set first, even when nothing matches, so the
        /// two-second v1 fallback does nothing once any property payload has been parsed.
        /// </summary>
        private void parse_v2_properties(byte[] message, UInt16 len)
        {
            _r.props_received = 1;
            string _mod = _r.model;
            UInt16 id;
            UInt16 prop_len;
            int pos = 0;
            // Parsing stops at the smaller of the stated length and the array size. A null message
            // gives limit 0, so the loop never runs.
            int limit = (message == null) ? 0 : Math.Min((int)len, message.Length);
            // Example with limit 11: a header at 0-3 with length 2 puts the value at 4-5 and pos
            // at 6. Since 6 < 7, a second header is read at 6-9. A length of 1 ends at 11 and pos
            // becomes 11, which ends the loop; a length of 2 would pass the limit and break.
            while (pos < (limit - 4))
            {
                id = (UInt16)_m.DU.danteGet16bitInt(pos, message);
                pos += 2;
                prop_len = (UInt16)_m.DU.danteGet16bitInt(pos, message);
                pos += 2;
                if (pos + prop_len > limit)
                    break;
                // Unmatched ids still advance pos by their length, so one unknown record does not
                // shift the records after it.
                propertydefs p1 = prop_v2_id_to_control(_mod, id, 0);
                if (p1 != null)
                {
                    // Marking the row as version 2 does two things. It sends clicks in
                    // createInfoLabelToggle_v2 down its v2 branch, and it stops
                    // update_control_by_name_v1 from pinning the row to version 1.
                    p1._ver = 2;
                    p1.len = prop_len;
                    p1.load_data_v2(message, pos);
                    Console.WriteLine("Pro Id: {0:X2} type: {1} {2}", p1.prop_id, p1.render_control, p1.label);
                    // For the boot loader row, the first 4 data bytes are read as one 32-bit
                    // value. 0 or 0xFFFFFFFF is logged as a v1 boot loader and anything else as
                    // v2. Only the console output depends on this; the tabs are switched by
                    // reconcile_bootloader_tabs.
                    if (p1.prop_id == 0x8)
                    {
                        //I know the property type is u32, so always grab 4 bytes of the value
                        uint ver = (uint)_m.DU.danteGet32bitInt(0, p1._data);
                        if (ver == 0x00 || ver == 0xFFFFFFFF)
                        {
                            Console.WriteLine("boot loader v1");
                        } else
                        {
                            Console.WriteLine("bootloader v2");
                        }
                    }
                   
                }
                pos += prop_len;

            }
            Console.WriteLine("Hey");
            
        }


        /// <summary>
        /// Finds the row for a model, id and instance. The first row that matches all three is
        /// returned at once. Otherwise the result is the last "default" row with that id, whatever
        /// its instance, or null. When the unit itself (not the _model argument) is one of the two
        /// listed models, rows with model "default-btv1" and that id also count as defaults.
        /// </summary>
        private propertydefs prop_v2_id_to_control(string _model, UInt16 _prop_id, UInt16 _instance)
        {

            propertydefs _default = null;
            foreach (var prop in properties_v2)
            {
                //match a default and save it
                if (prop.model == "default" && prop.prop_id == _prop_id)
                    _default = prop;

                //match a specific and short-circuit
                if (prop.model == _model && prop.prop_id == _prop_id  && prop.instance == _instance)
                    return prop;

                //special case for the BTN21 models
                if (_r.model == "D-BTN21" || _r.model == "EU-BTN21")
                {
                    if (prop.model == "default-btv1" && prop.prop_id == _prop_id)
                        _default = prop;
                }


            }
            if (_default != null)
                return _default;

            return null;
        }


        /// <summary>
        /// Same search keyed by v1 variable name instead of id, with instance ignored. The first
        /// model row with that name wins, otherwise the last default row with it, otherwise null.
        /// Many rows have an empty v1 name, so a lookup for "" returns the model's first such row.
        /// </summary>
        private propertydefs prop_v1_name_to_control(string _model, string _var_name)
        {
            propertydefs _default = null;
            foreach (var prop in properties_v2)
            {
                //match a default and save it
                if (prop.model == "default" && prop.v1_var_name == _var_name)
                    _default = prop;

                //match a specific and short-circuit
                if (prop.model == _model && prop.v1_var_name == _var_name)
                    return prop;

            }
            if (_default != null)
                return _default;

            return null;
        }


        /// <summary>
        /// Creates widgets for every row whose model equals _category exactly. create_control skips
        /// rows whose widget already exists, so a second call for the same model adds nothing.
        /// </summary>
        private void load_controls_vx(string _category)
        {
            foreach (var prop in properties_v2)
            {
                if (prop.model == _category)
                {
                    create_control(prop);
                }
            }
        }


        /// <summary>
        /// Like load_controls_vx, but each matching row also has report_v1_value called with the
        /// unit after its widget exists.
        /// </summary>
        private void load_controls_v1(string _category)
        {
            foreach (var prop in properties_v2)
            {
                if (prop.model == _category)
                {
                    create_control(prop);
                    prop.report_v1_value(_r);
                }
            }
        }


        /// <summary>
        /// Handles one named v1 variable. A null or empty value becomes "", the row is found by
        /// name for the unit's model, and the value is loaded as text. Names with no row are
        /// ignored.
        /// </summary>
        private void update_control_by_name_v1(string _v1_name, string _val)
        {
            if (String.IsNullOrEmpty(_val))
            {
                _val = "";
            }
            propertydefs prop = prop_v1_name_to_control(_r.model, _v1_name);
            if (prop != null)
            {

                // On units using the legacy protocol, a row not yet marked version 2 is pinned to
                // version 1. Toggle clicks on that row in createInfoLabelToggle_v2 then go
                // straight to set_value. Rows already marked by a v2 payload keep version 2.
                if (_r.bt_legacy_protocol > 0 && prop._ver != 2)
                {
                    prop._ver = 1;  //we have a legacy button, ignore all the v2 messages
                }
                prop.load_data_v1(_val);
            }   
        }

        /// <summary>
        /// Shows play progress from an "elapsed/total" string in milliseconds, as in the sample
        /// below.
        /// </summary>
        private void update_btn_play_stat(string _dat)
        {
            //82750/238748
            string t = _dat.Split(new char[] { '/' })[1];
            string r = _dat.Split(new char[] { '/' })[0];
            // t is the total and r the elapsed part. A string without '/' throws at the [1] index,
            // and a non-numeric part makes Convert.ToSingle, which uses the current culture,
            // throw.
            float _t1 = Convert.ToSingle(t);
            float _t2 = Convert.ToSingle(r);

            // For the sample, 82750 / 238748 ≈ 0.3466, so the bar is about 104 units wide out of
            // 300. A zero total gives a non-finite ratio.
            float _p2 = (_t2 / _t1);
            bt_play_position_bar.Width = (_p2 * 300);


            // Minutes are the floor of ms / 60000, and the fraction left over is scaled to
            // seconds. For a total of 238748 ms: 3.979 minutes gives 3, and 0.979 × 60 = 58.7
            // rounds to 59, shown as "3:59".
            float _m1 = (float)Math.Floor((_t1 / 1000.0) / 60.0);
            float _s1 = (float)((_t1 / 1000.0) / 60.0) - _m1;
            float _m2p = (float)Math.Floor((_t2 / 1000.0) / 60.0);
            float _s2p = (float)((_t2 / 1000.0) / 60.0) - _m2p;

            float _s1p = (float)Math.Round((_s1 * 60.0));
            // The elapsed fraction is scaled by 59, the total's by 60. For 82750 ms: 1.379 minutes
            // gives 1, and 0.379 × 59 = 22.4 rounds to 22, shown as "1:22".
            float _s2pp = (float)Math.Round((_s2p * 59.0));


            string _p1 = _m1.ToString() + ":" + ((int)_s1p).ToString("D02");
            string _p2p = _m2p.ToString() + ":" + ((int)_s2pp).ToString("D02");

            bt_play_position_time.Content = _p2p;
            bt_play_position_total.Content = _p1;



            bt_play_stat_container.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Adds a row's widget unless the tab's inner StackPanel already holds one named
        /// CTL_&lt;id&gt;_&lt;instance&gt;, with both numbers in decimal. For example, id 0x801
        /// instance 3 gives "CTL_2049_3". The tab comes from att_panel: if no DockPanel has that
        /// name, name2TabPanel returns null and this call throws.
        /// </summary>
        private void create_control(propertydefs _prop)
        {
            StackPanel stack2 = name2TabPanel(_prop.att_panel).Children.OfType<StackPanel>().FirstOrDefault();
            if (check_for_control(stack2, "CTL_" + _prop.prop_id.ToString() + "_" + _prop.instance.ToString()) == 0)
            {
                fireEvent = false;
                create_control_v2(_prop);
                fireEvent = true;
            }
            else
            {
                fireEvent = false;

                fireEvent = true;
            }

        }
        /// <summary>
        /// Chooses the builder by widget kind. Kinds with no case, such as "byte" and "none",
        /// create nothing.
        /// </summary>
        private void create_control_v2(propertydefs _ctl)
        {
            string _cl = _ctl.render_control;
            switch (_cl)
            {
                    //we need to check for widget type here, and create it
                    
                case "txtComboWidget":
                    createInfoLabelCombo_v2(_ctl);
                    break;
                case "infoLabelToggle":
                    createInfoLabelToggle_v2(_ctl);
                    break;
                case "txtSaveWidget":
                    createInfoLabelTxtsave_v2(_ctl);
                    break;
                case "txtToggleWidget":
                    createInfoLabelTxtToggle_v2(_ctl);
                    break;
                case "txtSaveWidgetipv4":
                    createInfoLabelTxtipv4save_v2(_ctl);
                    break;
                case "txtSaveWidgetipFilterSpec":
                    createInfoLabelFilterSpec_v2(_ctl);
                    break;
                case "txtROWidget":
                    createInfoLabelTxtRO_v2(_ctl);
                    break;

                case "infoLabel":
                    createInfoLabel_v2(_ctl);
                    break;


            }

            

        }
        /// <summary>
        /// Builds a combo from the row's "[Text+Value]/..." list. SelectedValuePath "Value" makes
        /// SelectedValue the chosen item's Value string. Convert.ToByte parses that string as
        /// decimal into _data[0] before set_value sends it.
        /// </summary>
        private void createInfoLabelCombo_v2(propertydefs _prop)
        {

            txtComboWidget comboBx = new txtComboWidget(_r);
            _prop._widget = comboBx;
            comboBx.Name = "PROP_" + _prop.prop_id.ToString(); //this is just so that we can find it if needed
            comboBx.Tag = "VAL_" + _prop.prop_id.ToString();


            comboBx.txt.SelectedValuePath = "Value";
            string[] _sep_1 = _prop.text_fmt_set.Split('/');
            for (int i = 0; i < _sep_1.Length; i++)
            {
                // Substring(1, Length − 2) drops the first and last characters, the brackets, so
                // "[Fast+4]" becomes "Fast+4". An entry shorter than 2 characters, such as the
                // single empty entry that an empty format splits into, throws here.
                string _rem_part = _sep_1[i].Substring(1, _sep_1[i].Length - 2);
                RuleEditor_2.r_ComboBoxItem _m1 = new RuleEditor_2.r_ComboBoxItem();
                _m1.Text = _rem_part.Split('+')[0];
                _m1.Value = _rem_part.Split('+')[1];
                comboBx.txt.Items.Add(_m1);
            }

            // Selections made while fireEvent is false are not sent. With fireEvent true and
            // nothing selected, set_value still runs with whatever _data already holds.
            comboBx.txt.SelectionChanged += (s, e) =>
            {

                if (fireEvent == true)
                {
                    if (comboBx.txt.SelectedValue != null)
                    {
                        comboBx.txt.SelectedValuePath = "Value";
                        byte vv = Convert.ToByte(comboBx.txt.SelectedValue);
                        _prop._data[0] = vv;
                    }
                    _prop.set_value(_r);
                }
            };

            // The label goes into the first StackPanel inside the tab's first StackPanel.
            // check_for_control searches that same panel, so the two paths must stay in step.
            infoLabel l1 = new infoLabel("CTL_" + _prop.prop_id.ToString() + "_" + _prop.instance.ToString(), _prop.label, comboBx, "gg");
            l1.dat = comboBx;
            name2TabPanel(_prop.att_panel).Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<StackPanel>().FirstOrDefault().Children.Add(l1);
            my_controls.Add(l1);
        }



        /// <summary>
        /// Builds the save handler for one filter instance. It parses the three numeric boxes as
        /// floats in the current culture and stops without sending if any parse fails. It then
        /// writes the instance, the filter type and the three floats into _data and sends with
        /// send_command_v2 rather than set_value. The filter type is SelectedIndex + 1, so the
        /// first entry sends 1 and no selection (−1) sends 0.
        /// </summary>
        public void createInfoLabelFilterSpec_v2(propertydefs _prop)
        {

            txtSaveWidgetipFilterSpec filterWidget = new txtSaveWidgetipFilterSpec(_r);
            _prop._widget = filterWidget;
            // Unlike the other builders, this name includes the instance, because sixteen filter
            // rows share id 0x801.
            filterWidget.Name = "PROP_" + _prop.prop_id.ToString() + "_" + _prop.instance.ToString(); //this is just so that we can find it if needed
            filterWidget.txt_1.Tag = "VAL_" + _prop.prop_id.ToString();

            filterWidget.saveMe.Click += (s, e) =>
            {
                _prop._ver = 2;

                float t1, t2, t3;
                if (!float.TryParse(filterWidget.txt_2.Text, out t1) || !float.TryParse(filterWidget.txt_3.Text, out t2) || !float.TryParse(filterWidget.txt_4.Text, out t3)) return;

                // Example: instance 9 with the second filter type selected writes 9 and 2,
                // followed by t1, t2 and t3 at offsets 2, 6 and 10.
                _prop._data[0] = (byte)_prop.instance;
                _prop._data[1] = (byte)(filterWidget._filter_name.SelectedIndex + 1);
                _r._m.DU.danteSetFloat(2, _prop._data, t1);
                _r._m.DU.danteSetFloat(6, _prop._data, t2);
                _r._m.DU.danteSetFloat(10, _prop._data, t3);

                _prop.send_command_v2(_r);

            };
            infoLabel l1 = new infoLabel("CTL_" + _prop.prop_id.ToString() + "_" + _prop.instance.ToString(), _prop.label, filterWidget, "gg");
            l1.dat = filterWidget;
            name2TabPanel(_prop.att_panel).Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<StackPanel>().FirstOrDefault().Children.Add(l1);
            my_controls.Add(l1);
        }

        /// <summary>
        /// Returns 1 when an infoLabel directly inside the panel's first StackPanel already has the
        /// given Name, else 0. A null outer panel throws.
        /// </summary>
        private int check_for_control(StackPanel _sp, string _name)
        {
            var items = _sp.Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<infoLabel>();
            foreach (var item in items)
            {
                if (item.Name == _name)
                {
                    return 1;
                }
            }
            return 0;
        }


        /// <summary>
        /// Plain ToggleSwitch whose click behaviour depends on the row's _ver. With 0 it calls
        /// set_btn_44_value_kludge, and with 1 it sends through set_value unchanged. Any other
        /// value (v2 rows hold 2) flips the switch state here and writes 1 or 0 into _data[0]
        /// before calling set_value.
        /// </summary>
        private void createInfoLabelToggle_v2(propertydefs _prop)
        {
            ToggleSwitch checkBx = new ToggleSwitch();
            _prop._widget = checkBx;
            checkBx.Name = "PROP_" + _prop.prop_id.ToString(); //this is just so that we can find it if needed
            checkBx.Tag = "VAL_" + _prop.prop_id.ToString();

            
            checkBx.Click += (s, e) =>
            {
                if (_prop._ver == 0)
                {
                    _prop.set_btn_44_value_kludge(_r);
                }
                else if (_prop._ver == 1)
                {
                    _prop.set_value(_r);
                }
                else
                {
                    // Only this branch flips the state itself, so the stored byte follows the new
                    // state: a switch that was off ends on and sends 1.
                    checkBx.state = !checkBx.state;
                    if (checkBx.state)
                    {
                        _prop._data[0] = 0x1;
                    }
                    else { _prop._data[0] = 0x0; }
                    _prop.set_value(_r);
                }
            };
            infoLabel l1 = new infoLabel("CTL_" + _prop.prop_id.ToString() + "_" + _prop.instance.ToString(), _prop.label, checkBx, "gg");
            l1._prop_def = _prop;
            l1.dat = checkBx;
            name2TabPanel(_prop.att_panel).Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<StackPanel>().FirstOrDefault().Children.Add(l1);
            my_controls.Add(l1);
        }


        /// <summary>
        /// On a click, _data[0] is set to the inverse of ts.state as read in the handler (0 when
        /// true, 1 when false), and set_value sends it. Unlike the plain ToggleSwitch, this handler
        /// looks at neither _ver nor fireEvent.
        /// </summary>
        private void createInfoLabelTxtToggle_v2(propertydefs _prop)
        {
            txtToggleWidget checkBx = new txtToggleWidget(_r);
            _prop._widget = checkBx;
            checkBx.Name = "PROP_" + _prop.prop_id.ToString(); //this is just so that we can find it if needed
            checkBx.Tag = "VAL_" + _prop.prop_id.ToString();


            checkBx.ts.Click += (s, e) =>
            {
                if (checkBx.ts.state)
                {
                    _prop._data[0] = 0x0;
                }
                else { _prop._data[0] = 0x1; }
                _prop.set_value(_r);
            };
            infoLabel l1 = new infoLabel("CTL_" + _prop.prop_id.ToString() + "_" + _prop.instance.ToString(), _prop.label, checkBx, "gg");
            l1._prop_def = _prop;
            l1.dat = checkBx;
            name2TabPanel(_prop.att_panel).Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<StackPanel>().FirstOrDefault().Children.Add(l1);
            my_controls.Add(l1);
        }

        /// <summary>
        /// Read-only display with no handlers attached; it only shows values loaded into its row.
        /// </summary>
        private void createInfoLabelTxtRO_v2(propertydefs _prop)
        {
            txtROWidget ro = new txtROWidget(_r);

            _prop._widget = ro;
            ro.Name = "PROP_" + _prop.prop_id.ToString(); //this is just so that we can find it if needed
            ro.txt.Tag = "VAL_" + _prop.prop_id.ToString();

            infoLabel l1 = new infoLabel("CTL_" + _prop.prop_id.ToString() + "_" + _prop.instance.ToString(), _prop.label, ro, "gg");
            l1._prop_def = _prop;
            l1.dat = ro;
            name2TabPanel(_prop.att_panel).Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<StackPanel>().FirstOrDefault().Children.Add(l1);
            my_controls.Add(l1);
        }

        /// <summary>
        /// Text box with a save button, where the row's format chooses the parse. U8 accepts 0-255,
        /// U16 accepts 0-65535, and ASCII copies the text bytes. A failed parse returns without
        /// sending. U32 and any other format send _data unchanged through set_value.
        /// </summary>
        private void createInfoLabelTxtsave_v2(propertydefs _prop)
        {

            
            txtSaveWidget tsWidget = new txtSaveWidget(_r);
            _prop._widget = tsWidget;
            tsWidget.Name = "PROP_" + _prop.prop_id.ToString(); //this is just so that we can find it if needed
            tsWidget.txt.Tag = "VAL_" + _prop.prop_id.ToString();



            tsWidget.saveMe.Click += (s, e) =>
            {
                if (_prop.text_fmt_set == "U8")
                {
                    byte _dat;
                    if (!Byte.TryParse(tsWidget.txt.Text, out _dat)) return;
                    _prop._data[0] = _dat;
                }
                else if (_prop.text_fmt_set == "U16")
                {
                    // The value goes through danteSet16bitInt into a 2-byte buffer and then
                    // load_data_v2, so the byte order is the one those helpers use. For example,
                    // 5000 becomes two bytes holding 0x1388.
                    UInt16 _dt;
                    if (!UInt16.TryParse(tsWidget.txt.Text, out _dt)) return;
                    byte[] bt = new byte[2];
                    _m.DU.danteSet16bitInt(0, bt, _dt);
                    _prop.load_data_v2(bt, 0);
                }
                else if (_prop.text_fmt_set == "U32")
                {
                }
                else if (_prop.text_fmt_set == "ASCII")
                {

                    // danteSetBlock runs over the whole buffer before the copy, and at most
                    // _data.Length bytes are copied. With an 8-byte buffer, "ABCDEFGHIJ" is stored
                    // as "ABCDEFGH"; shorter text fills only the front.
                    _m.DU.danteSetBlock(0, _prop._data, 0, _prop._data.Length);
                    byte[] bt3 = ASCIIEncoding.ASCII.GetBytes(tsWidget.txt.Text.ToString());
                    System.Array.Copy(bt3, 0, _prop._data, 0, Math.Min(bt3.Length, _prop._data.Length));
                }

                _prop.set_value(_r);
            };

            infoLabel l1 = new infoLabel("CTL_" + _prop.prop_id.ToString() + "_" + _prop.instance.ToString(), _prop.label, tsWidget, "gg");
            l1._prop_def = _prop;
            l1.dat = tsWidget;
            name2TabPanel(_prop.att_panel).Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<StackPanel>().FirstOrDefault().Children.Add(l1);
            my_controls.Add(l1);
        }

        /// <summary>
        /// IPv4 save: get_val supplies the address as one UInt32, written at offset 0 with
        /// danteSet32bitInt. Either value of nak_v2 leads to the same set_value call.
        /// </summary>
        private void createInfoLabelTxtipv4save_v2(propertydefs _prop)
        {


            txtSaveWidgetipv4 tsWidget = new txtSaveWidgetipv4(_r);
            _prop._widget = tsWidget;
            tsWidget.Name = "PROP_" + _prop.prop_id.ToString(); //this is just so that we can find it if needed
            tsWidget.txt_1.Tag = "VAL_" + _prop.prop_id.ToString();
            //widget save button

            tsWidget.saveMe.Click += (s, e) =>
            {


                UInt32 _ipaspint = tsWidget.get_val();

                _m.DU.danteSet32bitInt(0, _prop._data, _ipaspint);
                if (_r.nak_v2 > 0)
                {
                    _prop.set_value(_r);
                } else
                {
                    _prop.set_value(_r);
                }
               
            };


            infoLabel l1 = new infoLabel("CTL_" + _prop.prop_id.ToString() + "_" + _prop.instance.ToString(), _prop.label, tsWidget, "gg");
            l1._prop_def = _prop;
            l1.dat = tsWidget;
            name2TabPanel(_prop.att_panel).Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<StackPanel>().FirstOrDefault().Children.Add(l1);
            my_controls.Add(l1);
        }


        /// <summary>
        /// Plain WPF Label for rows of kind "infoLabel". Like the read-only widget, it has no
        /// handlers.
        /// </summary>
        private void createInfoLabel_v2(propertydefs _prop)
        {

            Label l3 = new Label();
            l3.Name = "PROP_" + _prop.prop_id.ToString(); //this is just so that we can find it if needed
            l3.Tag = "VAL_" + _prop.prop_id.ToString();
            _prop._widget = l3;

            infoLabel l1 = new infoLabel("CTL_" + _prop.prop_id.ToString() + "_" + _prop.instance.ToString(), _prop.label, l3, "gg");
            l1._prop_def = _prop;
            l1.dat = l3;
            name2TabPanel(_prop.att_panel).Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<StackPanel>().FirstOrDefault().Children.Add(l1);
            my_controls.Add(l1);
        }


        private void createInfoLabelByteArray_v2(propertydefs _prop)
        {

        }

        private void createInfoLabelPasswordSave_v2(propertydefs _prop)
        {

        }



        /// <summary>
        /// Returns the tab DockPanel whose Name equals p, or null. The foreach casts every child of
        /// tabPanel to DockPanel, so a child of any other type throws InvalidCastException.
        /// </summary>
        private DockPanel name2TabPanel(string p)
        {
            foreach (DockPanel item in this.tabPanel.Children)
            {
                if (item.Name.ToString() == p)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up the unit's model in settings (first exact match), splits its tag list on '~',
        /// and shows every PropertyMenu button whose Tag equals one of the tags. For example,
        /// "status~fwupdate" shows the buttons tagged status and fwupdate. A model with no entry
        /// leaves _mods empty, and its single "" tag matches only buttons with an empty Tag. A
        /// button with a null Tag throws.
        /// </summary>
        private void initMenu()
        {
            string _mods = "";
            for (int i = 0; i < settings.Length; i++)
            {
                if (settings[i][0] == this._r.model)
                {
                    _mods = settings[i][1];
                    break;
                }
            }
            string[] mods = _mods.Split('~');

            foreach (string t in mods)
            {
                foreach (Button item in this.PropertyMenu.Children.OfType<Button>())
                {
                    if (item.Tag.ToString() == t)
                    {
                        item.Visibility = Visibility.Visible;
                    }
                }
            }

            //debugging
            if (_m.factoryMode == true)
            {
                // In factory mode the button tagged rnfactopts is also shown, whatever the model's
                // list says.
                foreach (Button item in this.PropertyMenu.Children.OfType<Button>())
                {
                    if (item.Tag.ToString() == "rnfactopts")
                    {
                        item.Visibility = Visibility.Visible;
                    }
                }
            }
        }
        /// <summary>
        /// Maps each model to its '~'-separated tab tags. Each tag names both a PropertyMenu button
        /// (its Tag) and a DockPanel (its Name), because menu passes the button's Tag to
        /// setTabPanel. A "~~" pair yields an empty tag.
        /// </summary>
        public string[][] settings = new string[][]
        {
            new string[] {"RU-NMP44", "status~output~ncx4mixer~ncx4vad~ncx4presets~dante" },
            new string[] {"DD-RN31", "status~output~input~routing~dante" },
            new string[] {"DD-RN40", "status~output~input~dante" },
            new string[] {"DD-RN42", "status~output~input~dante" },

            new string[] {"D-RN22", "status~output~input~v2Settings~advSettings~dante" },
            new string[] {"D-RN2ML", "status~output~v2Settings~input~dante" },
            new string[] {"D-RN02", "status~output~v2Settings~dante" },
            new string[] {"D-NVC2", "status~config~output~v2Settings~advSettings~dante~fwupdate_v2" },
            new string[] {"EU-NVC2", "status~config~output~v2Settings~advSettings~dante~fwupdate_v2" },
            new string[] {"D-NVC4", "status~config~output~ncx4mixer~ncx4filters~v2Settings~advSettings~dante~fwupdate_v2" },
            new string[] {"RU-RN22", "status~rurnconfig~v2Settings~advSettings~dante~fwupdate_v2" },
            new string[] {"RU-RN40", "status~rurnconfig~v2Settings~advSettings~dante~fwupdate_v2" },
            new string[] {"RU-RN04", "status~rurnconfig~v2Settings~advSettings~dante~fwupdate_v2" },
            new string[] {"RU-RN44", "status~rurnconfig~v2Settings~advSettings~dante~fwupdate_v2" },
            new string[] {"D-RN12", "status~output~input~v2Settings~dante" },


            new string[] {"DEP-RU-NL4", "status~output~dante" },
            new string[] {"RUMLB4", "status~output~dante" },
            new string[] {"RU-MLB4", "status~output~dante" },
            
            new string[] {"D-BTN44", "status~bluetooth~v2Settings~dante" },
            new string[] {"D-BTN21", "status~output~bluetooth~v2Settings~advSettings~dante" },
            new string[] {"EU-BTN21", "status~output~bluetooth~v2Settings~advSettings~dante" },

            new string[] {"EU-RN20", "status~input~v2Settings~advSettings~dante" },
            new string[] {"EU-RN2ML", "status~input~v2Settings~advSettings~dante" },
            new string[] {"EU-RN02", "status~output~v2Settings~advSettings~dante" },
            new string[] {"EU-RN02L", "status~output~v2Settings~advSettings~dante" },
            new string[] {"EU-RN02M", "status~output~v2Settings~advSettings~dante" },
            

            new string[] {"D-NMC1R", "status~nxc1rconfig~nmc1rpresets~v2Settings~~advSettings" },
            new string[] {"D-NLC1R", "status~nxc1rconfig~v2Settings~~advSettings" },
            new string[] {"D-NMC1", "status~fwupdate_pic" },
            new string[] {"D-NLC1", "status~fwupdate_pic" },
            new string[] {"BOOT", "status~fwupdate" }
           
        };
        public string[][] properties = new string[][]
        {
        };


        /// <summary>
        /// Unit flag bits, one power of two each, combined with bitwise OR. Only UNITFLAG_IS_DANTE
        /// is tested in this window, through checkUnitFlag. UNITFLAG_INITIALIZED is the top bit of
        /// a ulong, 2^63.
        /// </summary>
        public const ulong UNITFLAG_IS_DANTE = 0x1;
        public const ulong UNITFLAG_IS_RN = 0x2;
        public const ulong UNITFLAG_IS_SOURCE = 0x4;
        public const ulong UNITFLAG_IS_LEVEL_CONTROLLED = 0x8;
        public const ulong UNITFLAG_IS_GAIN_CONTROLLED = 0x10;
        public const ulong UNITFLAG_IS_PHANTOM_CONTROLLED = 0x20;
        public const ulong UNITFLAG_IS_SATELLITE = 0x40;
        public const ulong UNITFLAG_RN_CAP_RECEIVED = 0x80;
        public const ulong UNITFLAG_DANTENAME_RECEIVED = 0x100;
        public const ulong UNITFLAG_TIMEOUT1 = 0x200;
        public const ulong UNITFLAG_TIMEOUT2 = 0x400;
        public const ulong UNITFLAG_IS_CONTROL = 0x800;
        public const ulong UNITFLAG_IS_AUDIO = 0x1000;
        public const ulong UNITFLAG_SAT_IS_MY_CONTROLLER = 0x2000;
        public const ulong UNITFLAG_IS_ROUTE_DESTINATION = 0x4000;
        public const ulong UNITFLAG_TRANSMITTERS_RECEIVED = 0x8000;
        public const ulong UNITFLAG_RECEIVERS_RECEIVED = 0x10000;
        public const ulong UNITFLAG_IS_MY_SATELLITE = 0x20000;
        public const ulong UNITFLAG_LEVEL_IS_STALE = 0x40000;
        public const ulong UNITFLAG_SUPPORTS_SLA = 0x80000;
        public const ulong UNITFLAG_SUPPORTS_BLUETOOTH = 0x100000;
        public const ulong UNITFLAG_INITIALIZED = 0x8000000000000000;


        /// <summary>
        /// Copies _r._l into the sliders on the dispatcher. Children are walked in order with i as
        /// the index, so the nth Attenuator gets _l[n]. Each Attenuator's own fireEvent is cleared
        /// around the assignment. A child that is not an Attenuator throws InvalidCastException.
        /// </summary>
        void updateLevels(object sender, EventArgs e)
        {
            
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                int i = 0;
                foreach (Attenuator item in this.LevelControls.Children)
                {
                    item.fireEvent = false;
                    item.s1.Value = _r._l[i];
                    
               
                    i++;
                    item.fireEvent = true;
                }
              
            }));

        }




        /// <summary>
        /// Same walk for each Attenuator's PH switch. An _oa[i] of exactly 1 turns it on and any
        /// other value turns it off. updateOALabel runs after fireEvent is restored.
        /// </summary>
        void updateOutAttens(object sender, EventArgs e)
        {

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                int i = 0;
                foreach (Attenuator item in this.LevelControls.Children)
                {
                    item.fireEvent = false;
                    if (_r._oa[i] == 0x01)
                    {
                       item.PH.state = true;
                    }
                    else
                    {
                       item.PH.state = false;
                    }

                    i++;
                    item.fireEvent = true;
                    item.updateOALabel();
                }

            }));

        }



        /// <summary>
        /// Refreshes the media panel on the dispatcher. Pairing states 0 and 1 show the unit's own
        /// device name. State 2 shows the peer name and reveals bt_paired_device, which nothing
        /// here hides again; any other state leaves the text unchanged. bt_playing swaps the Play
        /// and Pause buttons so that only one is visible.
        /// </summary>
        public void updateMedia(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                avrcpTitle.Content = _r.media_title;
                avrcpArtist.Content = _r.media_artist;
                if (_r.bt_pairing_state == 0)
                {
                    bt_paired_device_2.Content = _r.bt_device_name + " Bluetooth Ready";
                } else if (_r.bt_pairing_state == 1)
                {
                    bt_paired_device_2.Content = _r.bt_device_name + " Pairing On";
                } else if (_r.bt_pairing_state == 2)
                {
                    bt_paired_device_2.Content = _r.bt_peer_name + " Connected";
                    bt_paired_device.Visibility = Visibility.Visible;
                }

                if (_r.bt_playing == true)
                {
                    BT_Pause.Visibility = Visibility.Visible;
                    BT_Play.Visibility = Visibility.Collapsed;
                }
                else {
                    BT_Pause.Visibility = Visibility.Collapsed;
                    BT_Play.Visibility = Visibility.Visible;
                }

            }));
        }

        /// <summary>
        /// Restores ButtonStyle99, looked up in the main window's resources, on every PropertyMenu
        /// child before menu highlights the chosen one. The cast means every child must be a
        /// Button.
        /// </summary>
        private void ResetDashboardButtons()
        {
            //get the colors and fonts right.  

            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            Style s = _m.FindResource("ButtonStyle99") as Style;
            foreach (var button in this.PropertyMenu.Children)
            {


                ((Button)button).Style = s;

            }

        }

        /// <summary>
        /// Shows the DockPanel whose Name equals the tag and collapses all the others. Exactly one
        /// tab is visible when a name matches, and none when nothing does.
        /// </summary>
        private void setTabPanel(string tag)
        {
            foreach (DockPanel item in this.tabPanel.Children)
            {
                if (item.Name.ToString() == tag)
                {
                    item.Visibility = Visibility.Visible;
                }
                else
                {
                    item.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Handles a menu click: reset all button styles, give the clicked button ButtonStyle3,
        /// switch the panel by its Tag, then re-query the unit. OnLoad(null, null) binds to the
        /// RoutedEventArgs overload, the more specific of the two, so every tab click sends a fresh
        /// set of queries.
        /// </summary>
        private void menu(object sender, RoutedEventArgs e)
        {
            ResetDashboardButtons();
            Style s = FindResource("ButtonStyle3") as Style;
            (sender as Button).Style = s;
            this.setTabPanel((sender as Button).Tag.ToString());
            OnLoad(null, null);
        }

        /// <summary>
        /// Writes _r.version into every Label anywhere in the status panel's visual tree whose Tag
        /// is "ver". A Label with a null Tag throws.
        /// </summary>
        public void setVer()
        {
            foreach (var label in FindVisualChildren<Label>(this.status))
            {
                //child node found.
                if (label.Tag.ToString() == "ver")
                {
                    label.Content = _r.version;
                }
            }
        }


        /// <summary>
        /// Version events reload the default firmware row (0xFFFC) from the version string, on the
        /// dispatcher.
        /// </summary>
        void updateRNVersion(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {

                propertydefs p = prop_v2_id_to_control("default", 0xFFFC, 0);
                p.load_data_v1(_r.version);
   

            }));
        }

        /// <summary>
        /// Queues the button's Tag text as a command, with the same 8, 70 arguments that most
        /// queries here use.
        /// </summary>
        private void updateUnit(object sender, RoutedEventArgs e)
        {
            _m.cmdQ.add2Q(_r,
                (sender as Button).Tag.ToString(),
                8,
                70, null);
        }

        /// <summary>
        /// Same as updateUnit but queued with 1 and 7770, the arguments sendFactoryReset also uses.
        /// </summary>
        private void sendRNCommand(object sender, RoutedEventArgs e)
        {
            //create a packet and send it away, just wrap it in a big nak and allow it to retry if no applies
            string cmd_1 = (sender as Button).Tag.ToString();
            _m.cmdQ.add2Q(_r, cmd_1, 1, 7770, null);
        }

        /// <summary>
        /// Shows an open-file dialog starting at the root of C:. FilterIndex is one-based, so 2
        /// preselects "All files". On cancel FileName stays empty, so the caller gets "".
        /// </summary>
        private string openFile()
        {

            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg1 = new Microsoft.Win32.OpenFileDialog();
            dlg1.InitialDirectory = "c:\\";
            dlg1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            dlg1.FilterIndex = 2;
            dlg1.RestoreDirectory = true;

            // Open document
            Nullable<bool> result = dlg1.ShowDialog();
            return dlg1.FileName;
        }

        /// <summary>
        /// Queues QVUO every 100 ms by calling itself after each delay. The returned task is not
        /// awaited, and nothing in this method stops the chain once it starts.
        /// </summary>
        private async Task task_get_vu_meter()
        {
            await Task.Delay(100);
            _m.cmdQ.add2Q(_r, "QVUO", 8, 70, null);
            task_get_vu_meter();
        }


        /// <summary>
        /// v1 fallback: two seconds after construction, if no v2 property payload has set
        /// props_received, the model's v1 rows are built and report_v1_value is called for each.
        /// </summary>
        private async Task task_check_for_props_received()
        {
            await Task.Delay(2000);
            if (_r.props_received == 0)
            {
                load_controls_v1(_r.model);
            }
        }

        /// <summary>
        /// Depth-first, pre-order walk of the visual tree. Each child is yielded if it is a T, and
        /// then its own descendants are searched, so a Label inside a Grid inside depObj is still
        /// found. Only elements already in the visual tree are visited.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                if (child != null && child is T)
                {
                    yield return (T)child;
                }

                foreach (T childOfChild in FindVisualChildren<T>(child))
                {
                    yield return childOfChild;
                }
            }
        }


        /// <summary>
        /// Queries the unit's current state after emptying the four _cmds lists. The model picks
        /// the path. One model sends its own status and Bluetooth queries first. The listed v2
        /// models get four direct property requests. All others get v1 queries through cmdQ, ending
        /// with a GetVar for the boot loader version.
        /// </summary>
        void OnLoad(object sender, RoutedEventArgs e)
        {


            _cmds_1.Clear();
            _cmds_2.Clear();
            _cmds_3.Clear();
            _cmds_4.Clear();
            // The same four bytes dev_qry builds for Tag "FF"; only the v1 branch sends it.
            byte[] statusQuery = new byte[4] { 0x51, 0x44, 0x53, 0xFF };
            if (_r.model == "D-BTN44" )
            {
                // A throwaway Button carries the hex Tag that the click handlers read. Reusing it
                // is fine because each handler reads Tag before returning. The 20 ms sleep blocks
                // the UI thread between the two status queries.
                Button tagButton = new Button();
                tagButton.Tag = "FF";
                dev_qry(tagButton, null);
                tagButton.Tag = "06";
                clk_bt_stat(tagButton, null);
                System.Threading.Thread.Sleep(20);
                tagButton.Tag = "03";
                clk_bt_stat(tagButton, null);
            }


            // These models take the v2 path. v2Handler handles codes 0x8104, 0x8800 and 0x8309,
            // which are 0x8000 plus three of the four ids sent here.
            if (    _r.model == "D-NVC4" || 
                    _r.model == "RU-RN22" || 
                     _r.model == "RU-RN40" ||
                     _r.model == "RU-RN04" ||
                      _r.model == "D-RN02" || 
                       _r.model == "D-RN22" || 
                        _r.model == "D-RN12" || 
                         _r.model == "D-RN2ML" || 
                          _r.model == "RU-RN44" )
            {
                getDeviceConfigParams_v2(0x104);
                getDeviceConfigParams_v2(0x106);
                
                getDeviceConfigParams_v2(0x800);
                getDeviceConfigParams_v2(0x309);
            } else
            {


                //normal v1 calls
                _m.cmdQ.add2Q(_r, statusQuery, 8, 70, null);
                // v1 branch: status, then QC and QL, with four extra queries for three models; QL
                // is queued a second time for those.
                _m.cmdQ.add2Q(_r, "QC", 8, 70, null);
                _m.cmdQ.add2Q(_r, "QL", 8, 70, null);
                if (_r.model == "DD-RN31" ||
                    _r.model == "DD-RN40" ||
                     _r.model == "DD-RN42")
                {
                    _m.cmdQ.add2Q(_r, "QR", 8, 70, null);
                    _m.cmdQ.add2Q(_r, "QG", 8, 70, null);
                    _m.cmdQ.add2Q(_r, "QP", 8, 70, null);
                    _m.cmdQ.add2Q(_r, "QL", 8, 70, null);
                }

                // These queries pass 0 instead of 70 as the last queue argument, as does the
                // Bluetooth status query below.
                if (_r.model == "RU-NMP44")
                {
                    _m.cmdQ.add2Q(_r, "QVTH", 8, 0, null);
                    _m.cmdQ.add2Q(_r, "QVMO", 8, 0, null);
                    _m.cmdQ.add2Q(_r, "QVOO", 8, 0, null);
                    _m.cmdQ.add2Q(_r, "QVRT", 8, 0, null);
                    _m.cmdQ.add2Q(_r, "QML0", 8, 0, null);
                }
                if (_r.model == "D-BTN21" ||
                    _r.model == "EU-BTN21")
                {
                    byte[] btStatusQuery = new byte[3] { 0x53, 0x42, 0x01 };
                    _m.cmdQ.add2Q(_r, btStatusQuery, 8, 0, null);
                }
                // On every refresh, the boot loader version is requested by variable name as a v1
                // GetVar request.
                _m.cmdQ.add2Q(_r, "GetVar(blVersion)", 8, 70, null);
            }
        }

        /// <summary>
        /// Keeps one inspector per unit. Windows are matched by Name "INSP" + _r.key; an existing
        /// one is shown and activated, otherwise a new CommInspector opens. WPF rejects a Name that
        /// is not a valid identifier, so the key must be made of identifier characters.
        /// </summary>
        private void openInspector(object sender, RoutedEventArgs e)
        {
            bool can_open = true;
            foreach (Window window in Application.Current.Windows)
            {
                if (window.Name == "INSP" + _r.key)
                {
                    can_open = false;
                    window.Show();
                    window.Activate();
                    window.BringIntoView();
                }
            }
            if (can_open)
            {
                Window n = new CommInspector(_r) { Name = "INSP" + _r.key, Title = _r.userSuppliedName + " Inspector" };
                n.Show();
            }
        }

        /// <summary>
        /// Sends a fixed hex-encoded packet through the main window to port 8700 on the unit.
        /// </summary>
        private void IDMe(object sender, RoutedEventArgs e)
        {
            _m.sendBytes2Unit(_r.ip, 8700, "ffff002000a7000054bf6483c8350000417564696e617465072e006300000064");
        }

 
        /// <summary>
        /// Nudges every visible slider by the signed step in the button's Tag and queues "SL" +
        /// channel + a two-digit level. Levels are clamped to 0-64: a slider at 60 with Tag "10"
        /// sends 64, and one at 3 with Tag "-5" sends 00. The sliders themselves are not moved
        /// here; only commands are queued.
        /// </summary>
        private void SetLevelFromTag(object sender, RoutedEventArgs e)
        {
            //temum as well be brute-force about this.
            int i = 0;
            int j = Convert.ToInt16((sender as Button).Tag.ToString());

            foreach (Attenuator ctl in this.LevelControls.Children)
            {
                if (ctl.s1.Visibility == Visibility.Visible)
                {
                    double sv = ctl.s1.Value + j;
                    if (sv > 64) sv = 64;
                    if (sv < 0) sv = 0;
                    _m.cmdQ.add2Q(_r,
                            "SL" + ctl._chan + ((int)sv).ToString("D2"),
                            8,
                            70, null);
                }
                i++;
            }
        }






        private void SetMixChan(object sender, RoutedEventArgs e)
        {
           

        }


        /// <summary>
        /// Prints the unit label by sending each printer command string separately to the named
        /// printer queue. The barcode holds the MAC with ':' removed, and the text below it shows
        /// the MAC as stored. A null mac throws.
        /// </summary>
        private void printLabel(object sender, RoutedEventArgs e)
        {
            //print mac
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^XA");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FO265,27");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^BCN,65,N,N,N");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FD" + _r.mac.Replace(":", "") + "^FS");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^AD,30,0");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FO250,95");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FD" + _r.mac + "^FS");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^AD,30,0");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FO300,130");
            
            //figure out if we need to add an X for an ultimox here
            if (string.IsNullOrEmpty(_r.dantemodel))
            {
                // An empty dantemodel is replaced on the unit object itself, so code that reads it
                // afterwards sees "None", not only this label.
                _r.dantemodel = "None";
            }
            // The model text gets a one-letter suffix chosen by substrings of dantemodel, or of
            // model for the second test; the first test that matches wins, and no match means no
            // suffix.
            if (_r.dantemodel.Contains("UltimoX"))
            {
                RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FD" + _r.model + "    X" + "^FS");
            } else if (_r.dantemodel.Contains("Embedded") || _r.model.Contains("DanteEP") )
            {
                RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FD" + _r.model + "    D" + "^FS");
            } else
            {
                RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FD" + _r.model + "^FS");
            }
            
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^XZ");
        }
        /// <summary>
        /// Starts an external terminal program with the unit's IP as its argument, but only when
        /// the IP text parses as an IP address.
        /// </summary>
        private void clk_ssh(object sender, RoutedEventArgs e)
        {
            if (!System.Net.IPAddress.TryParse(_r.ip, out _)) return;
            Process.Start(new ProcessStartInfo { FileName = "putty.exe", Arguments = _r.ip });
        }


        /// <summary>
        /// Uploads the file named in currentFile to a fixed remote path over SCP as root, offering
        /// both password and private-key authentication. The using block disposes the client when
        /// the upload ends or throws.
        /// </summary>
        private void clk_scp(object sender, RoutedEventArgs e)
        {
            using (var client = new Renci.SshNet.ScpClient(new Renci.SshNet.ConnectionInfo(_r.ip, "root", new AuthenticationMethod[]{
                      new PasswordAuthenticationMethod("root", LorlaRix.Datamanager.GetSystemSetting("ScpPassword")),
                      new PrivateKeyAuthenticationMethod("rsa.key")
                                    }

                    )))
            {

                var file = new FileInfo(currentFile.Content.ToString());
                client.Connect();
                client.Upload(file, "/home/root/bu.tar");
            }
        }
        /// <summary>
        /// Picks the upload file through _m.pic's openFile, stores the path there, and shows it in
        /// currentFile, which clk_scp reads.
        /// </summary>
        private void clk_selectFile(object sender, RoutedEventArgs e)
        {
            this._m.pic.strFileName = this._m.pic.openFile();
            currentFile.Content = this._m.pic.strFileName;
        }

        /// <summary>
        /// Four-byte command whose last byte is the button Tag read as hex (for example "0A"
        /// becomes 10), queued with 1, 470.
        /// </summary>
        private void clk_bt(object sender, RoutedEventArgs e)
        {
            byte[] buffer1 = new byte[4];
            string tag = (sender as Button).Tag.ToString();
            buffer1[0] = 0x43; buffer1[1] = 0x4D; buffer1[2] = 0x01; buffer1[3] = Convert.ToByte(tag,16);
            _m.cmdQ.add2Q(_r, buffer1, 1, 470, null);
        }
        /// <summary>
        /// The first three bytes of a four-byte buffer are set, the third from the hex Tag, and the
        /// fourth stays 0. handleLinkBack and handlePairMode send Tags 07 to 0A through it.
        /// </summary>
        private void clk_bt_con(object sender, RoutedEventArgs e)
        {
            byte[] buffer1 = new byte[4];
            string tag = (sender as Button).Tag.ToString();
            buffer1[0] = 0x43; buffer1[1] = 0x42; buffer1[2] = Convert.ToByte(tag, 16);
            _m.cmdQ.add2Q(_r, buffer1, 1, 70, null);
        }
        /// <summary>
        /// Fixed three-byte request, queued with 1, 70.
        /// </summary>
        private void clk_get_all_info(object sender, RoutedEventArgs e)
        {
            byte[] buffer1 = new byte[3];
            buffer1[0] = 0x44; buffer1[1] = 0x53; buffer1[2] = 0xFF;
            _m.cmdQ.add2Q(_r, buffer1, 1, 70, null);
        }


        /// <summary>
        /// Status request with the hex Tag as its third byte, the fourth byte left 0. OnLoad sends
        /// Tags 06 and 03 through it for one model.
        /// </summary>
        private void clk_bt_stat(object sender, RoutedEventArgs e)
        {
            byte[] buffer1 = new byte[4];
            string tag = (sender as Button).Tag.ToString();
            buffer1[0] = 0x53; buffer1[1] = 0x42; buffer1[2] = Convert.ToByte(tag,16);
            _m.cmdQ.add2Q(_r, buffer1, 1, 70, null);
        }
        /// <summary>
        /// Same shape as clk_bt_stat with a different second byte.
        /// </summary>
        private void clk_music_stat(object sender, RoutedEventArgs e)
        {
            byte[] buffer1 = new byte[4];
            string tag = (sender as Button).Tag.ToString();
            buffer1[0] = 0x53; buffer1[1] = 0x4D; buffer1[2] = Convert.ToByte(tag, 16);
            _m.cmdQ.add2Q(_r, buffer1, 1, 70, null);
        }
        /// <summary>
        /// Same shape again: the hex Tag is the third byte and the fourth stays 0.
        /// </summary>
        private void clk_mem_stat(object sender, RoutedEventArgs e)
        {
            byte[] buffer1 = new byte[4];
            string tag = (sender as Button).Tag.ToString();
            buffer1[0] = 0x52; buffer1[1] = 0x44; buffer1[2] = Convert.ToByte(tag, 16);
            _m.cmdQ.add2Q(_r, buffer1, 1, 70, null);
        }
        /// <summary>
        /// Sends the btName row's stored bytes, decoded as UTF-8, between the 7-byte prefix and one
        /// closing byte. For "Den" the buffer is 7 + 3 + 1 = 11 bytes. Throws if the model has no
        /// btName row.
        /// </summary>
        private void clk_bt_name(object sender, RoutedEventArgs e)
        {
            propertydefs p = prop_v1_name_to_control(_r.model, "btName");
            UTF8Encoding encoding = new UTF8Encoding();
            string n = encoding.GetString(p._data);
            byte[] buffer1 = new byte[7 + n.Length + 1];
            string u = "BTNAME{";
            System.Buffer.BlockCopy(encoding.GetBytes(u), 0, buffer1, 0, 7);
            System.Buffer.BlockCopy(encoding.GetBytes(n), 0, buffer1, 7, n.Length);
            buffer1[7 + n.Length] = 0x7d;
            _m.cmdQ.add2Q(_r, buffer1, 8, 70, null);
        }


        /// <summary>
        /// The switch is flipped here, then on maps to Tag 07 and off to 08, which clk_bt_con sends
        /// as the third byte.
        /// </summary>
        private void handleLinkBack(object sender, RoutedEventArgs e)
        {
            ToggleSwitch s = sender as ToggleSwitch;
            s.state = !s.state;
            if (s.state)
            {
                s.Tag = "07";
            }
            else
            {
                s.Tag = "08";
            }
            clk_bt_con(s, e);
        }

        /// <summary>
        /// Same pattern: on sends 09, and off sends 0A (10).
        /// </summary>
        private void handlePairMode(object sender, RoutedEventArgs e)
        {
            ToggleSwitch s = sender as ToggleSwitch;
            s.state = !s.state;
            if (s.state)
            {
                s.Tag = "09";
            }
            else
            {
                s.Tag = "0A";
            }
            clk_bt_con(s, e);
        }







        /// <summary>
        /// Handles a non-routed load event. If the window is not yet loaded, it forwards to the
        /// RoutedEventArgs overload, which the two nulls select, so the queries still go out.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
           
            if (!this.IsLoaded)
            {
                OnLoad(null, null);
            }
        }


        /// <summary>
        /// Builds a settings write whose third byte is the hex Tag. For Tags 01, 02 and 03 the
        /// fourth byte is the first data byte of the ledDIM, ledTO or pairTO row; other Tags leave
        /// it 0. For example, Tag "02" with ledTO data 30 gives {0x44, 0x53, 0x02, 30}. A model
        /// without the named row throws.
        /// </summary>
        private void dev_ctl(object sender, RoutedEventArgs e)
        {
            propertydefs ck;
            byte[] buffer1 = new byte[4];
            string tag = (sender as Button).Tag.ToString();
            buffer1[0] = 0x44; buffer1[1] = 0x53; buffer1[2] = Convert.ToByte(tag, 16);

            if (tag == "01")
            {
                ck = prop_v1_name_to_control(_r.model, "ledDIM");
                buffer1[3] = ck._data[0];
            }

            if (tag == "02")
            {
                ck = prop_v1_name_to_control(_r.model, "ledTO");
                buffer1[3] = ck._data[0];
            }
            if (tag == "03")
            {
                ck = prop_v1_name_to_control(_r.model, "pairTO");
                buffer1[3] = ck._data[0];
            }
            _m.cmdQ.add2Q(_r, buffer1, 8, 70, null);
        }



        /// <summary>
        /// Four-byte query ending in the hex Tag; Tag "FF" gives the same bytes as statusQuery in
        /// OnLoad.
        /// </summary>
        private void dev_qry(object sender, RoutedEventArgs e)
        {

            byte[] buffer1 = new byte[4];
            string tag = (sender as Button).Tag.ToString();
            buffer1[0] = 0x51; buffer1[1] = 0x44; buffer1[2] = 0x53; buffer1[3] = Convert.ToByte(tag, 16);
            _m.cmdQ.add2Q(_r, buffer1, 8, 70, null);
        }


        /// <summary>
        /// Seven-byte command in which only the first three bytes are set, the third from the hex
        /// Tag; the last four stay 0.
        /// </summary>
        private void clk_bt_save_pin(object sender, RoutedEventArgs e)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] buffer1 = new byte[7];
            string q = (sender as Button).Tag.ToString();
            buffer1[0] = 0x43; buffer1[1] = 0x42; buffer1[2] = Convert.ToByte(q, 16);

            _m.cmdQ.add2Q(_r, buffer1, 8, 70, null);
        }



        /// <summary>
        /// Closing handler that detaches the five named handlers from the unit. -= with a handler
        /// that was never added does nothing, so removing mediaUpdated is valid even for models
        /// that never subscribed.
        /// </summary>
        private void doClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _r.mediaUpdated -= updateMedia;
            _r.versionUpdated -= updateRNVersion;
            _r.levelsUpdated -= updateLevels;
            _r.outAttensUpdated -= updateOutAttens;
            _r.rnV2Received -= v2Handler;

        }

        /// <summary>
        /// Chooses a help topic from the model: two model groups have their own topic, and all
        /// others use "Controllable". If a HelpForm named "HelpMe" is open, it is activated,
        /// switched to the topic and restored to normal size; otherwise a new one opens.
        /// </summary>
        private void HelpMe_atten(object sender, RoutedEventArgs e)
        {
            string topic = "Controllable";
            switch (_r.model)
            {
                case "RU-NMP44": topic = "nmp44-atten"; break;

                case "DD-RN31":
                case "DD-RN40":
                case "DD-RN42": topic = "rn-atten"; break;

                default: break;
            }

            var helpForm = Application.Current.Windows.OfType<GarroTro.HelpForm>()
                                                      .Where(w => w.Name.Equals("HelpMe"))
                                                      .FirstOrDefault();
            if (helpForm == null)
            {
                GarroTro.HelpForm H = new GarroTro.HelpForm(_m, topic);
                H.Show();
            }
            else
            {
                helpForm.Activate();
                helpForm.ProcessHelpMenu(topic);
                helpForm.HelpTopic(topic);
                helpForm.WindowState = WindowState.Normal;
            }
        }
        /// <summary>
        /// Same flow as HelpMe_atten, with each model group's overview topic.
        /// </summary>
        private void HelpMe(object sender, RoutedEventArgs e)
        {
            string topic = "Controllable";
            switch (_r.model)
            {
                case "RU-NMP44": topic = "RU-NMP44"; break;

                case "DD-RN31":
                case "DD-RN40":
                case "DD-RN42": topic = "DD-RN Series"; break;

                case "D-BTN44": topic = "DD-BTN44"; break;



                default: break;
            }

            var helpForm = Application.Current.Windows.OfType<GarroTro.HelpForm>()
                                                      .Where(w => w.Name.Equals("HelpMe"))
                                                      .FirstOrDefault();
            if (helpForm == null)
            {
                GarroTro.HelpForm H = new GarroTro.HelpForm(_m, topic);
                H.Show();
            }
            else
            {
                helpForm.Activate();
                helpForm.ProcessHelpMenu(topic);
                helpForm.HelpTopic(topic);
                helpForm.WindowState = WindowState.Normal;
            }
        }

     


       

        /// <summary>
        /// Delegates to the static FactoryProgram on DanteAudioProperties; nothing about this unit
        /// is passed.
        /// </summary>
        private void FactoryProgram(object sender, RoutedEventArgs e) { DanteAudioProperties.FactoryProgram(); }

        private void PROGRAM(object sender, RoutedEventArgs e) { }





        /// <summary>
        /// Queues the button's Tag as a command only after Yes in the confirmation box, with the
        /// same 1, 7770 arguments as sendRNCommand.
        /// </summary>
        private void sendFactoryReset(object sender, RoutedEventArgs e)
        {
            MessageBoxResult mb = MessageBox.Show("This will reset the configuration to the factory defaults.  Audio will not process while this operation is taking place.  Are you sure?", "Reset Confirmation", MessageBoxButton.YesNo);
            if (mb == MessageBoxResult.Yes)
            {
                //create a packet and send it away, just wrap it in a big nak and allow it to retry if no applies
                string cmd = (sender as Button).Tag.ToString();
                _m.cmdQ.add2Q(_r, cmd, 1, 7770, null);
            }
        }

        public const uint BOOT_SECTOR_BEGIN = 0x9FC00000;
        public const uint APPLICATION_START = 0x9D000000;
        #region (V2.0) properties

        /*
            Properties re-architecture.   We're going to support a LOT more controls in the future, and will not be able to efficently organize
            them with the existing indexing in place.  Each model gets to have its own property set, indexed directly.
        */

        #endregion





        private void HelpMe_bt(object sender, RoutedEventArgs e)
        {
            // Fixed topic, with the same find-or-open logic as HelpMe.
            string topic = "btn44-media";

            var helpForm = Application.Current.Windows.OfType<GarroTro.HelpForm>()
                                                      .Where(w => w.Name.Equals("HelpMe"))
                                                      .FirstOrDefault();
            if (helpForm == null)
            {
                GarroTro.HelpForm H = new GarroTro.HelpForm(_m, topic);
                H.Show();
            }
            else
            {
                helpForm.Activate();
                helpForm.ProcessHelpMenu(topic);
                helpForm.HelpTopic(topic);
                helpForm.WindowState = WindowState.Normal;
            }
        }
        private void HelpMe_bt_config(object sender, RoutedEventArgs e)
        {
            // Fixed topic, with the same find-or-open logic as HelpMe.
            string topic = "btn44-config";

            var helpForm = Application.Current.Windows.OfType<GarroTro.HelpForm>()
                                                      .Where(w => w.Name.Equals("HelpMe"))
                                                      .FirstOrDefault();
            if (helpForm == null)
            {
                GarroTro.HelpForm H = new GarroTro.HelpForm(_m, topic);
                H.Show();
            }
            else
            {
                helpForm.Activate();
                helpForm.ProcessHelpMenu(topic);
                helpForm.HelpTopic(topic);
                helpForm.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Decides which updater control goes into univ_bl_v2 and which menu buttons show, from
        /// _r._bl_version and _r._bl_fixed. 0xFF, and for one group −1 or 0x00010005, selects an
        /// older BTN44Updater variant, while other known values select UniversalBootLoader.
        /// _bl_fixed records what is installed (0 nothing, 1 older updater, 2 universal loader) so
        /// repeated events do not rebuild it. The body runs on the dispatcher, and control creation
        /// is queued again behind it.
        /// </summary>
        private void reconcile_bootloader_tabs()
        {
            this.Dispatcher.BeginInvoke(new Action(() => {

                var _mod = _r.model;

                switch (_mod)
                {
                    // Matches only this exact suffixed model string; the unsuffixed model falls
                    // into the next group.
                    case "D-BTN21-x":
                        if (_r._bl_version == -1)
                        {
                            _r._bl_version = 0xFF;
                            break;
                        }
                        else if (_r._bl_version == 0xFF)
                        {
                            set_button_visibility("fwupdate", Visibility.Visible);
                            set_button_visibility("univ_bl_v2", Visibility.Collapsed);
                            if (_r._bl_fixed < 1)
                            {
                                this.Dispatcher.BeginInvoke(new Action(() => {
                                    fwupdate.Children.Clear();
                                    BTN44Updater u = new BTN44Updater(_r);
                                    fwupdate.Children.Add(u);
                                }));
                                _r._bl_fixed = 1;
                            }
                        }
                        else
                        {
                            //v2 bl
                            if (_r._bl_fixed < 2)
                            {
                                set_button_visibility("fwupdate_v2", Visibility.Collapsed);
                                this.Dispatcher.BeginInvoke(new Action(() => {
                                    univ_bl_v2.Children.Clear();
                                    UniversalBootLoader u = new UniversalBootLoader(_r);
                                    univ_bl_v2.Children.Add(u);
                                }));
                                set_button_visibility("univ_bl_v2", Visibility.Visible);

                                set_button_visibility("advSettings", Visibility.Visible);
                                set_button_visibility("fwupdate", Visibility.Collapsed);

                                _r._bl_fixed = 2;
                            }
                            if (_r._bl_fixed == 2)
                            {
                                set_button_visibility("fwupdate_v2", Visibility.Collapsed);
                                this.Dispatcher.BeginInvoke(new Action(() => {
                                    if (univ_bl_v2.Children.Count > 0) univ_bl_v2.Children.Clear();
                                    UniversalBootLoader u = new UniversalBootLoader(_r);
                                    univ_bl_v2.Children.Add(u);
                                }));
                                set_button_visibility("univ_bl_v2", Visibility.Visible);
                                set_button_visibility("advSettings", Visibility.Visible);
                                set_button_visibility("fwupdate", Visibility.Collapsed);

                                _r._bl_fixed = 2;
                            }
                        }
                        break;



                    case "EU-BTN21":
                    case "EU-RN20":
                    case "EU-RN2ML":
                    case "EU-RN02":
                    case "EU-RN02L":
                    case "EU-RN02M":
                    case "D-RN2ML":
                    case "D-RN22":
                    case "D-RN02":
                    case "D-RN12":
                    case "D-BTN21":
                    case "D-BTN44":
                        // For these models, the first call with an unknown version (−1) turns it
                        // into 0xFF and stops. A later call with 0xFF then installs BTN44Updater
                        // once, unless a real version has arrived in between.
                        if (_r._bl_version == -1)
                        {
                            _r._bl_version = 0xFF;
                            break;
                        }
                        else if (_r._bl_version == -1)
                        {
                            //we might not have got the right notification this first time round, but that's okay.  we'll just ignore it 
                            break;
                        }
                        else if (_r._bl_version == 0xFF)
                        {
                            // The older updater is installed only while _bl_fixed < 1, along with
                            // showing the univ_bl_v2 and advSettings buttons.
                            if (_r._bl_fixed < 1)
                            {
                                set_button_visibility("univ_bl_v2", Visibility.Visible);
                                set_button_visibility("advSettings", Visibility.Visible);
                                if (_r._bl_fixed < 1) univ_bl_v2.Children.Clear();
                                if (univ_bl_v2.Children.Count == 0)
                                {
                                    this.Dispatcher.BeginInvoke(new Action(() => {
                                        univ_bl_v2.Children.Clear();
                                        BTN44Updater u = new BTN44Updater(_r);
                                        univ_bl_v2.Children.Add(u);
                                    }));
                                }
                                _r._bl_fixed = 1;
                            }
                        }
                        else
                        {
                            //v2 bl
                            if (_r._bl_fixed < 2)
                            {
                                // Any other known version installs UniversalBootLoader once and
                                // sets _bl_fixed to 2. A later 0xFF does not undo it, because that
                                // branch needs _bl_fixed < 1.
                                set_button_visibility("univ_bl_v2", Visibility.Visible);
                                set_button_visibility("advSettings", Visibility.Visible);
                                if (_r._bl_fixed < 2) univ_bl_v2.Children.Clear();
                                if (univ_bl_v2.Children.Count == 0)
                                {
                                    this.Dispatcher.BeginInvoke(new Action(() => {
                                        univ_bl_v2.Children.Clear();
                                        UniversalBootLoader u = new UniversalBootLoader(_r);
                                        univ_bl_v2.Children.Add(u);
                                    }));
                                }
                                _r._bl_fixed = 2;
                            }
                        }
                        break;



                    case "DD-RN40":
                    case "DD-RN42":
                    case "DD-RN31":
                        // For these three models, a real version (neither −1 nor 0xFF) always
                        // reaches this block, because _bl_fixed never exceeds 2. The Count check
                        // keeps an existing loader control, so repeat calls only re-show the
                        // buttons.
                        if (_r._bl_version != -1 && _r._bl_version != 0xFF && _r._bl_fixed <= 2)
                        {
                            set_button_visibility("univ_bl_v2", Visibility.Visible);
                            set_button_visibility("advSettings", Visibility.Visible);
                            if (_r._bl_fixed < 2) univ_bl_v2.Children.Clear();
                            if (univ_bl_v2.Children.Count == 0)
                            {
                                this.Dispatcher.BeginInvoke(new Action(() => {
                                    univ_bl_v2.Children.Clear();
                                    UniversalBootLoader u = new UniversalBootLoader(_r);
                                    univ_bl_v2.Children.Add(u);
                                }));
                            }
                            _r._bl_fixed = 2;
                        }

                        // 0xFF gives the older updater only while _bl_fixed is at most 1, so it
                        // never replaces an installed universal loader.
                        if (_r._bl_version == 0xFF && _r._bl_fixed <= 1)
                        {
                            set_button_visibility("univ_bl_v2", Visibility.Visible);
                            set_button_visibility("advSettings", Visibility.Visible);
                            if (_r._bl_fixed < 1) univ_bl_v2.Children.Clear();
                            if (univ_bl_v2.Children.Count == 0)
                            {
                                this.Dispatcher.BeginInvoke(new Action(() => {
                                    univ_bl_v2.Children.Clear();
                                    BTN44Updater u = new BTN44Updater(_r);
                                    univ_bl_v2.Children.Add(u);
                                }));
                            }
                            _r._bl_fixed = 1;
                        }
                        break;



                    case "EU-NVC2":
                    case "D-NVC2":
                    case "D-NVC4":
                    case "RU-RN22":
                    case "RU-RN40":
                    case "RU-RN44":
                    case "RU-RN04":
                        //normal v2 bl device

                        //we don't want to get all excited when we see these unless we're also in bootloader mode
                        if (_r._bl_version == 0x00010005 || _r._bl_version == -1)
                        {
                            // This group does not convert −1. Either −1 or the value 0x00010005
                            // selects BTN44Updater_2 and hides fwupdate_v2, while _bl_fixed is at
                            // most 1.
                            if (_r._bl_fixed <= 1)
                            {
                                set_button_visibility("univ_bl_v2", Visibility.Visible);
                                set_button_visibility("advSettings", Visibility.Visible);
                                set_button_visibility("fwupdate_v2", Visibility.Collapsed);
                                if (_r._bl_fixed < 1) univ_bl_v2.Children.Clear();
                                if (univ_bl_v2.Children.Count == 0)
                                {
                                    this.Dispatcher.BeginInvoke(new Action(() => {
                                        univ_bl_v2.Children.Clear();
                                        BTN44Updater_2 u = new BTN44Updater_2(_r);
                                        univ_bl_v2.Children.Add(u);
                                    }));
                                }
                                _r._bl_fixed = 1;
                            }
                        }
                        else if (_r._bl_version != -1 && _r._bl_fixed <= 2)
                        {
                            // Other known versions get UniversalBootLoader, and fwupdate_v2 is
                            // hidden. With _bl_fixed already 2 and the panel filled, only the
                            // button visibility is applied again.
                            set_button_visibility("fwupdate_v2", Visibility.Collapsed);
                            set_button_visibility("univ_bl_v2", Visibility.Visible);
                            set_button_visibility("advSettings", Visibility.Visible);
                            if (_r._bl_fixed < 2) univ_bl_v2.Children.Clear();
                            if (univ_bl_v2.Children.Count == 0)
                            {
                                this.Dispatcher.BeginInvoke(new Action(() => {
                                    univ_bl_v2.Children.Clear();
                                    UniversalBootLoader u = new UniversalBootLoader(_r);
                                    univ_bl_v2.Children.Add(u);
                                }));
                            }
                            _r._bl_fixed = 2;//we don't need to keep reviewing this junk unless theres an error
                        }
                        break;
                }

            }));
        }


        /// <summary>
        /// Queued on the dispatcher, so the change takes effect after the current UI work. Only the
        /// first PropertyMenu button whose Tag matches is changed.
        /// </summary>
        private void set_button_visibility(string btn_tag, Visibility _vis)
        {
            this.Dispatcher.BeginInvoke(new Action(() => {
                foreach (Button item in this.PropertyMenu.Children.OfType<Button>())
                {
                    if (item.Tag.ToString() == btn_tag)
                    {
                        item.Visibility = _vis;
                        break;
                    }
                }
            }));
        }
    }
}
