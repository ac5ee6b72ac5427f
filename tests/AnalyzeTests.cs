/*
 * Tests for Analyze, which turns hex text into an int array and decodes it into labelled lines of
 * text, one per field. Each test builds its input with HexToBin and passes it to one parse method,
 * with a selector number where the method takes one. The test then checks lines of the form "raw
 * bytes, tab, label(value)", each ending in CRLF. Every test shares one Analyze instance; none
 * relies on state left by another call.
 */
using System.Linq;
using Xunit;

namespace UsbStudy.Tests
{
    public class AnalyzeTests
    {
        private readonly Analyze analyze = new Analyze();

        [Fact]
        public void HexToBinReadsPairsBetweenSpacesAndLineBreaks()
        {
            // Pairs separated by a space or by CRLF are both accepted. The 600-pair input checks
            // that long dumps are converted in full.
            Assert.Equal(new[] { 0x0a, 0xff, 0x3f }, analyze.HexToBin("0a ff\r\n3f"));
            Assert.Equal(600, analyze.HexToBin(string.Concat(Enumerable.Repeat("05 ", 600))).Length);
        }

        [Fact]
        public void GetHexPrintsBytesInBothOrders()
        {
            // GetHex2 keeps only the low byte: 0x1ab prints as "ab". GetHex4 prints the most
            // significant byte first, and GetRevHex4 prints it last.
            Assert.Equal("ab", analyze.GetHex2(0x1ab));
            Assert.Equal("12 34 56 78", analyze.GetHex4(0x12345678));
            Assert.Equal("78 56 34 12", analyze.GetRevHex4(0x12345678));
        }

        [Fact]
        public void DeviceDescriptor()
        {
            // Selector 0 decodes an 18-byte device descriptor. 16-bit fields are little-endian:
            // bytes 6d,04 show vendor 046d. An index of 0 is shown as "none" rather than as a
            // number.
            string text = analyze.ParseDescriptor(analyze.HexToBin("12 01 00 02 00 00 00 40 6d 04 1c c5 00 01 01 02 00 01"), 0);
            Assert.Contains("00,02\tUSBバージョン(02.00)\r\n", text);
            Assert.Contains("6d,04\tベンダーID(046d)\r\n", text);
            Assert.Contains("1c,c5\tプロダクトID(c51c)\r\n", text);
            Assert.Contains("00\tシリアル番号インデックス(なし)\r\n", text);
            Assert.EndsWith("01\t実装されているコンフィグの数(1)\r\n", text);
        }

        [Fact]
        public void ConfigDescriptorWalksInterfaceHidAndEndpoint()
        {
            // Selector 1 walks a configuration descriptor and each descriptor after it. 0x22 gives
            // a total of 34 bytes. Max power 0x32 = 50 is doubled to 100mA. Endpoint 0x81 sets bit
            // 7, so it reads as endpoint 1 IN. HID bytes 11,01 read as version 1.11.
            string text = analyze.ParseDescriptor(analyze.HexToBin(
                "09 02 22 00 01 01 00 a0 32 09 04 00 00 01 03 01 02 00 09 21 11 01 00 01 22 34 00 07 05 81 03 04 00 0a"), 1);
            Assert.Contains("22,00\tデスクリプタ全体のサイズ(34)\r\n", text);
            Assert.Contains("a0\t電源属性(バスパワー)\r\n", text);
            Assert.Contains("32\t最大電流(100mA)\r\n", text);
            Assert.Contains("03\tクラス(HID 03h)\r\n", text);
            Assert.Contains("11,01\tHIDバージョン(1.11)\r\n", text);
            Assert.Contains("22\tHIDデスクリプタタイプ(レポート)\r\n", text);
            Assert.Contains("34,00\tHIDデスクリプタサイズ(52)\r\n", text);
            Assert.Contains("81\tエンドポイント番号(1 IN)\r\n", text);
            Assert.Contains("03\t転送モード(インターラプト)\r\n", text);
            Assert.EndsWith("0a\t転送インターバル(10mS)\r\n", text);
            // This input declares 13 bytes and holds a zero-length entry after the 9-byte
            // configuration. The output ends with that entry reported as unknown, so the trailing
            // 09 04 is not decoded.
            Assert.EndsWith("\r\n00\tディスクリプタの長さ(0)\r\n00\tデスクリプタの種類(未知デスクリプタ)\r\n",
                analyze.ParseDescriptor(analyze.HexToBin("09 02 0d 00 01 01 00 80 32 00 00 09 04"), 1));
        }

