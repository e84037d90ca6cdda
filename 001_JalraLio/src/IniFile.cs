/*
 * Keeps INI data as a plain list of lines. Each public call rereads the whole file, finds the
 * section header and the key inside it with FindSection, SectionEnd and FindKey, and edits that
 * list. Calls that change something write the whole list back. Only the path is kept between
 * calls, so edits made to the file by other code between calls are seen.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace JalraLio
{
    /// <summary>
    /// Reads and writes an INI file by section and key. Sections and keys match without regard to case; a key or
    /// section that is missing reads as an empty string. Writing to a folder that does not exist does nothing.
    /// </summary>
    public class IniFile
    {
        private readonly string mPath;

        public IniFile(string path)
        {
            mPath = path;
        }

        public string Read(string key, string section)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, key, section);
            // The value is everything after the first '=', trimmed, so the line "Name = a=b "
            // reads as "a=b".
            return index < 0 ? string.Empty : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        public void Write(string key, string value, string section)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, key, section);
            if (index >= 0)
            {
                // The matching line is rebuilt in place with the key as passed. A key found
                // without regard to case, such as "email" matching "Email=x", is rewritten as
                // "email=...".
                lines[index] = key + "=" + value;
            }
            else
            {
                int sectionIndex = FindSection(lines, section);
                if (sectionIndex < 0)
                {
                    // A new section is added at the end of the file, with no blank line before it.
                    lines.Add("[" + section + "]");
                    lines.Add(key + "=" + value);
                }
                else
                {
                    // SectionEnd stops before trailing blank lines, so the new key goes right
                    // after the section's last non-blank line.
                    lines.Insert(SectionEnd(lines, sectionIndex), key + "=" + value);
                }
            }
            Save(lines);
        }

        public bool KeyExists(string key, string section)
        {
            return FindKey(ReadLines(), key, section) >= 0;
        }

        public void DeleteKey(string key, string section)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, key, section);
            if (index >= 0)
            {
                // Only the first matching line is removed.
                lines.RemoveAt(index);
                Save(lines);
            }
        }

        public void DeleteSection(string section)
        {
            List<string> lines = ReadLines();
            int index = FindSection(lines, section);
            if (index >= 0)
            {
                // This removes the header through the last non-blank line; blank lines before the
                // next section stay.
                lines.RemoveRange(index, SectionEnd(lines, index) - index);
                Save(lines);
            }
        }

        private List<string> ReadLines()
        {
            // A missing file reads as no lines, so Write on a missing file creates both the
            // section and the key.
            return File.Exists(mPath) ? new List<string>(File.ReadAllLines(mPath)) : new List<string>();
        }

        private void Save(List<string> lines)
        {
            try
            {
                // Only a missing folder is swallowed; other write errors reach the caller.
                File.WriteAllLines(mPath, lines);
            }
            catch (DirectoryNotFoundException)
            {
            }
        }

        private static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                // Header text is trimmed between the brackets, so "[ User ]" matches "user". Only
                // the first matching header is ever used.
                if (line.StartsWith("[") && line.EndsWith("]") && string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The index of the line after the section's last line.
        /// </summary>
        private static int SectionEnd(List<string> lines, int sectionIndex)
        {
            // For ["[A]", "k=1", "", "[B]"] with sectionIndex 0, the first loop stops at 3 and the
            // second steps back over the blank line to 2.
            int end = sectionIndex + 1;
            while (end < lines.Count && !lines[end].Trim().StartsWith("["))
            {
                end++;
            }
            while (end > sectionIndex + 1 && lines[end - 1].Trim().Length == 0)
            {
                end--;
            }
            return end;
        }

        private static int FindKey(List<string> lines, string key, string section)
        {
            int sectionIndex = FindSection(lines, section);
            if (sectionIndex < 0)
            {
                return -1;
            }
            for (int i = sectionIndex + 1; i < SectionEnd(lines, sectionIndex); i++)
            {
                string line = lines[i];
                int equals = line.IndexOf('=');
                // Lines starting with ';' are skipped, and equals > 0 needs a key before the '='.
                if (!line.TrimStart().StartsWith(";") && equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
