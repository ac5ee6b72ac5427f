using System;
using UsbStudy;

// Reads a hex dump from standard input and prints what one call makes of it, for example:
// echo "48 65 6c 6c 6f" | dotnet run --project example -- echo
var analyze = new Analyze();
int[] data = analyze.HexToBin(Console.In.ReadToEnd());
int n = args.Length > 1 ? int.Parse(args[1]) : 0;

Console.Write((args.Length > 0 ? args[0] : "") switch
{
    "descriptor" => analyze.ParseDescriptor(data, n),
    "cbw" => analyze.ParseCBW(data),
    "csw" => analyze.ParseCSW(data),
    "data" => analyze.ParseData(data, n),
    "docomo" => analyze.ParseDocomo(data, n),
    "echo" => analyze.ParseEchoBack(data),
    _ => "usage: descriptor N | cbw | csw | data N | docomo N | echo, with a hex dump on standard input\n"
});
