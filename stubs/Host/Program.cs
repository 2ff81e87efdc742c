// Stand-in for the phone's touch screen: starts the app, prints its screen, then reads one command a
// line from standard input (a user's touch, see Phone) and prints the screen after each, until
// quit or the end of the input.
using System;
using QuariDex.Host;

using (var phone = Phone.Start())
{
    Console.WriteLine(phone.Run(""));
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        line = line.Trim();
        if (line == "" || line.StartsWith("#"))
            continue;
        if (line == "quit")
            break;
        Console.WriteLine("> " + line);
        Console.WriteLine(phone.Run(line));
    }
}
