/*
 * Writes a comma-separated report. The constructor creates the target file, or a numbered sibling
 * when that name is taken, and writes a Name, Path, Message header. Each AddRow overload and
 * AddReportHeader appends through File.AppendAllText, so no stream stays open between calls. Every
 * append first checks that the path is still set; Dispose clears it, after which they all return
 * false and write nothing.
 */
using TORTEZA.FileSystemItems;
using System;
using System.Runtime.CompilerServices;
using System.IO;

namespace PrinoVex.Storage.IO
{
    public class CSVWriter: IDisposable
    {
        #region members

        //location of the csv containg the output results
       string _file;

       public enum CSVWriterObjectType
       {
           SysFile,
           SysFolder,
           None
       }

       CSVWriterObjectType _writerObjectType;
        #endregion

        #region constructor

       public CSVWriter(string file)
       {
           _file = null;

           _writerObjectType = CSVWriterObjectType.None;

           // Creates a Reports folder under the current directory, whatever directory the file
           // argument names.
           if (!Directory.Exists("Reports"))
           Directory.CreateDirectory("Reports");

           if (!File.Exists(file))
           {
               // File.Create makes an empty file, and disposing the stream at once leaves the file
               // free for the appends that follow.
               using (FileStream fs = File.Create(file))
               {

               }
           }
           else
           {
               if (File.Exists(file))
               {
                   int i = 1;

                   string fileExt = Path.GetExtension(file);
                   string fileNameWithtoutExt = Path.GetFileNameWithoutExtension(file);
                   string fileDirectory = Path.GetDirectoryName(file);

                   // Finds the first free numbered name: with out.csv and out(1).csv present, the
                   // file becomes out(2).csv. For a bare file name the directory is empty, and
                   // Path.Combine keeps the numbered name in the current directory.
                   while (File.Exists(Path.Combine(fileDirectory, fileNameWithtoutExt + "(" + i.ToString() + ")" + fileExt)))
                   {
                       i++;
                   }
                   file = Path.Combine(fileDirectory, fileNameWithtoutExt + "(" + i.ToString() + ")" + fileExt);
               }

               using (FileStream fs = File.Create(file))
               {
               }
           }

           _file = file;

          // AddRow(string) adds no line break, so the header carries its own.
          AddRow("Name , Path , Message" + System.Environment.NewLine);
       }

        #endregion

        #region Add Report


        /// <summary>
        /// Appends the text plus a line break; empty text or a disposed writer makes it return
        /// false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
       public bool AddReportHeader(string RowData)
        {
            bool returnValue = false;

            //parameter checks
            if (!string.IsNullOrEmpty(RowData) && !string.IsNullOrEmpty(_file))
            {
                File.AppendAllText(_file, RowData + System.Environment.NewLine);
                returnValue = true;
            }

            return returnValue;
        }






        /// <summary>
        /// Appends the text exactly as given, with no line break, so callers supply their own.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddRow(string rowData)
        {
            bool returnValue = false;

            //parameter checks
            if (!string.IsNullOrEmpty(rowData) && !string.IsNullOrEmpty(_file))
            {
                File.AppendAllText(_file, rowData);
                returnValue = true;
            }

            return returnValue;
        }


        /// <summary>
        /// Writes four fields (name, node number, parent folder node number and folder path), then
        /// a line break.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddRow(SysFile file)
        {
            bool returnValue = false;

            //parameter checks
            if (file != null && !string.IsNullOrEmpty(_file))
            {
                //append the file record to the report file
                File.AppendAllText(_file, file.Name + ","
                                          + file.FileID.FileNodeNumber.ToString() + ","
                                          + file.FileID.ParentFolderID.FolderNodeNumber.ToString() + ","
                                          + file.FolderPath + System.Environment.NewLine);
                returnValue = true;
            }

            return returnValue;
        }


        /// <summary>
        /// The trailing comma leaves the message field empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddRow(SysFolder folder)
        {
            bool returnValue = false;

            //parameter checks
            if (folder != null && !string.IsNullOrEmpty(_file))
            {
                //append the folder record to the report file
                File.AppendAllText(_file, folder.Name + "," + folder.FolderPath + "," + System.Environment.NewLine);
                returnValue = true;
            }

            return returnValue;
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddRow(SysFolder folder, string Message)
        {
            bool returnValue = false;

            //parameter checks
            if (folder != null && !string.IsNullOrEmpty(_file))
            {
                //append the folder record to the report file
                File.AppendAllText(_file, folder.Name + "," + folder.FolderPath + "," + Message + System.Environment.NewLine);
                returnValue = true;
            }

            return returnValue;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddRow(SysFile file, string Message)
        {
            bool returnValue = false;

            //parameter checks
            if (file != null && !string.IsNullOrEmpty(_file))
            {
                //append the file record to the report file
                File.AppendAllText(_file, file.Name + "," + file.FolderPath + "," + Message + System.Environment.NewLine);
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Only the path is checked, so null arguments are written as empty fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddRow(string Filename, string Path, string Message)
        {
            bool returnValue = false;

            //parameter checks
            if (!string.IsNullOrEmpty(_file))
            {
                File.AppendAllText(_file, Filename + "," + Path + "," + Message + System.Environment.NewLine);
                returnValue = true;
            }

            return returnValue;
        }
        #endregion

         /// <summary>
         /// The writer holds no open file, so Dispose only clears the path that every append
         /// checks.
         /// </summary>
         [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            _file = null;
        }
    }
}
