/*
 * Reads a file bundled into the program as an embedded resource, as text.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace VellaTro.utility
{
    public static class UITools
    {
        /// <summary>
        /// The text of the embedded resource whose name ends with "." + name (or is name). Throws
        /// FileNotFoundException when the program holds no such file.
        /// </summary>
        public static string GetResourceFile(string name)
        {
            Assembly asm = typeof(UITools).Assembly;
            string resName = asm.GetManifestResourceNames()
                .FirstOrDefault(n => n == name || n.EndsWith("." + name, StringComparison.OrdinalIgnoreCase));
            if (resName == null)
            {
                throw new FileNotFoundException("资源文件不存在", name);
            }
            using (Stream stream = asm.GetManifestResourceStream(resName))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
