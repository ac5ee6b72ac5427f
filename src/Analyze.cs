/*
 * Turns captured USB traffic into annotated text. The traffic is given as arrays of byte values
 * held in ints. Each output line shows the raw bytes in hex, then a tab and a Japanese label with
 * the decoded value. HexToBin turns a hex dump string into such an array. Callers then pass it to
 * ParseDescriptor for device, configuration or HID report descriptors, to ParseCBW and ParseCSW
 * for mass-storage command and status wrappers, to ParseData for replies to those commands, or to
 * ParseDocomo for fixed 8-byte packets. Every parser builds its text by concatenation through
 * GetHex2 and the static name tables.
 */
using System;
using System.Text;

namespace UsbStudy
{
    /// <summary>
    /// Holds only static lookup tables and no per-instance state, so the public methods can be
    /// called in any order on one instance.
    /// </summary>
    public class Analyze
    {
        /// <summary>
        /// Lowercase digits, so all hex output is lowercase; this matches IsHexNum, which accepts
        /// only lowercase on input.
        /// </summary>
        private static string HexDigits = "0123456789abcdef";


        /// <summary>
        /// Indexed by the USB class code 0x00 to 0x0a through ClassName, which handles 0xff and
        /// out-of-range codes before indexing.
        /// </summary>
        private static string[] ClassNameTable = new[] {
            "コンフィグで指定","オーディオ","CDC","HID","不明","物理インターフェース","イメージ機器",
            "プリンタ","マスストレージ","ハブ","CDCデータ"
        };


        /// <summary>
        /// Indexed by the low two bits of an endpoint's attribute byte, so every value 0 to 3 lands
        /// in the table.
        /// </summary>
        private static string[] ModeTable = new[] {
            "コントロール","アイソクロナス","バルク","インターラプト"
        };

        /// <summary>
        /// Indexed by the CDC functional descriptor subtype through CdcDescName, which lets only
        /// subtypes 0 to 6 through.
        /// </summary>
        private static string[] CdcDescTable = new[] {
            "ヘッダ","コールマネジメント","アブストラクトコントロール","不明","不明","不明","ユニオン",
            "プリンタ","マスストレージ","ハブ","CDCデータ"
        };

        /// <summary>
        /// Indexed by descriptor types 0 to 5 in DescName, after the class-specific codes such as
        /// 0x21 and 0x24 have already been matched.
        /// </summary>
        private static string[] DescNameTable = new[] {
            "未知","デバイス","コンフィグ","ストリング","インターフェース","エンドポイント"
        };


        /// <summary>
        /// Indexed by the high nibble of a global item prefix in a report descriptor; GlobalItem
        /// maps 12 and above to Reserved.
        /// </summary>
        private static string[] GlobalItemTable = new[] {
            "Usage Page","Logical Minimum","Logical Maximum","Phisical Minimum","Phisical Maximum",
            "Unit Exponent","Unit","Report Size","Report ID","Report Count","Push","Pop"
        };

        /// <summary>
        /// Indexed by the high nibble of a local item prefix; LocalItem maps 10 and above to
        /// Reserved.
        /// </summary>
        private static string[] LocalItemTable = new[] {
            "Usage","Usage Minimum","Usage Maximum","Designator Index",
            "Designator Minimum","Designator Maximum","Reserved","String Index",
            "String Minimum", "String Maximum"
        };

        /// <summary>
        /// Indexed by the first data byte of a Usage Page item; UsagePages maps values above 15 to
        /// Reserved.
        /// </summary>
        private static string[] UsagePageTable = new[] {
            "Undefined","Generic Desktop Control","Simulation Controls","VR Control","Sport Controls",
            "Game Controls","Generic Device Controls","Keyboard/Keypad","LEDs","Button",
            "Ordinal","Telephony","Consumer","Digitizer","Reserved","PID Page"
        };

        /// <summary>
        /// Usage codes 0x00 to 0x09; UsageItem covers 0x30 to 0x47 with UsageItemTable2 and treats
        /// the gap between them as Reserved.
        /// </summary>
        private static string[] UsageItemTable = new[] {
            "Undefined","Pointer","Mouse","Reserved","Joystick","GamePad",
            "Keyboard","Keypad","Multi-axis Controller","Tablet PC Control"
        };

        /// <summary>
        /// Offset by 48 (0x30), so index 0 is usage 0x30 and the last entry is usage 0x47.
        /// </summary>
        private static string[] UsageItemTable2 = new[] {
            "X","Y","Z","Rx","Ry","Rz","Slider","Dial","Wheel","Hat Switch",
            "Counted Buffer","Byte Count","Motion Wakeup","Start","Select","Reserved",
            "Vx","Vy","Vz","Vbrx","Vbry","Vbrz","Vno","Feature Notification"
        };

        /// <summary>
        /// Indexed directly by the CSW status byte, 0 to 2.
        /// </summary>
        private static string[] CswItemTable = new[] {
            "成功","失敗","フェーズエラー"
        };

        /// <summary>
        /// Sixteen entries, one for each value of the four-bit sense key, so the masked lookup in
        /// ParseData always stays in range.
        /// </summary>
        private static string[] SenseKeyTable = new[] {
            "NO SENSE","RECOVERED ERROR","NOT READY","MEDIUM ERROR",
            "HARDWARE ERROR","ILLEGAL REQUEST","UNIT ATTENTION","DATA PROTECT",
            "BLANK CHECK","Vendor Specific","Reserved","ABORTED COMMAND",
            "Reserved","VOLUME OVERFLOW","MISCOMPARE","Reserved"
        };

