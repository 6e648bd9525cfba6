// The phone's console: launches the app, then carries out the commands read from stdin, one a line
// (see Phone.Execute and the README), printing what the phone shows. Lines starting with # are skipped.
using System;
using JalroVoDevice;

Console.WriteLine("launching the app");
Phone.Launch();
Console.Write(Phone.Execute(""));
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
        continue;
    Console.WriteLine("> " + line.Trim());
    Console.Write(Phone.Execute(line));
}
Environment.Exit(0);
