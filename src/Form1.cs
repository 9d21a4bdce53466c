/*
 * Receives result packets from measuring equipment over a serial port or a USB device, collects
 * the bytes in one shared 512-byte buffer and, once a full packet for the equipment chosen in
 * EquipComboBox has arrived, hands it to Resultado to be parsed and stored as text or CSV.
 * Connecting starts a background thread (leSerial or leUSB) that appends incoming bytes to
 * bufferRecebido, advances posBufferRecebido and calls analisaBufferRecebido; leArquivo feeds the
 * same path one byte at a time from a file. Reader threads read the combo boxes through Invoke,
 * and status and text updates reach the UI thread through the delegates created in Form1_Shown.
 * The selected port, equipment and storage option are saved to a cfg file on closing and restored,
 * with an automatic connect, when the form is shown.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Data;
using System.IO;
using System.Diagnostics;
using System.Management;
using System.Windows.Forms;
using USB;
using System.Threading;

namespace SELRALIO
{
    public partial class Form1 : Form
    {
        // Gerenciadores
        public SerialPort mySerialPort;
        /// <summary>
        /// Runs leSerial, whose loop ends once serialConectada turns false; desconectarSerial waits
        /// for this thread to finish before closing the port.
        /// </summary>
        private System.Threading.Thread threadSerial;
        /// <summary>
        /// Volatile because the UI thread clears it while leSerial keeps re-reading it on another
        /// thread. analisaBufferRecebido also reads it to pick the HG371_Download packet size.
        /// </summary>
        private volatile bool serialConectada = false;
        private bool serialLendo = false;

        /// <summary>
        /// Supplies RecebeDados and inputReportBuffer to leUSB; its device added and removed events
        /// are wired to this form in Form1_Shown.
        /// </summary>
        public USBLib usb;
        private System.Threading.Thread threadUSB;
        /// <summary>
        /// Set true in ConectarUSB whether or not a device was found, so leUSB keeps polling until
        /// disconnect and starts reading when dispositivoConectado becomes true.
        /// </summary>
        private bool usbConectada = false;

        /// <summary>
        /// writeRichTextLine writes every line here when storage option 0, 2 or 3 is selected, so
        /// it must be open before that method runs with those options.
        /// </summary>
        public StreamWriter arquivo;
      
        // Buffers
        byte[] bufferRecebido = new byte[512];
        /// <summary>
        /// Number of valid bytes at the start of bufferRecebido, shared by the reader threads,
        /// leArquivo and analisaBufferRecebido. Each packet handler sets it back to 0 after a
        /// packet, except HG371_Download, which shifts leftover bytes down.
        /// </summary>
        int posBufferRecebido = 0;

        // Delegates
        public delegate void EscreveDelegate(string texto);
        /// <summary>
        /// Wraps adicionaTexto so writeRichTextLine can post text to the RichTextBox through
        /// BeginInvoke from a non-UI thread.
        /// </summary>
        public EscreveDelegate richTextDelegate;

        public delegate void StatusDelegate(string texto);
        /// <summary>
        /// Wraps statusBarEscreve; the USB event handlers post through it with BeginInvoke.
        /// </summary>
        public StatusDelegate statusBarDelegate;

        // StopWatch para transferências USB
        public Stopwatch stopwatch;

        // Equipamentos, na ordem dos itens de EquipComboBox
        public enum listaEquipamentos
        {
            /// <summary>
            /// Values must match the item order of EquipComboBox, because analisaBufferRecebido
            /// compares them directly with SelectedIndex.
            /// </summary>
            HG371 = 0,
            PRIVARIA7000_Avulso = 1,
            HP7100_Avulso = 2,
            GBT7200_Avulso = 3,
            LCT7300_Avulso = 4,
            HG371_Leitura = 5,
            HG371_Download = 6
        }

        // Construtor
        public Form1()
        {
            InitializeComponent();
       }

        // Evento Shown do Form
        private void Form1_Shown(object sender, EventArgs e)
        {
            // The port is created here, but it only gets its name and line settings in
            // ConectarSerial, right before it is opened.
            mySerialPort = new SerialPort(" ");
            usb = new USBLib();
            
            // leUSB restarts this on every USB transfer, and each handler in analisaBufferRecebido
            // resets it when a packet completes; leUSB uses it to drop a partial packet that has
            // waited over 10 seconds.
            stopwatch = new Stopwatch();
            
            // Inicializa os delegates
            richTextDelegate = new EscreveDelegate(adicionaTexto);
            statusBarDelegate = new StatusDelegate(statusBarEscreve);

            // Adiciona eventos da biblioteca USB
            usb.deviceAddedEvent = usbDeviceConectado;
            // Delegates and handlers must exist before carregaConfig below, because it may connect
            // at once, and ConectarUSB calls usbDeviceConectado, which posts through
            // statusBarDelegate.
            usb.deviceRemovedEvent = usbDeviceDesconectado;

            // Does nothing if the folder already exists; the path is relative to the working
            // directory.
            Directory.CreateDirectory("resultados");
            carregaConfig();
            Debug.abrirLog();
        }

        private void gravaConfig()
        {
            // Overwrites cfg in the working directory with three lines (serial, equipment and
            // storage index) in the exact order carregaConfig reads them back.
            StreamWriter w = new StreamWriter("cfg", false);

            w.WriteLine(SerialComboBox.SelectedIndex);
            w.WriteLine(EquipComboBox.SelectedIndex);
            w.WriteLine(ArmazenamentoComboBox.SelectedIndex);
            w.Close();
        }

        private void carregaConfig()
        {
            StreamReader r = null;
            try
            {
                r = new StreamReader("cfg");
                // A missing line makes ReadLine return null and int.Parse throw, and an index
                // outside a combo box's item range throws from SelectedIndex; either way the catch
                // below applies defaults.
                SerialComboBox.SelectedIndex = int.Parse(r.ReadLine());
                EquipComboBox.SelectedIndex = int.Parse(r.ReadLine());
                ArmazenamentoComboBox.SelectedIndex = int.Parse(r.ReadLine());
                r.Close();
                // Connects automatically only when all three values loaded without error.
                conectarMenuItem_Click(null, null);
            }
            catch (Exception)
            {
                // Falls back to index 0 for every box and does not connect; serial index 0 means
                // USB in conectarMenuItem_Click.
                if (r != null) r.Close();
                SerialComboBox.SelectedIndex = 0;
                ArmazenamentoComboBox.SelectedIndex = 0;
                EquipComboBox.SelectedIndex = 0;
            }
            
        }

        private void conectarMenuItem_Click(object sender, EventArgs e)
        {
            // Index 0 selects USB and indexes 1 to 5 map to COM1 to COM5; for example index 3
            // gives COMs[2], which is "COM3".
            if (SerialComboBox.SelectedIndex > 0)
            {
                String[] COMs = { "COM1", "COM2", "COM3", "COM4", "COM5" };
                ConectarSerial(COMs[SerialComboBox.SelectedIndex - 1]);
            }
            else
            {
                ConectarUSB();
            }

        }

        private void ConectarSerial(String nome)
        {
            // Configura a porta serial 
            mySerialPort.PortName = nome;
            // 9600 baud, 8 data bits, no parity, one stop bit and no flow control.
            mySerialPort.BaudRate = 9600;
            mySerialPort.Parity = Parity.None;
            mySerialPort.StopBits = StopBits.One;
            mySerialPort.DataBits = 8;
            mySerialPort.Handshake = Handshake.None;

            // Abre a porta serial
            try
            {
                // If opening fails, the method returns after the message with menus and flags
                // unchanged, so no reader thread is started.
                mySerialPort.Open();
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Erro ao abrir a porta serial " + nome);
                return;
            }


            // Atualiza os menus
            conectarMenuItem.Enabled = false;
            desconectarMenuItem.Enabled = true;
            // Must be true before the thread starts, since leSerial loops only while this flag is
            // set.
            serialConectada = true;

            // Atualiza a barra de status
            statusLabel.Text = "Porta serial aberta: " + mySerialPort.PortName;
            // Invalidate followed by Refresh repaints the status strip at once instead of waiting
            // for the next paint.
            statusStrip.Invalidate();
            statusStrip.Refresh();

            // threadSerial
            threadSerial = new Thread(new ThreadStart(leSerial));
            // A new Thread is a foreground thread, so it keeps the process alive until
            // serialConectada is cleared; Form1_FormClosing does this through desconectarSerial.
            threadSerial.Start();
        }

        private void ConectarUSB()
        {
            // Conecta a USB - Procura pelo dispositivo
            usb.conectar();

            // Atualiza os menus
            conectarMenuItem.Enabled = false;
            desconectarMenuItem.Enabled = true;

            // Both branches set usbConectada so the polling thread runs either way; only the
            // status text tells whether a device was found.
            if (usb.dispositivoConectado)
            {
                usbDeviceConectado();
                usbConectada = true;
            }
            else
            {
                usbDeviceDesconectado();
                usbConectada = true;
            }

            threadUSB = new Thread(new ThreadStart(leUSB));
            threadUSB.Start();

        }

        private void desconectarMenuItem_Click(object sender, EventArgs e)
        {
            // Checks both flags so whichever link is open gets closed.
            if (serialConectada)
                desconectarSerial();
            if (usbConectada)
                desconectarUSB();

        }

        private void desconectarSerial()
        {
            // Encerra o while da thread e aguarda a thread terminar antes de fechar a porta
            serialConectada = false;
            while (threadSerial.IsAlive) Application.DoEvents();

            // The port is closed only after leSerial has exited, so no Read is in progress on it.
            mySerialPort.Close();

            mySerialPort.PortName = " ";

            conectarMenuItem.Enabled = true;
            desconectarMenuItem.Enabled = false;

            statusBarEscreve("Desconectado");
        }

        private void desconectarUSB()
        {
            // Clearing the flag first stops leUSB, whose check of usbConectada after RecebeDados
            // discards data that arrives during disconnect.
            usbConectada = false;
            usb.desconectar();

            // Spins until the USB library reports that no transfer is in progress.
            while (usb._transferInProgress == true) { }

            conectarMenuItem.Enabled = true;
            desconectarMenuItem.Enabled = false;

            statusBarEscreve("Desconectado");
        }
        

        private void leSerial()
        {
            int bytesLidos = 0;

            while (serialConectada == true)
            {
                if (mySerialPort.BytesToRead != 0)
                {
                    // The read is capped at the free space left in bufferRecebido; for example,
                    // with posBufferRecebido at 500 and 30 bytes waiting, 12 are read and the
                    // other 18 stay in the port's buffer for the next pass.
                    bytesLidos = Math.Min(mySerialPort.BytesToRead, bufferRecebido.Length - posBufferRecebido);
                    serialLendo = true;

                    // Lê o buffer da serial
                    mySerialPort.Read(bufferRecebido, posBufferRecebido, bytesLidos);

                    // After the read, the new bytes go to the log and posBufferRecebido advances
                    // by bytesLidos. When Debug.escreveBytesRecebidos is set, the buffer is only
                    // rewound to 0 without parsing; otherwise analisaBufferRecebido checks for a
                    // full packet.
                    serialLendo = false;

                    // Envia os bytes lidos para o log
                    Debug.escreverBytes(bufferRecebido, posBufferRecebido, bytesLidos);

                    // Move o ponteiro
                    posBufferRecebido += bytesLidos;
                    
                    // Caso não seja requisitado a escrita de bytes recebidos, então chama o método para analisar os pacotes recebidos
                    if (Debug.escreveBytesRecebidos == false)
                        analisaBufferRecebido();
                    else
                        posBufferRecebido = 0;

                }
            }
            
        }

        /// <summary>
        /// Polls the USB device while usbConectada is true, appends each 64-byte report to
        /// bufferRecebido and calls analisaBufferRecebido after each one. When no device is present
        /// the loop keeps spinning until one appears or the link is disconnected.
        /// </summary>
        private void leUSB()
        {
            
            int bytesLidos = 0;

            while (usbConectada == true)
            {
                if (usb.dispositivoConectado)
                {
                    // Caso o tempo atual exceda 10 segundos em relação ao stopwatch, significa que ficou alguma coisa para trás
                    if (posBufferRecebido != 0)
                    {
                        // A partial packet untouched for more than 10000 ms since the last
                        // transfer is discarded, and the error is shown without blocking this
                        // loop.
                        if (stopwatch.ElapsedMilliseconds > 10000)
                        {
                            Debug.escreverLog("USB - Timeout excedido - ElapsedMilliseconds = " + stopwatch.ElapsedMilliseconds.ToString() + " - bytesLidos = " + bytesLidos.ToString());
                            stopwatch.Reset();
                            ShowMessageBoxNonBlock("Pacote corrompido", "Erro");
                            posBufferRecebido = 0;
                        }
                    }
                    
                    // Returns the number of bytes received; 0 means nothing arrived on this pass.
                    bytesLidos = usb.RecebeDados();

                    if (usbConectada == true && bytesLidos != 0)
                    {
                        Debug.escreverLog("USB - Tranferência recebida - " + bytesLidos.ToString() + "bytes lidos");

                        // Restarting on each transfer measures the timeout from the most recent
                        // chunk, not from the start of the packet.
                        stopwatch.Restart();

                        // Copies report bytes 1 to 64, skipping index 0, and advances
                        // posBufferRecebido by 64 whatever bytesLidos was. For example, a 128-byte
                        // HG371 packet arrives as two transfers: 0 to 64, then 64 to 128, and the
                        // second triggers parsing.
                        for (int i = 0; i < 64; ++i)
                            bufferRecebido[posBufferRecebido + i] = usb.inputReportBuffer[i + 1];
                        posBufferRecebido += 64;

                        Debug.escreverLog("USB - Tranferência copiada para bufferRecebido - posBufferRecebido = " + posBufferRecebido.ToString());

                        analisaBufferRecebido();

                    }         
                }
            }
        }

        /// <summary>
        /// Called after every chunk of input; it does nothing until enough bytes for the selected
        /// equipment are buffered, then checks the header bytes, parses the packet with Resultado,
        /// stores it according to the storage option and consumes the buffer. Only one packet is
        /// handled per call.
        /// </summary>
        public void analisaBufferRecebido()
        {

            string nomeArquivoArmazenamento = "";

            int equipamento=0, armazenamento=0;

            // The combo boxes are read through Invoke because this normally runs on a reader
            // thread; Invoke blocks until the UI thread has run the delegate.
            this.Invoke((MethodInvoker)delegate
            {
                armazenamento = ArmazenamentoComboBox.SelectedIndex;
            });

            this.Invoke((MethodInvoker)delegate
            {
                equipamento = EquipComboBox.SelectedIndex;
            });
            // HG-371 cada pacote tem 128 bytes
            if (equipamento == (int)listaEquipamentos.HG371)
            {

                // Verifica se o HG assinalou o fim de uma transmissão
                if (posBufferRecebido >127)
                {
                    // Resetting here keeps leUSB's 10-second timeout from firing on a packet that
                    // did complete; this branch needs at least 128 bytes.
                    stopwatch.Reset();

                    // Verifica as primeiras posições do buffer para saber se o pacote é válido
                    if (bufferRecebido[0] == 0X33 && bufferRecebido[1] == 0X31)
                    {
                        // Extrai os dados e forma a string a ser salva
                        Resultado HG371 = new Resultado(this);
                        // Bytes 2 to 4 are ASCII digits turned into a number: '1','0','3' gives
                        // 1*100 + 0*10 + 3 = 103, which uses the v100 to v103 extractor, while 104
                        // and above use the v104 one.
                        int versao = ((bufferRecebido[2] - 48) * 100) + ((bufferRecebido[3] - 48) * 10) + (bufferRecebido[4] - 48);

                        if (versao < 104)
                            HG371.extraiDeBufferHG371_v100_v103(bufferRecebido);
                        else   
                            HG371.extraiDeBufferHG371_v104(bufferRecebido);

                        // Seleciona o nome do arquivo com base no ID ou DESCRIÇÃO ou outros
                        if (armazenamento == 0)
                            nomeArquivoArmazenamento = "resultados.txt";
                        else if (armazenamento == 2)
                            nomeArquivoArmazenamento = nomeArquivoValido(HG371.id + ".txt");
                        else if (armazenamento == 3)
                            nomeArquivoArmazenamento = nomeArquivoValido(HG371.descricao + ".txt");


                        // Armazena o resultado
                        HG371.geraTexto(nomeArquivoArmazenamento);

                        // Faz o backup em CSV
                        if (armazenamento == 1)
                            HG371.geraCSV();

                        // Storage option 0 writes to resultados.txt, 2 and 3 name the file after
                        // the result's id or descricao, and 1 leaves the name empty and also calls
                        // geraCSV. The buffer then restarts at 0, so any bytes past the packet are
                        // dropped.
                        posBufferRecebido = 0;
                        Debug.escreverLog("analisaBufferRecebido - Pacote recebido e processado - equipamento - " + equipamento.ToString());
                    }
                    else
                    {
                        // MessageBox.Show blocks the calling reader thread until the dialog is
                        // closed; the whole buffer is then logged as text and discarded.
                        System.Windows.Forms.MessageBox.Show("Erro - pacote não reconhecido");
                        Debug.escreverLog("analisaBufferRecebido - Erro - pacote não reconhecido - posBufferRecebido = " + posBufferRecebido.ToString() + " - equipamento = " + equipamento.ToString());
                        Debug.escreverLog("\tPacote: " + Encoding.Default.GetString(bufferRecebido));
                        posBufferRecebido = 0;
                    }
                }
            }
            // HG-7000, HP-7100, LCT-7300, GBT-7200 cada pacote tem 512bytes
            if (equipamento == (int)listaEquipamentos.PRIVARIA7000_Avulso || equipamento == (int)listaEquipamentos.HP7100_Avulso || equipamento == (int)listaEquipamentos.GBT7200_Avulso || equipamento == (int)listaEquipamentos.LCT7300_Avulso)
            {

                // Verifica se o HGI7000, HP-7100, LCT-7300, GBT-7200 assinalou o fim de uma transmissão
                if (posBufferRecebido >= 512)
                {
                    // These four types need the full 512-byte buffer; the header test accepts a
                    // first byte of 0x37 and a second byte from 0x30 to 0x33.
                    stopwatch.Reset();

                    // Verifica as primeiras posições do buffer para saber se o pacote é válido
                    if (bufferRecebido[0] == 0X37 && bufferRecebido[1] >= 0x30 && bufferRecebido[1] <= 0x33)
                    {
                        // Extrai os dados e forma a string a ser salva
                        Resultado outroEquipamento  = new Resultado(this);
                        // All four equipment types share the same extractor.
                        outroEquipamento.extraiDeBufferHGI7000(bufferRecebido);

                        // Seleciona o nome do arquivo com base no ID ou DESCRIÇÃO ou outros
                        if (armazenamento == 0)
                            nomeArquivoArmazenamento = "resultados.txt";
                        else if (armazenamento == 2)
                            nomeArquivoArmazenamento = nomeArquivoValido(outroEquipamento.id + ".txt");
                        else if (armazenamento == 3)
                            nomeArquivoArmazenamento = nomeArquivoValido(outroEquipamento.descricao + ".txt");


                        // Armazena o resultado
                        outroEquipamento.geraTexto(nomeArquivoArmazenamento);

                        // Faz o backup em CSV
                        if (armazenamento == 1)
                            outroEquipamento.geraCSV();

                        posBufferRecebido = 0;
                        Debug.escreverLog("analisaBufferRecebido - Pacote recebido e processado - equipamento - " + equipamento.ToString());


                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Erro - pacote não reconhecido");
                        Debug.escreverLog("analisaBufferRecebido - Erro - pacote não reconhecido - posBufferRecebido = " + posBufferRecebido.ToString() + " - equipamento = " + equipamento.ToString());
                        Debug.escreverLog("\tPacote: " + Encoding.Default.GetString(bufferRecebido));
                        posBufferRecebido = 0;
                    }
                }
            }


            // HG-371 versão 0.08 - 0.11 cada pacote tem 94 bytes
            if (equipamento == (int)listaEquipamentos.HG371_Leitura)
            {
                // Needs 94 bytes and checks the same two header bytes as the HG371_Download
                // branch.
                if (posBufferRecebido >= 94)
                {
                    stopwatch.Reset();

                    // Verifica as primeiras posições do buffer para saber se o pacote é válido
                    if (bufferRecebido[0] == 0X33 && bufferRecebido[1] == 0X37)
                    {
                        // Extrai os dados e forma a string a ser salva
                        Resultado outroEquipamento = new Resultado(this);
                        outroEquipamento.extraiDeBufferHG371_v008_v011(bufferRecebido);

                        // Seleciona o nome do arquivo com base no ID ou DESCRIÇÃO ou outros
                        if (armazenamento == 0)
                            nomeArquivoArmazenamento = "resultados.txt";
                        else if (armazenamento == 2)
                            nomeArquivoArmazenamento = nomeArquivoValido(outroEquipamento.id + ".txt");
                        else if (armazenamento == 3)
                            nomeArquivoArmazenamento = nomeArquivoValido(outroEquipamento.descricao + ".txt");


                        // Armazena o resultado
                        outroEquipamento.geraTexto(nomeArquivoArmazenamento);

                        // Faz o backup em CSV
                        if (armazenamento == 1)
                            outroEquipamento.geraCSV();

                        posBufferRecebido = 0;
                        Debug.escreverLog("analisaBufferRecebido - Pacote recebido e processado - equipamento - " + equipamento.ToString());


                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Erro - pacote não reconhecido");
                        Debug.escreverLog("analisaBufferRecebido - Erro - pacote não reconhecido - posBufferRecebido = " + posBufferRecebido.ToString() + " - equipamento = " + equipamento.ToString());
                        Debug.escreverLog("\tPacote: " + Encoding.Default.GetString(bufferRecebido));
                        posBufferRecebido = 0;
                    }
                }
            }


            // HG-371 versão antiga cada pacote tem 83 (SERIAL) e 192 (USB) bytes
            if (equipamento == (int)listaEquipamentos.HG371_Download)
            {
                // The packet size depends on the link: 83 bytes over serial, 192 over USB, which
                // is three 64-byte transfers.
                int tamanhoPacote = serialConectada ? 83 : 192;

                // Verifica se o HG assinalou o fim de uma transmissão
                if (posBufferRecebido >= tamanhoPacote)
                {
                    stopwatch.Reset();

                    // Verifica as primeiras posições do buffer para saber se o pacote é válido
                    if (bufferRecebido[0] == 0X33 && bufferRecebido[1] == 0X37)
                    {
                        // Extrai os dados e forma a string a ser salva
                        Resultado HG371 = new Resultado(this);
                        HG371.extraiDeBufferHG371Antigo(bufferRecebido);

                        // Seleciona o nome do arquivo com base no ID ou DESCRIÇÃO ou outros
                        if (armazenamento == 0)
                            nomeArquivoArmazenamento = "resultados.txt";
                        else if (armazenamento == 2)
                            nomeArquivoArmazenamento = nomeArquivoValido(HG371.id + ".txt");
                        else if (armazenamento == 3)
                            nomeArquivoArmazenamento = nomeArquivoValido(HG371.descricao + ".txt");


                        // Armazena o resultado
                        HG371.geraTexto(nomeArquivoArmazenamento);

                        // Faz o backup em CSV
                        if (armazenamento == 1)
                            HG371.geraCSV();

                        // Only this branch keeps extra bytes. For example, over serial with 100
                        // bytes buffered, the count drops to 17 and bytes 83 to 99 move to
                        // positions 0 to 16, waiting for the next 83-byte packet.
                        posBufferRecebido -= tamanhoPacote;
                        // Leva os bytes que sobraram para o início do buffer
                        Array.Copy(bufferRecebido, tamanhoPacote, bufferRecebido, 0, posBufferRecebido);
                        Debug.escreverLog("analisaBufferRecebido - Pacote recebido e processado - equipamento - " + equipamento.ToString());

                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Erro - pacote não reconhecido");
                        Debug.escreverLog("analisaBufferRecebido - Erro - pacote não reconhecido - posBufferRecebido = " + posBufferRecebido.ToString() + " - equipamento = " + equipamento.ToString());
                        Debug.escreverLog("\tPacote: " + Encoding.Default.GetString(bufferRecebido));
                        posBufferRecebido = 0;
                    }
                }
            }
            
        }

        // Substitui caracteres não permitidos em nomes de arquivo
        private static string nomeArquivoValido(string nome)
        {
            // Each character that Windows forbids in file names becomes '_', so "a/b.txt" turns
            // into "a_b.txt".
            foreach (char c in Path.GetInvalidFileNameChars())
                nome = nome.Replace(c, '_');
            return nome;
        }

        // Escreve texto no richText
        public void writeRichTextLine(string line)
        {
            // The storage option is fetched through Invoke so the method can run from any thread;
            // the text goes to the RichTextBox through BeginInvoke without waiting.
            int armazenamento = 0;

            this.Invoke((MethodInvoker)delegate{
                    armazenamento = ArmazenamentoComboBox.SelectedIndex;
            });
            
            // Atualiza o texto na richText 
            richText.BeginInvoke(richTextDelegate, line + "\r\n");

            // Caso o armazenamento esteja selecionado para o arquivo geral, escreve no arquivo
            if (armazenamento == 0 || armazenamento == 2 || armazenamento == 3)
                arquivo.WriteLine(line);

        }

        /// <summary>
        /// Target of richTextDelegate; it runs on the UI thread.
        /// </summary>
        private void adicionaTexto(string linha)
        {
            richText.AppendText(linha);
        }

        /// <summary>
        /// Both links are disconnected first so their foreground reader threads end; then the
        /// settings are saved and the log is closed.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Desconecta e fecha os arquivos
            if (serialConectada)
                desconectarSerial();
            if (usbConectada)
                desconectarUSB();

            gravaConfig();

            Debug.fecharLog();

        }

        private void gravaCSV()
        {
        }

        // Limpa o richtextbox
        private void limparMenuItem_Click(object sender, EventArgs e)
        {
            richText.Clear();
            // Besides clearing, the menu item replays entran.dat from the working directory
            // through the normal parsing path when the file exists.
            if (File.Exists("entran.dat"))
                leArquivo();

        }

        // Fecha o programa
        private void sairMenuItem_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, which disconnects and saves the configuration.
            this.Close();
        }

        // Eventos USB
        public void usbDeviceConectado()
        {
            // Posted through BeginInvoke on the status strip's parent so the label is updated on
            // the UI thread; ConectarUSB also calls this directly after connecting.
            statusStrip.Parent.BeginInvoke(statusBarDelegate, "Porta USB aberta - Equipamento detectado");
        }

        public void usbDeviceDesconectado()
        {
            statusStrip.Parent.BeginInvoke(statusBarDelegate, "Porta USB aberta - Equipamento não detectado");
        }

        /// <summary>
        /// Runs on the UI thread, either called directly by the disconnect methods or posted
        /// through statusBarDelegate.
        /// </summary>
        public void statusBarEscreve(string texto)
        {
            // Atualiza a barra de status
            statusLabel.Text = texto;
            statusStrip.Invalidate();
            statusStrip.Refresh();
        }

        /// <summary>
        /// Feeds entran.dat into bufferRecebido one byte at a time and calls analisaBufferRecebido
        /// after every byte, so each packet is handled as soon as its size is reached. It runs on
        /// the UI thread, where the Invoke calls inside analisaBufferRecebido execute directly.
        /// </summary>
        private void leArquivo()
        {
            int bytesLidos = 0;
            byte[] bufferTemp = new byte[1];
            FileStream F = null;
            try
            {
                F = new FileStream("entran.dat", FileMode.Open);

                while (F.Read(bufferTemp, 0, 1) > 0)
                {
                    // Lê o byte do arquivo
                    bufferRecebido[posBufferRecebido] = bufferTemp[0];

                    // Move o ponteiro
                    posBufferRecebido += 1;

                    analisaBufferRecebido();

                    bytesLidos += 1;

                }
                F.Close();
            }
            catch (Exception)
            {
                // On any error the file is closed and a message is shown; packets already parsed
                // before the error stay stored.
                if (F != null) F.Close();
                System.Windows.Forms.MessageBox.Show("Erro ao ler o arquivo entran.dat");
            }
        }

        private void ShowMessageBoxNonBlock(string text, string caption)
        {
            Thread l_thread;

            // The dialog runs on its own thread, so leUSB keeps polling instead of waiting for the
            // user to close it.
            l_thread = new Thread(delegate() { MessageBoxNonBlock(text, caption); });
            l_thread.Start();
        }

        private void MessageBoxNonBlock(string text, string caption)
        {
            System.Windows.Forms.MessageBox.Show(text, caption);
        }
    }
}