        /// <summary>
        /// Covers main item types 8 to 12; MainItem subtracts 8 before indexing.
        /// </summary>
        private static string[] MainItemTable = new[] {
            "Input","Output","Collection","Feature","End Collection"
        };

        /// <summary>
        /// Collection type codes 0 to 6, taken from the first data byte of a Collection item.
        /// </summary>
        private static string[] CollectionItemTable = new[] {
            "Physical","Mouse,Keyboard","Logical",
            "Report","Named Array","Usage Switch","Usage Modifier",

        };



        /// <summary>
        /// kind 0 selects the device descriptor, 1 the configuration descriptor set, and any other
        /// value the HID report descriptor. The device and configuration parsers return an empty
        /// string when data is too short for their fixed header.
        /// </summary>
        public string ParseDescriptor(int[] data,int kind)
        {

            if(kind==0) return ParseDevice( data);
            if (kind == 1) return ParseConfig( data);
            return ParseReport(data);

        }



        /// <summary>
        /// Only the low four bits are used, so any int, including a negative one, yields exactly
        /// one character.
        /// </summary>
        private string GetHex1(int num)
        {
            return HexDigits.Substring(num & 0xf,1);
        }


        /// <summary>
        /// Only the low eight bits show: 0x1a3 gives "a3", because the shift leaves 0x1a, whose low
        /// nibble is a.
        /// </summary>
        public string GetHex2(int num)
        {
            return GetHex1(num >> 4) + GetHex1(num);
        }

        /// <summary>
        /// Bytes come out most significant first, separated by spaces: 0x12345678 gives "12 34 56
        /// 78".
        /// </summary>
        public string GetHex4(int num)
        {
            return GetHex2(num >> 24) + " " + GetHex2(num >> 16) + " " + GetHex2(num >> 8) + " " + GetHex2(num);
        }
        /// <summary>
        /// Reverse byte order, as a little-endian value sits in memory: 0x12345678 gives "78 56 34
        /// 12".
        /// </summary>
        public string GetRevHex4(int num)
        {
            return GetHex2(num ) + " " + GetHex2(num >> 8) + " " + GetHex2(num >> 16) + " " + GetHex2(num >> 24);
        }

        

        /// <summary>
        /// Reads len values from start and turns anything outside printable ASCII 32..126 into a
        /// space, then decodes through the Shift_JIS code page. Since only ASCII survives, the text
        /// matches a plain ASCII decode. RegisterProvider must run before GetEncoding can find
        /// Shift_JIS on .NET Core; here it runs on every call.
        /// </summary>
        private string GetIntString(int[] data, int start,int len)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Encoding sjis = Encoding.GetEncoding("Shift_JIS");

            byte[] disp = new byte[len];
            for (int i = 0; i < len; i++)
            {
                // Replacing rather than dropping keeps the output exactly len characters long, and
                // keeps control bytes such as 0x0d out of the result.
                disp[i] = (byte) ((data[start+i] >= 32 && data[start+i] <= 126) ? data[start+i] : 32);
            }

          
            return  sjis.GetString(disp);
        }

        /// <summary>
        /// Tabs do not count as separators, so a tab ends the parse in HexToBin.
        /// </summary>
        private bool Space(char ch)
        {
            return (ch == ' ' || ch == '\r' || ch == '\n');
        }

        /// <summary>
        /// Uppercase A-F is rejected, so "0A" stops the parse in HexToBin.
        /// </summary>
        private bool IsHexNum(char ch)
        {
            return (ch >= '0' && ch <= '9' || ch >= 'a' && ch <= 'f');
        }

        /// <summary>
        /// Assumes ch has already passed IsHexNum; 'a' to 'f' give 10 to 15.
        /// </summary>
        private int HexNum(int ch)
        {

            if (ch <= '9') return ch - '0';

            return ch - 'a' + 10;

        }

        /// <summary>
        /// Reads pairs of hex digits and skips spaces and line breaks between pairs. It stops at
        /// the first character that does not start a full lowercase pair, and still returns the
        /// bytes parsed before that point. For example "55 53\r\n42 x1" yields {0x55, 0x53, 0x42},
        /// and an empty string yields an empty array.
        /// </summary>
        public int[] HexToBin(string str)
        {
            int i = 0, j = 0;

            // Scratch buffer. Each byte takes two characters, so it can't fill up. Only its first j
            // entries are copied out at the end.
            int[] dsp = new int[str.Length / 2];

            for (; i < str.Length; )
            {
                if (Space(str[i]))
                {
                    i++;
                }
                else
                {
                    char ch = str[i];

                    // A pair must be two adjacent digits; "5 5" stops here, because the space
                    // splits the pair.
                    if (IsHexNum(ch) && i + 1 < str.Length && IsHexNum(str[i + 1]))
                    {
                        // The first character is the high nibble: "a3" gives 10*16+3 = 163.
                        dsp[j] = (HexNum(ch) << 4) + HexNum(str[i + 1]);
                        i += 2;
                        j++;
                    }
                    else break;
                }
            }

            int[] bin = new int[j];
            for (i = 0; i < j;i++)
            {
                bin[i] = dsp[i];
            }

            return bin;
        }


        /// <summary>
        /// Drops the last three characters of str and returns the rest; str must have at least
        /// three characters, or Substring throws ArgumentOutOfRangeException.
        /// </summary>
        public string ParseString(string str)
        {
            return str.Substring(0, str.Length - 3);
        }