        [Fact]
        public void ConfigDescriptorDecodesAssociationCdcAndDocomoDescriptors()
        {
            // Attribute c0 sets both power bits, so both power kinds are printed. Type 0x24
            // entries decode as CDC functional descriptors. The 05 44 entry gets its own
            // ParseDocomo-style fields. Max packet 40,00 is 64.
            string text = analyze.ParseDescriptor(analyze.HexToBin(
                "09 02 49 00 02 01 00 c0 fa 08 0b 00 02 02 02 01 00 09 04 00 00 01 02 02 01 00 " +
                "05 24 00 10 01 05 24 01 00 01 04 24 02 02 05 24 06 00 01 05 44 01 02 03 " +
                "07 05 82 03 08 00 10 09 04 01 00 02 0a 00 00 00 07 05 03 02 40 00 00"), 1);
            Assert.Contains("c0\t電源属性(バスパワーセルフパワー)\r\n", text);
            Assert.Contains("0b\tデスクリプタの種類(インターフェースアソシエーションデスクリプタ)\r\n", text);
            Assert.Contains("02\tインターフェースの数(2)\r\n", text);
            Assert.Contains("02\tインターフェースクラス(CDC 02h)\r\n", text);
            Assert.Contains("10,01\tCDCクラスバージョン(1.10)\r\n", text);
            Assert.Contains("01\tデータ用インターフェース番号(1)\r\n", text);
            Assert.Contains("02\tデスクリプタの種類(アブストラクトコントロールデスクリプタ)\r\n02\tキャパビリティ(2)\r\n", text);
            Assert.Contains("01\tデータクラスインターフェース番号(1)\r\n", text);
            Assert.Contains("01\tドコモ専用デスクリプタ番号(01h)\r\n02\tインターフェースタイプ(2)\r\n03\t動作モード(03h)\r\n", text);
            Assert.Contains("0a\tクラス(CDCデータ 0ah)\r\n", text);
            Assert.EndsWith("02\t転送モード(バルク)\r\n40,00\t最大パケットサイズ(64)\r\n00\t転送インターバル(0mS)\r\n", text);
        }

        [Fact]
        public void ReportDescriptorItemsIncludingFourByteData()
        {
            // Selector 2 decodes HID report items. The low two bits of each prefix give the data
            // size: 0x15 carries one byte, and 0x17 and 0x27 carry four (size code 3). 0xc0
            // carries none. Data is signed little-endian: 0x81 is -127, and 00,00,00,80 is
            // -2147483648. Input flag 0x06 sets Variable and Relative.
            string text = analyze.ParseDescriptor(analyze.HexToBin(
                "05 01 09 02 a1 01 09 30 15 81 17 00 00 00 80 27 ff ff ff 7f 19 01 75 08 81 06 c0"), 2);
            Assert.Equal(
                "05,01\tUsage Page(Generic Desktop Control)\r\n" +
                "09,02\tUsage(Mouse)\r\n" +
                "a1,01\tCollection(Mouse,Keyboard)\r\n" +
                "09,30\tUsage(X)\r\n" +
                "15,81\tLogical Minimum(-127)\r\n" +
                "17,00,00,00,80\tLogical Minimum(-2147483648)\r\n" +
                "27,ff,ff,ff,7f\tLogical Maximum(2147483647)\r\n" +
                "19,01\tUsage Minimum(1)\r\n" +
                "75,08\tReport Size(8)\r\n" +
                "81,06\tInput(Data/Variable/Relative/No Wrap)\r\n" +
                "c0\tEnd Collection\r\n", text);
        }

        /// <summary>
        /// Builds a 31-byte CBW with the opcode at byte 15. Header fields are little-endian, so
        /// 00,00,01,00 is 65536. Inside the command block, 0x20 &gt;&gt; 5 gives LUN 1. The
        /// big-endian LBA 00,00,01,00 is 256, the count 00,80 is 128, and byte 4 of the block (01)
        /// is the allocation length.
        /// </summary>
        private static string Cbw(string opcode) =>
            "55 53 42 43 07 00 00 00 00 00 01 00 80 01 0a " + opcode + " 20 00 00 01 00 00 00 80 00 00 00 00 00 00 00";

