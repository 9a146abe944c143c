/*
 * Holds fixed request messages as hex-string constants, one per kind of query sent to a unit.
 * Because they are constants, any code using them gets the value built in and must be rebuilt when
 * one changes.
 */
namespace DanteUtilities
{
    /// <summary>
    /// Raw request messages, as hex strings, sent to units on the network
    /// </summary>
    internal static class danteMessages
    {
        /// <summary>
        /// Each hex string has two characters per byte, so this 20-character string stands for 10
        /// bytes.
        /// </summary>
        public const string CMD_REQUEST_NAMES = "2729000a01cb10030000";
        public const string CMD_REQUEST_STATUS = "2729000a00c510030000";
        public const string CMD_REQUEST_RECEIVERS = "2729001001cb30000000000100010000";
        public const string CMD_REQUEST_TRANSMITTERS = "2729001001cb20000000000100010000";
        public const string CMD_REQUEST_MFR = "ffff0020b28d000054bf6483c8350000417564696e617465072e00c100000000";
        public const string CMD_REQUEST_DANTE_VER = "ffff00202228000054bf6483c8350000417564696e617465072e006100000000";
        public const string CMD_REQUEST_DANTE_ID = "ffff002000a7000054bf6483c8350000417564696e617465072e006300000064";
    }
}
