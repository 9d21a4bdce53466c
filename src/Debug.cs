/*
 * Static logging helper that writes timestamped lines to a file named "log" and, when a file named
 * "debug.log" already exists, also dumps received bytes. abrirLog must run first; it opens the
 * writers and sets escreveBytesRecebidos. escreverLog and escreverBytes share those writers, and
 * fecharLog closes them.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace SELRALIO
{
    class Debug
    {
        private static StreamWriter logSR;
        private static StreamWriter bytesRecebidosSR;
        private static BinaryWriter bytesRecebidos2BR;

        public static bool escreveBytesRecebidos = false;

        public static void abrirLog()
        {
            try
            {
                logSR = new StreamWriter("log", false);
            }
            catch (Exception e)
            {
                MessageBox.Show("O arquivo de log não pode ser aberto.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // The mere presence of debug.log switches on byte dumping; opening it with append
            // false then empties it.
            if (File.Exists("debug.log"))
            {
                try
                {
                    bytesRecebidosSR = new StreamWriter("debug.log", false);
                    bytesRecebidos2BR = new BinaryWriter(File.Open("debug2.log", FileMode.Create));
                    escreveBytesRecebidos = true;
                    MessageBox.Show("Debug dos bytes recebidos habilitado.");
                }
                catch (Exception e)
                {
                    // If the binary file fails to open, the text writer is closed and
                    // escreveBytesRecebidos stays false, so dumping stays off.
                    if (bytesRecebidosSR != null) bytesRecebidosSR.Close();
                }
            }
        }

        public static void fecharLog()
        {
            // logSR stays null when the log could not be opened.
            if (logSR != null) logSR.Close();

            // The flag is set only after both writers opened, so both are non-null here.
            if (escreveBytesRecebidos)
            {
                bytesRecebidosSR.Close();
                bytesRecebidos2BR.Close();
            }
        }

        public static void escreverLog(String linha)
        {
            DateTime data = DateTime.Now;

            try
            {
                // If abrirLog failed, logSR is null; the exception is caught here and reported in
                // a message box.
                logSR.WriteLine(data.ToString("dd/MM/yyyy HH:mm:ss") + " - " + linha);
            }
            catch (Exception e)
            {
                MessageBox.Show("Erro ao escrever no aqruivode log.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            if (escreveBytesRecebidos) bytesRecebidosSR.WriteLine(data.ToString("dd/MM/yyyy HH:mm:ss") + " - " + linha);
            
        }

        public static void escreverBytes(byte[] bufferRecebido, int index, int num)
        {
            DateTime data;
            if (!escreveBytesRecebidos) return;
            // Raw bytes go to debug2.log before the readable per-byte lines go to debug.log.
            bytesRecebidos2BR.Write(bufferRecebido, index, num);
            try
            {
                Int16 val;
                for (var x = 0; x < num; x++)
                {
                    data = DateTime.Now;
                    val = bufferRecebido[index + x];
                    // Each byte becomes one line with hex, three-digit decimal and ASCII text,
                    // e.g. 65 gives "0x41 065 'A'".
                    bytesRecebidosSR.WriteLine(data.ToString("dd/MM/yyyy HH:mm:ss") + " - 0x" + val.ToString("X2") + " " + val.ToString("000") + " '" + Encoding.ASCII.GetString(bufferRecebido, index + x, 1) + "'");
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