        /// <summary>
        /// 0xff is checked first because it lies outside the 0..0x0a table range; any other value
        /// outside that range is reported as unknown.
        /// </summary>
        private string ClassName(int data)
        {
            if (data == 0xff) return "ベンダー定義";
            if (data < 0 || data > 0x0a) return "不明";
            return ClassNameTable[data];
        }

        private string CdcDescName(int data)
        {
            if (data < 0 || data > 6) return "不明";
            return CdcDescTable[data];
        }

        /// <summary>
        /// Bits 7 and 6 are tested separately and their labels concatenated. 0xc0 shows both labels
        /// back to back, 0x80 shows bus power only, and 0x00 gives an empty string.
        /// </summary>
        private string PowerAttr(int data)
        {
            return ((data & 0x80) != 0 ? "バスパワー" : "") + ((data & 0x40) != 0 ? "セルフパワー" : "");
        }


        /// <summary>
        /// Only descriptor types 0x21 and 0x22 have names; every other value is unknown.
        /// </summary>
        private string HidClassName(int data)
        {
            if (data == 0x21) return "HID";
            if (data == 0x22) return "レポート";
            return "不明";
        }


        /// <summary>
        /// The low seven bits are the endpoint number and bit 7 is the direction: 0x81 gives "1 IN"
        /// and 0x02 gives "2 OUT".
        /// </summary>
        private string EndPointDir(int data)
        {
            return (data & 0x7f).ToString() + ((data & 0x80) != 0 ? " IN" : " OUT");
        }

        private string GlobalItem(int data)
        {
            if (data > 11) return "Reserved";
            return GlobalItemTable[data];
        }

        private string LocalItem(int data)
        {
            if (data > 9) return "Reserved";
            return LocalItemTable[data];
        }

        /// <summary>
        /// Main item type codes run from 8 to 12, Input through End Collection; for example 0xa
        /// gives Collection.
        /// </summary>
        private string MainItem(int data)
        {
            if (data >= 8 && data <= 12) return MainItemTable[data-8];
            return "Reserved";
        }


        private string UsagePages(int data)
        {
            if (data > 15) return "Reserved";
            return UsagePageTable[data];
        }

        private string CollectionItem(int data)
        {
            if (data > 6) return "Reserved";
            return CollectionItemTable[data];
        }

        /// <summary>
        /// Index 0 means the descriptor has no string, shown as "なし"; any other value is printed in
        /// decimal.
        /// </summary>
        private string StringIndex(int data)
        {
            if (data == 0) return "なし";
            return data.ToString();
        }

        /// <summary>
        /// 0x30 maps to X and 0x38 to Wheel through the offset of 48; 10..47 and 72 upward are
        /// Reserved.
        /// </summary>
        private string UsageItem(int data)
        {
            if (data < 10) return UsageItemTable[data];
            if (data < 48) return "Reserved";
            if (data < 72) return UsageItemTable2[data-48];
            return "Reserved";
        }

        /// <summary>
        /// Each of the low four bits picks one of two words, and higher bits are ignored; 0x02
        /// gives "Data/Variable/Absolute/No Wrap".
        /// </summary>
        private string DataAttr(int data)
        {
            return ((data & 0x01) != 0 ? "Constant/" : "Data/") +
                    ((data & 0x02) != 0 ? "Variable/" : "Array/") +
                    ((data & 0x04) != 0 ? "Relative/" : "Absolute/") +
                    ((data & 0x08) != 0 ? "Wrap" : "No Wrap");
        }

        /// <summary>
        /// The class-specific type codes are matched before the table range check, since every one
        /// of them is above 5.
        /// </summary>
        private string DescName(int index)
        {
            if (index==0x0b) return "インターフェースアソシエーション";
            if (index == 0x21) return "HID";
            if (index == 0x22) return "リポート";
            if (index == 0x24) return "クラス定義";
            if (index == 0x44) return "ドコモ専用";
            if (index < 0 || index > 5) return "不明";
            return DescNameTable[index];
        }

