using MELVOTIX.Models;

namespace MELVOTIX
{
    public static class StringExtensions
    {
        public static bool vbStartsWith(this string iimainstr, string iisubstr)
        {
            return MyClass.vbStartsWith(iimainstr, iisubstr);
        }

        public static int vbLength(this string str)
        {
            return MyClass.vbLength(str);
        }

        public static bool vbContain(this string iimainstr, string iisubstr)
        {
            return MyClass.vbContain(iimainstr, iisubstr);
        }

        public static string MaskLast5(this string input)
        {
            return MyClass.MaskLast5(input);
        }
    }
}
