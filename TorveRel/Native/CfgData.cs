/*
 * Plain byte triples for the reader's beeper and LED settings. FromData and FromRgb only fill the
 * fields; Reader's red, for example, is FromRgb(0xff, 0, 0).
 */
namespace TorveRel.Native
{
    public struct CfgBeep
    {
        public byte volume;
        public byte duration;
        public byte repeat;
        public static CfgBeep FromData(byte volume, byte duration, byte repeat)
        {
            return new CfgBeep() { volume = volume, duration = duration, repeat = repeat };
        }
    }
    public struct CfgColor
    {
        public byte r;
        public byte g;
        public byte b;

        public static CfgColor FromRgb(byte r, byte g, byte  b)
        {
            return new CfgColor() {r = r, g = g, b = b};
        }
    }
}
