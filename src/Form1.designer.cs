namespace SELRALIO
{
    partial class Form1
    {
        /// <summary>
        /// Variável de designer necessária.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpar os recursos que estão sendo usados.
        /// </summary>
        /// <param name="disposing">true se for necessário descartar os recursos gerenciados; caso contrário, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código gerado pelo Windows Form Designer

        /// <summary>
        /// Método necessário para suporte ao Designer - não modifique 
        /// o conteúdo deste método com o editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.arquivoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.limparMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sairMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ConectarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SerialComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.conectarMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.desconectarMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.armazenamentoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ArmazenamentoComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.equipToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.EquipComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.richText = new System.Windows.Forms.RichTextBox();
            this.menuStrip.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.arquivoToolStripMenuItem,
            this.ConectarToolStripMenuItem,
            this.armazenamentoToolStripMenuItem,
            this.equipToolStripMenuItem1});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(384, 24);
            this.menuStrip.TabIndex = 0;
            this.menuStrip.Text = "menuStrip1";
            // 
            // arquivoToolStripMenuItem
            // 
            this.arquivoToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.limparMenuItem,
            this.sairMenuItem});
            this.arquivoToolStripMenuItem.Name = "arquivoToolStripMenuItem";
            this.arquivoToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.arquivoToolStripMenuItem.Text = "Arquivo";
            // 
            // limparMenuItem
            // 
            this.limparMenuItem.Name = "limparMenuItem";
            this.limparMenuItem.Size = new System.Drawing.Size(111, 22);
            this.limparMenuItem.Text = "Limpar";
            this.limparMenuItem.Click += new System.EventHandler(this.limparMenuItem_Click);
            // 
            // sairMenuItem
            // 
            this.sairMenuItem.Name = "sairMenuItem";
            this.sairMenuItem.Size = new System.Drawing.Size(111, 22);
            this.sairMenuItem.Text = "Sair";
            this.sairMenuItem.Click += new System.EventHandler(this.sairMenuItem_Click);
            // 
            // ConectarToolStripMenuItem
            // 
            this.ConectarToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SerialComboBox,
            this.conectarMenuItem,
            this.desconectarMenuItem});
            this.ConectarToolStripMenuItem.Name = "ConectarToolStripMenuItem";
            this.ConectarToolStripMenuItem.Size = new System.Drawing.Size(67, 20);
            this.ConectarToolStripMenuItem.Text = "Conectar";
            // 
            // SerialComboBox
            // 
            this.SerialComboBox.Items.AddRange(new object[] {
            "USB",
            "SERIAL - COM1",
            "SERIAL - COM2",
            "SERIAL - COM3",
            "SERIAL - COM4",
            "SERIAL - COM5"});
            this.SerialComboBox.Name = "SerialComboBox";
            this.SerialComboBox.Size = new System.Drawing.Size(121, 23);
            // 
            // conectarMenuItem
            // 
            this.conectarMenuItem.Name = "conectarMenuItem";
            this.conectarMenuItem.Size = new System.Drawing.Size(181, 22);
            this.conectarMenuItem.Text = "Conectar";
            this.conectarMenuItem.Click += new System.EventHandler(this.conectarMenuItem_Click);
            // 
            // desconectarMenuItem
            // 
            this.desconectarMenuItem.Name = "desconectarMenuItem";
            this.desconectarMenuItem.Size = new System.Drawing.Size(181, 22);
            this.desconectarMenuItem.Text = "Desconectar";
            this.desconectarMenuItem.Click += new System.EventHandler(this.desconectarMenuItem_Click);
            // 
            // armazenamentoToolStripMenuItem
            // 
            this.armazenamentoToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ArmazenamentoComboBox});
            this.armazenamentoToolStripMenuItem.Name = "armazenamentoToolStripMenuItem";
            this.armazenamentoToolStripMenuItem.Size = new System.Drawing.Size(107, 20);
            this.armazenamentoToolStripMenuItem.Text = "Armazenamento";
            // 
            // ArmazenamentoComboBox
            // 
            this.ArmazenamentoComboBox.Items.AddRange(new object[] {
            "TXT único",
            "CSV único",
            "TXT com ID",
            "TXT com DESC"});
            this.ArmazenamentoComboBox.Name = "ArmazenamentoComboBox";
            this.ArmazenamentoComboBox.Size = new System.Drawing.Size(121, 23);
            // 
            // equipToolStripMenuItem1
            // 
            this.equipToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.EquipComboBox});
            this.equipToolStripMenuItem1.Name = "equipToolStripMenuItem1";
            this.equipToolStripMenuItem1.Size = new System.Drawing.Size(90, 20);
            this.equipToolStripMenuItem1.Text = "Equipamento";
            // 
            // EquipComboBox
            // 
            this.EquipComboBox.Items.AddRange(new object[] {
            "HG371",
            "HGI7000",
            "HP7100",
            "GBT7200",
            "LCT7300",
            "HG371 (0.08-0.11)",
            "HG371 (0.01-0.07)"});
            this.EquipComboBox.Name = "EquipComboBox";
            this.EquipComboBox.Size = new System.Drawing.Size(121, 23);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel});
            this.statusStrip.Location = new System.Drawing.Point(0, 374);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(384, 22);
            this.statusStrip.TabIndex = 1;
            this.statusStrip.Text = "statusStrip1";
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(82, 17);
            this.statusLabel.Text = "Desconectado";
            // 
            // richText
            // 
            this.richText.Location = new System.Drawing.Point(0, 27);
            this.richText.Name = "richText";
            this.richText.ReadOnly = true;
            this.richText.Size = new System.Drawing.Size(384, 344);
            this.richText.TabIndex = 2;
            this.richText.Text = "";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 396);
            this.Controls.Add(this.richText);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "Form1";
            this.Text = "Registrador - 1.17";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem arquivoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ConectarToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem conectarMenuItem;
        private System.Windows.Forms.ToolStripMenuItem desconectarMenuItem;
        private System.Windows.Forms.ToolStripComboBox SerialComboBox;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.RichTextBox richText;
        private System.Windows.Forms.ToolStripStatusLabel statusLabel;
        private System.Windows.Forms.ToolStripMenuItem limparMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sairMenuItem;
        private System.Windows.Forms.ToolStripMenuItem armazenamentoToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox ArmazenamentoComboBox;
        private System.Windows.Forms.ToolStripMenuItem equipToolStripMenuItem1;
        public System.Windows.Forms.ToolStripComboBox EquipComboBox;
    };
}