        /// <summary>
        /// Expects exactly 31 bytes that start with the signature; otherwise it returns an error
        /// string without reading further. It prints the header fields first, then decodes the
        /// command block from byte 15 for opcodes 03h, 12h, 25h, 28h and 2Ah. Any other opcode
        /// leaves only the header lines.
        /// </summary>
        public string ParseCBW(int[] data)
        {
            string str = "";

            int i;

            // 'USBC'
            if (data.Length != 31) return "CBWではありません";
            if (data[0] != 0x55 || data[1] != 0x53 || data[2] != 0x42 || data[3] != 0x43 ) return "CBWではありません";
            // The four signature bytes go on one line joined by commas, with the label after the
            // fourth byte.
            for (i = 0; i < 3; i++) str += GetHex2(data[i]) + ",";
            str += GetHex2(data[3]) + "\t\tCBW識別子('USBC')\r\n";

            for (i = 4; i < 7; i++) str += GetHex2(data[i]) + ",";
            // The tag is little-endian: bytes 01,00,00,00 give 1.
            str += GetHex2(data[7]) + "\t\tCBWのID番号(" + ((data[7]<<24)+(data[6]<<16)+(data[5]<<8)+(data[4])).ToString() + ")\r\n";
            for (i = 8; i < 11; i++) str += GetHex2(data[i]) + ",";
            // Little-endian like the tag.
            str += GetHex2(data[11]) + "\t\tデータの長さ(" + ((data[11] << 24) + (data[10] << 16) + (data[9] << 8) + data[8]).ToString() + ")\r\n";
            // Any nonzero flag byte is shown as IN, not only a set bit 7.
            str += GetHex2(data[12]) + "\t\tデータ転送方向(" + (data[12] != 0 ? "IN" : "OUT") + ")\r\n";
            str += GetHex2(data[13]) + "\t\tユニット番号(" + data[13].ToString() + ")\r\n";
            str += GetHex2(data[14]) + "\t\tSCSIコマンドの長さ(" + data[14].ToString() + ")\r\n\r\n";

            // SCSIコマンド解析

            switch (data[15])
            {
                  //'REQUEST SENSE'
            case 0x03:
                    str += GetHex2(data[15]) + "\t\tREQUEST SENSEコマンドコード(" + GetHex2(data[15]) + "h)\r\n\r\n";
                    // The unit number is the top three bits of byte 16.
                    str += GetHex2(data[16]) + "\t\t論理ユニット番号(" + (data[16]>>5).ToString() + ")\r\n";
                    str += GetHex2(data[17]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[18]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[19]) + "\t\tアロケーション長(" + data[19].ToString() + ")\r\n";
                    str += GetHex2(data[20]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[21]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[22]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[23]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[24]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[25]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[26]) + "\t\t予約(0)\r\n";
                    break;
                    // 'INQUIRY'
            case 0x12:
                    str += GetHex2(data[15]) + "\t\tINQUIRYコマンドコード(" + GetHex2(data[15]) + "h)\r\n";
                    str += GetHex2(data[16]) + "\t\t論理ユニット番号(" + (data[16]>>5).ToString() + ")\r\n";
                    str += GetHex2(data[17]) + "\t\tページコード(" + data[17].ToString() + ")\r\n";
                    str += GetHex2(data[18]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[19]) + "\t\tアロケーション長(" + data[19].ToString() + ")\r\n";
                    str += GetHex2(data[20]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[21]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[22]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[23]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[24]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[25]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[26]) + "\t\t予約(0)\r\n";
                    break;
                    // 'READ CAPACITY(10)'
            case 0x25:
                    str += GetHex2(data[15]) + "\t\tREAD CAPACITY(10)コマンドコード(" + GetHex2(data[15]) + "h)\r\n\r\n";
                    str += GetHex2(data[16]) + "\t\t論理ユニット番号(" + (data[16]>>5).ToString() + ")\r\n";
                    for (i=17;i<20;i++) str += GetHex2(data[i]) + ",";
                    // Inside the command block, numbers are big-endian, unlike the wrapper fields:
                    // bytes 00,00,01,00 give 256.
                    str += GetHex2(data[20]) + "\t\tLogical Block Address(" + ((data[17] << 24) + (data[18] << 16) + (data[19] << 8) + data[20]).ToString() + ")\r\n";
                    str += GetHex2(data[21]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[22]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[23]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[24]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[25]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[26]) + "\t\t予約(0)\r\n";
                    break;
                    // READ(10),WRITE(10)
            case 0x28:
            case 0x2a:
                // READ(10) and WRITE(10) share one layout; only the labels differ.
                if (data[15] == 0x28)
                {
                    str += GetHex2(data[15]) + "\t\tREAD(10)コマンドコード(" + GetHex2(data[15]) + "h)\r\n\r\n";
                }
                else
                {
                    str += GetHex2(data[15]) + "\t\tWRITE(10)コマンドコード(" + GetHex2(data[15]) + "h)\r\n\r\n";
                }

                str += GetHex2(data[16]) + "\t\t論理ユニット番号(" + (data[16]>>5).ToString() + ")\r\n";
                for (i=17;i<20;i++) str += GetHex2(data[i]) + ",";
                str += GetHex2(data[20]) + "\t\tLogical Block Address(" + ((data[17] << 24) + (data[18] << 16) + (data[19] << 8) + data[20]).ToString() + ")\r\n";
                str += GetHex2(data[21]) + "\t\t予約(0)\r\n";
                str += GetHex2(data[22]) + "," + GetHex2(data[23]);
                // The transfer length is bytes 22..23, big-endian: 00,08 gives 8 blocks.
                if (data[15] == 0x28) str += "\t\t読むブロック数(" + ((data[22] << 8) + data[23]).ToString() + ")\r\n";
                else str += "\t\t書くブロック数(" + ((data[22] << 8) + data[23]).ToString() + ")\r\n";
                str += GetHex2(data[24]) + "\t\t予約(0)\r\n";
                str += GetHex2(data[25]) + "\t\t予約(0)\r\n";
                str += GetHex2(data[26]) + "\t\t予約(0)\r\n";
                break;
            }

            return str;
        }

        /// <summary>
        /// Applies the same kind of checks as ParseCBW, here for 13 bytes and the 'USBS' signature.
        /// The tag at bytes 4..7 is printed so it can be matched against the CBW it answers.
        /// </summary>
        public string ParseCSW(int[] data)
        {
            string str = "";

            int i;

            // 'USBS'
            if (data.Length != 13) return "CSWではありません";
            if (data[0] != 0x55 || data[1] != 0x53 || data[2] != 0x42 || data[3] != 0x53) return "CSWではありません";
            for (i = 0; i < 3; i++) str += GetHex2(data[i]) + ",";
            str += GetHex2(data[3]) + "\t\tCSW識別子('USBS')\r\n";

            for (i = 4; i < 7; i++) str += GetHex2(data[i]) + ",";
            str += GetHex2(data[7]) + "\t\tCBWのID番号(" + ((data[7] << 24) + (data[6] << 16) + (data[5] << 8) + (data[4])).ToString() + ")\r\n";
            for (i = 8; i < 11; i++) str += GetHex2(data[i]) + ",";
            // The residue, the expected data not transferred, is little-endian like the tag.
            str += GetHex2(data[11]) + "\t\t未処理データ長さ(" + ((data[11] << 24) + (data[10] << 16) + (data[9] << 8) + data[8]).ToString() + ")\r\n";
            // The status byte indexes the three-entry table directly.
            str += GetHex2(data[12]) + "\t\tステータス(" + CswItemTable[data[12]] + ")\r\n";

            return str;
        }

