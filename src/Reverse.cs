using System;
using System.Text.RegularExpressions;

namespace AILIMIT
{
    internal class Reverse
    {
        public static string Process(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            // حالة النصوص ذات $n → نعكس كل سطر بشكل منفصل مع الحفاظ على $n
            if (input.Contains("$n"))
            {
                // Each "$n" line is reversed alone, tags included, so "ab$ncd" gives "ba$ndc".
                string[] parts = input.Split(new string[] { "$n" }, StringSplitOptions.None);

                for (int i = 0; i < parts.Length; i++)
                {
                    parts[i] = ReverseText(parts[i]);
                }

                return string.Join("$n", parts);
            }

            // النصوص العادية: يعكس النص الواقع بين الوسوم فقط
            Regex tagRegex = new Regex(@"(>)([^<>]+)(<)");

            // Only text between > and < is reversed, so "<b>abc</b>" gives "<b>cba</b>".
            string result = tagRegex.Replace(input,
                m =>
                {
                    string content = ReverseText(m.Groups[2].Value);
                    return m.Groups[1].Value + content + m.Groups[3].Value;
                });

            // إذا لا يوجد وسوم → نعكس النص كله
            if (!tagRegex.IsMatch(input))
            {
                result = ReverseText(input.Trim());
            }

            return result;
        }

        // دالة عكس النص (تدعم RTL)
        private static string ReverseText(string text)
        {
            char[] arr = text.ToCharArray();
            Array.Reverse(arr);
            return new string(arr);
        }
    }
}
