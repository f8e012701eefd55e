using System;
using System.IO;

namespace Welralix.License.Core.Utils
{
    /// <summary>
    /// Проверки путей, которые вводит пользователь.
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// Путь, пригодный как имя файла: не пустой, без запрещённых символов, с именем файла.
        /// </summary>
        public static bool IsFileNameValid(string path)
        {
            if (string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;
            string name = Path.GetFileName(path);
            return name.Length > 0 && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Файл, который можно записать по этому пути: имя пригодно, папка есть, и файл
        /// открывается на запись (несуществующий создаётся и тут же удаляется).
        /// </summary>
        public static bool IsTargetFileValid(string path)
        {
            if (!IsFileNameValid(path) || !Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(path))))
                return false;
            try
            {
                if (File.Exists(path))
                {
                    using (File.Open(path, FileMode.Open, FileAccess.Write)) { }
                }
                else
                {
                    using (new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose)) { }
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
