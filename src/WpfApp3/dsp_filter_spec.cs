/*
 * Holds one filter's type, Q, centre frequency and gain, plus a zeroed 64-byte buffer.
 */
namespace WpfApp3
{
    public class dsp_filter_spec
    {
        public int _type;
        public float _q;
        public float _center_freq;
        public float _gain;
        public byte[] _raw_bytes = new byte[64];

        public dsp_filter_spec()
        {
        }
    }
}
