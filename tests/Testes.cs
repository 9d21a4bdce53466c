/*
 * Runs Form1 end to end under xUnit. Each test gets its own temp folder as the current directory,
 * may write a cfg, shows the form and then waits while pumping window messages. Records are built
 * byte by byte with Bytes, Palavras, Texto, Cabecalho and TF, and reach the program in one of
 * three ways: written to entran.dat and replayed with "Limpar", written to the file named by
 * USB_DISPOSITIVO, or written to a socat pseudo-terminal linked as COM1. Message boxes are closed
 * automatically and their text collected in mensagens. Tests run one at a time because they share
 * the process current directory, the environment variable and static fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SELRALIO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SELRALIO.Testes
{
    // Cada teste roda o Form1 numa pasta própria, como o programa roda na pasta em que grava
    public class Testes : IDisposable
    {
        /// <summary>
        /// Captured when the test is constructed so Dispose can restore it after the test changes
        /// into its own folder.
        /// </summary>
        string pastaOriginal = Directory.GetCurrentDirectory();
        /// <summary>
        /// The GUID keeps cfg, log, debug files and resultados of one test from being seen by
        /// another.
        /// </summary>
        string pasta = Path.Combine(Path.GetTempPath(), "registrador-" + Guid.NewGuid());
        Form1 form;
        Process socat;
        FileStream equipamento;
        List<string> mensagens = new List<string>();
        /// <summary>
        /// A WinForms timer only ticks while messages are pumped, which happens inside Aguarda and
        /// inside a message box's own modal loop.
        /// </summary>
        System.Windows.Forms.Timer fechaMensagens = new System.Windows.Forms.Timer { Interval = 100 };

        public Testes()
        {
            Directory.CreateDirectory(pasta);
            Directory.SetCurrentDirectory(pasta);
            // Fecha as caixas de mensagem como o usuário, guardando o texto
            fechaMensagens.Tick += delegate
            {
                // ToArray takes a copy first because closing a box changes Application.OpenForms
                // during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // A window counts as a message box only if it has a private instance field
                    // msgbox_text; any form without it, Form1 included, is skipped.
                    FieldInfo texto = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (texto == null) continue;
                    mensagens.Add((string)texto.GetValue(f));
                    // Clicking the box's first button closes it as a user would, so the code that
                    // showed it can continue.
                    f.Controls.OfType<Button>().First().PerformClick();
                }
            };
            fechaMensagens.Start();
        }

        public void Dispose()
        {
            // The form is closed before the socat process is killed and the directory is restored,
            // so it still runs inside the test folder.
            if (form != null && !form.IsDisposed) form.Close();
            fechaMensagens.Dispose();
            if (equipamento != null) equipamento.Close();
            if (socat != null) socat.Kill();
            // Clearing the variable means USBLib finds no device in later tests.
            Environment.SetEnvironmentVariable("USB_DISPOSITIVO", null);
            Directory.SetCurrentDirectory(pastaOriginal);
        }

        /// <summary>
        /// With no arguments, any cfg already in the folder is left as it is; with none, the form
        /// starts from its own defaults.
        /// </summary>
        void Abre(params string[] cfg)
        {
            if (cfg.Length > 0) File.WriteAllLines("cfg", cfg);
            form = new Form1();
            form.Show();
            // Test steps wait until the form's usb field is no longer null before touching it.
            Aguarda(() => form.usb != null);
        }

        // Espera processando as mensagens da janela, como a UI faz
        void Aguarda(Func<bool> condicao, int ms = 10000)
        {
            // The condition is polled every 10 ms. With the default 10000 ms this gives roughly
            // 1000 rounds before giving up.
            Stopwatch relogio = Stopwatch.StartNew();
            while (!condicao() && relogio.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // The condition is checked again so that a timeout fails the test instead of returning
            // quietly.
            Assert.True(condicao());
        }

        ToolStripMenuItem Menu(int i) { return (ToolStripMenuItem)form.MainMenuStrip.Items[i]; }
        /// <summary>
        /// Each combo is the first drop-down item of its menu. Combo(1) holds the serial port
        /// (index 1 is COM1, index 2 is COM2), Combo(3) the record layout and Combo(2) how results
        /// are stored.
        /// </summary>
        ToolStripComboBox Combo(int i) { return (ToolStripComboBox)Menu(i).DropDownItems[0]; }
        ToolStripItem Item(int menu, string item) { return Menu(menu).DropDownItems.Cast<ToolStripItem>().First(x => x.Text == item); }
        void Clica(int menu, string item) { Item(menu, item).PerformClick(); }
        string Janela() { return form.Controls.OfType<RichTextBox>().Single().Text; }
        string Status() { return form.Controls.OfType<StatusStrip>().Single().Items[0].Text; }
        /// <summary>
        /// Returns an empty string while the file does not exist yet, so waits based on Contains
        /// simply keep polling.
        /// </summary>
        string Resultados() { return File.Exists("resultados/resultados.txt") ? File.ReadAllText("resultados/resultados.txt") : ""; }
        /// <summary>
        /// Counts non-overlapping occurrences by splitting: "xAyAz" split on "A" gives 3 parts, so
        /// the count is 2.
        /// </summary>
        static int Conta(string texto, string trecho) { return texto.Split(new[] { trecho }, StringSplitOptions.None).Length - 1; }

        void Replay(params byte[][] registros)
        {
            // Records are joined without separators, so the program has to find record boundaries
            // on its own.
            File.WriteAllBytes("entran.dat", registros.SelectMany(r => r).ToArray());
            Clica(0, "Limpar");
        }

        // Equipamento na serial: par de pseudo-terminais, COM1 do programa e equipamento do teste
        void Socat()
        {
            // Creates two raw pseudo-terminals with echo off, linked as COM1 and equipamento in
            // the test folder. The program opens COM1 and the test writes to the other end.
            socat = Process.Start(new ProcessStartInfo("socat", "pty,link=COM1,raw,echo=0 pty,link=equipamento,raw,echo=0") { WorkingDirectory = pasta, UseShellExecute = false });
            Aguarda(() => File.Exists("COM1") && File.Exists("equipamento"));
            equipamento = new FileStream("equipamento", FileMode.Open, FileAccess.Write);
        }

        void Envia(byte[] bytes)
        {
            equipamento.Write(bytes, 0, bytes.Length);
            // Flushing pushes the bytes to the terminal at once, rather than leaving them in the
            // FileStream buffer.
            equipamento.Flush();
        }

        // Registros montados pelos layouts de Resultado.cs
        static int Bytes(byte[] r, int p, int quantidade, params int[] valores)
        {
            // Only the given values are written. The rest of the quantidade slots keep the zeros
            // of the new array. Example: Bytes(r, 67, 5, 1, 0) sets r[67]=1 and r[68]=0 and
            // returns 72.
            for (int i = 0; i < valores.Length; i++) r[p + i] = (byte)valores[i];
            return p + quantidade;
        }

        static int Palavras(byte[] r, int p, int quantidade, params int[] valores)
        {
            // Each value is a 16-bit little-endian word, low byte first: 1250 becomes 0xE2, 0x04.
            // Palavras(r, 47, 5, 1000, 1250) returns 57, reserving five words.
            for (int i = 0; i < valores.Length; i++) { r[p + 2 * i] = (byte)valores[i]; r[p + 2 * i + 1] = (byte)(valores[i] >> 8); }
            return p + 2 * quantidade;
        }

        /// <summary>
        /// No terminator is written, so the text depends on the bytes after it being zero.
        /// </summary>
        static void Texto(byte[] r, int p, string texto) { Encoding.ASCII.GetBytes(texto).CopyTo(r, p); }

        /// <summary>
        /// The type text always goes at offset 0. At p come the byte 3, then one byte per
        /// count/order value, then seven fixed bytes. Cabecalho(r, "31104", 5, 1, 2, 2, 1) fills
        /// r[5..16] and returns 17, which is campos + 12 where HG371 writes the id.
        /// </summary>
        static int Cabecalho(byte[] r, string tipo, int p, params int[] quantidadesEOrdens)
        {
            Texto(r, 0, tipo);
            p = Bytes(r, p, 1, 3);
            p = Bytes(r, p, quantidadesEOrdens.Length, quantidadesEOrdens);
            return Bytes(r, p, 7, 1, 5, 3, 24, 9, 7, 2);
        }

        /// <summary>
        /// The block takes 11 bytes: a flag byte, four words (220, 1500, 330, 300) and two trailing
        /// bytes. This is why HG371 checks p + 11.
        /// </summary>
        static void TF(byte[] r, int p)
        {
            p = Bytes(r, p, 1, 1);
            p = Palavras(r, p, 4, 220, 1500, 330, 300);
            Bytes(r, p, 2, 0xF6, 1);
        }

        // HG371: ensaio 3, 2 medidas HP (ordem 1), 1 medida GB (ordem 2), aprovado
        static byte[] HG371(int tamanho, string tipo, int campos, int tamanhoId, int medidas, bool byteNaoUsado, string id = "AB/12")
        {
            // V104 trace: id at 17 and "Ensaio" at 37. Words run 47→57→67, bytes 67→72, the unused
            // byte gives 73, words 73→83→93, bytes 93→98, and TF goes at 98 to 109. The 83-byte
            // "37" layout ends exactly at 83, so it has no TF. The 94-byte one fits TF from 83 to
            // 94.
            byte[] r = new byte[tamanho];
            Cabecalho(r, tipo, campos, 1, 2, 2, 1);
            Texto(r, campos + 12, id);
            Texto(r, campos + 12 + tamanhoId, "Ensaio");
            int p = Palavras(r, medidas, 5, 1000, 1250);
            p = Palavras(r, p, 5, 20, 45);
            p = Bytes(r, p, 5, 1, 0);
            if (byteNaoUsado) p++;
            p = Palavras(r, p, 5, 250);
            p = Palavras(r, p, 5, 80);
            p = Bytes(r, p, 5, 1);
            if (p + 11 <= tamanho) TF(r, p);
            return r;
        }

        static byte[] V104(string id = "AB/12") { return HG371(128, "31104", 5, 20, 47, true, id); }

        [Fact]
        public void IniciaLeCfgEGravaAoSair()
        {
            // The three cfg lines map to Combo(1), Combo(3) and Combo(2), in that order, as
            // checked here and when the file is written back after leaving.
            Abre("0", "3", "2");
            Assert.Equal("Registrador - 1.17", form.Text);
            Assert.Equal(new[] { 0, 3, 2 }, new[] { Combo(1).SelectedIndex, Combo(3).SelectedIndex, Combo(2).SelectedIndex });
            Combo(3).SelectedIndex = 5;
            Clica(0, "Sair");
            Assert.True(form.IsDisposed);
            Assert.Equal(new[] { "0", "5", "2" }, File.ReadAllLines("cfg"));

            File.Delete("cfg");
            Abre();
            Assert.Equal(new[] { 0, 0, 0 }, new[] { Combo(1).SelectedIndex, Combo(3).SelectedIndex, Combo(2).SelectedIndex });
            Clica(0, "Sair");

            // Sem o log o programa avisa e ainda fecha, como numa execução nova
            File.Delete("log");
            // A directory named log stops the log file from being opened. Clearing Debug.logSR by
            // reflection makes this same process try to open it again.
            Directory.CreateDirectory("log");
            typeof(Form1).Assembly.GetType("SELRALIO.Debug").GetField("logSR", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Abre();
            Clica(0, "Sair");
            Assert.True(form.IsDisposed);
            Assert.Equal(new[] { "O arquivo de log não pode ser aberto." }, mensagens);
        }

        [Fact]
        public void LimparReproduzEntranDat()
        {
            Abre();
            byte[] errado = V104();
            // Changing byte 1 of the type text makes the middle record unrecognized. One error
            // message plus two approved results shows that the third record is still decoded after
            // it.
            errado[1] = (byte)'9';
            Replay(V104(), errado, V104());

            Assert.Equal(new[] { "Erro - pacote não reconhecido" }, mensagens);
            Aguarda(() => Conta(Janela(), "Resultado final: Aprovado") == 2);
            foreach (string texto in new[] { Janela(), Resultados() })
            {
                Assert.Equal(2, Conta(texto, "HG371 - Relatório de ensaio - Ensaio3"));
                Assert.Contains("Rigidez medida 2: 1250V  4.5mA  RE  I>Imax", texto);
                Assert.Contains("Aterramento medida 1: 25A  80mR  OK", texto);
                Assert.Contains("Ensaio funcional: 220V  1.500A  330VA  300W  -0.10FP  OK", texto);
                Assert.Contains("Resultado final: Aprovado", texto);
            }
        }

        [Fact]
        public void ArmazenaEmCsvEPorId()
        {
            Abre();
            // Index 1 writes resultados.csv: a header plus one line per record, and the lines are
            // equal because the records are.
            Combo(2).SelectedIndex = 1;
            Replay(V104(), V104());
            string[] csv = File.ReadAllLines("resultados/resultados.csv");
            Assert.Equal(3, csv.Length);
            Assert.StartsWith("Equipamento;Descricao;Identificacao;Data;Hora;", csv[0]);
            Assert.StartsWith("HG371;Ensaio", csv[1]);
            Assert.Equal(csv[1], csv[2]);

            // Index 2 writes one txt file per id, with "/" in "AB/12" showing up as "_" in the
            // file name.
            Combo(2).SelectedIndex = 2;
            Replay(V104("AB/12"));
            Assert.Contains("Rigidez medida 2", File.ReadAllText(Directory.GetFiles("resultados", "AB_12*.txt").Single()));
        }

        [Fact]
        public void DecodificaLayoutsAntigosDoHG371()
        {
            Abre();
            Replay(HG371(128, "31102", 5, 10, 37, false));
            // In the "31102" layout the same current word 45 is expected as 45mA, while the 31104
            // layout shows 4.5mA.
            Aguarda(() => Janela().Contains("Rigidez medida 2: 1250V  45mA  RE  I>Imax"));

            Combo(3).SelectedIndex = 5;
            Replay(HG371(94, "37", 2, 10, 33, false));
            Assert.Contains("Rigidez medida 2: 1250V  4.5mA  RE", Resultados());
            // The same TF bytes that read -0.10FP in other layouts are expected here as 2.46FP.
            Assert.Contains("Ensaio funcional: 220V  1.500A  330VA  300W  2.46FP  OK", Resultados());
        }

        [Fact]
        public void DecodificaRegistroDaFamiliaHGI7000ComOsQuatroBlocos()
        {
            byte[] r = new byte[512];
            // Starting at offset 5 with eight count/order bytes, the header ends at 5+1+8+7 = 21.
            // That is where the id goes, with the description at 41.
            int p = Cabecalho(r, "71100", 5, 2, 2, 2, 2, 2, 1, 3, 4);
            Texto(r, 21, "ID-7100");
            Texto(r, 41, "Bancada");
            p = Palavras(r, 61, 10, 1000, 1250);
            p = Palavras(r, p, 10, 20, 45);
            p = Bytes(r, p, 10, 0, 1);
            p = Palavras(r, p, 10, 250, 100);
            p = Palavras(r, p, 10, 80, 120);
            p = Bytes(r, p, 10, 0, 2);
            // The leakage block starts with a single supply-voltage word, followed by 50-entry
            // blocks.
            p = Palavras(r, p, 1, 230);
            p = Palavras(r, p, 50, 300, 350);
            p = Palavras(r, p, 50, 10, 12);
            p = Bytes(r, p, 50, 0, 2);
            p = Palavras(r, p, 10, 500, 500);
            p = Palavras(r, p, 10, 200, 50);
            p = Bytes(r, p, 10, 0, 1);
            TF(r, p);

            Abre();
            Combo(3).SelectedIndex = 2;
            Combo(2).SelectedIndex = 1;
            Replay(r);
            Aguarda(() => Janela().Contains("Resultado final"));
            string janela = Janela();
            foreach (string linha in new[] { "HP7100 - Relatório de ensaio", "Rigidez medida 2: 1250V  4.5mA  RE  I>Imax", "Aterramento medida 2: 10A  120mR  RE  R<Rmin",
                "Ensaio de corrente de fuga. Alimentação: 230V", "Fuga medida 1: 300uA CA  10uA CC   OK", "Fuga medida 2: 350uA CA  12uA CC   RE I<Imin",
                "Isolacao medida 2: 500V  50R  RE  R>Rmax", "Ensaio funcional: 220V  1.500A  330VA  300W  -0.10FP  OK" })
                Assert.Contains(linha, janela);
            // Checks that the window lists the blocks in the order Rigidez, Aterramento, Fuga,
            // Isolacao.
            Assert.True(janela.IndexOf("Rigidez") < janela.IndexOf("Aterramento") && janela.IndexOf("Aterramento") < janela.IndexOf("Fuga") && janela.IndexOf("Fuga") < janela.IndexOf("Isolacao"));

            string[] csv = File.ReadAllLines("resultados/resultados.csv");
            Assert.Equal(2, csv.Length);
            Assert.Matches("^HP7100;Bancada.*;HP1;1000;2;OK; ;HP2;1250;4.5;RE;I>Imax;GB1;.*;GB2;10;120;RE;R<Rmin;LC1;230;300;10;OK; ;LC2;230;350;12;RE;I<Imin;IR1;500;200;OK; ;IR2;500;50;RE;R>Rmax;TF;220;1.5;330;300;-0.1;OK;Aprovado;$", csv[1]);
        }

        [Fact]
        public void RecebePelaUsb()
        {
            string dispositivo = Path.Combine(pasta, "equipamento.usb");
            // The variable must be set before Abre so that USBLib finds it when connecting.
            Environment.SetEnvironmentVariable("USB_DISPOSITIVO", dispositivo);
            Abre("0", "0", "0");
            Aguarda(() => Status() == "Porta USB aberta - Equipamento não detectado");
            // The file is created only after the form is open, so the half-second monitor sees it
            // arrive and reports the device as detected.
            File.WriteAllBytes(dispositivo, new byte[0]);
            Aguarda(() => Status() == "Porta USB aberta - Equipamento detectado");
            Assert.False(Item(1, "Conectar").Enabled);

            // FileShare.ReadWrite is needed because the program keeps its own read handle open.
            // The 128 bytes arrive as two 64-byte reports.
            using (FileStream usb = new FileStream(dispositivo, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                usb.Write(V104(), 0, 128);
            Aguarda(() => Resultados().Contains("Resultado final: Aprovado") && Janela().Contains("Resultado final: Aprovado"));

            Clica(1, "Desconectar");
            Assert.Equal("Desconectado", Status());
            Assert.True(Item(1, "Conectar").Enabled);
            // After Desconectar, the reading thread must finish within 5 s.
            Thread leitura = (Thread)typeof(Form1).GetField("threadUSB", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            Assert.True(leitura.Join(5000));
        }

        [Fact]
        public void RecebeHG371AntigoPelaUsbEmTresRelatorios()
        {
            string dispositivo = Path.Combine(pasta, "equipamento.usb");
            Environment.SetEnvironmentVariable("USB_DISPOSITIVO", dispositivo);
            // A 192-byte record is exactly three 64-byte reports. Both copies are in the file
            // before the form opens, so the device is found at connection time.
            byte[] r = HG371(192, "37", 2, 10, 33, false);
            File.WriteAllBytes(dispositivo, r.Concat(r).ToArray());
            Abre("0", "6", "0");
            Aguarda(() => Conta(Resultados(), "Resultado final") == 2);
            Assert.Contains("Rigidez medida 2: 1250V  4.5mA  RE  I>Imax", Resultados());
        }

        [Fact]
        public void RecebePelaSerial()
        {
            Socat();
            // COM2 não existe: o programa avisa e guarda a escolha
            Abre("2", "0", "0");
            Assert.Equal(2, Combo(1).SelectedIndex);
            Clica(1, "Conectar");
            Assert.Equal(new[] { "Erro ao abrir a porta serial COM2", "Erro ao abrir a porta serial COM2" }, mensagens);

            Combo(1).SelectedIndex = 1;
            Clica(1, "Conectar");
            Assert.Equal("Porta serial aberta: COM1", Status());
            Envia(V104());
            Aguarda(() => Resultados().Contains("Resultado final: Aprovado") && Janela().Contains("Resultado final: Aprovado"));

            // HG371 antigo: 83 bytes por registro, o seguinte pode chegar na mesma leitura
            Combo(3).SelectedIndex = 6;
            byte[] segundo = HG371(83, "37", 2, 10, 33, false, "ID-2");
            Envia(HG371(83, "37", 2, 10, 33, false, "ID-1").Concat(segundo.Take(20)).ToArray());
            // The first 20 bytes of the second record are already received, but ID-2 is only
            // expected once the rest arrives.
            Aguarda(() => Resultados().Contains("ID-1"));
            Envia(segundo.Skip(20).ToArray());
            Aguarda(() => Resultados().Contains("ID-2"));
            Clica(1, "Desconectar");
            Assert.Equal("Desconectado", Status());
        }

        [Fact]
        public void DebugRegistraOsBytesRecebidosSemDecodificar()
        {
            // debug.log is created empty before the form opens, and the form then reports that
            // debug is enabled.
            File.WriteAllText("debug.log", "");
            Socat();
            try
            {
                Abre("1", "0", "0");
                Assert.Equal(new[] { "Debug dos bytes recebidos habilitado." }, mensagens);
                Envia(Encoding.ASCII.GetBytes("31A"));
                Stopwatch relogio = Stopwatch.StartNew();
                // No result is produced to wait for, so the test just pumps messages for one
                // second.
                Aguarda(() => relogio.ElapsedMilliseconds > 1000);
                form.Close();

                string[] linhas = File.ReadAllLines("debug.log");
                // Each byte is logged as hex, three-digit decimal and character. debug2.log keeps
                // the raw bytes, and the empty resultados folder shows nothing was decoded.
                Assert.EndsWith("0x33 051 '3'", linhas[0]);
                Assert.EndsWith("0x31 049 '1'", linhas[1]);
                Assert.EndsWith("0x41 065 'A'", linhas[2]);
                Assert.Equal(Encoding.ASCII.GetBytes("31A"), File.ReadAllBytes("debug2.log"));
                Assert.Empty(Directory.GetFiles("resultados"));
            }
            finally
            {
                // O modo debug fica ligado no processo; o programa só o liga uma vez por execução
                typeof(Form1).Assembly.GetType("SELRALIO.Debug").GetField("escreveBytesRecebidos").SetValue(null, false);
            }
        }
    }
}
