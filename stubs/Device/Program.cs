// Device stand-in: loads the app as a phone platform would and takes taps as typed lines (no phone exists here).
using System;

namespace LearnAzure204.Device
{
    public static class Program
    {
        public const string End = "---- end ----";

        /// <summary>Prints the screen after boot and after each command read from stdin (EOF or quit
        /// ends); each printed screen ends with an end line, so a driver knows when to answer.</summary>
        public static int Main()
        {
            var phone = Phone.Boot();
            Console.WriteLine(phone.Screen());
            Console.WriteLine(End);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                var output = phone.Run(line);
                if (output == null) break;
                Console.WriteLine(output);
                Console.WriteLine(End);
            }
            return 0;
        }
    }
}
