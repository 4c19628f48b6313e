using Common.Models;

namespace Common
{
    public class ConversionsWrapper
    {
        public virtual string ExtractStringFromDatFile(string baseDatFileDataPath, string extension)
        {
            return Conversions.ExtractStringFromDatFile(baseDatFileDataPath, extension);
        }

        /// <summary>
        /// Name of the method; inside an async or iterator method, whose body runs as MoveNext of
        /// a generated "&lt;Name&gt;d__N" class, the name of the method that was written.
        /// </summary>
        public virtual string GetActualMethodName(System.Reflection.MethodBase method)
        {
            string typeName = method?.DeclaringType?.Name;
            if (method?.Name == "MoveNext" && typeName != null && typeName.StartsWith("<") && typeName.IndexOf('>') > 1)
            {
                return typeName.Substring(1, typeName.IndexOf('>') - 1);
            }
            return method?.Name;
        }
    }
}
