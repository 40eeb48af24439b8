using UnityEngine;
public class FileOperator
{
    private string path = Application.dataPath + "\\..\\";
    public string ReadFile(string FileName)
    {
        var x = System.IO.File.Exists(Application.dataPath + FileName);
        if (x == true)
        {
            var file = System.IO.File.ReadAllText(Application.dataPath + FileName);
            return file;
        }
        return null;
        
    }
    private void SaveFile(string FileName,string JsonToWrite)
    {
        System.IO.File.WriteAllText(Application.dataPath + FileName, JsonToWrite.ToString());
    }
}
