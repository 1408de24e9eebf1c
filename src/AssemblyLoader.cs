/*
 * Process passes a string to the native ProcessMixedText, copies the returned UTF-16 buffer into a
 * managed string, then releases that buffer with FreeNativeString.
 */
using System;
using System.Runtime.InteropServices;

namespace AILIMIT
{
    internal class AssemblyLoader
    {
        [DllImport("TextReshaping.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ProcessMixedText(string input);

        [DllImport("TextReshaping.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void FreeNativeString(IntPtr ptr);

        public static string Process(string input)
        {
            var ptr = ProcessMixedText(input);
            string managedString = Marshal.PtrToStringUni(ptr);
            // Runs after the copy, so the returned string no longer uses native memory.
            FreeNativeString(ptr);
            return managedString;
        }
    }
}
