/*
 * Kinds of work-order file: image, template or XML.
 */
namespace Common
{
    public enum WOFileType
    {
        Image,

        Template,

        XML
    }
}