        /// <summary>
        /// Shows the whole buffer as text, with non-printable bytes turned into spaces by
        /// GetIntString.
        /// </summary>
        public string ParseEchoBack(int[] data)
        {
            return GetIntString(data,0,data.Length);

        }

        /// <summary>
        /// func picks the reply format: 0 for INQUIRY data, 1 for REQUEST SENSE data, 2 for two
        /// 32-bit values, and 3 or 4 for a 64-byte text block. Any other func returns an empty
        /// string. Only cases 0, 3 and 4 check the length; cases 1 and 2 expect at least 14 and 8
        /// bytes.
        /// </summary>
        public string ParseData(int[] data,int func)
        {
            string str = "";
            int i;

            switch (func)
            {
                case 0:           // Inquiryのレスポンス解析

                    if (data.Length != 36) return "Inquiryのデータではありません";
                    str += GetHex2(data[0]);
                    // Only type 0 is named; any other peripheral type prints None.
                    if (data[0] == 0) str += "\t\tデバイスタイプ(Direct Access Device)\r\n";
                    else str += "\t\tデバイスタイプ(None)\r\n";

                    str += GetHex2(data[1]) + "\t\tリムーバブルメディアビット(" + (data[1] != 0 ? "YES" : "NO") + ")\r\n";
                    str += GetHex2(data[2]) + "\t\tISO ver(0) ECMA ver(0) ANSI ver(0)\r\n";
                    str += GetHex2(data[3]) + "\t\tResponse Data Format(" + data[3].ToString() + ")\r\n";
                    str += GetHex2(data[4]) + "\t\tAdditional Length(" + data[4].ToString() + ")\r\n";
                    str += GetHex2(data[5]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[6]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[7]) + "\t\t予約(0)\r\n";
                    // The vendor field is bytes 8..15, the product 16..31 and the revision 32..35;
                    // each is shown in hex and then as text.
                    for (i = 8; i < 15; i++) str += GetHex2(data[i]) + ",";
                    str += GetHex2(data[15]) + "\r\n";
                    str += "\t\tベンダー情報(" + GetIntString(data, 8, 8) + ")\r\n";
                    for (i = 16; i < 31; i++) str += GetHex2(data[i]) + ",";
                    str += GetHex2(data[31]) + "\r\n";
                    str += "\t\t製品情報(" + GetIntString(data, 16, 16) + ")\r\n";
                    for (i = 32; i < 35; i++) str += GetHex2(data[i]) + ",";
                    str += GetHex2(data[35]) + "\t\tリビジョン(" + GetIntString(data, 32, 4) + ")\r\n";
                    break;
                case 1:           // Request Senseのレスポンス解析
                    str += GetHex2(data[0]) + "\t\tエラーコード(" + (GetHex2(data[0])) + "h)\r\n";
                    str += GetHex2(data[1]) + "\t\t予約(0)\r\n";
                    // Masking to the low nibble keeps bits 4..7 out of the lookup: 0x05 and 0x25
                    // both give ILLEGAL REQUEST.
                    str += GetHex2(data[2]) + "\t\tセンスキー(" + SenseKeyTable[data[2] & 15] + ")\r\n";
                    for (i = 3; i < 6; i++) str += GetHex2(data[i]) + ",";
                    // The information field is big-endian, like the command block fields.
                    str += GetHex2(data[6]) + "\t\tエラーブロック番号(" + ((data[3] << 24) + (data[4] << 16) + (data[5] << 8) + (data[6])).ToString() + ")\r\n";
                    str += GetHex2(data[7]) + "\t\tAdditional Sense Length(" + data[7].ToString() + ")\r\n";
                    str += GetHex2(data[8]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[9]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[10]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[11]) + "\t\t予約(0)\r\n";
                    str += GetHex2(data[12]) + "\t\tAdditional Sense Code(" + (GetHex2(data[12])) + "h)\r\n";
                    str += GetHex2(data[13]) + "\t\tAdditional Sense Code Qualifier(" + (GetHex2(data[13])) + "h)\r\n";
                    break;
                case 2:         // Get_Partition_Table
                    for (i = 0; i < 3; i++) str += GetHex2(data[i]) + ",";
                    // Both values are big-endian; a sector size of 00,00,02,00 gives 512.
                    str += GetHex2(data[3]) + "\t\t最終セクタ番号(" + ((data[0] << 24) + (data[1] << 16) + (data[2] << 8) + (data[3])).ToString() + ")\r\n";
                    for (i = 4; i < 7; i++) str += GetHex2(data[i]) + ",";
                    str += GetHex2(data[7]) + "\t\tセクターサイズ(" + ((data[4] << 24) + (data[5] << 16) + (data[6] << 8) + (data[7])).ToString() + ")\r\n";

                    break;
                    // REAL_WORD64,WRITE_WORD64
                    case 3:
                    case 4:
                    // Both 3 and 4 must be exactly 64 bytes; the whole block is shown as text with
                    // no hex column.
                    if (data.Length != 64) return "正しい長さのデータではありません";
                    str += GetIntString(data, 0, 64);
                    break;
            }
            return str;

        }

