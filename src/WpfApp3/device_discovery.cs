using System;
using System.Collections.Generic;
using System.Linq;

namespace WpfApp3
{
    public delegate void cmd_handler(RemoteUnit rn, RNCommand rc);
    public delegate void nak_handler(RemoteUnit rn, RNCommand rc);
    public delegate void ack_handler(RemoteUnit rn, RNCommand rc);

    /// <summary>
    /// The kinds of rules that can be applied
    /// </summary>
    public enum enm_rule_types : int
    {
        /// <summary>
        /// Numbering starts at 1, so default(enm_rule_types), which is 0, matches none of the named
        /// rule types.
        /// </summary>
        RULE_RN_CMD = 1,
        RULE_DANTE_SET = 2,
        RULE_DANTE_CLEAR = 3,
    }

    /// <summary>
    /// The state of a command exchanged with a unit
    /// </summary>
    public enum rnState_t : int
    {
        /// <summary>
        /// RN_ACK is 0, so a field of this type that was never assigned reads as RN_ACK, not
        /// RN_INVALID. Set RN_INVALID explicitly wherever an unknown state is meant.
        /// </summary>
        RN_INVALID = -1,
        RN_ACK = 0,
        RN_CMD = 1,
        RN_OPT = 2,
        RN_NAK = 3,
    }

    /// <summary>
    /// The command codes of the v2 protocol
    /// </summary>
    internal static class rn_v2_command_codes
    {
        /// <summary>
        /// Codes group by their high byte: 260 = 0x0104, 768 = 0x0300, 1280 = 0x0500 and 2048 =
        /// 0x0800. A new code belongs in its matching block, and ushort caps any code at 65535.
        /// </summary>
        public const ushort RN_V2_REPORT_PROPERTIES = 260;
        public const ushort RN_V2_PROPERTIES_SET = 261;
        public const ushort RN_V2_REPORT_AUDIO_FEATURES = 262;
        /// <summary>
        /// From 768 to 777 each set code is even and its matching get or report code is one higher.
        /// </summary>
        public const ushort RN_V2_LEVEL_SET = 768;
        public const ushort RN_V2_REPORT_LEVEL = 769;
        public const ushort RN_V2_GAIN_SET = 770;
        public const ushort RN_V2_GAIN_GET = 771;
        public const ushort RN_V2_PHANTOM_SET = 772;
        public const ushort RN_V2_PHANTOM_GET = 773;
        public const ushort RN_V2_LINEOUT_ATTEN_SET = 774;
        public const ushort RN_V2_LINEOUT_ATTEN_GET = 775;
        public const ushort RN_V2_MIXER_SET = 776;
        public const ushort RN_V2_REPORT_MIXER_STATUS = 777;
        /// <summary>
        /// In this block 1280/1281, 1284/1285 and 1286/1287 pair a set with a get. 1282 and 1283 do
        /// not form such a pair.
        /// </summary>
        public const ushort RN_V2_DISPLAY_ZONE_SET = 1280;
        public const ushort RN_V2_DISPLAY_ZONE_GET = 1281;
        public const ushort RN_V2_DISPLAY_ZONE_NAME_SET = 1282;
        public const ushort RN_V2_DISPLAY_REPORT_CONFIG_NAMES = 1283;
        public const ushort RN_V2_DISPLAY_MODE_SET = 1284;
        public const ushort RN_V2_DISPLAY_MODE_GET = 1285;
        public const ushort RN_V2_DISPLAY_ZONE_ENABLE_SET = 1286;
        public const ushort RN_V2_DISPLAY_ZONE_ENABLE_GET = 1287;
        /// <summary>
        /// 1288 is 0x0508, so it falls inside the 0x05 block despite its CONTROL prefix.
        /// </summary>
        public const ushort RN_V2_CONTROL_REPORT_CONFIGURED_DEVICES = 1288;
        /// <summary>
        /// The DSP pair runs the other way round: the report code 2048 comes first and the set code
        /// is 2049.
        /// </summary>
        public const ushort RN_V2_DSP_REPORT_FILTERS = 2048;
        public const ushort RN_V2_DSP_FILTER_SET = 2049;
    }