        [Fact]
        public void CbwWithRead10()
        {
            string text = analyze.ParseCBW(analyze.HexToBin(Cbw("28")));
            Assert.Contains("07,00,00,00\t\tCBWのID番号(7)\r\n", text);
            Assert.Contains("00,00,01,00\t\tデータの長さ(65536)\r\n", text);
            Assert.Contains("80\t\tデータ転送方向(IN)\r\n", text);
            Assert.Contains("01\t\tユニット番号(1)\r\n", text);
            Assert.Contains("28\t\tREAD(10)コマンドコード(28h)\r\n", text);
            Assert.Contains("20\t\t論理ユニット番号(1)\r\n", text);
            Assert.Contains("00,00,01,00\t\tLogical Block Address(256)\r\n", text);
            Assert.Contains("00,80\t\t読むブロック数(128)\r\n", text);
        }

        [Theory]
        [InlineData("03", "REQUEST SENSEコマンドコード(03h)", "01\t\tアロケーション長(1)")]
        [InlineData("12", "INQUIRYコマンドコード(12h)", "01\t\tアロケーション長(1)")]
        [InlineData("25", "READ CAPACITY(10)コマンドコード(25h)", "Logical Block Address(256)")]
        [InlineData("2a", "WRITE(10)コマンドコード(2ah)", "00,80\t\t書くブロック数(128)")]
        public void CbwShowsEachScsiCommandWithItsLogicalUnit(string opcode, string title, string field)
        {
            // One CBW body is reused for every opcode. The fields printed after the opcode are
            // chosen by the opcode value.
            string text = analyze.ParseCBW(analyze.HexToBin(Cbw(opcode)));
            Assert.Contains(title, text);
            Assert.Contains("20\t\t論理ユニット番号(1)\r\n", text);
            Assert.Contains(field, text);
        }

        [Fact]
        public void Csw()
        {
            // A 13-byte CSW. The residue is little-endian (65536), and status 1 is printed as
            // failure.
            Assert.Equal(
                "55,53,42,53\t\tCSW識別子('USBS')\r\n" +
                "07,00,00,00\t\tCBWのID番号(7)\r\n" +
                "00,00,01,00\t\t未処理データ長さ(65536)\r\n" +
                "01\t\tステータス(失敗)\r\n",
                analyze.ParseCSW(analyze.HexToBin("55 53 42 53 07 00 00 00 00 00 01 00 01")));
        }

        [Fact]
        public void InquiryReply()
        {
            // Selector 0 expects 36 bytes of INQUIRY data: 8 header bytes, 8 of vendor text, 16 of
            // product text and 4 of revision. Trailing spaces in the text fields are kept.
            string text = analyze.ParseData(analyze.HexToBin(
                "00 80 02 02 1f 00 00 00 47 65 6e 65 72 69 63 20 46 6c 61 73 68 20 44 69 73 6b 20 20 20 20 20 20 31 2e 30 30"), 0);
            Assert.Contains("00\t\tデバイスタイプ(Direct Access Device)\r\n", text);
            Assert.Contains("80\t\tリムーバブルメディアビット(YES)\r\n", text);
            Assert.Contains("\t\tベンダー情報(Generic )\r\n", text);
            Assert.Contains("\t\t製品情報(Flash Disk      )\r\n", text);
            Assert.EndsWith("31,2e,30,30\t\tリビジョン(1.00)\r\n", text);
        }

        [Fact]
        public void RequestSenseReply()
        {
            // Selector 1 decodes sense data. Sense key 5 is ILLEGAL REQUEST. Bytes 3-6 form a
            // big-endian block number of 256, and byte 12 is the ASC.
            string text = analyze.ParseData(analyze.HexToBin("70 00 05 00 00 01 00 0a 00 00 00 00 24 00 00 00 00 00"), 1);
            Assert.Contains("70\t\tエラーコード(70h)\r\n", text);
            Assert.Contains("05\t\tセンスキー(ILLEGAL REQUEST)\r\n", text);
            Assert.Contains("00,00,01,00\t\tエラーブロック番号(256)\r\n", text);
            Assert.Contains("24\t\tAdditional Sense Code(24h)\r\n", text);
        }

        [Fact]
        public void CapacityReply()
        {
            // Selector 2 reads two big-endian 32-bit values: 0x0000ffff = 65535 and 0x200 = 512.
            Assert.Equal(
                "00,00,ff,ff\t\t最終セクタ番号(65535)\r\n00,00,02,00\t\tセクターサイズ(512)\r\n",
                analyze.ParseData(analyze.HexToBin("00 00 ff ff 00 00 02 00"), 2));
        }

