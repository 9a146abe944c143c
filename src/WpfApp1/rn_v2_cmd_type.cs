namespace WpfApp1;

/// <summary>
/// Codes of the v2 replies: a reply carries its request's code with the high bit set (request | 0x8000)
/// </summary>
public enum rn_v2_cmd_type : ushort
{
    cmd_get_device_amp_zones = 0x8501,
    cmd_get_all_zone_enable = 0x8507,
}