    /// <summary>
    /// Holds everything known about a unit found on the network and raises events when parts of it change
    /// </summary>
    public class RemoteUnit
    {
        #region Constructor and important variables
        /// <summary>
        /// An instance of the Main Window
        /// </summary>
        public MainWindow _m;

        /// <summary>
        /// An internal key for the unit
        /// </summary>
        public String key;

        /// <summary>
        /// This is the hostname of the discovered device
        /// </summary>
        public String hostName;
        /// <summary>
        /// An internal variable which holds what the user has set the component to be named. If the user has not set this, it is the same as the hostName hence the creation of the getter and setter
        /// </summary>
        private String _userSuppliedName;



        /// <summary>
        /// This is the last known value if the NAKS required for a unit are unknown
        /// </summary>
        public int nak_v2 = 0;
        /// <summary>
        /// This is used to determine if we should use version 1 on v2 calls when they mix
        /// </summary>
        public int use_v1_props = 1;
        /// <summary>
        /// Used to determine if we should use v2 units when requesting for properties
        /// </summary>
        public int use_v2_props = 0;
        /// <summary>
        /// Used to determine if we should have received properties
        /// </summary>
        public int props_received = 0;
        /// <summary>
        /// Returns if the version of the bootloader is the same
        /// </summary>
        public int _bl_fixed = 0;

        /// <summary>
        /// Holds the bootloader version human written version
        /// </summary>
        public string _bl_string = null;

        /// <summary>
        /// The internal bootloader version
        /// </summary>
        public int _bl_version = -1;

        /// <summary>
        /// Whether or not this unit is in the bluetooth legacy protocol
        /// </summary>
        public int bt_legacy_protocol = -1;

        /// <summary>
        /// The MCU ID of the unit
        /// </summary>
        public uint mcu_id;

        /// <summary>
        /// The last known IP address of the unit
        /// </summary>
        public string ip;

        /// <summary>
        /// The last known MAC address of the unit
        /// </summary>
        public string mac;

        /// <summary>
        /// Per device, each RN has a list of capabilities. This list of capablities is a string of 1s and 0s which mean if they do or don't have a given capability word
        /// </summary>
        public string capabilities;

        /// <summary>
        /// The model of the unit
        /// </summary>
        public string model;

        /// <summary>
        /// The manufractuer id of the unit
        /// </summary>
        public string mfr;

        /// <summary>
        /// The device softwar eversion string
        /// </summary>
        public string version;

        /// <summary>
        /// The first dip switch setting
        /// </summary>
        public string sw1;

        /// <summary>
        /// The second dip switch setting
        /// </summary>
        public string sw2;

        /// <summary>
        /// The number of input channels that a device has
        /// </summary>
        public int inChans;

        /// <summary>
        /// The number of output channels that a device has
        /// </summary>
        public int outChans;

        /// <summary>
        /// The real population of outChans
        /// </summary>
        public int outChansAvailable;

        /// <summary>
        /// The number of channels which are used for dante receive
        /// </summary>
        public int danteRX;

        /// <summary>
        /// The number of channels which are used for dante transmit
        /// </summary>
        public int danteTX;

        /// <summary>
        /// The number of channels which are used for aes67 receive
        /// </summary>
        public int aes67RX;

        /// <summary>
        /// The number of channels on this device which are used for sending
        /// </summary>
        public int aes67TX;

        /// <summary>
        /// The number of channels which are analogRX
        /// </summary>
        public int analogRX;

        /// <summary>
        /// The number of channels which are analogTX
        /// </summary>
        public int analogTX;

        /// <summary>
        /// The bit flags of the device
        /// </summary>
        public UInt64 flags;

        /// <summary>
        /// The route of this device
        /// </summary>
        public string route = "00000000";

        /// <summary>
        /// The active preset of the device
        /// </summary>
        public int _preset_active;
        /// <summary>
        /// The release ramp time on a mute performed on a device
        /// </summary>
        public int _releaseRamp;
        /// <summary>
        /// The last time that the unit sent us any sort of response
        /// </summary>
        public DateTime lastComm;
        /// <summary>
        /// An internal variable, keeps track of when we last sent anything
        /// </summary>
        public DateTime _lastSend;

