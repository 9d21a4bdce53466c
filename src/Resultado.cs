/*
 * Decodes one stored test record from a byte array into fields, then reports it. One of the
 * extraiDeBuffer methods must run first: each reads its own fixed byte layout, mostly with
 * little-endian 16-bit values and currents scaled by 10 or 1000, and fills the shared counts and
 * arrays. geraTexto then prints the record line by line through the owning form, with blocks
 * ordered by their *_ordem values. geraCSV appends the same data as one semicolon-separated row to
 * resultados/resultados.csv. A decoder writes only the fields its layout carries, so on a reused
 * instance the other fields keep what an earlier decode stored.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace SELRALIO
{
    /// <summary>
    /// Holds one decoded record. The per-step arrays are sized for the largest layout: 10 steps per
    /// block, and 50 for leakage. The HG371 decoders fill only the first 5 slots of each array.
    /// </summary>
    class Resultado
    {
        /// <summary>
        /// Array capacities. The report loops expect each count read from the buffer to be no
        /// larger than these.
        /// </summary>
        const int HP_MEDIDAS_POR_ENSAIO=10;
        const int GB_MEDIDAS_POR_ENSAIO=10;
        const int LC_MEDIDAS_POR_ENSAIO=50;
        const int IR_MEDIDAS_POR_ENSAIO = 10;
        
        /// <summary>
        /// Steps per block in the HG371 layouts. Those decoders read exactly this many of each
        /// field, filling slots 0 to 4.
        /// </summary>
        const int HP_MEDIDAS_POR_ENSAIO_HG371=5;
        const int GB_MEDIDAS_POR_ENSAIO_HG371=5;
        
	/// <summary>
	/// Steps per block in the HGI7000 layout. All of them are read whatever the count fields say;
	/// the counts only limit what the reports print.
	/// </summary>
	const int HP_MEDIDAS_POR_ENSAIO_PRIVARIA7000=10;
        const int GB_MEDIDAS_POR_ENSAIO_PRIVARIA7000=10;
        const int LC_MEDIDAS_POR_ENSAIO_PRIVARIA7000=50;
        const int IR_MEDIDAS_POR_ENSAIO_PRIVARIA7000=10;

        /// <summary>
        /// Result codes of the HGI7000 layout, one byte per step. Code 0 passes, and codes 1 and 2
        /// fail with an upper or lower limit reason.
        /// </summary>
        const int PRIVARIA7000_HP_RESULT_APROVADO=0;
        const int PRIVARIA7000_HP_RESULT_REPROVADO_IMAX=1;
        const int PRIVARIA7000_HP_RESULT_REPROVADO_IMIN=2;
        
        const int PRIVARIA7000_GB_RESULT_APROVADO=0;
        const int PRIVARIA7000_GB_RESULT_REPROVADO_RMAX=1;
        const int PRIVARIA7000_GB_RESULT_REPROVADO_RMIN=2;
        
        const int PRIVARIA7000_LC_RESULT_APROVADO=0;
        const int PRIVARIA7000_LC_RESULT_REPROVADO_IMAX=1;
        const int PRIVARIA7000_LC_RESULT_REPROVADO_IMIN=2;

        const int PRIVARIA7000_IR_RESULT_APROVADO = 0;
        const int PRIVARIA7000_IR_RESULT_REPROVADO_RMAX = 1;
        const int PRIVARIA7000_IR_RESULT_REPROVADO_RMIN = 2;

        /// <summary>
        /// Owning form, used for Invoke, the equipment combo box, writeRichTextLine and
        /// pai.arquivo.
        /// </summary>
        Form1 pai;
        /// <summary>
        /// Header bytes: memory slot, then the step count of each block, then each block's report
        /// position.
        /// </summary>
        int pos_memoria_ensaio;
        int gb_quant_medidas;
        int hp_quant_medidas;
        int lc_quant_medidas;
        int ir_quant_medidas;
        int gb_ordem;
        int hp_ordem;
        int lc_ordem;
        int ir_ordem;

        /// <summary>
        /// HP step data: voltage as a raw 16-bit integer, current (divided by 10 in most decoders,
        /// so raw 153 gives 15.3), pass flag and failure reason text.
        /// </summary>
        int[] hp_medidas_tensao=new int[HP_MEDIDAS_POR_ENSAIO];
        double[] hp_medidas_corrente = new double[HP_MEDIDAS_POR_ENSAIO];
        bool[] hp_medidas_resultado = new bool[HP_MEDIDAS_POR_ENSAIO];
        string[] hp_medidas_resultado_motivo = new string[HP_MEDIDAS_POR_ENSAIO];

        double[] gb_medidas_corrente = new double[GB_MEDIDAS_POR_ENSAIO];
        int[] gb_medidas_resistencia = new int[GB_MEDIDAS_POR_ENSAIO];
        bool[] gb_medidas_resultado = new bool[GB_MEDIDAS_POR_ENSAIO];
        string[] gb_medidas_resultado_motivo = new string[GB_MEDIDAS_POR_ENSAIO];


        /// <summary>
        /// Leakage values are raw unsigned 16-bit integers. lc_valim is the supply voltage, printed
        /// once per leakage block.
        /// </summary>
        int[] lc_medidas_ca = new int[LC_MEDIDAS_POR_ENSAIO];
        int[] lc_medidas_cc = new int[LC_MEDIDAS_POR_ENSAIO];
        bool[] lc_medidas_resultado = new bool[LC_MEDIDAS_POR_ENSAIO];
        string[] lc_medidas_resultado_motivo = new string[LC_MEDIDAS_POR_ENSAIO];
        int lc_valim;


        int[] ir_medidas_tensao = new int[IR_MEDIDAS_POR_ENSAIO];
        int[] ir_medidas_resistencia = new int[IR_MEDIDAS_POR_ENSAIO];
        bool[] ir_medidas_resultado = new bool[IR_MEDIDAS_POR_ENSAIO];
        string[] ir_medidas_resultado_motivo = new string[IR_MEDIDAS_POR_ENSAIO];
        
        /// <summary>
        /// One byte each, printed without zero padding.
        /// </summary>
        bool resultado_final;
        int dia;
        int mes;
        int ano;
        int hora;
        int minuto;
        int segundo;
        /// <summary>
        /// Both strings keep the full fixed width of their buffer field, padding bytes included,
        /// because the char array is turned into a string whole.
        /// </summary>
        public string id;
        public string descricao;

        /// <summary>
        /// TF block: enable flag, voltage, current in thousandths before scaling, two signed 16-bit
        /// powers, power factor in hundredths before scaling, and pass flag.
        /// </summary>
        bool tf_habilitado;
        UInt32 tf_v;
        double tf_i;
        int tf_pap;
        int tf_pat;
        double tf_fp;
        bool tf_result;        

        /// <summary>
        /// Only stores the form. Until a decoder runs, counts and orders are 0, flags are false and
        /// strings are null, so a report shows no blocks and a failed final result.
        /// </summary>
        public Resultado(Form1 _pai)
        {
            pai = _pai;
        }

        /// <summary>
        /// Oldest layout: header at bytes 2 to 13, a 10-byte id at 14 and a 9-byte description at
        /// 24. Measurements start at 33 and are addressed as ponteiro plus i*2, with ponteiro moved
        /// on after each loop; the last byte read is 82. There is no TF block, so the tf fields
        /// keep their earlier values.
        /// </summary>
        public void extraiDeBufferHG371Antigo(byte[] buffer)
        {
            int ponteiro = 0;
            
            // Bytes 0 and 1 are not read by this decoder.
            pos_memoria_ensaio = buffer[2];
            gb_quant_medidas = buffer[3];
            hp_quant_medidas = buffer[4];
            gb_ordem = buffer[5];
            hp_ordem = buffer[6];
            resultado_final = (buffer[7] == 1);
            dia = buffer[8];
            mes = buffer[9];
            ano = buffer[10];
            hora = buffer[11];
            minuto = buffer[12];
            segundo = buffer[13];
            char[] temp_c;
            temp_c = new char[10];
            // Each byte becomes one char, and the string keeps all 10 chars, including trailing
            // zeros.
            Array.Copy(buffer, 14, temp_c, 0, 10);            
            id =(new string(temp_c));
            temp_c = new char[9];
            Array.Copy(buffer, 24, temp_c, 0, 9);
            descricao = (new string(temp_c));
            ponteiro = 33;
            for (int i = 0; i < HP_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                // Little-endian 16-bit value: the low byte plus the high byte shifted by 8. For
                // example, bytes 0x2C 0x01 give 44 + 256 = 300.
                hp_medidas_tensao[i] = buffer[ponteiro + (i * 2)];
                hp_medidas_tensao[i] += (UInt16)(buffer[ponteiro + 1 + (i * 2)] << 8);
            }

            // Two bytes per step, so HP voltages span bytes 33 to 42 and currents start at 43.
            ponteiro += (HP_MEDIDAS_POR_ENSAIO_HG371 * 2);
            
            for (int i = 0; i < HP_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                hp_medidas_corrente[i] = buffer[ponteiro + (i * 2)];
                hp_medidas_corrente[i] += (UInt16)(buffer[ponteiro + 1 + (i * 2)] << 8);
                // Current is sent in tenths: raw 153 becomes 15.3.
                hp_medidas_corrente[i] = hp_medidas_corrente[i] / 10.0;
            }

            ponteiro += (HP_MEDIDAS_POR_ENSAIO_HG371 * 2);
            for (int i = 0; i < HP_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                // Here only the byte value 1 counts as a pass, while in the HGI7000 codes 0
                // passes.
                hp_medidas_resultado[i] = ((buffer[ponteiro + i]) == 1);
                // The reason is set for every step, pass or fail; the reports show it only for a
                // failure.
                hp_medidas_resultado_motivo[i] = "I>Imax";                
            }

            // One byte per HP result, so GB currents start at 33 + 10 + 10 + 5 = 58.
            ponteiro += (HP_MEDIDAS_POR_ENSAIO_HG371);


            for (int i = 0; i < GB_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                gb_medidas_corrente[i] = buffer[ponteiro + (i * 2)];
                gb_medidas_corrente[i] += (UInt16)(buffer[ponteiro + 1 + (i * 2)] << 8);
                gb_medidas_corrente[i] = gb_medidas_corrente[i] / 10.0;
            }

            ponteiro += (GB_MEDIDAS_POR_ENSAIO_HG371 * 2);

            for (int i = 0; i < GB_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                gb_medidas_resistencia[i] = buffer[ponteiro + (i * 2)];
                gb_medidas_resistencia[i] += (UInt16)(buffer[ponteiro + 1 + (i * 2)] << 8);
            }

            // The GB results occupy bytes 78 to 82, the last ones this decoder reads.
            ponteiro += (GB_MEDIDAS_POR_ENSAIO_HG371*2);
            for (int i = 0; i < GB_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                gb_medidas_resultado[i] = ((buffer[ponteiro + i]) == 1);
                gb_medidas_resultado_motivo[i] = "R>Rmax";
                
            }
 
        }

        /// <summary>
        /// Same header and measurement layout as extraiDeBufferHG371Antigo, except that the
        /// description is 8 bytes and byte 32 is skipped. After the GB results at 78 to 82 comes an
        /// 11-byte TF block at 83 to 93.
        /// </summary>
        public void extraiDeBufferHG371_v008_v011(byte[] buffer)
        {
            int ponteiro = 0;

            pos_memoria_ensaio = buffer[2];
            gb_quant_medidas = buffer[3];
            hp_quant_medidas = buffer[4];
            gb_ordem = buffer[5];
            hp_ordem = buffer[6];
            resultado_final = (buffer[7] == 1);
            dia = buffer[8];
            mes = buffer[9];
            ano = buffer[10];
            hora = buffer[11];
            minuto = buffer[12];
            segundo = buffer[13];
            char[] temp_c;
            temp_c = new char[10];
            Array.Copy(buffer, 14, temp_c, 0, 10);
            id = (new string(temp_c));
            temp_c = new char[8];
            Array.Copy(buffer, 24, temp_c, 0, 8);
            descricao = (new string(temp_c));
            ponteiro = 33;
            for (int i = 0; i < HP_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                hp_medidas_tensao[i] = buffer[ponteiro + (i * 2)];
                hp_medidas_tensao[i] += (UInt16)(buffer[ponteiro + 1 + (i * 2)] << 8);
            }

            ponteiro += (HP_MEDIDAS_POR_ENSAIO_HG371 * 2);

            for (int i = 0; i < HP_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                hp_medidas_corrente[i] = buffer[ponteiro + (i * 2)];
                hp_medidas_corrente[i] += (UInt16)(buffer[ponteiro + 1 + (i * 2)] << 8);
                hp_medidas_corrente[i] = hp_medidas_corrente[i] / 10.0;
            }

            ponteiro += (HP_MEDIDAS_POR_ENSAIO_HG371 * 2);
            for (int i = 0; i < HP_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                hp_medidas_resultado[i] = ((buffer[ponteiro + i]) == 1);
                hp_medidas_resultado_motivo[i] = "I>Imax";
            }

            ponteiro += (HP_MEDIDAS_POR_ENSAIO_HG371);


            for (int i = 0; i < GB_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                gb_medidas_corrente[i] = buffer[ponteiro + (i * 2)];
                gb_medidas_corrente[i] += (UInt16)(buffer[ponteiro + 1 + (i * 2)] << 8);
                gb_medidas_corrente[i] = gb_medidas_corrente[i] / 10.0;
            }

            ponteiro += (GB_MEDIDAS_POR_ENSAIO_HG371 * 2);

            for (int i = 0; i < GB_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                gb_medidas_resistencia[i] = buffer[ponteiro + (i * 2)];
                gb_medidas_resistencia[i] += (UInt16)(buffer[ponteiro + 1 + (i * 2)] << 8);
            }

            ponteiro += (GB_MEDIDAS_POR_ENSAIO_HG371 * 2);
            for (int i = 0; i < GB_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                gb_medidas_resultado[i] = ((buffer[ponteiro + i]) == 1);
                gb_medidas_resultado_motivo[i] = "R>Rmax";
            }
            // ponteiro moves past the GB results so the TF block can be read from byte 83.
            ponteiro += GB_MEDIDAS_POR_ENSAIO_HG371;

            tf_habilitado = (buffer[ponteiro++] == 1);
            // tf_v is an unsigned 16-bit value from bytes 84 and 85.
            tf_v = buffer[ponteiro++];
            tf_v += (UInt16)(buffer[ponteiro++] << 8);
            
            UInt16 caux;

            // Current in thousandths: raw 1234 becomes 1.234.
            caux = buffer[ponteiro++];
            caux += (UInt16)((buffer[ponteiro++] << 8));
            tf_i = caux;
            tf_i /= 1000;

            tf_pap = buffer[ponteiro++];
            // Casting the shifted high byte to Int16 makes the sum signed in the default unchecked
            // context. For example, bytes 0x38 0xFF give 56 + (-256) = -200.
            tf_pap += (Int16)(buffer[ponteiro++] << 8);

            tf_pat = buffer[ponteiro++];
            tf_pat += (Int16)(buffer[ponteiro++] << 8);

            // The power factor byte is read as unsigned here, 0 to 255, so 246 gives 2.46.
            // extraiDeBufferTF reads the same byte as signed.
            Int16 fpaux;
            fpaux = buffer[ponteiro++];
            tf_fp = fpaux;
            tf_fp/=100;

            // The last byte read is 93.
            tf_result = (buffer[ponteiro++] == 1);
        }

        /// <summary>
        /// Header moved up by three bytes (memory slot at 5), a 10-byte id at 17 and an 8-byte
        /// description at 27; bytes 35 and 36 are skipped. Each loop advances ponteiro on every
        /// byte read instead of using i*2 offsets, so the blocks chain directly. Measurements start
        /// at 37, the GB results end at 71, and the TF block follows at 72 to 82.
        /// </summary>
        public void extraiDeBufferHG371_v100_v103(byte[] buffer)
        {
            int ponteiro = 0;
            
            pos_memoria_ensaio = buffer[5];
            gb_quant_medidas = buffer[6];
            hp_quant_medidas = buffer[7];
            gb_ordem = buffer[8];
            hp_ordem = buffer[9];
            resultado_final = (buffer[10] == 1);
            dia = buffer[11];
            mes = buffer[12];
            ano = buffer[13];
            hora = buffer[14];
            minuto = buffer[15];
            segundo = buffer[16];
            char[] temp_c;
            temp_c = new char[10];
            Array.Copy(buffer, 17, temp_c, 0, 10);            
            id =(new string(temp_c));
            temp_c = new char[8];
            Array.Copy(buffer, 27, temp_c, 0, 8);
            descricao = (new string(temp_c));
            ponteiro = 37;
            for (int i = 0; i < HP_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                hp_medidas_tensao[i] = buffer[ponteiro++];
                hp_medidas_tensao[i] += (UInt16)(buffer[ponteiro++] << 8);
            }
            // HP current keeps its raw integer value in this layout. GB current below is divided
            // by 10.
            for (int i = 0; i < HP_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                hp_medidas_corrente[i] = buffer[ponteiro++];
                hp_medidas_corrente[i] += (UInt16)(buffer[ponteiro++] << 8);
            }
            for (int i = 0; i < HP_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                hp_medidas_resultado[i] = ((buffer[ponteiro++]) == 1);
                hp_medidas_resultado_motivo[i] = "I>Imax";                
            }
            for (int i = 0; i < GB_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                gb_medidas_corrente[i] = buffer[ponteiro++];
                gb_medidas_corrente[i] += (UInt16)(buffer[ponteiro++] << 8);
                gb_medidas_corrente[i] = gb_medidas_corrente[i] / 10.0;
            }
            for (int i = 0; i < GB_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                gb_medidas_resistencia[i] = buffer[ponteiro++];
                gb_medidas_resistencia[i] += (UInt16)(buffer[ponteiro++] << 8);
            }
            for (int i = 0; i < GB_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                gb_medidas_resultado[i] = (buffer[ponteiro++] == 1);
                gb_medidas_resultado_motivo[i] = "R>Rmax";               
            }
            // Same TF decoding as extraiDeBufferHG371_v008_v011, with the power factor read as
            // unsigned.
            tf_habilitado = (buffer[ponteiro++] == 1);
            tf_v = buffer[ponteiro++];
            tf_v += (UInt16)(buffer[ponteiro++] << 8);
            UInt16 caux;

            caux = buffer[ponteiro++];
            caux += (UInt16)((buffer[ponteiro++] << 8));
            tf_i = caux;
            tf_i /= 1000;

            tf_pap = buffer[ponteiro++];
            tf_pap += (Int16)(buffer[ponteiro++] << 8);

            tf_pat = buffer[ponteiro++];
            tf_pat += (Int16)(buffer[ponteiro++] << 8);

            Int16 fpaux;
            fpaux = buffer[ponteiro++];
            tf_fp = fpaux;
            tf_fp/=100;

            tf_result = (buffer[ponteiro++] == 1);
        }

        /// <summary>
        /// Like extraiDeBufferHG371_v100_v103, but with a 20-byte id at 17, an 8-byte description
        /// at 37, bytes 45 and 46 skipped, and one unused byte between the HP and GB blocks. The HP
        /// block spans 47 to 71, the GB block 73 to 97, and the TF block 98 to 108.
        /// </summary>
        public void extraiDeBufferHG371_v104(byte[] buffer)
        {
            int ponteiro = 0;

            pos_memoria_ensaio = buffer[5];
            gb_quant_medidas = buffer[6];
            hp_quant_medidas = buffer[7];
            gb_ordem = buffer[8];
            hp_ordem = buffer[9];
            resultado_final = (buffer[10] == 1);
            dia = buffer[11];
            mes = buffer[12];
            ano = buffer[13];
            hora = buffer[14];
            minuto = buffer[15];
            segundo = buffer[16];
            char[] temp_c;
            temp_c = new char[20];
            Array.Copy(buffer, 17, temp_c, 0, 20);
            id = (new string(temp_c));
            temp_c = new char[8];
            Array.Copy(buffer, 37, temp_c, 0, 8);
            descricao = (new string(temp_c));
            ponteiro = 47;
            for (int i = 0; i < HP_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                hp_medidas_tensao[i] = buffer[ponteiro++];
                hp_medidas_tensao[i] += (UInt16)(buffer[ponteiro++] << 8);
            }
            for (int i = 0; i < HP_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                hp_medidas_corrente[i] = buffer[ponteiro++];
                hp_medidas_corrente[i] += (UInt16)(buffer[ponteiro++] << 8);
                hp_medidas_corrente[i] = hp_medidas_corrente[i] / 10.0;
            }
            for (int i = 0; i < HP_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                hp_medidas_resultado[i] = ((buffer[ponteiro++]) == 1);
                hp_medidas_resultado_motivo[i] = "I>Imax";
            }
            ponteiro++;//byte nao usado
            for (int i = 0; i < GB_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                gb_medidas_corrente[i] = buffer[ponteiro++];
                gb_medidas_corrente[i] += (UInt16)(buffer[ponteiro++] << 8);
                gb_medidas_corrente[i] = gb_medidas_corrente[i] / 10.0;
            }
            for (int i = 0; i < GB_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                gb_medidas_resistencia[i] = buffer[ponteiro++];
                gb_medidas_resistencia[i] += (UInt16)(buffer[ponteiro++] << 8);
            }
            for (int i = 0; i < GB_MEDIDAS_POR_ENSAIO_HG371; i++)
            {
                gb_medidas_resultado[i] = (buffer[ponteiro++] == 1);
                gb_medidas_resultado_motivo[i] = "R>Rmax";
            }
            // Here ponteiro is 47 + 10 + 10 + 5 + 1 + 10 + 10 + 5 = 98.
            extraiDeBufferTF(buffer, ponteiro);
        }

        /// <summary>
        /// TF block of v1.04 and of the HGI7000 family, 11 bytes from ponteiro.
        /// </summary>
        void extraiDeBufferTF(byte[] buffer, int ponteiro)
        {
            // ponteiro is a copy, so advancing it here does not move the caller's index. The block
            // reads bytes ponteiro to ponteiro + 10.
            tf_habilitado = (buffer[ponteiro++] == 1);
            tf_v = buffer[ponteiro++];
            tf_v += (UInt16)(buffer[ponteiro++] << 8);
            UInt16 caux;

            caux = buffer[ponteiro++];
            caux += (UInt16)((buffer[ponteiro++] << 8));
            tf_i = caux;
            tf_i /= 1000;

            // Powers are signed 16-bit: the Int16 cast turns a high byte of 0x80 or above into a
            // negative contribution.
            tf_pap = buffer[ponteiro++];
            tf_pap += (Int16)(buffer[ponteiro++] << 8);

            tf_pat = buffer[ponteiro++];
            tf_pat += (Int16)(buffer[ponteiro++] << 8);

            SByte fpaux;
            // The power factor byte is signed here. For example, 0xF6 becomes -10 and then -0.10,
            // where the unsigned reading in the other decoders gives 2.46.
            fpaux = (SByte)buffer[ponteiro++];
            tf_fp = fpaux;
            tf_fp /= 100;

            tf_result = (buffer[ponteiro++] == 1);
        }

        /// <summary>
        /// HGI7000, HP7100, GBT7200 and LCT7300 layout, 512 bytes. Memory slot at 5, counts at 6-9
        /// (GB, HP, LC, IR), orders at 10-13 (same sequence), final result at 14, date and time at
        /// 15-20, id 20 bytes at 21 and description 20 bytes at 41. From 61 come the HP, GB, LC and
        /// IR blocks with all their steps, then the TF block. Each step passes when its result
        /// code is _APROVADO; the other codes give the failure reason.
        /// </summary>
        public void extraiDeBufferHGI7000(byte[] buffer)
        {
            int ponteiro = 0;

            pos_memoria_ensaio = buffer[5];
            gb_quant_medidas = buffer[6];
            hp_quant_medidas = buffer[7];
            lc_quant_medidas = buffer[8];
            ir_quant_medidas = buffer[9];
            gb_ordem = buffer[10];
            hp_ordem = buffer[11];
            lc_ordem = buffer[12];
            ir_ordem = buffer[13];
            resultado_final = (buffer[14] == 1);
            dia = buffer[15];
            mes = buffer[16];
            ano = buffer[17];
            hora = buffer[18];
            minuto = buffer[19];
            segundo = buffer[20];
            char[] temp_c;
            temp_c = new char[20];
            Array.Copy(buffer, 21, temp_c, 0, 20);
            id = (new string(temp_c));
            temp_c = new char[20];
            Array.Copy(buffer, 41, temp_c, 0, 20);
            descricao = (new string(temp_c));
            ponteiro = 61;
            // All 10 HP steps are read regardless of hp_quant_medidas. HP voltages span bytes 61
            // to 80 and currents 81 to 100.
            for (int i = 0; i < HP_MEDIDAS_POR_ENSAIO_PRIVARIA7000; i++)
            {
                hp_medidas_tensao[i] = buffer[ponteiro++];
                hp_medidas_tensao[i] += (UInt16)(buffer[ponteiro++] << 8);
            }
            for (int i = 0; i < HP_MEDIDAS_POR_ENSAIO_PRIVARIA7000; i++)
            {
                hp_medidas_corrente[i] = buffer[ponteiro++];
                hp_medidas_corrente[i] += (UInt16)(buffer[ponteiro++] << 8);
                hp_medidas_corrente[i] = hp_medidas_corrente[i] / 10.0;
            }
            for (int i = 0; i < HP_MEDIDAS_POR_ENSAIO_PRIVARIA7000; i++)
            {
                // A step passes only on code 0, and the reason is set only for codes 1 and 2. Any
                // other code fails the step and leaves the reason as it was: null on a new
                // instance, which prints as empty.
                hp_medidas_resultado[i] = (buffer[ponteiro] == PRIVARIA7000_HP_RESULT_APROVADO);
                if (buffer[ponteiro] == PRIVARIA7000_HP_RESULT_REPROVADO_IMAX) hp_medidas_resultado_motivo[i] = "I>Imax";
                if (buffer[ponteiro] == PRIVARIA7000_HP_RESULT_REPROVADO_IMIN) hp_medidas_resultado_motivo[i] = "I<Imin";
                // ponteiro advances once per step, after all three checks have read the same byte.
                ponteiro++;
            }
            for (int i = 0; i < GB_MEDIDAS_POR_ENSAIO_PRIVARIA7000; i++)
            {
                gb_medidas_corrente[i] = buffer[ponteiro++];
                gb_medidas_corrente[i] += (UInt16)(buffer[ponteiro++] << 8);
                gb_medidas_corrente[i] = gb_medidas_corrente[i] / 10.0;
            }
            for (int i = 0; i < GB_MEDIDAS_POR_ENSAIO_PRIVARIA7000; i++)
            {
                gb_medidas_resistencia[i] = buffer[ponteiro++];
                gb_medidas_resistencia[i] += (UInt16)(buffer[ponteiro++] << 8);
            }
            for (int i = 0; i < GB_MEDIDAS_POR_ENSAIO_PRIVARIA7000; i++)
            {
                gb_medidas_resultado[i] = (buffer[ponteiro] == PRIVARIA7000_GB_RESULT_APROVADO);
                if (buffer[ponteiro] == PRIVARIA7000_GB_RESULT_REPROVADO_RMAX) gb_medidas_resultado_motivo[i] = "R>Rmax";
                if (buffer[ponteiro] == PRIVARIA7000_GB_RESULT_REPROVADO_RMIN) gb_medidas_resultado_motivo[i] = "R<Rmin";
                ponteiro++;
            }
            // The HP block ends at byte 110 and the GB block at 160, so the leakage supply voltage
            // sits at 161 and 162.
            lc_valim = buffer[ponteiro++];
            lc_valim += (UInt16)(buffer[ponteiro++] << 8);
            // Fifty leakage steps: AC values at 163 to 262, DC values at 263 to 362, and results
            // at 363 to 412.
            for (int i = 0; i < LC_MEDIDAS_POR_ENSAIO_PRIVARIA7000; i++)
            {
                lc_medidas_ca[i] = buffer[ponteiro++];
                lc_medidas_ca[i] += (UInt16)(buffer[ponteiro++] << 8);
            }
            for (int i = 0; i < LC_MEDIDAS_POR_ENSAIO_PRIVARIA7000; i++)
            {
                lc_medidas_cc[i] = buffer[ponteiro++];
                lc_medidas_cc[i] += (UInt16)(buffer[ponteiro++] << 8);
            }
            for (int i = 0; i < LC_MEDIDAS_POR_ENSAIO_PRIVARIA7000; i++)
            {
                lc_medidas_resultado[i] = (buffer[ponteiro] == PRIVARIA7000_LC_RESULT_APROVADO);
                if (buffer[ponteiro] == PRIVARIA7000_LC_RESULT_REPROVADO_IMAX) lc_medidas_resultado_motivo[i] = "I>Imax";
                if (buffer[ponteiro] == PRIVARIA7000_LC_RESULT_REPROVADO_IMIN) lc_medidas_resultado_motivo[i] = "I<Imin";
                ponteiro++;
            }
            // IR voltages at 413 to 432, resistances at 433 to 452, and results at 453 to 462.
            for (int i = 0; i < IR_MEDIDAS_POR_ENSAIO_PRIVARIA7000; i++)
            {
                ir_medidas_tensao[i] = buffer[ponteiro++];
                ir_medidas_tensao[i] += (UInt16)(buffer[ponteiro++] << 8);
            }
            for (int i = 0; i < IR_MEDIDAS_POR_ENSAIO_PRIVARIA7000; i++)
            {
                ir_medidas_resistencia[i] = buffer[ponteiro++];
                ir_medidas_resistencia[i] += (UInt16)(buffer[ponteiro++] << 8);
            }
            for (int i = 0; i < IR_MEDIDAS_POR_ENSAIO_PRIVARIA7000; i++)
            {
                ir_medidas_resultado[i] = (buffer[ponteiro] == PRIVARIA7000_IR_RESULT_APROVADO);
                if (buffer[ponteiro] == PRIVARIA7000_IR_RESULT_REPROVADO_RMAX) ir_medidas_resultado_motivo[i] = "R>Rmax";
                if (buffer[ponteiro] == PRIVARIA7000_IR_RESULT_REPROVADO_RMIN) ir_medidas_resultado_motivo[i] = "R<Rmin";
                ponteiro++;
            }
            // The TF block occupies bytes 463 to 473; the rest of the buffer is not read.
            extraiDeBufferTF(buffer, ponteiro);
        }

        /// <summary>
        /// Prints the decoded record through pai.writeRichTextLine in this sequence: a title chosen
        /// by the selected equipment, date and time, description and id, the blocks in their set
        /// order, the TF line if enabled, and the final verdict. A non-empty arquivoNome also opens
        /// resultados/arquivoNome for appending as pai.arquivo before the first line, and closes it
        /// at the end.
        /// </summary>
        public void geraTexto(String arquivoNome)
        {
            int equipamento = 0;

            // Invoke runs the delegate on the form's thread and waits for it, so equipamento holds
            // the selected index before it is compared below.
            pai.Invoke(new MethodInvoker(delegate { equipamento = pai.EquipComboBox.SelectedIndex; }));
            
            try
            {
                
                //*********************Arquivo txt
                if (arquivoNome != "")
                {
                    // If the file cannot be opened, for example because the resultados folder does
                    // not exist, the exception jumps straight to the catch.
                    pai.arquivo = new StreamWriter("resultados/"+arquivoNome, true);
                }

                // Three equipment entries share the HG371 title, the only title that includes the
                // memory slot number. An index that matches none of these entries prints no title
                // line.
                if (equipamento == (int)Form1.listaEquipamentos.HG371 || equipamento == (int)Form1.listaEquipamentos.HG371_Leitura || equipamento == (int)Form1.listaEquipamentos.HG371_Download)
                {
                    pai.writeRichTextLine("HG371 - Relatório de ensaio - Ensaio" + (pos_memoria_ensaio.ToString()));
                }
                else if (equipamento == (int)Form1.listaEquipamentos.PRIVARIA7000_Avulso)
                {
                    pai.writeRichTextLine("PRIVARIA7000 - Relatório de ensaio");
                }
                else if (equipamento == (int)Form1.listaEquipamentos.HP7100_Avulso)
                {
                    pai.writeRichTextLine("HP7100 - Relatório de ensaio");
                }
                else if (equipamento == (int)Form1.listaEquipamentos.GBT7200_Avulso)
                {
                    pai.writeRichTextLine("GBT7200 - Relatório de ensaio");
                }
                else if (equipamento == (int)Form1.listaEquipamentos.LCT7300_Avulso)
                {
                    pai.writeRichTextLine("LCT7300 - Relatório de ensaio");
                }

                // No zero padding: day 5, month 3, year byte 24 and time 9:07:02 print as 5/3/24
                // 9:7:2.
                pai.writeRichTextLine(dia.ToString() + "/" + mes.ToString() + "/" + ano.ToString() + "  " + hora.ToString() + ":" + minuto.ToString() + ":" + segundo.ToString());

                pai.writeRichTextLine("Descrição do ensaio: " + descricao);
                pai.writeRichTextLine("Identificação do produto: " + id);

                // Each block is printed at the position given by its *_ordem value, from 1 to 4. A
                // block with order 0 or above 4 is omitted. Two blocks with the same order both
                // print, in HP, GB, LC, IR sequence. Only the HGI7000 family sets the LC and IR orders;
                // the HG371 decoders leave them 0.
                if (hp_ordem == 1) geraTextoMedidasHP();
                if (gb_ordem == 1) geraTextoMedidasGB();
                if (lc_ordem == 1) geraTextoMedidasLC();
                if (ir_ordem == 1) geraTextoMedidasIR();

                if (hp_ordem == 2) geraTextoMedidasHP();
                if (gb_ordem == 2) geraTextoMedidasGB();
                if (lc_ordem == 2) geraTextoMedidasLC();
                if (ir_ordem == 2) geraTextoMedidasIR();

                if (hp_ordem == 3) geraTextoMedidasHP();
                if (gb_ordem == 3) geraTextoMedidasGB();
                if (lc_ordem == 3) geraTextoMedidasLC();
                if (ir_ordem == 3) geraTextoMedidasIR();

                if (hp_ordem == 4) geraTextoMedidasHP();
                if (gb_ordem == 4) geraTextoMedidasGB();
                if (lc_ordem == 4) geraTextoMedidasLC();
                if (ir_ordem == 4) geraTextoMedidasIR();


                // The TF line depends only on the decoded enable flag, not on the equipment.
                if (tf_habilitado)
                {
                    geraTextoMedidaTF();
                }

                // resultado_final comes from its own header byte; it is not recomputed from the
                // step results.
                if (resultado_final) pai.writeRichTextLine("Resultado final: Aprovado"); else pai.writeRichTextLine("Resultado final: Reprovado");
                // Two lines holding a single space separate this report from the next one.
                pai.writeRichTextLine(" "); pai.writeRichTextLine(" ");

                if (arquivoNome != "")
                {
                    // If an exception occurs first, the catch closes the file. The catch shows the
                    // same file message for any failure, including ones that are not file-related.
                    pai.arquivo.Close();
                }
            }
            catch
            {
                if (arquivoNome != "")
                {
                    // The inner try ignores a Close that throws, for example when pai.arquivo is
                    // null.
                    try
                    {
                        pai.arquivo.Close();
                    }
                    catch
                    {
                    }
                }
                MessageBox.Show("Erro na abertura do arquivo: resultados/" + arquivoNome);
            }
        }

        /// <summary>
        /// Prints one line per HP step up to hp_quant_medidas. A failed step gets RE plus the
        /// stored reason; double values use the current culture's decimal separator.
        /// </summary>
        void geraTextoMedidasHP()
        {
            string txt = "";
            // A count of 0 prints nothing for this block.
            for (int l = 0; l < hp_quant_medidas; l++)
            {
                txt = "Rigidez medida " + (l + 1).ToString() + ": " + hp_medidas_tensao[l].ToString() + "V  " + hp_medidas_corrente[l].ToString() + "mA";
                if (hp_medidas_resultado[l])
                    txt += "  OK";
                else
                {
                    txt += "  RE";
                    txt += "  " + hp_medidas_resultado_motivo[l];
                }
                pai.writeRichTextLine(txt);
            }
        }

        /// <summary>
        /// Appends five fields per HP step to line and five matching titles to cabecalho, so the
        /// header and the row stay aligned. Two steps add ten of each.
        /// </summary>
        void geraCSVMedidasHP(ref string line,  ref string cabecalho)
        {
            for (int l = 0; l < hp_quant_medidas;l++ )
            {

                line += "HP" + (l + 1).ToString() + ";" + hp_medidas_tensao[l] + ";" + hp_medidas_corrente[l] + ";";
                if (hp_medidas_resultado[l])
                {
                    line += "OK;";
                    // A passed step still writes a blank reason field, so every step takes the
                    // same number of columns.
                    line += " ;";// Motivo do problema (caso algum)
                }
                else
                {
                    line += "RE;";
                    line += hp_medidas_resultado_motivo[l] + ";";// Motivo do problema (caso algum)
                }
                cabecalho += "Medida;Tensao (V); Corrente (mA);Resultado;Motivo;";
            }
        }

        

        /// <summary>
        /// Prints one line per ground step: current in A, resistance in mR as a raw integer, then
        /// OK, or RE with the reason.
        /// </summary>
        void geraTextoMedidasGB()
        {
            string txt;
            for (int l = 0; l < gb_quant_medidas; l++)
            {
                txt = "Aterramento medida " + (l + 1).ToString() + ": " + gb_medidas_corrente[l].ToString() + "A  " + gb_medidas_resistencia[l].ToString() + "mR";
                if (gb_medidas_resultado[l])
                    txt += "  OK";
                else
                {
                    txt += "  RE";
                    txt += "  " + gb_medidas_resultado_motivo[l];
                }
                pai.writeRichTextLine(txt);
            }
        }

        /// <summary>
        /// Same five-field, five-title pattern as geraCSVMedidasHP, with current and resistance.
        /// </summary>
        void geraCSVMedidasGB(ref string line, ref string cabecalho)
        {
            for (int l = 0; l < gb_quant_medidas; l++)
            {
                
                line += "GB" + (l + 1).ToString() + ";" + gb_medidas_corrente[l] + ";" + gb_medidas_resistencia[l] + ";";
                if (gb_medidas_resultado[l])
                {
                    line += "OK;";
                    line += " ;";// Motivo do problema (caso algum)
                }
                else
                {
                    line += "RE;";
                    line += gb_medidas_resultado_motivo[l] + ";";// Motivo do problema (caso algum)
                }
                cabecalho += "Medida;Corrente (A); Resistencia (mR);Resultado;Motivo;";
            }
        }

        /// <summary>
        /// Prints the supply voltage once, then one line per leakage step with its AC and DC values
        /// in uA.
        /// </summary>
        void geraTextoMedidasLC()
        {
            // The supply line prints even when lc_quant_medidas is 0.
            pai.writeRichTextLine("Ensaio de corrente de fuga. Alimentação: " + lc_valim.ToString() + "V");
            string txt;
            for (int l = 0; l < lc_quant_medidas; l++)
            {
                txt = "Fuga medida " + (l + 1).ToString() + ": " + lc_medidas_ca[l].ToString() + "uA CA  " + lc_medidas_cc[l].ToString() + "uA CC ";
                if (lc_medidas_resultado[l])
                {
                    txt += "  OK";
                }
                else
                {
                    txt += "  RE";
                    txt += " " + lc_medidas_resultado_motivo[l] ;
                }
                pai.writeRichTextLine(txt);
            }
        }

        /// <summary>
        /// Six fields per step, since the supply voltage is repeated in every step's group,
        /// matching the six titles added per step.
        /// </summary>
        void geraCSVMedidasLC(ref string line, ref string cabecalho)
        {
            for (int l = 0; l < lc_quant_medidas; l++)
            {
                line += "LC" + (l + 1).ToString() + ";" + lc_valim.ToString() + ";" + lc_medidas_ca[l].ToString() + ";" + lc_medidas_cc[l].ToString() + ";";
                if (lc_medidas_resultado[l])
                {
                    line += "OK;";
                    line += " ;";// Motivo do problema (caso algum)
                }
                else
                {
                    line += "RE;";
                    line += lc_medidas_resultado_motivo[l] + ";";// Motivo do problema (caso algum)
                }
                cabecalho += "Medida;Tensao alimentacao (V);Corrente alternada (A); Corrente continua (A);Resultado;Motivo;";
            }
        }

        /// <summary>
        /// One line per insulation step, with voltage and resistance as raw integers.
        /// </summary>
        void geraTextoMedidasIR()
        {
            string txt;
            for (int l = 0; l < ir_quant_medidas; l++)
            {
                txt = "Isolacao medida " + (l + 1).ToString() + ": " + ir_medidas_tensao[l].ToString() + "V  " + ir_medidas_resistencia[l].ToString() + "R";
                if (ir_medidas_resultado[l])
                    txt += "  OK";
                else
                {
                    txt += "  RE";
                    txt += "  " + ir_medidas_resultado_motivo[l];
                }
                pai.writeRichTextLine(txt);
            }
        }

        /// <summary>
        /// Five fields and five titles per step, the same pattern as the other blocks.
        /// </summary>
        void geraCSVMedidasIR(ref string line, ref string cabecalho)
        {
            for (int l = 0; l < ir_quant_medidas; l++)
            {
                line += "IR" + (l + 1).ToString() + ";" + ir_medidas_tensao[l] + ";" + ir_medidas_resistencia[l] + ";";
                if (ir_medidas_resultado[l])
                {
                    line += "OK;";
                    line += " ;";
                }
                else
                {
                    line += "RE;";
                    line += ir_medidas_resultado_motivo[l] + ";";
                }
                cabecalho += "Medida;Tensao (V);Resistencia (kR);Resultado;Motivo;";
            }
        }

        /// <summary>
        /// Builds the single TF line, formatting current with three decimals (N3) and power factor
        /// with two (N2) in the current culture. For example, tf_i 1.234 prints as 1.234A and tf_fp
        /// -0.1 as -0.10FP, with the culture's separators.
        /// </summary>
        void geraTextoMedidaTF()
        {
            string txt = "Ensaio funcional: ";

            txt += tf_v.ToString() + "V  ";
            txt += tf_i.ToString("N3") + "A  ";
            txt += tf_pap.ToString() + "VA  ";
            txt += tf_pat.ToString() + "W  ";
            txt += tf_fp.ToString("N2") + "FP  ";
            if (tf_result) txt += "OK  "; else txt += "RE  ";
            
            pai.writeRichTextLine(txt);
        }

        /// <summary>
        /// Seven fields and seven titles. Unlike the text line, current and power factor use
        /// default double formatting, so -0.1 is written as -0.1.
        /// </summary>
        void geraCSVMedidaTF(ref string line, ref string cabecalho)
        {
            line += "TF;";
            line += tf_v.ToString() + ";";
            line += tf_i.ToString() + ";";
            line += tf_pap.ToString() + ";";
            line += tf_pat.ToString() + ";";
            line += tf_fp.ToString() + ";";
            if (tf_result) line += "OK;"; else line += "RE;";
            cabecalho += "Medida;Tensao (V);Corrente (A);Potencia aparente (VA);Potencia ativa (W); Fator de potencia;Resultado;";
            
        }
        
        /// <summary>
        /// Builds one record row and its header side by side, then appends the row to
        /// resultados/resultados.csv. The header is written only when the file does not exist yet,
        /// so it matches the first record written; later rows are appended as they are. File errors
        /// are not caught here and reach the caller.
        /// </summary>
        public void geraCSV()
        {
            string line="";
            string cabecalho = "";
            
            // Invoke waits for the delegate, so line begins with the selected combo item's text
            // before the other fields are appended. This assignment replaces the initial empty
            // string.
            pai.Invoke(new MethodInvoker(delegate { line = pai.EquipComboBox.Items[pai.EquipComboBox.SelectedIndex] + ";"; }));
            line += descricao + ";";
            line +=  id + ";";
            line += dia.ToString() + "/" + mes.ToString() + "/" + ano.ToString() + ";";
            // The time field starts with a literal apostrophe, for example '9:7:2.
            line += "\'" + hora.ToString() + ":" + minuto.ToString() + ":" + segundo.ToString() + ";";
            
            // Five titles for the five leading fields above.
            cabecalho += "Equipamento;Descricao;Identificacao;Data;Hora;";
           // Blocks are exported in their order, from 1 to 4, like geraTexto. Blocks outside this
           // range add no columns.
           if (hp_ordem == 1) geraCSVMedidasHP(ref line, ref cabecalho);
           if (gb_ordem == 1) geraCSVMedidasGB(ref line, ref cabecalho);
           if (lc_ordem == 1) geraCSVMedidasLC(ref line, ref cabecalho);
           if (ir_ordem == 1) geraCSVMedidasIR(ref line, ref cabecalho);

           if (hp_ordem == 2) geraCSVMedidasHP(ref line, ref cabecalho);
           if (gb_ordem == 2) geraCSVMedidasGB(ref line, ref cabecalho);
           if (lc_ordem == 2) geraCSVMedidasLC(ref line, ref cabecalho);
           if (ir_ordem == 2) geraCSVMedidasIR(ref line, ref cabecalho);

           if (hp_ordem == 3) geraCSVMedidasHP(ref line, ref cabecalho);
           if (gb_ordem == 3) geraCSVMedidasGB(ref line, ref cabecalho);
           if (lc_ordem == 3) geraCSVMedidasLC(ref line, ref cabecalho);
           if (ir_ordem == 3) geraCSVMedidasIR(ref line, ref cabecalho);

           if (hp_ordem == 4) geraCSVMedidasHP(ref line, ref cabecalho);
           if (gb_ordem == 4) geraCSVMedidasGB(ref line, ref cabecalho);
           if (lc_ordem == 4) geraCSVMedidasLC(ref line, ref cabecalho);
           if (ir_ordem == 4) geraCSVMedidasIR(ref line, ref cabecalho);

           // TF columns appear only when TF is enabled, after all the ordered blocks.
           if (tf_habilitado) geraCSVMedidaTF(ref line, ref cabecalho);
           
            if (resultado_final) line += "Aprovado;"; else line += "Reprovado;";
            cabecalho += "Resultado final;";

            

            // The check must come before opening, because opening in append mode creates the file.
            if (File.Exists("resultados/resultados.csv") == false)
            {
                StreamWriter sw1 = new StreamWriter("resultados/resultados.csv", true);
                sw1.WriteLine(cabecalho);
                sw1.WriteLine(line);
                sw1.Close();
            }
            else
            {
                StreamWriter sw2 = new StreamWriter("resultados/resultados.csv", true);
                sw2.WriteLine(line);
                sw2.Close();
            }
        }
    }
}