        /// <summary>
        /// func 1 expects an 8-byte packet that starts with c1h, and func 2 one that starts with
        /// a1h. A mismatch returns an error string, and any other func returns an empty string.
        /// </summary>
        public string ParseDocomo(int[] data,int func)
        {

            string str = "";

            switch (func)
            {
                // Request_Acknowledge
                case 1:
                    if (data.Length != 8 || data[0] != 0xc1) return "Request Acknowledgeではありません";

                    str += GetHex2(data[0]) + "\tリクエストタイプ(c1h)\r\n";
                    str += GetHex2(data[1]) + "\tRequest Acknowledge(" + GetHex2(data[1]) + "h)\r\n";
                    // A nonzero byte 2 is shown as success and zero as an error.
                    str += GetHex2(data[2]) + "\t設定の結果は" + (data[2] != 0 ? "成功" : "エラー") + "\r\n";
                    str += GetHex2(data[3]) + "\t現在のモード(" + data[3].ToString() + ")\r\n";
                    // The interface number comes from byte 4 alone; byte 5 is shown in hex but not
                    // added in.
                    str += GetHex2(data[4]) + "," + GetHex2(data[5]) + "\tインターフェース番号(" + data[4].ToString() + ")\r\n";
                    str += GetHex2(data[6]) + "," + GetHex2(data[7]) + "\t予約(0)\r\n";
                    break;
                // Modem_Response
                case 2:
                    if (data.Length != 8 || data[0] != 0xa1) return "モデムレスポンスではありません";

                    str += GetHex2(data[0]) + "\tリクエストタイプ(a1h)\r\n";
                    str += GetHex2(data[1]) + "\tResponse Availavle(" + GetHex2(data[1]) + "h)\r\n";
                    str += GetHex2(data[2]) + "," + GetHex2(data[3]) + "\t予約(0)\r\n";
                    str += GetHex2(data[4]) + "," + GetHex2(data[5]) + "\tインターフェース番号(" + data[4].ToString() + ")\r\n";
                    str += GetHex2(data[6]) + "," + GetHex2(data[7]) + "\t予約(0)\r\n";
                    break;

            }
            return str;
        }


        /// <summary>
        /// A fixed 18-byte layout; shorter input yields an empty string, and extra bytes are
        /// ignored.
        /// </summary>
        private string ParseDevice(int[] data)
        {

            if (data.Length < 18) return "";
            string str = "";

            str += GetHex2(data[0]) + "\tディスクリプタの長さ(" + data[0].ToString() + ")\r\n";
            str += GetHex2(data[1]) + "\tデスクリプタの種類(" + DescName(data[1]) + "デスクリプタ)\r\n";
            // BCD versions print the high byte, then the low byte, in hex: bytes 00,02 give
            // "02.00".
            str += GetHex2(data[2]) + "," + GetHex2(data[3]) + "\tUSBバージョン(";
            str += GetHex2(data[3]) + "." + GetHex2(data[2]) + ")\r\n";
            str += GetHex2(data[4]) + "\tクラス(" + ClassName(data[4]) + " " + GetHex2(data[4]) + "h)\r\n";
            str += GetHex2(data[5]) + "\tサブクラス(" + GetHex2(data[5]) + "h)\r\n";
            str += GetHex2(data[6]) + "\tプロトコル(" + GetHex2(data[6]) + "h)\r\n";
            str += GetHex2(data[7]) + "\tエンドポイント0のパケットサイズ(" + data[7].ToString() + ")\r\n";
            // Vendor and product IDs are little-endian and shown high byte first: bytes 34,12 give
            // "1234".
            str += GetHex2(data[8]) + "," + GetHex2(data[9]) + "\tベンダーID(";
            str += GetHex2(data[9]) + GetHex2(data[8]) + ")\r\n";
            str += GetHex2(data[10]) + "," + GetHex2(data[11]) + "\tプロダクトID(";
            str += GetHex2(data[11]) + GetHex2(data[10]) + ")\r\n";
            str += GetHex2(data[12]) + "," + GetHex2(data[13]) + "\tデバイスバージョン(";
            str += GetHex2(data[13]) + "." + GetHex2(data[12]) + ")\r\n";
            str += GetHex2(data[14]) + "\t製造者名インデックス(" + StringIndex(data[14]) + ")\r\n";
            str += GetHex2(data[15]) + "\t製品名インデックス(" + StringIndex(data[15]) + ")\r\n";
            str += GetHex2(data[16]) + "\tシリアル番号インデックス(" + StringIndex(data[16]) + ")\r\n";
            str += GetHex2(data[17]) + "\t実装されているコンフィグの数(" + data[17].ToString() + ")\r\n";

            return str;
        }

