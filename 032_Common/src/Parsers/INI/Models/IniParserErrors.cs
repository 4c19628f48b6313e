/*
 * INI parsing outcomes: NoError is zero, then file, section and unknown failures.
 */
namespace Common.Parsers.INI.Models
{
    public enum IniParserErrors
    {
        NoError = 0,
        FileNotFound = 1,
        InvalidSection,
        UnknownErrorInParsing
    }
}
