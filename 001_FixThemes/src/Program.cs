using System;
using System.Collections.Generic;
using System.IO;

namespace FixThemes {
internal class Program {
    private static void Main(string[] args) {
        try {
       string fileName = "theme.xml";
            File.Copy(fileName, fileName + "_bak");
            string text = File.ReadAllText(fileName);


           var oldToNewValues = new Dictionary<string, string>
             {
              {"tabFont", "tab"},
              {"fileFont", "file"},
              {"dirFont", "dir"},
              {"threadFont", "thread"},
              {"driveFont", "drive"},
              {"arrowsFont", "arrows"},
              {"infoFont", "info"},
              {"hintFont", "hint"},
              {"promptMessageFont","promptMessage"},
              {"promptValueFont","promptValue"},
              {"monospacedFont", "monospaced"},
              {"backgroundColor", "background"},
              {"highlightedColor","highlighted"},
              {"foregroundColor", "foreground"},
              {"selectedColor","selected"},
              {"borderColor","windowBorder"},
              {"bgBrush","windowBackground"}
             };
            foreach (var key in oldToNewValues.Keys)
                text = text.Replace(key, oldToNewValues[key]);
         
             File.WriteAllText(fileName, text);
        } catch (Exception ex) {
            Console.WriteLine(ex.ToString());
        }
  
       
        Console.ReadLine();
    }
}
}