        /// <summary>
        /// Decodes the 9-byte configuration header, then walks the descriptors after it, using each
        /// one's length byte to find the next. Descriptor types without a case print only their
        /// length and type lines. Fields are read at fixed offsets from i without checking
        /// data.Length, so every descriptor must be complete in data.
        /// </summary>
        private string ParseConfig(int[] data)
        {
            if (data.Length < 9) return "";

            string str = "";
            int i;
            str += GetHex2(data[0]) + "\tディスクリプタの長さ(" + data[0].ToString() + ")\r\n";
            str += GetHex2(data[1]) + "\tデスクリプタの種類(" + DescName(data[1]) + "デスクリプタ)\r\n";
            str += GetHex2(data[2]) + "," + GetHex2(data[3]);
            // The total length is little-endian: 22,00 gives 34.
            str += "\tデスクリプタ全体のサイズ(" + ((data[3] << 8) + data[2]).ToString() + ")\r\n";
            str += GetHex2(data[4]) + "\tインターフェースの総数(" + data[4].ToString() + ")\r\n";
            str += GetHex2(data[5]) + "\tコンフィグ番号(" + data[5].ToString() + ")\r\n";
            str += GetHex2(data[6]) + "\tコンフィグ名インデックス(" + StringIndex(data[6]) + ")\r\n";
            str += GetHex2(data[7])  + "\t電源属性(" + PowerAttr(data[7]) + ")\r\n";
            // The value is in units of 2 mA: 0x32 (50) shows 100mA.
            str += GetHex2(data[8]) + "\t最大電流(" + (data[8] * 2).ToString() + "mA)\r\n";

            // The walk starts right after the fixed 9-byte header, not at the header's own length
            // byte.
            i = 9;
            while (i < data.Length)
            {
                str += "\r\n";
                str += GetHex2(data[i]) + "\tディスクリプタの長さ(" + data[i].ToString() + ")\r\n";
                str += GetHex2(data[i + 1]) + "\tデスクリプタの種類(" + DescName(data[i + 1]) + "デスクリプタ)\r\n";

                switch ( data[i + 1])
                {
                    case 0x04:
                        str += GetHex2(data[i + 2]) + "\tインターフェース番号(" + data[i + 2].ToString() + ")\r\n";
                        str += GetHex2(data[i + 3]) + "\t代替インターフェース番号(" + data[i + 3].ToString() + ")\r\n";
                        str += GetHex2(data[i + 4]) + "\tエンドポイントの総数(" + data[i + 4].ToString() + ")\r\n";
                        str += GetHex2(data[i + 5]) + "\tクラス(" + ClassName(data[i + 5]) + " " + GetHex2(data[i + 5]) + "h)\r\n";
                        str += GetHex2(data[i + 6]) + "\tサブクラス(" + GetHex2(data[i + 6]) + "h)\r\n";
                        str += GetHex2(data[i + 7]) + "\tプロトコル(" + GetHex2(data[i + 7]) + "h)\r\n";
                        str += GetHex2(data[i + 8]) + "\t名称インデックス(" + StringIndex(data[i + 8]) + ")\r\n";

                        break;
                    case 0x05:
                        str += GetHex2(data[i + 2]) + "\tエンドポイント番号(" + EndPointDir(data[i + 2]) + ")\r\n";
                        // Only the low two bits pick the transfer type; 0x03 gives interrupt.
                        str += GetHex2(data[i + 3]) + "\t転送モード(" + ModeTable[data[i + 3] & 3] + ")\r\n";
                        str += GetHex2(data[i + 4]) + "," + GetHex2(data[i + 5]);
                        str += "\t最大パケットサイズ(" + ((data[i + 5] << 8) + data[i + 4]).ToString() + ")\r\n";
                        str += GetHex2(data[i + 6]) + "\t転送インターバル(" + data[i + 6].ToString() + "mS)\r\n";
                        break;
                    // Interface association: gives the first interface number and the count of
                    // interfaces, then the class, subclass and protocol they share.
                    case 0x0b:
                        str += GetHex2(data[i + 2]) + "\tインターフェース番号(" + data[i + 2].ToString() + ")\r\n";
                        str += GetHex2(data[i + 3]) + "\tインターフェースの数(" + data[i + 3].ToString() + ")\r\n";
                        str += GetHex2(data[i + 4]) + "\tインターフェースクラス(" + ClassName(data[i + 4]) + " " + GetHex2(data[i + 4]) + "h)\r\n";
                        str += GetHex2(data[i + 5]) + "\tサブクラス(" + GetHex2(data[i + 5]) + "h)\r\n";
                        str += GetHex2(data[i + 6]) + "\tプロトコル(" + GetHex2(data[i + 6]) + "h)\r\n";
                        str += GetHex2(data[i + 7]) + "\t名称インデックス(" + StringIndex(data[i + 7]) + ")\r\n";

                        break;
                    case 0x21:
                        str += GetHex2(data[i + 2]) + "," + GetHex2(data[i + 3]);
                        // The major part is printed in decimal and the minor part in hex: bytes
                        // 11,01 give "1.11".
                        str += "\tHIDバージョン(" + data[i + 3].ToString() + "." + GetHex2(data[i + 2]) + ")\r\n";
                        str += GetHex2(data[i + 4]) + "\t国番号(" + data[i + 4].ToString() + ")\r\n";
                        str += GetHex2(data[i + 5]) + "\tHIDデスクリプタ数(" + data[i + 5].ToString() + ")\r\n";
                        str += GetHex2(data[i + 6]) + "\tHIDデスクリプタタイプ(" + HidClassName(data[i + 6]) + ")\r\n";
                        str += GetHex2(data[i + 7]) + "," + GetHex2(data[i + 8]);
                        str += "\tHIDデスクリプタサイズ(" + ((data[i + 8] << 8) + data[i + 7]).ToString() + ")\r\n";
                        break;
                    // For class-specific descriptors the third byte is the subtype, which picks
                    // the inner case; subtypes without a case print only that line.
                    case 0x24:
                        str += GetHex2(data[i + 2]) + "\tデスクリプタの種類(" + CdcDescName(data[i + 2]) + "デスクリプタ)\r\n";
                        switch (data[i + 2])
                        {
                            case 0:
                                str += GetHex2(data[i + 3]) + "," + GetHex2(data[i + 4]);
                                // Printed like the HID version: bytes 10,01 give "1.10".
                                str += "\tCDCクラスバージョン(" + data[i + 4].ToString() + "." + GetHex2(data[i + 3]) + ")\r\n";
                                break;
                            case 1:
                                str += GetHex2(data[i + 3]) + "\tキャパビリティ(" + data[i + 3].ToString() + ")\r\n";
                                str += GetHex2(data[i + 4]) + "\tデータ用インターフェース番号(" + data[i + 4].ToString() + ")\r\n";
                                break;
                            case 2:
                                str += GetHex2(data[i + 3]) + "\tキャパビリティ(" + data[i + 3].ToString() + ")\r\n";
                                break;
                            case 6:
                                str += GetHex2(data[i + 3]) + "\tコミュニケーションクラスインターフェース番号(" + data[i + 3].ToString() + ")\r\n";
                                str += GetHex2(data[i + 4]) + "\tデータクラスインターフェース番号(" + data[i + 4].ToString() + ")\r\n";
                                break;
                        }

                        break;
                    case 0x44:
                        // Type 0x44 descriptors get three one-byte fields after the length and
                        // type.
                        str += GetHex2(data[i + 2]) + "\tドコモ専用デスクリプタ番号(" + GetHex2(data[i + 2]) + "h)\r\n";
                        str += GetHex2(data[i + 3]) + "\tインターフェースタイプ(" + data[i + 3].ToString() + ")\r\n";
                        str += GetHex2(data[i + 4]) + "\t動作モード(" + GetHex2(data[i + 4]) + "h)\r\n";

                        break;
                }
                // Advances by the descriptor's own length byte, so the next pass starts at the
                // next descriptor's length field. A length of 0 can't advance, so it ends the walk.
                if (data[i] == 0) break;
                i += data[i];
            }
            return str;
        }



