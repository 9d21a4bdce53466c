// Substituto (stand-in) da biblioteca USB que lê os relatórios de entrada HID do equipamento; o
// equipamento é um dispositivo e não é reconstruído aqui. O dispositivo é o arquivo indicado pela
// variável de ambiente USB_DISPOSITIVO, ao qual outro programa acrescenta relatórios de 64 bytes.
// Sem a variável, ou sem o arquivo, nenhum dispositivo é encontrado.
using System;
using System.IO;
using System.Threading;

namespace USB
{
    public class USBLib
    {
        // Eventos de chegada e saída do dispositivo
        public Action deviceAddedEvent;
        public Action deviceRemovedEvent;

        // Byte 0 é o id do relatório, os 64 bytes de dados vêm em seguida
        public byte[] inputReportBuffer = new byte[65];
        public bool dispositivoConectado = false;
        public bool _transferInProgress = false;

        private FileStream dispositivo;
        private int bytesNoRelatorio = 0;
        private Timer monitor;
        private object trava = new object();

        // Procura pelo dispositivo e passa a observar a chegada e a saída dele
        public void conectar()
        {
            lock (trava)
            {
                dispositivoConectado = abreDispositivo();
                monitor = new Timer(verificaDispositivo, null, 500, 500);
            }
        }

        public void desconectar()
        {
            lock (trava)
            {
                if (monitor != null)
                    monitor.Dispose();
                monitor = null;
                fechaDispositivo();
            }
        }

        // Lê um relatório inteiro para inputReportBuffer[1..64]; retorna 64, ou 0 se ainda não chegou
        public int RecebeDados()
        {
            int lidos = 0;
            lock (trava)
            {
                if (dispositivo == null)
                    return 0;

                _transferInProgress = true;
                lidos = dispositivo.Read(inputReportBuffer, 1 + bytesNoRelatorio, 64 - bytesNoRelatorio);
                bytesNoRelatorio += lidos;
                _transferInProgress = false;

                if (bytesNoRelatorio == 64)
                {
                    bytesNoRelatorio = 0;
                    return 64;
                }
            }
            // Nada chegou: espera um pouco, como a leitura do dispositivo com tempo limite
            if (lidos == 0)
                Thread.Sleep(10);
            return 0;
        }

        // Chamado a cada meio segundo pelo monitor
        private void verificaDispositivo(object estado)
        {
            Action evento = null;
            lock (trava)
            {
                if (monitor == null)
                    return;

                bool presente = File.Exists(Environment.GetEnvironmentVariable("USB_DISPOSITIVO"));
                if (presente && !dispositivoConectado && abreDispositivo())
                {
                    dispositivoConectado = true;
                    evento = deviceAddedEvent;
                }
                else if (!presente && dispositivoConectado)
                {
                    fechaDispositivo();
                    evento = deviceRemovedEvent;
                }
            }
            if (evento != null)
                evento();
        }

        private bool abreDispositivo()
        {
            string caminho = Environment.GetEnvironmentVariable("USB_DISPOSITIVO");
            if (!File.Exists(caminho))
                return false;

            dispositivo = new FileStream(caminho, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            bytesNoRelatorio = 0;
            return true;
        }

        private void fechaDispositivo()
        {
            if (dispositivo != null)
                dispositivo.Close();
            dispositivo = null;
            dispositivoConectado = false;
        }
    }
}
