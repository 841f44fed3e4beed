/*
 * Declares the supported file formats and the contracts for turning translation files into entries
 * and back: a parser picks a FileType from a file name, then parses bytes or writes entries,
 * collecting parse problems in a caller-supplied errors list.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.Translation.Parser
{
    public enum FileType
    {
        CSV,
        XLSX
    }

    public interface IFileHandler
    {
        List<TranslationEntry> Parse(byte[] raw, List<string> errors);

        byte[] Save(List<TranslationEntry> entries);
    }

    public interface ITranslationParser
    {
        FileType GetDataTypeFromFileName(string name);

        List<TranslationEntry> Parse(byte[] raw, FileType type, List<string> errors);

        byte[] WriteData(List<TranslationEntry> entries, FileType type);
    }
}