        /// <summary>
        /// Bitset of the input filter state for this device
        /// </summary>
        public int[] _inFilters = new int[4];

        /// <summary>
        /// Input limiter state
        /// </summary>
        public int[] _l = new int[8];
        /// <summary>
        /// Output limiter state
        /// </summary>
        public int[] _limiter = new int[8];
        /// <summary>
        /// Input inverter state
        /// </summary>
        public int[] _inverter = new int[8];
        /// <summary>
        /// Input meter state
        /// </summary>
        public int[] _meter = new int[8];
        /// <summary>
        /// The list of input gains
        /// </summary>
        public int[] _g = new int[8];
        /// <summary>
        /// Input phantoms
        /// </summary>
        public int[] _p = new int[8];
        /// <summary>
        /// Output attenuators
        /// </summary>
        public int[] _oa = new int[8];
        /// <summary>
        /// The mixer geometry
        /// </summary>
        public int[] _mx_geo = new int[4];
        /// <summary>
        /// The output gain transform
        /// </summary>
        public int[,] _mix = new int[8, 8];

        /// <summary>
        /// Input filter parameters. 32 of them
        /// </summary>
        public List<dsp_filter_spec> _filter_params = new List<dsp_filter_spec>();

        /// <summary>
        /// The names of the input channels
        /// </summary>
        public string[] inNames = new string[64];

        /// <summary>
        /// The names of the output channels
        /// </summary>
        public string[] outNames = new string[64];

        /// <summary>
        /// The receiver maps of the unit
        /// </summary>
        public string[] receiverMaps = new string[64];

        /// <summary>
        /// For the first 8 gpio page above 0, the name of the onfigurations
        /// </summary>
        public string[] _config_names = new string[8];

        /// <summary>
        /// Determines the amount of time in milliseconds to wait since the last call until allowing to send
        /// </summary>
        public int _sendDelay = 20;

        /// <summary>
        /// The mcu audio sample rate
        /// </summary>
        public int mcu_audio_sample_rate;

        /// <summary>
        /// The pre mix of channels 1-2
        /// </summary>
        public int mcu_audio_mix_chan_1_2;

        /// <summary>
        /// The string which is the unit type given by the dante controller
        /// </summary>
        public string dantemodel;

        /// <summary>
        /// This is the dante firmware version
        /// </summary>
        public string dantefw;

        /// <summary>
        /// The dante hardware version
        /// </summary>
        public string dantehw;

        /// <summary>
        /// The dante boot version
        /// </summary>
        public string danteboot;

        /// <summary>
        /// The media title of the unit's media if it exists
        /// </summary>
        public string media_title;

        /// <summary>
        /// The media artist of the unit's media if they exist
        /// </summary>
        public string media_artist;

        /// <summary>
        /// The bluetooth devie name of the unit itself
        /// </summary>
        public string bt_device_name;

        /// <summary>
        /// The bluetooth device name of the unit paired with
        /// </summary>
        public string bt_peer_name;
        /// <summary>
        /// The current bluetooth pairing state of the system
        /// </summary>
        public int bt_pairing_state;
        /// <summary>
        /// Determines if the unit will auto re-pair with the previously paired device
        /// </summary>
        public bool bt_link_back_enable;

        /// <summary>
        /// Determines if the unit will pair with a pin pairing
        /// </summary>
        public bool bt_pin_pair_enable;

        /// <summary>
        /// The boolean of if a unit is playing music over bluetooth
        /// </summary>
        public bool bt_playing;

        /// <summary>
        /// The dim brightness of the LED as a percent
        /// </summary>
        public int bt_led_dim_val;

        /// <summary>
        /// The timeout of the led screen in dim seconds
        /// </summary>
        public int bt_led_dim_timeout;

        /// <summary>
        /// The bluetooth pairing timeout before clearing
        /// </summary>
        public int bt_pair_timeout;

        /// <summary>
        /// Whether to disable the pairing button
        /// </summary>
        public int bt_pair_btn_disable;

        /// <summary>
        /// The vad energy threshold for the device's voice activation
        /// </summary>
        public int vad_energy_thresh;

