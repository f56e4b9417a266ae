// The stand-in phone's console: one command a line on standard input, the screen on standard
// output. See Phone.cs.
using System;

namespace Host
{
    public static class Program
    {
        public static void Main()
        {
            var phone = new Phone();
            Console.Write(phone.Start());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                Console.Write(phone.Do(line));
            }
        }
    }
}
