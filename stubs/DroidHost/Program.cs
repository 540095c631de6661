// The device host's start command: launches the app and runs one host command a line from
// standard input (see Device.cs and PLAN.md).
using System;

namespace DroidHost
{
    static class Program
    {
        static void Main()
        {
            var device = new Device();
            Console.Write(device.Start());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                    Console.Write(device.Run(line));
            }
            device.Run("quit");
        }
    }
}
