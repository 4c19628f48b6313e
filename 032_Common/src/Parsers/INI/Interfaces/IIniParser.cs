/*
 * Parses INI text, given as a string or a file path, into IniData.
 */
using Common.Parsers.INI.Models;

namespace Common.Parsers.INI.Interfaces
{
    public interface IIniParser
    {
        IniData Parse(string content);

        IniData ParseFile(string iniFilePath);
    }
}
