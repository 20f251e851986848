/*
 * Shows a fixed-size About dialog with product text and the contents of ReadMe.txt, which the
 * constructor loads once into a read-only text box. The two link labels hand their own displayed
 * text to the shell: the web label as is, and the email label with "mailto:" in front. OK closes
 * the form.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace LorreNix.GC
{
	public class AboutForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pb;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Label lblProductName;
		private System.Windows.Forms.LinkLabel llWeb;
		private System.Windows.Forms.LinkLabel llEmail;
		private System.Windows.Forms.Label lblContact;
		private System.Windows.Forms.Label lblWeb;
		private System.Windows.Forms.Label lblFreeware;
		private System.Windows.Forms.Label lblCopyright;
		private System.Windows.Forms.TextBox txtReadMe;
		private System.Windows.Forms.GroupBox gbxReadMe;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AboutForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// ReadMe.txt is a relative path, so it is looked up in the process's current working
			// directory. Any exception replaces the text with a fixed notice.
			try {
				// read readme in
				TextReader tr = new StreamReader("ReadMe.txt");
				this.txtReadMe.Text = tr.ReadToEnd();
				tr.Close();
			}
			catch {
				this.txtReadMe.Text = "ReadMe.txt missing.";
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AboutForm));
			this.pb = new System.Windows.Forms.PictureBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.llWeb = new System.Windows.Forms.LinkLabel();
			this.lblContact = new System.Windows.Forms.Label();
			this.lblWeb = new System.Windows.Forms.Label();
			this.lblFreeware = new System.Windows.Forms.Label();
			this.lblCopyright = new System.Windows.Forms.Label();
			this.llEmail = new System.Windows.Forms.LinkLabel();
			this.lblProductName = new System.Windows.Forms.Label();
			this.btnOk = new System.Windows.Forms.Button();
			this.gbxReadMe = new System.Windows.Forms.GroupBox();
			this.txtReadMe = new System.Windows.Forms.TextBox();
			this.groupBox1.SuspendLayout();
			this.gbxReadMe.SuspendLayout();
			this.SuspendLayout();
			// 
			// pb
			// 
			this.pb.Image = ((System.Drawing.Image)(resources.GetObject("pb.Image")));
			this.pb.Location = new System.Drawing.Point(40, 20);
			this.pb.Name = "pb";
			this.pb.Size = new System.Drawing.Size(20, 16);
			this.pb.TabIndex = 0;
			this.pb.TabStop = false;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.llWeb);
			this.groupBox1.Controls.Add(this.lblContact);
			this.groupBox1.Controls.Add(this.lblWeb);
			this.groupBox1.Controls.Add(this.lblFreeware);
			this.groupBox1.Controls.Add(this.lblCopyright);
			this.groupBox1.Controls.Add(this.llEmail);
			this.groupBox1.Controls.Add(this.pb);
			this.groupBox1.Controls.Add(this.lblProductName);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(8, 4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(200, 188);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			// 
			// llWeb
			// 
			this.llWeb.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.llWeb.Location = new System.Drawing.Point(12, 164);
			this.llWeb.Name = "llWeb";
			this.llWeb.Size = new System.Drawing.Size(176, 16);
			this.llWeb.TabIndex = 7;
			this.llWeb.TabStop = true;
			this.llWeb.Text = "http://www.author-site.example/GetCanon";
			this.llWeb.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.llWeb.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llWeb_LinkClicked);
			// 
			// lblContact
			// 
			this.lblContact.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblContact.Location = new System.Drawing.Point(12, 112);
			this.lblContact.Name = "lblContact";
			this.lblContact.Size = new System.Drawing.Size(176, 16);
			this.lblContact.TabIndex = 6;
			this.lblContact.Text = "You can contact me:";
			this.lblContact.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblWeb
			// 
			this.lblWeb.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblWeb.Location = new System.Drawing.Point(12, 148);
			this.lblWeb.Name = "lblWeb";
			this.lblWeb.Size = new System.Drawing.Size(176, 16);
			this.lblWeb.TabIndex = 5;
			this.lblWeb.Text = "Check lastest version at:";
			this.lblWeb.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblFreeware
			// 
			this.lblFreeware.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblFreeware.Location = new System.Drawing.Point(12, 60);
			this.lblFreeware.Name = "lblFreeware";
			this.lblFreeware.Size = new System.Drawing.Size(176, 44);
			this.lblFreeware.TabIndex = 4;
			this.lblFreeware.Text = "GetCanon! is freeware.\nDo what ever you want with it.\nAt your own risk. ";
			this.lblFreeware.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblCopyright
			// 
			this.lblCopyright.Location = new System.Drawing.Point(12, 36);
			this.lblCopyright.Name = "lblCopyright";
			this.lblCopyright.Size = new System.Drawing.Size(176, 16);
			this.lblCopyright.TabIndex = 3;
			this.lblCopyright.Text = "(c) 2004 by Sam Example";
			this.lblCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// llEmail
			// 
			this.llEmail.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.llEmail.Location = new System.Drawing.Point(12, 128);
			this.llEmail.Name = "llEmail";
			this.llEmail.Size = new System.Drawing.Size(176, 16);
			this.llEmail.TabIndex = 2;
			this.llEmail.TabStop = true;
			this.llEmail.Text = "getcanon@author-site.example";
			this.llEmail.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.llEmail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llEmail_LinkClicked);
			// 
			// lblProductName
			// 
			this.lblProductName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblProductName.Location = new System.Drawing.Point(24, 20);
			this.lblProductName.Name = "lblProductName";
			this.lblProductName.Size = new System.Drawing.Size(164, 16);
			this.lblProductName.TabIndex = 1;
			this.lblProductName.Text = "GetCanon v1.0";
			this.lblProductName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// btnOk
			// 
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(196, 200);
			this.btnOk.Name = "btnOk";
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// gbxReadMe
			// 
			this.gbxReadMe.Controls.Add(this.txtReadMe);
			this.gbxReadMe.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbxReadMe.Location = new System.Drawing.Point(212, 4);
			this.gbxReadMe.Name = "gbxReadMe";
			this.gbxReadMe.Size = new System.Drawing.Size(248, 188);
			this.gbxReadMe.TabIndex = 4;
			this.gbxReadMe.TabStop = false;
			// 
			// txtReadMe
			// 
			this.txtReadMe.AutoSize = false;
			this.txtReadMe.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtReadMe.Location = new System.Drawing.Point(4, 12);
			this.txtReadMe.Multiline = true;
			this.txtReadMe.Name = "txtReadMe";
			this.txtReadMe.ReadOnly = true;
			this.txtReadMe.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtReadMe.Size = new System.Drawing.Size(240, 172);
			this.txtReadMe.TabIndex = 4;
			this.txtReadMe.Text = "";
			// 
			// AboutForm
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(466, 229);
			this.ControlBox = false;
			this.Controls.Add(this.gbxReadMe);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About";
			this.groupBox1.ResumeLayout(false);
			this.gbxReadMe.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void llWeb_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Whatever the label shows is what gets launched, so editing its Text changes the link
			// target too.
			Process.Start(this.llWeb.Text);
		}

		private void llEmail_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// The "mailto:" prefix makes the shell open the default mail client, addressed to the
			// label text.
			Process.Start("mailto:" + this.llEmail.Text);
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// Because btnOk is the form's AcceptButton, pressing Enter also reaches this handler.
			this.Close();
		}

	}
}
