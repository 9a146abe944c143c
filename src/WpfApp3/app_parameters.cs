namespace WpfApp3
{
    /// <summary>
    /// The v2 property ids of the RU-RN channel parameters
    /// </summary>
    public enum _app_parameter_dictionary : ushort
    {
        PROP_ID_CHAN_PRE_FADER_ATT = 1029,
        PROP_ID_MIXER_GAIN = 1056,
        PROP_ID_CHAN_LIN_SIGN = 1088,
    }

    /// <summary>
    /// The v2 set commands of the RU-RN04 channel strips
    /// </summary>
    public enum RURN04_CMD : ushort
    {
        SET_CHANNEL_ATTENUATION = 774,
        SET_CHANNEL_POLARITY = 780,
    }
}
