// Stand-in for the program's hidden string table, which this repo can't have. It reads
// "id<TAB>text" lines (# starts a comment) from strings.tsv beside the running program; the
// table this repo ships is test data of its own (see its header).
using System;
using System.Collections.Generic;
using System.IO;

namespace ResourceHost
{
    public static class StringTable
    {
        static Dictionary<int, string> table;

        public static string GetString(int id)
        {
            if (table == null)
            {
                table = Load(Path.Combine(AppContext.BaseDirectory, "strings.tsv"));
            }
            if (!table.TryGetValue(id, out var text))
            {
                throw new KeyNotFoundException("String " + id + " is not in strings.tsv.");
            }
            return text;
        }

        static Dictionary<int, string> Load(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The string table is missing: " + path, path);
            }
            var entries = new Dictionary<int, string>();
            foreach (var line in File.ReadAllLines(path))
            {
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                int tab = line.IndexOf('\t');
                entries[int.Parse(line.Substring(0, tab))] = line.Substring(tab + 1);
            }
            return entries;
        }
    }
}
