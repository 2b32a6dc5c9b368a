/*
 * Reads a whole file as text from a given path, writing a one-line error to the console when the
 * path is null, the file is missing, or the read throws.
 */
using System;
using System.IO;

namespace PELTAVIA.UI.Components
{
    public class TextBlockComponentView
    {
        #region Initialization
        #endregion

        #region Properties
        #endregion

        #region Methods
        public static void GetFileText(string filePath)
        {
            // Exceptions from the existence check or the read, such as denied access, are caught
            // below and reported by their message.
            try {
                // A null path gets its own message here instead of reaching File.Exists.
                if (filePath == null)
                {
                    Console.WriteLine($"Error: File not specified.");
                }
                else if (File.Exists(filePath)) { 
                    string content = File.ReadAllText(filePath);

                    if (content != null)
                    { 

                    }
                    else
                    {
                        Console.WriteLine($"Error: File contnet cannot be read.");
                    }
                }
                else
                {
                    Console.WriteLine($"Error: File '{filePath}' not found.");
                }

            }
            catch (Exception ex){
                Console.WriteLine($"Error: Unable to read file because {ex.Message}");
            }
        }
        #endregion

        #region Render Methods
        #endregion

        #region Event Methods
        #endregion
    }
}
