/*
 * Turns INI text into IniData, reading the file first when given a path. Each line is trimmed.
 * Blank lines and lines starting with ';' or '#' are skipped. Bracketed lines set the current
 * section, and lines holding '=' become entries under that section. Failures return an empty
 * IniData with an error status instead of throwing.
 */
using System;
using System.IO;

using Common.Parsers.INI.Models;
using Common.Parsers.INI.Interfaces;

namespace Common.Parsers.INI.Services
{
    public class IniParser : IIniParser
    {
        public IniData ParseFile(string iniFilePath)
        {
            // A missing file gives a FileNotFound status and is never read.
            if (File.Exists(iniFilePath) == false)
                return new IniData(IniParserErrors.FileNotFound);

            string iniFileContent = File.ReadAllText(iniFilePath);
            return Parse(iniFileContent);
        }

        public IniData Parse(string content)
        {
            IniData iniData = new IniData(IniParserErrors.NoError);

            try
            {
                // Keys that appear before any section header are stored under the empty section
                // name.
                string currentSection = "";

                // A null content makes StringReader throw, which the catch turns into
                // UnknownErrorInParsing.
                using (StringReader sr = new StringReader(content))
                {
                    string line;

                    while ((line = sr.ReadLine()) != null)
                    {
                        line = line.Trim();

                        // if the line is a comment or empty, skip it
                        if (string.IsNullOrWhiteSpace(line) == true || line.StartsWith(";") == true || line.StartsWith("#") == true)
                            continue;

                        // if the line is a section
                        if (line.StartsWith("[") == true &&
                            line.EndsWith("]") == true)
                        {
                            // "[ Main ]" yields section "Main", and "[]" yields the empty name.
                            currentSection = line.Substring(1, line.Length - 2).Trim();
                            continue;
                        }
                        else if (line.StartsWith("[") == true &&
                            line.EndsWith("]") == false)
                        {
                            // A line such as "[Main" ends the whole parse and discards the entries
                            // already read.
                            return new IniData(IniParserErrors.InvalidSection);
                        }
                                                
                        // if the line is a key-value pair
                        int index = line.IndexOf('=');
                        // Lines with no '=' or starting with '=' (an empty key) are silently
                        // ignored.
                        if (index > 0)
                        {
                            string key = line.Substring(0, index).Trim();
                            // The split is at the first '=', so "url=a=b" gives key "url" and
                            // value "a=b".
                            string value = line.Substring(index + 1).Trim();

                            iniData.Add(currentSection, key, value);
                        }
                    }
                }
            }
            catch
            {
                return new IniData(IniParserErrors.UnknownErrorInParsing);
            }

            return iniData;
        }
    }
}
