// Stand-in for the phone: `dotnet run --project stubs/Phone [--small] [--offline] [--culture tr-TR]`
// starts the app; each line of standard input is a tap, and the screen is printed after it.
using System;
using System.Globalization;

var phone = new Phone.Phone(
    small: Array.IndexOf(args, "--small") >= 0,
    offline: Array.IndexOf(args, "--offline") >= 0,
    culture: Array.IndexOf(args, "--culture") is int at && at >= 0 && at + 1 < args.Length ? new CultureInfo(args[at + 1]) : null);
Console.OutputEncoding = System.Text.Encoding.UTF8;
Console.WriteLine(phone.Start());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim().Length == 0)
        continue;
    Console.WriteLine("> " + line);
    Console.WriteLine(phone.Execute(line));
}