        /// <summary>
        /// The priority channel for voice activation
        /// </summary>
        public int vad_priority_chan;

        /// <summary>
        /// The voice activation release timeout
        /// </summary>
        public int vad_release_time;

        /// <summary>
        /// The voice activation state
        /// </summary>
        public int vad_state;

        /// <summary>
        /// The audio connector of the unit
        /// </summary>
        public DDAudioConnector _ddac;

        /// <summary>
        /// The recommended time to wait for a command to be timed out
        /// </summary>
        public int rnCommandTimeout = 250;

        /// <summary>
        /// The run mode of this device's firmware
        /// </summary>
        public String run_mode = "App";

        /// <summary>
        /// The data set of a property map
        /// </summary>
        public byte[] prop_data = new byte[256];


        #endregion

        #region Setter-Based Events

        #region props
        /// <summary>
        /// A custom event handling delegate and declaration which allows the updating of the unit's proprties both internally
        /// and externally
        /// </summary>
        public event EventHandler<rn_v2_EventArgs> rnPropUpdated;

        /// <summary>
        /// The method that runs automatically when a new unit is updated
        /// </summary>
        /// <param name="e">The value of the EventArgs, typically the key and the new value</param>
        public virtual void OnRnPropUpdate(rn_v2_EventArgs e)
        {
            // Raising an event that has no subscribers would throw NullReferenceException, so the
            // raise is skipped when nobody is listening. Every raiser below follows the same
            // check.
            if (rnPropUpdated != null)
            {
                // Handlers run synchronously on the caller's thread, in subscription order, before
                // this returns. An exception from one handler skips the rest and reaches the
                // caller. This unit is always the sender.
                rnPropUpdated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which takes the message that was received
        /// and parses out it's information for use in the program logically
        /// </summary>
        public event EventHandler<rn_v2_EventArgs> rnV2Received;

        /// <summary>
        /// The method that is called when a new rnv2 command comes in
        /// </summary>
        /// <param name="e">The value of the EventArgs, typically just the data from the datagram received value</param>
        public virtual void OnRnV2Received(rn_v2_EventArgs e)
        {
            // Both v2 events pass rn_v2_EventArgs, while every other event in this class passes
            // plain EventArgs.
            if (rnV2Received != null)
            {
                rnV2Received(this, e);
            }
        }

#endregion

#region dante

        /// <summary>
        /// A custom event handling delegate and declaration which allows the updating of the dante rx
        /// properties
        /// </summary>
        public event EventHandler danteRxUpdated;

        /// <summary>
        /// The method that runs automatically when a new unit is updated
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>

        public virtual void OnDanteRxUpdated(EventArgs e)
        {
            if (danteRxUpdated != null)
            {
                // Plain EventArgs carry no data, so handlers read the new values from the sender's
                // fields. Those fields must be written before the event is raised.
                danteRxUpdated(this, e);
            }
        }
        #endregion

        #region HTTP

        /// <summary>
        /// A custom event handling delegate and declaration which allows the updating of the variable properties
        /// </summary>
        public event EventHandler varUpdated;
        /// <summary>
        /// The method that runs automatically when a new unit is updated
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnVarUpdated(EventArgs e)
        {
            if (varUpdated != null)
            {
                varUpdated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allows the updating of properties
        /// </summary>
        public event EventHandler propsUpdated;
        /// <summary>
        /// The method that will be run if a new set of properties are received
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnPropsUpdated(EventArgs e)
        {
            if (propsUpdated != null)
            {
                propsUpdated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allows the updating of the dante tx properties
        /// </summary>
        public event EventHandler danteTxUpdated;
        /// <summary>
        /// The method that is run when a unit has been updated
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnDanteTxUpdated(EventArgs e)
        {
            if (danteTxUpdated != null)
            {
                danteTxUpdated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allows the updating of the phantoms in a unit
        /// </summary>
        public event EventHandler phantomsUpdated;
        /// <summary>
        /// The method that is run when a phantom has been updated
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnPhantomsUpdated(EventArgs e)
        {
            if (phantomsUpdated != null)
            {
                phantomsUpdated(this, e);
            }
        }

        /// <summary>
        /// The custom event handling delegate and declaration which allows for the limiter to be changed
        /// </summary>
        public event EventHandler limitersUpdated;
        /// <summary>
        /// The method that is run when a limiter has been updated
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnLimitersUpdated(EventArgs e)
        {
            if (limitersUpdated != null)
            {
                limitersUpdated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allow for the inverters being changed
        /// </summary>
        public event EventHandler invertersUpdated;
        /// <summary>
        /// The method that is run when the inverter had been updated
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnInvertersUpdated(EventArgs e)
        {
            if (invertersUpdated != null)
            {
                invertersUpdated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allows for outAttens to be updated
        /// </summary>
        public event EventHandler outAttensUpdated;
        /// <summary>
        /// The method that is run when the attenuators are updated
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnOutAttensUpdated(EventArgs e)
        {
            if (outAttensUpdated != null)
            {
                outAttensUpdated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allow the mixer outputs to be updated
        /// </summary>
        public event EventHandler mixerLevelsUpdated;
        /// <summary>
        /// The method that is run when the mixer is updated
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnMixerLevelUpdated(EventArgs e)
        {
            if (mixerLevelsUpdated != null)
            {
                mixerLevelsUpdated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allows the equalizer to be updated
        /// </summary>
        public event EventHandler equalizerLevelsUpdated;
        /// <summary>
        /// The method that is run when the EQ is updated
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnEQLevelUpdated(EventArgs e)
        {
            if (equalizerLevelsUpdated != null)
            {
                equalizerLevelsUpdated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allows for the input filters to be updated
        /// </summary>
        public event EventHandler inputFiltersUpdated;
        /// <summary>
        /// The method that is run when the input filters are updated
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnInputFilterUpdated(EventArgs e)
        {
            if (inputFiltersUpdated != null)
            {
                inputFiltersUpdated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allows the output levels to be updated
        /// </summary>
        public event EventHandler levelsUpdated;
        /// <summary>
        /// The method that is run when the levels are updated
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnLevelUpdated(EventArgs e)
        {
            if (levelsUpdated != null)
            {
                levelsUpdated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allows the gains to be updated
        /// </summary>
        public event EventHandler gainsUpdated;
        /// <summary>
        /// The method that gets run when the gains are updated
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnGainsUpdated(EventArgs e)
        {
            if (gainsUpdated != null)
            {
                gainsUpdated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allow the route to be updated to represent the physical connections
        /// </summary>
        public event EventHandler routeUpdated;
        /// <summary>
        /// The method that gets run when the route is updated
        /// </summary>
        /// <param name="e">The value of the Eventargs</param>
        public virtual void OnRouteUpdated(EventArgs e)
        {
            if (routeUpdated != null)
            {
                routeUpdated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allows the switch1 value to be updated
        /// </summary>
        public event EventHandler Sw1Updated;
        /// <summary>
        /// The method that gets run when the switch1 is updated
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnSw1Updated(EventArgs e)
        {
            if (Sw1Updated != null)
            {
                Sw1Updated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allows the switch2 value to be updated
        /// </summary>
        public event EventHandler Sw2Updated;
        /// <summary>
        /// The method that gets run when the switch2 is updated
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnSw2Updated(EventArgs e)
        {
            if (Sw2Updated != null)
            {
                Sw2Updated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which is run when the model is updated
        /// </summary>
        public event EventHandler modelUpdated;
        /// <summary>
        /// The method that is run when the model is updated
        /// </summary>
        /// <param name="e">The value is the EventArgs</param>
        public virtual void OnModelUpdated(EventArgs e)
        {
            if (modelUpdated != null)
            {
                modelUpdated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allows for the changing of the version number
        /// which the device sends back
        /// </summary>
        public event EventHandler versionUpdated;
        /// <summary>
        /// The method that gets run when the version is updated
        /// </summary>
        /// <param name="e">The value of the EventARgs</param>
        public virtual void OnVersionUpdated(EventArgs e)
        {
            if (versionUpdated != null)
            {
                versionUpdated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allows the sample_rate, artist and title to be updated on a media update
        /// </summary>
        public event EventHandler mediaUpdated;
        /// <summary>
        /// The method which gets run when media is updated
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnMediaUpdated(EventArgs e)
        {
            if (mediaUpdated != null)
            {
                mediaUpdated(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allows the preset values to be updated
        /// </summary>
        public event EventHandler presetUpdated;
        /// <summary>
        /// The method that gets run when a preset is updated
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnPresetUpdated(EventArgs e)
        {
            if (presetUpdated != null)
            {
                presetUpdated(this, e);
            }
        }

        public event EventHandler VADUpdated;
        /// <summary>
        /// Like the other raisers this is virtual, so a subclass can add work, or suppress the
        /// event by overriding it without calling the base.
        /// </summary>
        public virtual void OnVADUpdated(EventArgs e)
        {
            if (VADUpdated != null)
            {
                VADUpdated(this, e);
            }
        }
        #endregion

        #region general

        /// <summary>
        /// A custom event handling delegate and declaration which allows a EventHandler to be added which is run when a new message is received
        /// </summary>
        public event EventHandler msgReceived;
        /// <summary>
        /// The method which is run every time a message is received. This allows the
        /// UI to be updated if the unit is currently being viewed
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnMessageReceived(EventArgs e)
        {
            if (msgReceived != null)
            {
                msgReceived(this, e);
            }
        }

        /// <summary>
        /// A custom event handling delegate and declaration which allows an Event Handler to be added that is run when the bootloader is updated.
        /// This allows UI to be updated as needed
        /// </summary>
        public event EventHandler bootloaderUpdated;
        /// <summary>
        /// The method which is run every time the bootloader is updated. This method can be used to update 
        /// UI if needed
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnBootloaderUpdated(EventArgs e)
        {
            if (bootloaderUpdated != null)
            {
                bootloaderUpdated(this, e);
            }
        }

        /// <summary>
        /// An event handler which runs a method when the configuration names of the gpio are updated
        /// </summary>
        public event EventHandler configNamesUpdated;
        /// <summary>
        /// The method which is run whenever the config names are updated. This method can again be used to update UI if needed
        /// </summary>
        /// <param name="e">The value of the EventArgs</param>
        public virtual void OnConfigNamesUpdated(EventArgs e)
        {
            if (configNamesUpdated != null)
            {
                configNamesUpdated(this, e);
            }
        }
        #endregion


        #endregion

        /// <summary>
        /// Pre-output levels
        /// </summary>
        public int[,] _pre_out_lv = new int[8, 6];

        /// <summary>
        /// Premixer levels, device dependent
        /// </summary>
        public int[,,] _pre_mx_level = new int[8, 6, 4];

        /// <summary>
        /// Pre-mixer status
        /// </summary>
        public string[] _pre_mx_en = new string[16];

        /// <summary>
        /// Pre-output mixer enables
        /// </summary>
        public string[] _pre_out_en = new string[16];

        /// <summary>
        /// The inequalizer in question
        /// 5 bands per
        /// </summary>
        public int[,] _eq = new int[6, 5];

        #region Constructor

        /// <summary>
        /// The default contructor for the unit
        /// Allows the list of filter parameters to be created
        /// </summary>
        public RemoteUnit()
        {
            // The list starts with 32 default specs, so indexes 0 to 31 are valid from
            // construction. Any spec at index 32 or above has to be added, not assigned.
            for (int i = 0; i < 32; i++)
            {
                // Each slot gets its own instance, so changing one filter's parameters never
                // changes another slot.
                _filter_params.Add(new dsp_filter_spec());
            }
        }

        #endregion

        /// <summary>
        /// Represents the accessor of the userSuppliedName property. This allows the hostname to be returned until teh userSuppliedName property is set
        /// </summary>
        public string userSuppliedName
        {
            get
            {
                // Null and "" both count as unset. A name of only spaces is not empty, so it is
                // kept and returned.
                if (!string.IsNullOrEmpty(_userSuppliedName))
                {
                    return _userSuppliedName;
                }
                else
                {
                    // Returns null when hostName is null and no name has been set.
                    return hostName;
                }
            }
            // Stored as given. Assigning null or "" makes the getter fall back to hostName again.
            set { _userSuppliedName = value; }
        }

    }
}
