/*
 * Maps the human-readable names of Canon settings to the numbers the SDK expects. Each static
 * class holds one table, parsed once from a single "name=hex|name=hex" string when the class is
 * first used. A name is looked up by exact match, and a name that is not in the table throws
 * ArgumentException.
 */
using System;
using System.Linq;

namespace EOSDigital.API
{
    /// <summary>
    /// A camera setting as its display string and its SDK number.
    /// </summary>
    public class CameraValue
    {
        public string StringValue { get; }
        public int IntValue { get; }

        /// <summary>
        /// Only the constructor sets the two values, so an entry cannot change once it is in a
        /// table.
        /// </summary>
        public CameraValue(string stringValue, int intValue)
        {
            StringValue = stringValue;
            IntValue = intValue;
        }

        // Builds a table from "display string=hex number" pairs separated by '|'.
        internal static CameraValue[] Table(string pairs)
        {
            // Example: "Tv=1|NightPortrait=A" gives ("Tv", 1) and ("NightPortrait", 10). A pair
            // without '=' throws IndexOutOfRangeException and a non-hex number throws
            // FormatException, both when the class is first used. Names therefore cannot contain
            // '=' or '|'.
            return pairs.Split('|').Select(p => p.Split('=')).Select(p => new CameraValue(p[0], Convert.ToInt32(p[1], 16))).ToArray();
        }

        // Finds a display string; an unknown one throws.
        internal static CameraValue Find(CameraValue[] table, string value)
        {
            // The match is ordinal and case-sensitive, and with duplicate names the first entry
            // wins.
            return table.FirstOrDefault(v => v.StringValue == value) ?? throw new ArgumentException("Bilinmeyen değer: " + value);
        }
    }

    public static class AEModeValues
    {
        /// <summary>
        /// The numbers are hex, so "CreativeAuto=13" is 19, not 13.
        /// </summary>
        private static readonly CameraValue[] Values = CameraValue.Table("Program=0|Tv=1|Av=2|Manual=3|Bulb=4|A_DEP=5|DEP=6|Custom=7|Lock=8|Green=9|NightPortrait=A|Sports=B|Portrait=C|Landscape=D|Closeup=E|FlashOff=F|CreativeAuto=13|Movie=14|PhotoInMovie=15|SceneIntelligentAuto=16|SCN=19");
        public static CameraValue GetValue(string value) => CameraValue.Find(Values, value);
    }

    public static class MeteringModeValues
    {
        private static readonly CameraValue[] Values = CameraValue.Table("Spot=1|Evaluative=3|Partial=4|Center-weighted averaging=5");
        public static CameraValue GetValue(string value) => CameraValue.Find(Values, value);
    }

    public static class ISOValues
    {
        /// <summary>
        /// Example: "ISO 400" gives 0x58 = 88, and "ISO Auto" gives 0.
        /// </summary>
        private static readonly CameraValue[] Values = CameraValue.Table("ISO Auto=0|ISO 50=40|ISO 100=48|ISO 125=4B|ISO 160=4D|ISO 200=50|ISO 250=53|ISO 320=55|ISO 400=58|ISO 500=5B|ISO 640=5D|ISO 800=60|ISO 1000=63|ISO 1250=65|ISO 1600=68|ISO 2000=6B|ISO 2500=6D|ISO 3200=70|ISO 4000=73|ISO 5000=75|ISO 6400=78|ISO 8000=7B|ISO 10000=7D|ISO 12800=80|ISO 16000=83|ISO 20000=85|ISO 25600=88|ISO 51200=90|ISO 102400=98");
        public static CameraValue GetValue(string value) => CameraValue.Find(Values, value);
    }

    public static class AvValues
    {
        /// <summary>
        /// Names must match exactly: "5.0" is listed but "5" is not, and "4.5" and "4.5 (1/3)" are
        /// separate entries with different numbers (0x2C and 0x2B).
        /// </summary>
        private static readonly CameraValue[] Values = CameraValue.Table("1=8|1.1=B|1.2=C|1.2 (1/3)=D|1.4=10|1.6=13|1.8=14|1.8 (1/3)=15|2=18|2.2=1B|2.5=1C|2.5 (1/3)=1D|2.8=20|3.2=23|3.5=24|3.5 (1/3)=25|4=28|4.5 (1/3)=2B|4.5=2C|5.0=2D|5.6=30|6.3=33|6.7=34|7.1=35|8=38|9=3B|9.5=3C|10=3D|11=40|13 (1/3)=43|13=44|14=45|16=48|18=4B|19=4C|20=4D|22=50|25=53|27=54|29=55|32=58|36=5B|38=5C|40=5D|45=60|51=63|54=64|57=65|64=68|72=6B|76=6C|80=6D|91=70");
        public static CameraValue GetValue(string value) => CameraValue.Find(Values, value);
    }

    public static class ExpCompValues
    {
        /// <summary>
        /// Negative steps are stored as raw byte values with no sign extension: "-1/3" gives 0xFD =
        /// 253, not -3, while "+1/3" gives 3.
        /// </summary>
        private static readonly CameraValue[] Values = CameraValue.Table("+3=18|+2 2/3=15|+2 1/2=14|+2 1/3=13|+2=10|+1 2/3=D|+1 1/2=C|+1 1/3=B|+1=8|+2/3=5|+1/2=4|+1/3=3|0=0|-1/3=FD|-1/2=FC|-2/3=FB|-1=F8|-1 1/3=F5|-1 1/2=F4|-1 2/3=F3|-2=F0|-2 1/3=ED|-2 1/2=EC|-2 2/3=EB|-3=E8");
        public static CameraValue GetValue(string value) => CameraValue.Find(Values, value);
    }
}
