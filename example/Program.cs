using System;
using System.IO;
using BartenderHelper.Example;

// Loads the plugin as its host would, then takes one action a line from standard input and prints
// the screen after each. The folder given is where the plugin's configuration is saved.
var folder = Path.GetFullPath(args.Length > 0 ? args[0] : "bartender-data");
Console.WriteLine($"BartenderHelper on the example host; configuration in {folder}");
Console.WriteLine("Lines: /bartender, /bth config|share, main, settings, click T, rclick T, type T TEXT, drag T1 T2, mouse X Y, wait SECONDS, clipboard [TEXT], quit");
using var host = new Host(folder, Console.Out);
string? line;
while ((line = Console.ReadLine()) != null && host.Execute(line))
{
}
