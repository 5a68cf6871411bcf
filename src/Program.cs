using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ResetConfiguratoreIni
{
    class Program
    {
        /// <summary>
        /// CharSet.Unicode binds the wide-character versions of the profile functions, so paths and
        /// values are passed as UTF-16.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        /// <summary>
        /// Values are read into a 255-character buffer, so any longer stored value comes back cut
        /// short.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        /// <summary>
        /// Funzione usata per leggere i valori nel file di configurazione
        /// </summary>
        /// <param name="key">campo del file di configurazione da leggere</param>
        /// <param name="section">sezione del file di configurazione dove si trova il campo desiderato</param>
        /// <param name="fileName">percorso completo del file di configurazione</param>
        /// <returns>valore stringa del campo del file di configurazione</returns>
        private static string Read(string key, string section, string fileName)
        {
            // dichiaro e inizializzo un oggetto di tipo stringa
            var stringBuilder = new StringBuilder(255);

            // metodo usato per leggere un valore del file di configurazione e scrivilo all'interno dello StringBuild
            GetPrivateProfileString(section, key, string.Empty, stringBuilder, stringBuilder.Capacity, fileName);
            
            // passaggiodella stringa letta dallo StringBuild alla funzione chiamante
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Funzione usata per scrivere un valore nel file di configurazione
        /// </summary>
        /// <param name="value">valore da scrivere nel file di configurazione</param>
        /// <param name="key">campo del file di configurazione da scrivere</param>
        /// <param name="section">sezione del file di configurazione dove si trova il campo desiderato</param>
        /// <param name="fileName">percorso completo del file di configurazione</param>
        private static void Write(string value, string key, string section, string fileName)
        {
            WritePrivateProfileString(section, key, value, fileName);
        }

        /// <summary>
        /// Funzione principale usata per l'eseguibile
        /// </summary>
        static void Main(string[] args)
        {
            // File.Delete does not throw when the file does not exist, and reading a missing file
            // only yields the empty defaults, so a first run still ends in success.
            try
            {
                // creo la stringa con il percorso completo del file di configurazione del configuratore
                string fileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Edilclima\Configuratore.ini";

                // salvo all'interno di variabili i valori che mi servono per il reset del file di configurazione
                var MINECod = Read("MINECod", "Settings", fileName);
                // All three values are read before the file is deleted below, so moving these
                // reads after the delete would write empty values back.
                var MDILPox = Read("MDILPox", "Settings", fileName);
                var MDITPox = Read("MDITPox", "Settings", fileName);

                // elimino il file di configurazione
                File.Delete(fileName);

                // scrivo all'interno del file di configurazione
                Write(MINECod, "MINECod", "Settings", fileName);
                // The profile function creates the file again if it is missing, and keys are
                // written in this call order. A key that was absent was read as an empty string,
                // so it comes back as a key with an empty value.
                Write(MDILPox, "MDILPox", "Settings", fileName);
                Write(MDITPox, "MDITPox", "Settings", fileName);
                // The flag is stored as the text "True".
                Write("True", "Update", "Settings", fileName);

                // visualizzo messaggio di conferma
                Console.WriteLine("Reset configurazione avvenuto con successo!");

            }
            catch(Exception ex)
            {
                // in caso di errori visualizzo messaggio con tipologia errore
                Console.WriteLine("Reset configurazione fallito a casa del seguente errore:");
                Console.WriteLine(ex.Message);
            }

            // messaggio per chiudere l'eseguibile
            Console.WriteLine("Premere un tasto per chiudere");
            // This waits for a key so the window stays open on both success and failure.
            Console.ReadKey();
        }
    }
}
