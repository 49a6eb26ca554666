// Stand-in for the PLC's trace sampling: each channel's value is a waveform of time, handed on as
// the raw 64-bit word the PLC would send for the channel's IEC type.
using System;

namespace PlcBridge
{
    internal static class TraceWave
    {
        public static double Value(ChannelDef c, long us)
        {
            double periodUs = c.PeriodMs * 1000;
            double phase = periodUs > 0 ? (us % periodUs) / periodUs : 0;
            double f;
            switch (c.Wave)
            {
                case "square": f = phase < 0.5 ? 1 : 0; break;
                case "ramp": f = phase; break;
                case "triangle": f = phase < 0.5 ? 2 * phase : 2 - 2 * phase; break;
                case "const": f = 1; break;
                default: f = Math.Sin(2 * Math.PI * phase); break;
            }
            return c.Offset + c.Amplitude * f;
        }

        /// <summary>BOOL in bit 0, REAL as float bits in the low 32 bits, LREAL as double bits,
        /// ULINT/LWORD as the unsigned bits, other integers as their value (rounded, kept in range).</summary>
        public static long Encode(string type, double v)
        {
            switch (type)
            {
                case "BOOL": return v >= 0.5 ? 1 : 0;
                case "REAL": return BitConverter.ToUInt32(BitConverter.GetBytes((float)v), 0);
                case "LREAL": return BitConverter.DoubleToInt64Bits(v);
                case "ULINT":
                case "LWORD": return unchecked((long)(ulong)Math.Max(0, Math.Min(v, 1.8e19)));
                case "SINT": return Clamp(v, sbyte.MinValue, sbyte.MaxValue);
                case "USINT":
                case "BYTE": return Clamp(v, 0, byte.MaxValue);
                case "INT": return Clamp(v, short.MinValue, short.MaxValue);
                case "UINT":
                case "WORD": return Clamp(v, 0, ushort.MaxValue);
                case "UDINT":
                case "DWORD": return Clamp(v, 0, uint.MaxValue);
                case "LINT": return Clamp(v, -9.2e18, 9.2e18);
                default: return Clamp(v, int.MinValue, int.MaxValue);
            }
        }

        static long Clamp(double v, double min, double max) => (long)Math.Round(Math.Max(min, Math.Min(max, v)));
    }
}
