/*
 * Dialog file modes; OpenForWrite and LoadFile are aliases of OpenOrCreate and Open.
 */
namespace Applications.Core
{
    public enum DialogFileMode
    {
        Create,
        Open,
        OpenOrCreate,
        Truncate,
        Append,
        Overwrite,
        Browse,
        OpenForWrite = OpenOrCreate,
        LoadFile = Open,
    }
    
}