        /// <summary>
        /// Reads size bytes starting at index+1 as little-endian, where index is the prefix byte.
        /// Sizes 1 and 2 are sign-extended: 0x81 gives -127, ff,7f gives 32767, and 00,80 gives
        /// -32768. Size 0 gives 0.
        /// </summary>
        private int ParseNumber(int[] data, int index,int size)
        {
            int num = 0;
            int i = 0;

            while (i < size)
            {
                // Starts at the last data byte, the most significant one, and shifts it up as each
                // lower byte is added.
                num = (num << 8) + data[index + size - i];
                i++;
            }

            if (size == 1 && num > 127) num -= 256;
            if (size == 2 && num > 32767) num -= 65536;



            return num;

        }

        /// <summary>
        /// Walks the short items of a HID report descriptor from the start, one item per loop. Each
        /// item prints its prefix and data bytes, then a name: main items for tag 0, global items
        /// for tag 1 and local items for tag 2, and tag 3 as unknown. Global and local items show a
        /// decoded usage or a signed number. No collection nesting or other state is carried from
        /// one item to the next.
        /// </summary>
        private string ParseReport(int[] data)
        {
            int i = 0;
            int type,tag,size;

            string str = "";

            while (i < data.Length)
            {
                // In this code, type is the high nibble of the prefix, tag is bits 3..2 and size
                // is bits 1..0, where size code 3 means four bytes. For example, 0x05 gives type 0,
                // tag 1, size 1, which is shown as Usage Page.
                type = data[i] >> 4;
                tag = (data[i] >> 2) & 3;
                size = (data[i] & 3) == 3 ? 4 : data[i] & 3;

                switch (tag)
                {
                    case 0:
                        str += GetHex2(data[i]);
                        if (size != 0) for (int j = 0; j < size; j++) str += "," + GetHex2(data[i + j + 1]);
                        str += "\t" + (MainItem(type));
                        // 0xa1,0x01 shows Collection(Mouse,Keyboard). End Collection (0xc0) has
                        // size 0, so no attribute is shown. Other main items with data, such as
                        // 0x81,0x02, show DataAttr of their first data byte.
                        if (type == 0x0a) str += "(" + (CollectionItem(data[i + 1])) + ")";
                        else
                        {
                            if (size > 0) str += "(" + (DataAttr(data[i + 1])) + ")";
                        }

                        str += "\r\n";
                        break;
                    case 1:
                        str += GetHex2(data[i]);
                        if (size != 0) for (int j = 0; j < size; j++) str += "," + GetHex2(data[i + j + 1]);
                        // Usage Page is named from its first data byte: 0x05,0x01 gives Generic
                        // Desktop Control. Other global items go through ParseNumber: 0x15,0x81
                        // gives Logical Minimum(-127) and 0x75,0x08 gives Report Size(8).
                        if (type == 0) str += "\t" + GlobalItem(type) + "(" + UsagePages(data[i+1]) + ")\r\n";
                        else str += "\t" + GlobalItem(type) + "(" + ParseNumber(data, i, size).ToString() + ")\r\n";

                        break;
                    case 2:
                        str += GetHex2(data[i]);
                        if (size != 0) for (int j = 0; j < size; j++) str += "," + GetHex2(data[i + j + 1]);
                        // 0x09,0x02 gives Usage(Mouse) and 0x19,0x01 gives Usage Minimum(1).
                        if (type == 0) str += "\t" + LocalItem(type) + "(" + UsageItem(data[i + 1]) + ")\r\n";
                        else str += "\t" + LocalItem(type) + "(" + ParseNumber(data,i, size).ToString() + ")\r\n";
                        break;
                    case 3:
                        str += GetHex2(data[i]);
                        if (size != 0) for (int j = 0; j < size; j++) str += "," + GetHex2(data[i + j + 1]);
                        // The label is appended directly after the last hex byte, with no tab.
                        str += "Unknow\r\n";
                        break;
                }

                // Skips the prefix and its data bytes; with size code 3 this moves five bytes.
                i += (size+1);
            }


            return str;
        }





    }
}
