/*
 * Reads and writes key/value pairs in an INI file through the Win32 profile-string functions,
 * escaping brackets and equals signs so stored text cannot be taken for section headers or key
 * separators. The constructor prepares the directory and, when asked, the file itself. Writes then
 * encode and flatten text before the native call, and reads decode it after.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace ZenneTo
{
    public class IniFile
    {
        /// <summary>
        /// Target file for every native call, set once by the constructor.
        /// </summary>
        public string path;

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern long WritePrivateProfileStringW(string section, string key, string val, string filePath);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileStringW(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Creates any missing parent directory. With unicode true, opening and closing a UTF-16
        /// StreamWriter creates the file if it is absent, and opens an existing file in append mode
        /// so its content stays.
        /// </summary>
        public IniFile(string INIPath, bool unicode)
        {
            path = INIPath;
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            if (unicode)
            {
                StreamWriter sw;
                if (File.Exists(INIPath))
                {
                    sw = new StreamWriter(INIPath, true, Encoding.Unicode);
                }
                else
                {
                    sw = new StreamWriter(INIPath, false, Encoding.Unicode);
                }
                sw.Close();
            }
        }

        /// <summary>
        /// Replaces [, ] and = with numeric character references, e.g. "a=[b]" becomes
        /// "a&amp;#61;&amp;#91;b&amp;#93;". controlSpecialCharToRead reverses these replacements.
        /// </summary>
        public string controlSpecialCharToWrite(string value) 
        {
            string val = value; 
            if (val != "")
            { 
                val = val.Replace("[",  @"&#91;");
                val = val.Replace("]", @"&#93;");
                val = val.Replace("=", @"&#61;");
            }
            return val;
        }  

        public  string controlSpecialCharToRead(string value) 
        {
            string val = value; 
            if (val != "")
            { 
                val = val.Replace(@"&#91;" , "[");
                val = val.Replace(@"&#93;" , "]");
                val = val.Replace(@"&#61;" , "=");
            }
            return val;
        } 

        private string UnicodeToUTF8(string strFrom)
        {
            byte[] bytSrc = System.Text.Encoding.Default.GetBytes(strFrom);//GetBytes默认为ANSI编码
            return Encoding.UTF8.GetString(bytSrc);
        }

        /// <summary>
        /// A null Value skips the write entirely. Line breaks in Value and Section become single
        /// spaces because a profile entry must fit on one line. Key is passed through unchanged.
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            if (Value != null)
            {  
                Value = controlSpecialCharToWrite(Value);
                Value = Regex.Replace(Value,
                    @"\r\n?|\n"," ");

                Value = Regex.Replace(Value,
                    @"=", " ");

                Section = controlSpecialCharToWrite(Section);
                Section = Regex.Replace(Section,
                    @"\r\n?|\n", " ");
                Section = Regex.Replace(Section,
                    @"=", " ");
                
                WritePrivateProfileStringW(Section, Key, Value, path);
            }
        }

        public string IniReadValue(string Section, string Key)
        {
            Section = controlSpecialCharToRead(Section);
            // Values that do not fit the 255-character buffer come back cut short, and a missing
            // key yields the empty default.
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileStringW(Section, Key, "", temp, 255, path);
            string value = temp.ToString();
            if (value != "")
            { 
                value = controlSpecialCharToRead(value); 
            }
            
            return value; 
        }

    } // class IniFile 
}
