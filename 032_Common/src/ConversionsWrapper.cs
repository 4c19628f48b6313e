using Common.Models;

namespace Common
{
    public class ConversionsWrapper
    {
        public virtual string ExtractStringFromDatFile(string baseDatFileDataPath, string extension)
        {
            return Conversions.ExtractStringFromDatFile(baseDatFileDataPath, extension);
        }
    }
}
