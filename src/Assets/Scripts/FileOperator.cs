/*
 * Reads and writes whole text files by appending the given name directly to Application.dataPath,
 * with no separator added.
 */
using UnityEngine;
public class FileOperator
{
    private string path = Application.dataPath + "\\..\\";
    public string ReadFile(string FileName)
    {
        if (System.IO.File.Exists(Application.dataPath + FileName))
        {
            return System.IO.File.ReadAllText(Application.dataPath + FileName);
        }
        // Missing files return null instead of throwing.
        return null;
        
    }
    private void SaveFile(string FileName,string JsonToWrite)
    {
        System.IO.File.WriteAllText(Application.dataPath + FileName, JsonToWrite);
    }
}
