/*
 * Appends text to a file, creating the file if it is absent. The list overload writes one line per
 * entry, and the string overload writes a single line. Each call opens and closes the file.
 * Exceptions such as a missing folder or an empty path reach the caller unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
namespace CyleVo.Log
{
    public class LogTXT
    {
        public static void Crear(string ruta, List<string> mensaje)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(ruta, true))
                {
                    foreach (string men in mensaje)
                    {
                        sw.WriteLine(men);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        public static void Crear(string ruta, string mensaje)
        {
            try
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(ruta, true))
                {
                    sw.WriteLine(mensaje);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
