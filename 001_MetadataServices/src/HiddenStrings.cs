// Stand-in for the program's hidden-string accessors: each returns a neutral placeholder made from its key, with no decoding.
namespace MetadataServices.Models
{
    public static class EncryptedStrings
    {
        public static string Get(int key) => key.ToString();

        public static string strDAT1 => nameof(strDAT1);
        public static string strDAT2 => nameof(strDAT2);
        public static string strDAT3 => nameof(strDAT3);
        public static string strDAT4 => nameof(strDAT4);
        public static string strDAT5 => nameof(strDAT5);
        public static string strDAT6 => nameof(strDAT6);
        public static string strDAT7 => nameof(strDAT7);
        public static string strDAT8 => nameof(strDAT8);
        public static string strDAT9 => nameof(strDAT9);
        public static string strDAT10 => nameof(strDAT10);
        public static string strDAT11 => nameof(strDAT11);
        public static string strDAT12 => nameof(strDAT12);
        public static string strDAT13 => nameof(strDAT13);
        public static string strDAT14 => nameof(strDAT14);
        public static string strDAT15 => nameof(strDAT15);
        public static string strDAT16 => nameof(strDAT16);
        public static string strDAT17 => nameof(strDAT17);
        public static string strDAT18 => nameof(strDAT18);
        public static string strDAT19 => nameof(strDAT19);
        public static string strDAT1Globaltext => nameof(strDAT1Globaltext);
        public static string strDAT2Globaltext => nameof(strDAT2Globaltext);
        public static string strDAT1XmlFormat => nameof(strDAT1XmlFormat);
        public static string strXml_2 => nameof(strXml_2);
    }
}

public static class j5wkyNJoEQPLa8Rspw
{
    public static class HRi1oSK7k1NQfXUmwB
    {
        public static string jaF3pdf1Vb(int key) => key.ToString();
    }
}
