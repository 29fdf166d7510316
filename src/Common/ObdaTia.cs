namespace LORVETEC.Common
{
    using System;
    using System.IO;

    /// <summary>
    /// Utility class for logging messages to files.
    /// </summary>
    public static class ObdaTia
    {
        /// <summary>
        /// Metodo que agraga mensajes a un archivo .LOG, con o sin sustituir el actual.
        /// </summary>
        /// <param name="fileName">Archivo fisico donde quedara plasmado el LOG de excepciones</param>
        /// <param name="message">Mensajes de la actividad del mismo o Excepciones presentadas por parte del SW</param>
        /// <param name="create">Si es true, crea un nuevo archivo apartir de cero. Si es false, se concatenan mensajes al LOG</param>
        public static void WriteLine(String fileName, String message, Boolean create)
        {
            try
            {
                // CreateText truncates an existing file or creates a missing one; AppendText
                // creates the file if it does not exist, so neither mode needs the file to be
                // present beforehand.
                var file = create ? File.CreateText(fileName) : File.AppendText(fileName);

                // Each entry has the form "message -> date time", with the date formatted in the
                // current culture of the calling thread.
                file.WriteLine("{0} -> {1}", message, DateTime.Now.ToString());

                // Close flushes the buffered text to disk and releases the file handle, so the
                // next call can open the same file again.
                file.Close();
            }
            catch (Exception ex)
            {
                // No es correcto ocultar la excepcion o envolverla en otra, simplemente se propaga para ser tratada por el cliente
                throw ex;
            }
        }

        /// <summary>
        /// Metodo que agraga mensajes a un archivo .LOG
        /// </summary>
        /// <param name="fileName">Archivo fisico donde quedara plasmado el LOG de excepciones</param>
        /// <param name="message">Mensajes de la actividad del mismo o Excepciones presentadas por parte del SW</param>
        public static void WriteLine(String fileName, String message)
        {
            try
            {
                WriteLine(fileName, message, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Metodo que agraga mensajes a un archivo .LOG con o sin sustituir el actual.
        /// Utiliza un archivo de texto con el nombre que al aplicacion para registrar las excepciones.
        /// </summary>
        /// <param name="message">Mensajes de la actividad del mismo o Excepciones presentadas por parte del SW</param>
        /// <param name="create">Si es true, crea un nuevo archivo apartir de cero. Si es false, se concatenan mensajes al LOG</param>
        public static void WriteLine(String message, bool create)
        {
            try
            {
                var friendlyName = AppDomain.CurrentDomain.FriendlyName;
                // FriendlyName is normally the executable's file name; the comparison ignores
                // case, so "App.exe" and "APP.EXE" both become "App". Names without that extension
                // are kept as they are.
                if (friendlyName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    friendlyName = friendlyName.Substring(0, friendlyName.Length - ".exe".Length);
                }
                // Plain concatenation relies on BaseDirectory already ending in a path separator,
                // e.g. "C:\App\" + "App" + ".log" gives "C:\App\App.log".
                var fileName = AppDomain.CurrentDomain.BaseDirectory + friendlyName + ".log";
                WriteLine(fileName, message, create);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Metodo que agraga mensajes a un archivo .LOG
        /// Utiliza un archivo de texto con el nombre que al aplicacion para registrar las excepciones.
        /// </summary>
        /// <param name="message">Mensajes de la actividad del mismo o Excepciones presentadas por parte del SW</param>
        public static void WriteLine(String message)
        {
            try
            {
                // Without the flag, messages are always appended to the default log rather than
                // replacing it.
                WriteLine(message, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
