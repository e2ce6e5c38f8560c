/*
 * Abstracts device storage in two parts. One is a key-value settings store; the other is a
 * folder-and-file store addressed by path and file name, whose changes report success as a bool.
 * ValidateUserViewModel writes its captcha page through WriteFile.
 */
using System.IO;

namespace Ralrazo.NewCore
{
    public interface ILocalStorage
    {
        object GetValue(string key);
        void SetValue(string key, object value);
        void RemoveValue(string key);
        bool ContainsKey(string key);
        bool DirectoryExists(string path);
        bool RemoveDirectory(string path);
        bool CreateDirectory(string path);
        string[] GetFileNames(string path);
        Stream ReadFile(string path, string filename);
        bool WriteFile(string path, string filename, Stream data);
        bool DeleteFile(string path, string filename);
    }
}
