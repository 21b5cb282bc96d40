/*
 * Converts Windows path strings into short DOS-style forms and offers related helpers for
 * splitting paths, searching text, checking file names, replacing spaces, trimming paths for
 * display and moving a file into a folder. fncMakeDosCompatible builds its result from
 * fncGetDirectory, fncGetExtension, fncRemoveExt and fncContains. The class keeps no fields, so
 * the methods can be called in any order. Most helpers catch their own exceptions, show them in an
 * error message box, and return a fallback value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace Compact
{
    public class CompactLibrary
    {
        public string fncMakeDosCompatible(string inputString)
        {
            string outStr = "";
            // Only the file name is split at dots, so a dot in a folder name is kept. Its extension is
            // taken after the last dot, but the name is cut at the first dot, so any middle parts of
            // a multi-dot name are dropped. A name without a dot gets no extension.
            string dirPart = this.fncGetDirectory(inputString);
            string namePart = inputString.Substring(dirPart.Length);
            string compFullExt = this.fncGetExtension(namePart);

            string[] tmpList = (dirPart + this.fncRemoveExt(namePart)).Split('\\');
            foreach (string f in tmpList)
            {
                // A segment of eight or more characters becomes its first six plus "~1". For
                // example, "C:\Program Files\readme.txt" gives "C:\Progra~1\readme.txt", and the
                // extension is never shortened. Two segments with the same first six characters
                // give the same output.
                if (f.Length >= 8)
                {
                    outStr += f.Substring(0, 6) + "~1";
                }
                else
                {
                    outStr += f;
                }
                outStr += @"\";

            }
            // Drops the backslash added after the last segment. An empty input yields "" here.
            outStr = outStr.Remove(outStr.Length - 1, 1);
            if (this.fncContains(namePart, '.'))
                outStr = outStr + "." + compFullExt;
            return outStr;
        }

        public bool fncContains(string stFull, string stCont)            // Function checks whether one string contains another string.
        {
            char[] stFullArray = stFull.ToCharArray();
            char[] stContArray = stCont.ToCharArray();
            // Returns false when either string is empty, so an empty search string is never
            // reported as found.
            if (stFullArray.Length == 0 | stContArray.Length == 0)
            {
                return false;
            }

            if (stContArray.Length == 1)
            {
                foreach (char ch in stFullArray)
                {
                    if (ch == stContArray[0])
                    {
                        return true;
                    }
                }
            }
            else if (stContArray.Length > 1)
            {
                if (stContArray.Length > stFullArray.Length)
                {
                    return false;
                }
                for (int i = 0; i < stFullArray.Length; i++)
                {
                    if (stFullArray[i] == stContArray[0])             //Checks all characters of array for first character of Cont.
                    {
                        // Later positions leave even less room than this one, so the first match
                        // that is too close to the end ends the search.
                        if (stContArray.Length > (stFullArray.Length - i))            //Checks if there are enough elements in Full to hold all of Cont
                        {
                            return false;
                        }
                        bool loopOut = true;
                        for (int j = 0; j < stContArray.Length; j++)     //Checks all subsequent characters in Full against all Cont characters.
                        {
                            if (stContArray[j] != stFullArray[i + j])
                            {
                                loopOut = false;
                                break;
                            }
                        }
                        if (loopOut) { return true; }                    //If all characters in Cont are in Full, returns True.
                    }
                }
            }
            return (false);
        }

        public bool fncContains(string stFull, char chCont)
        {
            char[] stFullArray = stFull.ToCharArray();
            if (stFullArray.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < stFullArray.Length; i++)
            {
                if (stFullArray[i] == chCont)
                {
                    return true;
                }
            }


            return false;
        }

        /// <summary>
        /// Returns everything up to and including the last backslash. For example, "C:\a\b.txt"
        /// gives "C:\a\". A name without a backslash gives "".
        /// </summary>
        public string fncGetDirectory(string fileName)
        {
            string stReturn = "";
            string[] tmpList = fileName.Split('\\');
            for (int i = 0; i < tmpList.Length - 1; i++)
            {
                stReturn += tmpList[i] + @"\";
            }
            return stReturn;
        }
        /// <summary>
        /// Keeps the text before the first dot, so "archive.tar.gz" gives "archive" and ".profile"
        /// gives "". A name without a dot comes back whole. Null input reaches the catch and
        /// returns "".
        /// </summary>
        public string fncRemoveExt(string fileName)
        {
            string output = "";
            try
            {
                string[] tmpList = fileName.Split('.');
                output = tmpList[0];
            }
            catch (Exception e)
            {
                MessageBox.Show("Error: " + e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return output;
        }
        /// <summary>
        /// Takes the text after the last dot. A name without a dot comes back whole, which is why
        /// fncMakeDosCompatible checks for a dot before appending this.
        /// </summary>
        public string fncGetExtension(string fileName)
        {
            string output = "";
            try
            {
                string[] tmpList = fileName.Split('.');
                output = tmpList[tmpList.Length - 1];
            }
            catch (Exception e)
            {
                MessageBox.Show("Error: " + e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return output;
        }
        /// <summary>
        /// Each overload shows an error-icon box titled "Error". The overloads differ only in
        /// whether the exception text is added.
        /// </summary>
        public void msg(string errorText)
        {
            MessageBox.Show(errorText, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        public void msg(string errorText, Exception err)
        {
            MessageBox.Show(errorText + err.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        public void msg(Exception err)
        {
            MessageBox.Show("Error: " + err.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        /// <summary>
        /// Characters 0 to 8 of the table are rejected if they appear anywhere. The dot at index 9
        /// is allowed once, so "a.txt" passes and "a.b.c" fails. An empty name passes. Once result
        /// is false it stays false.
        /// </summary>
        public bool fncValidateFileName(string fileName)
        {
            bool result = true;
            try
            {
                char[] pBadStrings = ":\\/*?<>|\".".ToCharArray();
                for (int i = 0; i <= 8; i++)
                {
                    string[] tmpList = fileName.Split(pBadStrings[i]);
                    if (tmpList.Length >= 2)
                    {
                        result = false;
                    }
                }
                {
                    string[] tmpList = fileName.Split(pBadStrings[9]);
                    if (tmpList.Length >= 3)
                    {
                        result = false;
                    }
                }
            }
            catch (Exception err)
            {
                msg(err);
            }
            return result;
        }
        public string fncDespace(string fileName)
        {
            try
            {
                // Seperate variables to store the characters that we're going to replace
                // (a space) and to replace it with (an underscore):
                char oldValueChar = ' ';
                char newValueChar = '_';

                // Turn the string into a character array.  Replace all instances of the spaces
                // with underscores:
                char[] chArray = fileName.ToCharArray();
                // Each space is replaced on its own, so the order of the loop has no effect on the
                // result.
                for (int iCtr = fileName.Length - 1; iCtr >= 0; iCtr--)
                {
                    if (chArray[iCtr].Equals(oldValueChar))
                    {
                        chArray[iCtr] = newValueChar;
                    }
                }

                // Turn the resulting string into a string, store it, and return it.
                string result = new string(chArray);
                return result;
            }
            catch (Exception e)
            {
                this.msg(e);
                return "";
            }
        }

        /// <summary>
        /// Keeps the last strLength characters, then cuts up to the first backslash so the text
        /// starts at a folder boundary, and adds "..". For example, "C:\Users\me\file.txt" with 12
        /// gives "..\me\file.txt". A tail with no backslash gives just "..". An input exactly
        /// strLength long is also shortened.
        /// </summary>
        public string fncFitString(string workString, int strLength)
        {
            if (workString.Length >= strLength)
            {
                string tmpString = workString.Substring(workString.Length - strLength);
                string returnString = "";
                string[] tmpList = tmpString.Split('\\');
                for (int i = 1; i < tmpList.GetLength(0); i++)
                {
                    returnString = returnString + @"\" + tmpList[i];
                }

                return @".." + returnString;
            }
            else
            {
                return workString;
            }
        }

        /// <summary>
        /// Moves the file into delDir instead of removing it. delDir is joined to the file name by
        /// plain concatenation, so it must end with a separator. If File.Move throws, for example
        /// because a file of that name already exists there, a message is shown and false is
        /// returned.
        /// </summary>
        public bool fncDelete(string pstrFile, string delDir)
        {
            try
            {
                File.Move(pstrFile, delDir + (Path.GetFileName(pstrFile)));
                return (true);
            }
            catch (Exception err)
            {
                msg("Error deleting file " + pstrFile + " to " + delDir, err);
                return false;
            }
        }
    }
}