        [Fact]
        public void TextBlockShowsUnprintableBytesAsSpaces()
        {
            // Selector 3 takes 64 bytes and prints them as text. Both 0x0a and 0x7f become spaces,
            // so 2 letters are followed by 62 spaces.
            string hex = "48 69 0a" + string.Concat(Enumerable.Repeat(" 7f", 61));
            Assert.Equal("Hi" + new string(' ', 62), analyze.ParseData(analyze.HexToBin(hex), 3));
        }

        [Fact]
        public void DocomoRequestAcknowledge()
        {
            // For ParseDocomo, selector 1 needs first byte c1. Result 1 is printed as success, and
            // interface bytes 03,00 read little-endian as 3.
            Assert.Equal(
                "c1\tリクエストタイプ(c1h)\r\n31\tRequest Acknowledge(31h)\r\n01\t設定の結果は成功\r\n" +
                "02\t現在のモード(2)\r\n03,00\tインターフェース番号(3)\r\n00,00\t予約(0)\r\n",
                analyze.ParseDocomo(analyze.HexToBin("c1 31 01 02 03 00 00 00"), 1));
        }

        [Fact]
        public void DocomoModemResponse()
        {
            // Selector 2 needs first byte a1 and reads the interface number from bytes 4-5.
            string text = analyze.ParseDocomo(analyze.HexToBin("a1 01 00 00 02 00 00 00"), 2);
            Assert.Contains("01\tResponse Availavle(01h)\r\n", text);
            Assert.Contains("02,00\tインターフェース番号(2)\r\n", text);
        }

        [Fact]
        public void EchoBack()
        {
            // Each byte is printed as the character with that code.
            Assert.Equal("Hello", analyze.ParseEchoBack(analyze.HexToBin("48 65 6c 6c 6f")));
        }

        [Fact]
        public void ParseStringDropsLastThreeCharacters()
        {
            // The last three characters are removed whatever they are.
            Assert.Equal("abc", analyze.ParseString("abcdef"));
        }

        [Fact]
        public void RejectsWrongLengthsSignaturesAndFirstBytes()
        {
            string cbw = Cbw("28");
            // Dropping the first byte leaves 30 bytes, which is rejected. The next input keeps 31
            // bytes but changes the signature's last byte to 0x44.
            Assert.Equal("CBWではありません", analyze.ParseCBW(analyze.HexToBin(cbw.Substring(3))));
            Assert.Equal("CBWではありません", analyze.ParseCBW(analyze.HexToBin("55 53 42 44" + cbw.Substring(11))));
            // A 12-byte CSW is rejected, and so is a 13-byte one carrying the CBW signature.
            Assert.Equal("CSWではありません", analyze.ParseCSW(analyze.HexToBin("55 53 42 53 07 00 00 00 00 00 01 00")));
            Assert.Equal("CSWではありません", analyze.ParseCSW(analyze.HexToBin("55 53 42 43 07 00 00 00 00 00 01 00 00")));
            // 35 bytes is one too few for INQUIRY data. Selector 4 rejects 63 bytes.
            Assert.Equal("Inquiryのデータではありません", analyze.ParseData(new int[35], 0));
            Assert.Equal("正しい長さのデータではありません", analyze.ParseData(new int[63], 4));
            // Each ParseDocomo selector rejects the other selector's first byte.
            Assert.Equal("Request Acknowledgeではありません", analyze.ParseDocomo(analyze.HexToBin("a1 31 01 02 03 00 00 00"), 1));
            Assert.Equal("モデムレスポンスではありません", analyze.ParseDocomo(analyze.HexToBin("c1 01 00 00 02 00 00 00"), 2));
            // 17 bytes is too short for a device descriptor, and the result is an empty string,
            // not a message.
            Assert.Equal("", analyze.ParseDescriptor(new int[17], 0));
            // An uppercase digit, a comma separator or a lone trailing digit each end the
            // conversion. Only the pairs read before that point are returned.
            Assert.Equal(new[] { 0x0a }, analyze.HexToBin("0a Bf ff"));
            Assert.Equal(new[] { 0x0a }, analyze.HexToBin("0a,ff"));
            Assert.Equal(new[] { 0x0a }, analyze.HexToBin("0a f"));
            Assert.Equal(new[] { 0x0a }, analyze.HexToBin("0a f\r\n"));
        }
    }
}
