/*
 * Runs a window that downloads images from a camera through its SDK. On first activation it starts
 * the SDK and lists the connected devices, then opens the first device found and copies, rotates
 * or deletes the items in its DCIM folder. Connect, Transfer and Delete share the source handle
 * hSource and the flags bConnected, bDoingSomething and bCancel. The Cancel button only sets
 * bCancel, which the download and delete loops read between items, while Application.DoEvents
 * keeps the window responsive. The SDK event callback only records an event ID, and a timer acts
 * on it. Downloaded names go into a History list, and the checkboxes are saved and loaded through
 * a Settings object.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using LorreNix.CanonSDK;

namespace LorreNix.GC
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.StatusBar statusBar;
		public System.Windows.Forms.ListBox lstDebug;
		private System.Windows.Forms.Button btnConnect;
		private System.Windows.Forms.Button btnTransfer;
		private System.Windows.Forms.GroupBox gbxConnect;
		private System.Windows.Forms.ComboBox cmxConnectCamera;
		private System.Windows.Forms.Label lblTransferStatus;
		private System.Windows.Forms.ProgressBar pbTransfer;
		private System.Windows.Forms.ProgressBar pbTransferImage;
		private System.Windows.Forms.Label lblTransferImageStatus;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox gbxTransfer;
		private System.Windows.Forms.GroupBox gbxDelete;
		private System.Windows.Forms.ProgressBar pbDelete;
		private System.Windows.Forms.Button btnDeleteAll;
		private System.Windows.Forms.GroupBox gbxSettings;
		private System.Windows.Forms.CheckBox chkRotate;
		private System.Windows.Forms.CheckBox chkDeleteAfter;
		private System.Windows.Forms.CheckBox chkShowFolderAfter;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.TextBox txtDestination;
		private System.Windows.Forms.CheckBox chkCloseAfter;
		private System.Windows.Forms.CheckBox chkConnectAuto;
		private System.Windows.Forms.CheckBox chkTransferAuto;
		private System.Windows.Forms.Button btnSettingsSave;
		private System.Windows.Forms.Button btnSettings;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		private System.Windows.Forms.CheckBox chkTransferOnlyNew;
		private System.Windows.Forms.StatusBarPanel sbpLeft;
		private System.Windows.Forms.StatusBarPanel sbpRight;
		private System.Windows.Forms.LinkLabel llDestination;
		private System.Windows.Forms.CheckBox chkSettings;
		private System.Windows.Forms.Timer timer;
		private System.Windows.Forms.CheckBox chkCreateImageSubfolders;
		private System.Windows.Forms.CheckBox chkDeleteOriginalAfterRotate;
		private System.Windows.Forms.Label lblDeleteStatus;

		/// <summary>
		/// Set when enumeration finds no device, so the next Connect click searches for devices
		/// again instead of connecting.
		/// </summary>
		private bool bError = false;
		/// <summary>
		/// True between a successful Connect and a successful Disconnect, and decides what the
		/// Connect button and F5 do.
		/// </summary>
		private bool bConnected = false;
		/// <summary>
		/// True while a transfer or delete runs. MainForm_Closing cancels any close while it is
		/// set.
		/// </summary>
		private bool bDoingSomething = false;
		/// <summary>
		/// Set only by the Cancel button and read between items by the transfer and delete loops,
		/// which clear it again when they start and when they finish.
		/// </summary>
		private bool bCancel = false;
		/// <summary>
		/// Together with bDoAuto, makes the first Activated event start the SDK once; later
		/// activations do nothing.
		/// </summary>
		private bool bFirstTime = true;
		private bool bDoAuto = true;

		/// <summary>
		/// Device enumeration handle, reset and released within FillCameraSelectComboBox. Prepare,
		/// Transfer, FindDCIMFolder and Delete each declare a local hEnum that hides this field.
		/// </summary>
		private uint hEnum = 0;
		/// <summary>
		/// Source info of the first enumerated device. ConnectToCamera opens this device whatever
		/// the combo box shows.
		/// </summary>
		private cdType.cdSourceInfo pSourceInfo;
		/// <summary>
		/// Handle returned by CDOpenSource and used by Prepare, the UI lock and CDCloseSource.
		/// </summary>
		private uint hSource = 0;
		private uint m_hFunc;
		/// <summary>
		/// Written by EventCallBackFunction and polled and cleared by timer_Tick.
		/// </summary>
		private uint m_EventID;
		// Held here so the SDK's pointer to it stays valid while the camera is open.
		private cdType.cdEventCallbackFunction event_callback;
		/// <summary>
		/// Names of items already downloaded, loaded at startup and saved after each transfer.
		/// </summary>
		private History alHistory;
		private System.ComponentModel.IContainer components;

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Settings are applied before the panel check below, so chkSettings already holds the
			// saved value.
			SettingsSet(Settings.LoadFromFile());
			if(chkSettings.Checked == false)
			{
				// The panel starts expanded with "<<", so this call collapses it to the narrow
				// layout.
				btnSettings_Click(null, null);
			}
			alHistory = History.LoadFromFile();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Closes the camera source before the SDK is shut down; FinishSDK must come after
				// it.
				DisconnectFromCamera();
				FinishSDK();
				if (components != null)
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
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.sbpLeft = new System.Windows.Forms.StatusBarPanel();
			this.sbpRight = new System.Windows.Forms.StatusBarPanel();
			this.gbxConnect = new System.Windows.Forms.GroupBox();
			this.cmxConnectCamera = new System.Windows.Forms.ComboBox();
			this.btnConnect = new System.Windows.Forms.Button();
			this.gbxTransfer = new System.Windows.Forms.GroupBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.pbTransferImage = new System.Windows.Forms.ProgressBar();
			this.lblTransferImageStatus = new System.Windows.Forms.Label();
			this.btnTransfer = new System.Windows.Forms.Button();
			this.pbTransfer = new System.Windows.Forms.ProgressBar();
			this.lblTransferStatus = new System.Windows.Forms.Label();
			this.lstDebug = new System.Windows.Forms.ListBox();
			this.gbxDelete = new System.Windows.Forms.GroupBox();
			this.lblDeleteStatus = new System.Windows.Forms.Label();
			this.btnDeleteAll = new System.Windows.Forms.Button();
			this.pbDelete = new System.Windows.Forms.ProgressBar();
			this.gbxSettings = new System.Windows.Forms.GroupBox();
			this.chkDeleteOriginalAfterRotate = new System.Windows.Forms.CheckBox();
			this.chkCreateImageSubfolders = new System.Windows.Forms.CheckBox();
			this.llDestination = new System.Windows.Forms.LinkLabel();
			this.chkTransferOnlyNew = new System.Windows.Forms.CheckBox();
			this.chkRotate = new System.Windows.Forms.CheckBox();
			this.chkDeleteAfter = new System.Windows.Forms.CheckBox();
			this.chkShowFolderAfter = new System.Windows.Forms.CheckBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.txtDestination = new System.Windows.Forms.TextBox();
			this.chkCloseAfter = new System.Windows.Forms.CheckBox();
			this.chkConnectAuto = new System.Windows.Forms.CheckBox();
			this.chkTransferAuto = new System.Windows.Forms.CheckBox();
			this.btnSettingsSave = new System.Windows.Forms.Button();
			this.btnSettings = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.chkSettings = new System.Windows.Forms.CheckBox();
			this.timer = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.sbpLeft)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpRight)).BeginInit();
			this.gbxConnect.SuspendLayout();
			this.gbxTransfer.SuspendLayout();
			this.gbxDelete.SuspendLayout();
			this.gbxSettings.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusBar
			// 
			this.statusBar.Cursor = System.Windows.Forms.Cursors.Hand;
			this.statusBar.Location = new System.Drawing.Point(0, 275);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.sbpLeft,
																						 this.sbpRight});
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size(506, 22);
			this.statusBar.SizingGrip = false;
			this.statusBar.TabIndex = 2;
			this.statusBar.Text = "statusBar";
			this.statusBar.Click += new System.EventHandler(this.statusBar_Click);
			// 
			// sbpLeft
			// 
			this.sbpLeft.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.sbpLeft.Width = 406;
			// 
			// sbpRight
			// 
			this.sbpRight.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.sbpRight.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.sbpRight.Text = "GetCanon! v1.02";
			this.sbpRight.ToolTipText = "Click here for info!";
			// 
			// gbxConnect
			// 
			this.gbxConnect.Controls.Add(this.cmxConnectCamera);
			this.gbxConnect.Controls.Add(this.btnConnect);
			this.gbxConnect.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbxConnect.Location = new System.Drawing.Point(8, 4);
			this.gbxConnect.Name = "gbxConnect";
			this.gbxConnect.Size = new System.Drawing.Size(240, 52);
			this.gbxConnect.TabIndex = 0;
			this.gbxConnect.TabStop = false;
			this.gbxConnect.Text = "Connect";
			// 
			// cmxConnectCamera
			// 
			this.cmxConnectCamera.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmxConnectCamera.Location = new System.Drawing.Point(8, 20);
			this.cmxConnectCamera.Name = "cmxConnectCamera";
			this.cmxConnectCamera.Size = new System.Drawing.Size(144, 21);
			this.cmxConnectCamera.TabIndex = 0;
			this.cmxConnectCamera.SelectedIndexChanged += new System.EventHandler(this.cmxConnectCamera_SelectedIndexChanged);
			// 
			// btnConnect
			// 
			this.btnConnect.Enabled = false;
			this.btnConnect.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnConnect.Location = new System.Drawing.Point(156, 20);
			this.btnConnect.Name = "btnConnect";
			this.btnConnect.TabIndex = 1;
			this.btnConnect.Text = "&Connect";
			this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
			// 
			// gbxTransfer
			// 
			this.gbxTransfer.Controls.Add(this.btnCancel);
			this.gbxTransfer.Controls.Add(this.pbTransferImage);
			this.gbxTransfer.Controls.Add(this.lblTransferImageStatus);
			this.gbxTransfer.Controls.Add(this.btnTransfer);
			this.gbxTransfer.Controls.Add(this.pbTransfer);
			this.gbxTransfer.Controls.Add(this.lblTransferStatus);
			this.gbxTransfer.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbxTransfer.Location = new System.Drawing.Point(8, 64);
			this.gbxTransfer.Name = "gbxTransfer";
			this.gbxTransfer.Size = new System.Drawing.Size(240, 104);
			this.gbxTransfer.TabIndex = 1;
			this.gbxTransfer.TabStop = false;
			this.gbxTransfer.Text = "Transfer";
			// 
			// btnCancel
			// 
			this.btnCancel.Enabled = false;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(156, 60);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "C&ancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// pbTransferImage
			// 
			this.pbTransferImage.Location = new System.Drawing.Point(8, 60);
			this.pbTransferImage.Name = "pbTransferImage";
			this.pbTransferImage.Size = new System.Drawing.Size(140, 16);
			this.pbTransferImage.Step = 1;
			this.pbTransferImage.TabIndex = 3;
			// 
			// lblTransferImageStatus
			// 
			this.lblTransferImageStatus.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblTransferImageStatus.Location = new System.Drawing.Point(8, 80);
			this.lblTransferImageStatus.Name = "lblTransferImageStatus";
			this.lblTransferImageStatus.Size = new System.Drawing.Size(140, 16);
			this.lblTransferImageStatus.TabIndex = 5;
			this.lblTransferImageStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// btnTransfer
			// 
			this.btnTransfer.Enabled = false;
			this.btnTransfer.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnTransfer.Location = new System.Drawing.Point(156, 20);
			this.btnTransfer.Name = "btnTransfer";
			this.btnTransfer.TabIndex = 1;
			this.btnTransfer.Text = "&Transfer";
			this.btnTransfer.Click += new System.EventHandler(this.btnTransfer_Click);
			// 
			// pbTransfer
			// 
			this.pbTransfer.Location = new System.Drawing.Point(8, 20);
			this.pbTransfer.Name = "pbTransfer";
			this.pbTransfer.Size = new System.Drawing.Size(140, 16);
			this.pbTransfer.TabIndex = 0;
			// 
			// lblTransferStatus
			// 
			this.lblTransferStatus.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblTransferStatus.Location = new System.Drawing.Point(4, 40);
			this.lblTransferStatus.Name = "lblTransferStatus";
			this.lblTransferStatus.Size = new System.Drawing.Size(152, 16);
			this.lblTransferStatus.TabIndex = 2;
			this.lblTransferStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lstDebug
			// 
			this.lstDebug.Location = new System.Drawing.Point(8, 296);
			this.lstDebug.Name = "lstDebug";
			this.lstDebug.Size = new System.Drawing.Size(488, 173);
			this.lstDebug.TabIndex = 9;
			// 
			// gbxDelete
			// 
			this.gbxDelete.Controls.Add(this.lblDeleteStatus);
			this.gbxDelete.Controls.Add(this.btnDeleteAll);
			this.gbxDelete.Controls.Add(this.pbDelete);
			this.gbxDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbxDelete.Location = new System.Drawing.Point(8, 176);
			this.gbxDelete.Name = "gbxDelete";
			this.gbxDelete.Size = new System.Drawing.Size(240, 64);
			this.gbxDelete.TabIndex = 2;
			this.gbxDelete.TabStop = false;
			this.gbxDelete.Text = "Delete";
			// 
			// lblDeleteStatus
			// 
			this.lblDeleteStatus.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblDeleteStatus.Location = new System.Drawing.Point(8, 40);
			this.lblDeleteStatus.Name = "lblDeleteStatus";
			this.lblDeleteStatus.Size = new System.Drawing.Size(140, 16);
			this.lblDeleteStatus.TabIndex = 2;
			this.lblDeleteStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// btnDeleteAll
			// 
			this.btnDeleteAll.Enabled = false;
			this.btnDeleteAll.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnDeleteAll.Location = new System.Drawing.Point(156, 20);
			this.btnDeleteAll.Name = "btnDeleteAll";
			this.btnDeleteAll.TabIndex = 1;
			this.btnDeleteAll.Text = "&Delete";
			this.btnDeleteAll.Click += new System.EventHandler(this.btnDeleteAll_Click);
			// 
			// pbDelete
			// 
			this.pbDelete.Location = new System.Drawing.Point(8, 20);
			this.pbDelete.Name = "pbDelete";
			this.pbDelete.Size = new System.Drawing.Size(140, 16);
			this.pbDelete.Step = 1;
			this.pbDelete.TabIndex = 0;
			// 
			// gbxSettings
			// 
			this.gbxSettings.Controls.Add(this.chkDeleteOriginalAfterRotate);
			this.gbxSettings.Controls.Add(this.chkCreateImageSubfolders);
			this.gbxSettings.Controls.Add(this.llDestination);
			this.gbxSettings.Controls.Add(this.chkTransferOnlyNew);
			this.gbxSettings.Controls.Add(this.chkRotate);
			this.gbxSettings.Controls.Add(this.chkDeleteAfter);
			this.gbxSettings.Controls.Add(this.chkShowFolderAfter);
			this.gbxSettings.Controls.Add(this.btnBrowse);
			this.gbxSettings.Controls.Add(this.txtDestination);
			this.gbxSettings.Controls.Add(this.chkCloseAfter);
			this.gbxSettings.Controls.Add(this.chkConnectAuto);
			this.gbxSettings.Controls.Add(this.chkTransferAuto);
			this.gbxSettings.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbxSettings.Location = new System.Drawing.Point(260, 4);
			this.gbxSettings.Name = "gbxSettings";
			this.gbxSettings.Size = new System.Drawing.Size(240, 236);
			this.gbxSettings.TabIndex = 3;
			this.gbxSettings.TabStop = false;
			this.gbxSettings.Text = "Settings";
			// 
			// chkDeleteOriginalAfterRotate
			// 
			this.chkDeleteOriginalAfterRotate.Checked = true;
			this.chkDeleteOriginalAfterRotate.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkDeleteOriginalAfterRotate.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkDeleteOriginalAfterRotate.Location = new System.Drawing.Point(8, 120);
			this.chkDeleteOriginalAfterRotate.Name = "chkDeleteOriginalAfterRotate";
			this.chkDeleteOriginalAfterRotate.Size = new System.Drawing.Size(224, 16);
			this.chkDeleteOriginalAfterRotate.TabIndex = 11;
			this.chkDeleteOriginalAfterRotate.Text = "Delete original after rotate";
			// 
			// chkCreateImageSubfolders
			// 
			this.chkCreateImageSubfolders.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkCreateImageSubfolders.Location = new System.Drawing.Point(8, 80);
			this.chkCreateImageSubfolders.Name = "chkCreateImageSubfolders";
			this.chkCreateImageSubfolders.Size = new System.Drawing.Size(224, 16);
			this.chkCreateImageSubfolders.TabIndex = 5;
			this.chkCreateImageSubfolders.Text = "Create image date subfolders";
			// 
			// llDestination
			// 
			this.llDestination.Location = new System.Drawing.Point(8, 60);
			this.llDestination.Name = "llDestination";
			this.llDestination.Size = new System.Drawing.Size(64, 16);
			this.llDestination.TabIndex = 2;
			this.llDestination.TabStop = true;
			this.llDestination.Text = "Destination:";
			this.llDestination.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llDestination_LinkClicked);
			// 
			// chkTransferOnlyNew
			// 
			this.chkTransferOnlyNew.Checked = true;
			this.chkTransferOnlyNew.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkTransferOnlyNew.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkTransferOnlyNew.Location = new System.Drawing.Point(8, 140);
			this.chkTransferOnlyNew.Name = "chkTransferOnlyNew";
			this.chkTransferOnlyNew.Size = new System.Drawing.Size(224, 16);
			this.chkTransferOnlyNew.TabIndex = 7;
			this.chkTransferOnlyNew.Text = "Transfer only new images";
			// 
			// chkRotate
			// 
			this.chkRotate.Checked = true;
			this.chkRotate.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkRotate.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkRotate.Location = new System.Drawing.Point(8, 100);
			this.chkRotate.Name = "chkRotate";
			this.chkRotate.Size = new System.Drawing.Size(224, 16);
			this.chkRotate.TabIndex = 6;
			this.chkRotate.Text = "Automatically rotate images";
			this.chkRotate.CheckedChanged += new System.EventHandler(this.chkRotate_CheckedChanged);
			// 
			// chkDeleteAfter
			// 
			this.chkDeleteAfter.Checked = true;
			this.chkDeleteAfter.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkDeleteAfter.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkDeleteAfter.Location = new System.Drawing.Point(8, 200);
			this.chkDeleteAfter.Name = "chkDeleteAfter";
			this.chkDeleteAfter.Size = new System.Drawing.Size(220, 16);
			this.chkDeleteAfter.TabIndex = 10;
			this.chkDeleteAfter.Text = "Delete images from camera after transfer";
			// 
			// chkShowFolderAfter
			// 
			this.chkShowFolderAfter.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkShowFolderAfter.Location = new System.Drawing.Point(8, 160);
			this.chkShowFolderAfter.Name = "chkShowFolderAfter";
			this.chkShowFolderAfter.Size = new System.Drawing.Size(224, 16);
			this.chkShowFolderAfter.TabIndex = 8;
			this.chkShowFolderAfter.Text = "Show destination folder after transfer";
			// 
			// btnBrowse
			// 
			this.btnBrowse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnBrowse.Location = new System.Drawing.Point(208, 56);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(23, 20);
			this.btnBrowse.TabIndex = 4;
			this.btnBrowse.Text = "...";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// txtDestination
			// 
			this.txtDestination.Location = new System.Drawing.Point(72, 56);
			this.txtDestination.Name = "txtDestination";
			this.txtDestination.Size = new System.Drawing.Size(132, 20);
			this.txtDestination.TabIndex = 3;
			this.txtDestination.Text = "D:\\G5";
			this.txtDestination.Validating += new System.ComponentModel.CancelEventHandler(this.txtDestination_Validating);
			// 
			// chkCloseAfter
			// 
			this.chkCloseAfter.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkCloseAfter.Location = new System.Drawing.Point(8, 180);
			this.chkCloseAfter.Name = "chkCloseAfter";
			this.chkCloseAfter.Size = new System.Drawing.Size(192, 16);
			this.chkCloseAfter.TabIndex = 9;
			this.chkCloseAfter.Text = "Close this window after transfer";
			// 
			// chkConnectAuto
			// 
			this.chkConnectAuto.Checked = true;
			this.chkConnectAuto.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkConnectAuto.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkConnectAuto.Location = new System.Drawing.Point(8, 20);
			this.chkConnectAuto.Name = "chkConnectAuto";
			this.chkConnectAuto.Size = new System.Drawing.Size(220, 16);
			this.chkConnectAuto.TabIndex = 0;
			this.chkConnectAuto.Text = "Automatically connect to camera";
			// 
			// chkTransferAuto
			// 
			this.chkTransferAuto.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkTransferAuto.Location = new System.Drawing.Point(8, 40);
			this.chkTransferAuto.Name = "chkTransferAuto";
			this.chkTransferAuto.Size = new System.Drawing.Size(228, 16);
			this.chkTransferAuto.TabIndex = 1;
			this.chkTransferAuto.Text = "Automatically transfer images";
			// 
			// btnSettingsSave
			// 
			this.btnSettingsSave.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnSettingsSave.Location = new System.Drawing.Point(424, 248);
			this.btnSettingsSave.Name = "btnSettingsSave";
			this.btnSettingsSave.TabIndex = 7;
			this.btnSettingsSave.Text = "Save settings";
			this.btnSettingsSave.Click += new System.EventHandler(this.btnSettingsSave_Click);
			// 
			// btnSettings
			// 
			this.btnSettings.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnSettings.Location = new System.Drawing.Point(228, 248);
			this.btnSettings.Name = "btnSettings";
			this.btnSettings.Size = new System.Drawing.Size(20, 23);
			this.btnSettings.TabIndex = 5;
			this.btnSettings.Text = "<<";
			this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
			// 
			// btnClose
			// 
			this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnClose.Location = new System.Drawing.Point(8, 248);
			this.btnClose.Name = "btnClose";
			this.btnClose.TabIndex = 4;
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// folderBrowserDialog
			// 
			this.folderBrowserDialog.Description = "Select destination folder for images. You can create new folder if needed.";
			// 
			// chkSettings
			// 
			this.chkSettings.Checked = true;
			this.chkSettings.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkSettings.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkSettings.Location = new System.Drawing.Point(268, 252);
			this.chkSettings.Name = "chkSettings";
			this.chkSettings.Size = new System.Drawing.Size(132, 16);
			this.chkSettings.TabIndex = 6;
			this.chkSettings.Text = "Show settings on start";
			// 
			// timer
			// 
			this.timer.Enabled = true;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(506, 297);
			this.Controls.Add(this.chkSettings);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnSettings);
			this.Controls.Add(this.gbxSettings);
			this.Controls.Add(this.gbxDelete);
			this.Controls.Add(this.gbxTransfer);
			this.Controls.Add(this.gbxConnect);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.lstDebug);
			this.Controls.Add(this.btnSettingsSave);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "GetCanon!";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.Activated += new System.EventHandler(this.MainForm_Activated);
			((System.ComponentModel.ISupportInitialize)(this.sbpLeft)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpRight)).EndInit();
			this.gbxConnect.ResumeLayout(false);
			this.gbxTransfer.ResumeLayout(false);
			this.gbxDelete.ResumeLayout(false);
			this.gbxSettings.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Waits briefly after pumping messages so the window is drawn before the SDK start and
		/// device search block the UI thread.
		/// </summary>
		private void MainForm_Activated(object sender, System.EventArgs e)
		{
			Application.DoEvents();
			System.Threading.Thread.Sleep(10);
			if(bFirstTime && bDoAuto)
			{
				bFirstTime = false;
				// The device list is filled only when the SDK started. With automatic connect on,
				// that search may also connect and transfer.
				if(StartSDK())
				{
					FillCameraSelectComboBox();
				}
			}
		}

		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(bDoingSomething)
			{
				// Closing while a transfer or delete runs would dispose the form under the running
				// loop, so it is refused until bDoingSomething clears.
				e.Cancel = true;
			}
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			if(bConnected)
			{
				// Disconnecting here releases the source; Dispose then also calls
				// DisconnectFromCamera before FinishSDK.
				Disconnect();
			}
			this.Close();
		}

		private void MainForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// A search while connected would open the camera again with automatic connect.
			if(e.KeyCode == Keys.F5 && !bConnected)
			{
				btnConnect.Enabled = FillCameraSelectComboBox();
			}
		}

		/// <summary>
		/// Starts the SDK with a version struct whose Size comes from Marshal.SizeOf, then reads
		/// the SDK version back as a second check. Returns false and shows the failing call's error
		/// if either call fails.
		/// </summary>
		public bool StartSDK()
		{
			uint err;

			cdType.cdVersionInfo info = new cdType.cdVersionInfo();
			info.MajorVersion = 6;
			info.MinorVersion = 1;
			info.Size = (UInt16)Marshal.SizeOf(info);

			err = cdAPI.CDStartSDK(ref info, 0);
			if (err != cdError.cdOK)
			{
				HandleError("CDStartSDK", err);
				return false;
			}

			cdType.cdVersionInfo info2 = new cdType.cdVersionInfo();
			info2.Size = 40;

			err = cdAPI.CDGetSDKVersion(ref info2);
			if (err != cdError.cdOK)
			{
				HandleError("CDGetSDKVersion", err);
				return false;
			}

			ShowMessage("Drivers initialized.");
			return true;
		}

		/// <summary>
		/// Shuts the SDK down; it is called from Dispose after the source is closed.
		/// </summary>
		public bool FinishSDK()
		{
			uint err;

			err = cdAPI.CDFinishSDK();
			if (err != cdError.cdOK)
			{
				HandleError("CDFinishSDK", err);
				return false;
			}

			ShowMessage("Drivers deinitialized.");
			return true;
		}

		/// <summary>
		/// Lists devices in the combo box and returns true only when at least one was found and the
		/// enumerator was released. With automatic connect on, it also connects and may start a
		/// transfer before it returns.
		/// </summary>
		private bool FillCameraSelectComboBox()
		{
			uint err;
			uint cnt = 0;

			cmxConnectCamera.Items.Clear();
			btnConnect.Enabled = false;
			btnConnect.Text = "Please wait...";
			// Pumps messages so the "Please wait..." text is drawn before the enumeration calls
			// block.
			Application.DoEvents();

			this.cmxConnectCamera.Items.Clear();
			
			err = cdAPI.CDEnumDeviceReset(1u, ref hEnum);
			if (err != cdError.cdOK)
			{
				HandleError("CDEnumDeviceReset", err);
				btnConnect.Text = "&Refresh";
				return false;
			}

			err = cdAPI.CDGetDeviceCount(hEnum, ref cnt);
			if (err != cdError.cdOK)
			{
				HandleError("CDGetDeviceCount", err);
				btnConnect.Text = "&Refresh";
				return false;
			}

			cdType.cdSourceInfo info = new cdType.cdSourceInfo();
			// Enumeration errors for single devices are logged and skipped, so the combo box can
			// hold fewer names than cnt.
			for (int i=0; i<cnt; i++)
			{
				err = cdAPI.CDEnumDeviceNext(hEnum, ref info);
				if (err == cdError.cdOK)
				{
					if (i==0)
					{
						pSourceInfo = info;
					}
					this.cmxConnectCamera.Items.Add(info.Name);
				}
				else
				{
					HandleError("CDEnumDeviceNext", err);
				}
			}

			// With no device, "(None)" is shown and bError makes the button act as Refresh. For
			// example, cnt 0 leaves the button enabled, sets bError and returns false at the end.
			if (cnt == 0)
			{
				this.cmxConnectCamera.Items.Add("(None)");
				btnConnect.Text = "Refresh";
				btnConnect.Enabled = true;
				bError = true;
			}
				
			// Index 0 exists in both cases: either a device name or "(None)".
			this.cmxConnectCamera.SelectedIndex = 0;

			// The enumerator is released on every path that got this far, and hEnum is cleared so
			// a later release is not attempted.
			if(hEnum != 0)
			{
				err = cdAPI.CDEnumDeviceRelease(hEnum);
				hEnum = 0;
				if (err != cdError.cdOK)
				{
					HandleError("CDEnumDeviceRelease", err);
					btnConnect.Text = "&Connect";
					return false;
				}
			}

			// bError is cleared here, so the Connect button connects again instead of searching.
			if(cnt > 0)
			{
				btnConnect.Text = "Connect";
				btnConnect.Enabled = true;
				ShowMessage("Camera found.");
				bError = false;

				if(chkConnectAuto.Checked)
				{
					if(Connect())
					{
						Application.DoEvents();
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// One button serves three modes: search again after an error, connect, or disconnect.
		/// </summary>
		private void btnConnect_Click(object sender, System.EventArgs e)
		{
			if(bError)
			{
				FillCameraSelectComboBox();
				return;
			}

			if(bConnected == false)
			{
				Connect();
			}
			else
			{
				Disconnect();
			}
		}

		private void cmxConnectCamera_SelectedIndexChanged(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Opens the stored source, registers the event callback and locks the camera UI. A failed
		/// UI lock is logged but still counts as connected.
		/// </summary>
		private bool ConnectToCamera()
		{	
			uint err = cdAPI.CDOpenSource(ref pSourceInfo, ref hSource);
			if (err != cdError.cdOK)
			{
				this.HandleError("CDOpenSource", err);
				return false;
			}

			// The delegate is kept in a field; a local would leave the SDK calling a delegate the
			// garbage collector may have freed.
			event_callback = new cdType.cdEventCallbackFunction(EventCallBackFunction);
			cdAPI.CDRegisterEventCallbackFunction(hSource, event_callback, 0, ref m_hFunc);

			err = cdAPI.CDLockUI(hSource);
			if (err != cdError.cdOK)
			{
				this.HandleError("CDLockUI", err);
			}
			
			this.ShowMessage("Connected.");
			return true;
		}

		/// <summary>
		/// Unlocks the UI, then closes the source. Only a failed close returns false; an unlock
		/// error is logged and closing continues.
		/// </summary>
		private bool DisconnectFromCamera()
		{
			uint err = cdAPI.CDUnlockUI(hSource);
			if (err != cdError.cdOK)
			{
				this.HandleError("CDUnlockUI", err);
			}

			err = cdAPI.CDCloseSource(hSource);
			if (err != cdError.cdOK)
			{
				this.HandleError("CDCloseSource", err);
				return false;
			}

			this.ShowMessage("Disconected.");
			return true;
		}

		/// <summary>
		/// Updates the buttons and status after a successful open. With automatic transfer on, it
		/// downloads at once, so Connect returns only after the transfer ends.
		/// </summary>
		private bool Connect()
		{
			if(ConnectToCamera())
			{
				bConnected = true;
				btnTransfer.Enabled = true;
				btnDeleteAll.Enabled = true;
				btnConnect.Text = "&Disconnect";
				// "<<" means the settings panel is open and the window is wide enough for the
				// camera name.
				if(btnSettings.Text == "<<")
				{
					statusBar.Panels[0].Text = "Connected to " + cmxConnectCamera.Items[cmxConnectCamera.SelectedIndex].ToString() + ".";
				}
				else
				{
					statusBar.Panels[0].Text = "Connected.";
				}

				if(chkTransferAuto.Checked)
				{
					Transfer();
				}

				return true;
			}
			else
			{
				MessageBox.Show("Error connectiong to camera!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}

		/// <summary>
		/// When closing fails, bConnected and the buttons are left in the connected state.
		/// </summary>
		private void Disconnect()
		{
			if(DisconnectFromCamera())
			{
				bConnected = false;
				btnTransfer.Enabled = false;
				btnDeleteAll.Enabled = false;
				btnConnect.Text = "&Connect";
				statusBar.Panels[0].Text = "Disconnected.";
			}
			else
			{
				MessageBox.Show("Error disconnectiong from camera!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Only records the event ID; timer_Tick reads it on the UI thread and does the disconnect
		/// there.
		/// </summary>
		public UInt32 EventCallBackFunction(uint EventID , string pData , uint DataSize , uint Context)
		{
			m_EventID = EventID;
			return cdError.cdOK;
		}

		private void timer_Tick(object sender, System.EventArgs e)
		{
			// Any bit in the severity mask counts as loss of the camera. The ID is cleared first
			// so the next tick does not act on it again.
			if((m_EventID & cdEvent.cdEVENT_SEVERITY_MASK) > 0)
			{
				m_EventID = 0;
				Disconnect();
				
				MessageBox.Show("Camera is no longer available.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);

				// The device list is searched again, which can reconnect at once when automatic
				// connect is on.
				FillCameraSelectComboBox();
			}
		}

		/// <summary>
		/// Finds the DCIM folder on the camera's volumes and opens an image enumerator over it. On
		/// success the caller owns hEnumImage and must release it with CDEnumImageItemRelease.
		/// </summary>
		private bool Prepare (ref uint hEnumImage, ref uint ImageNum, ref uint hItem)
		{
			uint err;
			uint hEnum = 0;
			uint hVolume = 0;
		
			cdType.cdVolumeInfo info = new cdType.cdVolumeInfo();

			//Get a volume enumerator. 
			cdAPI.CDEnumVolumeReset(hSource, ref hEnum);
			err = cdError.cdOK;
			// Every volume is checked. Each one with space runs the DCIM search, so the last such
			// volume decides hItem.
			while (cdAPI.CDEnumVolumeNext(hEnum, ref hVolume) == cdError.cdOK)
			{
				err = cdAPI.CDGetVolumeInfo(hVolume, ref info);
				if (err != cdError.cdOK)
				{
					this.HandleError("CDGetVolumeInfo", err);
					return false;
				}
				if (info.TotalSpace != 0)
				{
					//Get the Picture folder
					err = FindDCIMFolder(hVolume, ref hItem);
					if (err != cdError.cdOK)
					{
						this.HandleError("FindDCIMFolder", err);
						return false;
					}
				}
			}

			//Release iter
			cdAPI.CDEnumVolumeRelease(hEnum);
			hEnum = 0;

			// Info holds the last volume read, so this fails when that volume has no space or when
			// no DCIM folder was found.
			if (info.TotalSpace == 0 || hItem == 0)
			{
				this.HandleError("No memory card or no folder!", err);
				return false;
			}

			//Get item Enumerator. 
			err = cdAPI.CDEnumImageItemReset(hItem, 2u, cdType.cdENUM_ALL_ITEM, ref hEnumImage);
			if (err != cdError.cdOK)
			{
				this.HandleError("CDEnumItemReset", err);
				return false;
			}
			
			err = cdAPI.CDGetImageItemCount(hEnumImage, ref ImageNum);
			if (err != cdError.cdOK)
			{
				this.HandleError("CDEnumItemReset", err);
				return false;
			}

			// Both progress bars take the item count as their maximum, so a bar reaches full when
			// every item has been handled.
			pbTransfer.Maximum = Convert.ToInt16(ImageNum);
			pbDelete.Maximum = Convert.ToInt16(ImageNum);

			return true;
		}

		private void btnTransfer_Click(object sender, System.EventArgs e)
		{
			Transfer();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			lblTransferStatus.Text = "Canceling...";
			btnCancel.Enabled = false;
			// Only sets the flag; the running loop sees it when the current item is done.
			bCancel = true;
		}
		
		/// <summary>
		/// Wraps the download: it locks the buttons, ensures the folder exists, reports the result
		/// and runs the post-transfer actions. Return values from the inner Transfer: 0 means
		/// nothing copied, -1 a Prepare failure, -2 to -7 a failed SDK step.
		/// </summary>
		private void Transfer()
		{
			int Transfered = 0;
			bDoingSomething = true;
			btnConnect.Enabled = false;
			btnTransfer.Enabled = false;
			btnCancel.Enabled = true;
			btnDeleteAll.Enabled = false;

			if(!Directory.Exists(txtDestination.Text))
			{
				Directory.CreateDirectory(txtDestination.Text);
			}
			if(Directory.Exists(txtDestination.Text))
			{
				Transfered = Transfer(txtDestination.Text, new cdType.cdProgressCallbackFunction(ProgressCallbackFunction));
				// A cancel before the first item also returns 0, so bCancel suppresses the "No
				// images!" box.
				if(Transfered == 0 && bCancel == false)
				{
					MessageBox.Show("No images!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				if(Transfered < -1)
				{
					MessageBox.Show("Error getting images!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			else
			{
				MessageBox.Show("Error creating destination folder!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			btnConnect.Enabled = true;
			btnTransfer.Enabled = true;
			btnCancel.Enabled = false;
			btnDeleteAll.Enabled = true;
			lblTransferImageStatus.Text = "";
			if(Transfered >= 0)
			{
				if(bCancel == false && Transfered >= 0)
				{
					lblTransferStatus.Text = "Transfered " + Transfered.ToString() + " images.";
				}
				else
				{
					lblTransferStatus.Text = "Canceled.";
				}
			}
			else
			{
				lblTransferStatus.Text = "Error.";
			}
			// bCancel is copied before being cleared so the follow-up actions below can still skip
			// after a cancel.
			bool bCanceled = bCancel;
			bCancel = false;
			// The history is saved after every run, including failed and canceled ones, so names
			// added before an error are kept.
			alHistory.SaveToFile();

			// Cleared before the follow-up actions, so Delete can set it again and the final Close
			// is not refused.
			bDoingSomething = false;

			// Delete asks for its own confirmation, then the folder is shown, then the window
			// closes, each only when at least one item counted.
			if(bCanceled == false && chkDeleteAfter.Checked && Transfered > 0)
			{
				Delete();
			}
			if(bCanceled == false && chkShowFolderAfter.Checked && Transfered > 0)
			{
				ShowDestinationFolder();
			}
			if(bCanceled == false && chkCloseAfter.Checked && Transfered > 0)
			{
				this.Close();
			}
		}

		/// <summary>
		/// Downloads every enumerated item to _sDestination and returns how many counted, or a
		/// negative error code. nTransfered is one past the items handled. For example, 5 items
		/// with 2 skipped by history end with nTransfered 6 and return 6 - 1 - 2 = 3.
		/// </summary>
		private int Transfer(string _sDestination, cdType.cdProgressCallbackFunction _callback)
		{
			uint err;
			uint hEnum = 0;
			uint ImageNum = 0;
			uint hItem = 0;
			uint hIterItem = 0;
			uint hItemImage = 0;
			int nTransfered = 1;
			int nIgnored = 0;

			cdType.cdStgMedium storage = new cdType.cdStgMedium();
			cdType.cdItemInfo pInfo = new cdType.cdItemInfo();
			
			// Cleared here so a cancel left from an earlier run does not stop this one.
			bCancel = false;

			if (!this.Prepare(ref hEnum, ref ImageNum, ref hItem))
				return -1;

			//Transfer the images one by one
			if(ImageNum == 0) return 0;

			// Items of other types skip the download but still advance nTransfered and are not
			// added to nIgnored, so they count in the return value.
			while (cdAPI.CDEnumImageItemNext(hEnum, ref hIterItem) == cdError.cdOK)
			{
				err = cdAPI.CDGetItemInfo(hIterItem, ref pInfo);
				if (err != cdError.cdOK)
				{
					this.HandleError("CDEnumItemReset", err);
					return -2;
				}

				pbTransfer.Value = nTransfered-1;
				// Shorter text for 100 or more items so the longer numbers fit in the label.
				if(ImageNum < 100)
				{
					lblTransferStatus.Text = "Transfering image " + (nTransfered).ToString() + " of " + ImageNum.ToString() + "."; 
				}
				else
				{
					lblTransferStatus.Text = "Transfering " + (nTransfered).ToString() + " of " + ImageNum.ToString() + "."; 
				}

				//If it is a video file do nothing.
				if(pInfo.Type == cdType.cdITEM_TYPE_IMAGE_ITEM)
				{
					//Open the image
					err = cdAPI.CDOpenImage(hIterItem);
					if (err != cdError.cdOK)
					{
						this.HandleError("CDOpenImage", err);
						return -3;
					}

					//Get the Picture (video). For old models use CDMovie.
					err = cdAPI.CDGetPicture(hIterItem, ref hItemImage);
					if (err != cdError.cdOK)
					{
						// When no picture handle is found, the movie call is tried for the same
						// item, and its handle goes into the same hItemImage.
						if(err == cdError.cdHANDLE_NOT_FOUND)
						{
							err = cdAPI.CDGetMovie(hIterItem, ref hItemImage);
							if (err != cdError.cdOK)
							{
								this.HandleError("CDGetMovie", err);
								return -4;
							}
						}
						else
						{
							this.HandleError("CDGetPicture", err);
							return -4;
						}
					}
					
					// Pumps messages so the progress display and the Cancel button stay responsive
					// between items.
					Application.DoEvents();
					System.Threading.Thread.Sleep(new TimeSpan(0, 0, 0, 0, 1));

					string sPathDate = _sDestination;
					if(chkCreateImageSubfolders.Checked)
					{
						// The date folder name comes from the item timestamp. For example, a
						// timestamp of 86400 gives the base date plus one day in yyyy-MM-dd form.
						DateTime date = ConvertToDateTime(pInfo.TimeStamp);
						sPathDate = Path.Combine(sPathDate, date.ToString("yyyy-MM-dd"));
						if(!Directory.Exists(sPathDate))
						{
							Directory.CreateDirectory(sPathDate);
						}
					}

					//Get the image data
					if((chkTransferOnlyNew.Checked && alHistory.IndexOf(pInfo.Name)<0) || (chkTransferOnlyNew.Checked == false))
					{
						storage.Type = cdType.cdMEMTYPE_FILE;
						storage.u.lpszFileName = Path.Combine(sPathDate, pInfo.Name);
						err = cdAPI.CDGetImageData(hItemImage, ref storage, _callback, 0, 3u);
						if (err != cdError.cdOK)
						{
							this.HandleError("CDGetImageData", err);
							return -5;
						}
						// The name is recorded even when only-new is off, so a later only-new run
						// skips it.
						if(alHistory.IndexOf(pInfo.Name) < 0)
						{
							alHistory.Add(pInfo.Name);
						}

						if(pInfo.numSound > 0)
						{
							// The sound data reuses hItemImage and goes next to the image with a
							// .WAV extension: IMG_0001.JPG becomes IMG_0001.WAV.
							err = cdAPI.CDGetSound(hIterItem, ref hItemImage);
							if (err != cdError.cdOK)
							{
								this.HandleError("CDGetSound", err);
							}
							else
							{
								storage.Type = cdType.cdMEMTYPE_FILE;
								storage.u.lpszFileName = Path.ChangeExtension(Path.Combine(sPathDate, pInfo.Name), ".WAV");
								err = cdAPI.CDGetImageData(hItemImage, ref storage, _callback, 0, 3u);
								if (err != cdError.cdOK)
								{
									this.HandleError("CDGetImageData", err);
									return -5;
								}
							}
						}

						uint hEnumP = 0;
						err = cdAPI.CDEnumImageItemPropertyReset(hIterItem, ref hEnumP);
						uint sz = 2;
						uint sv = 0;
						// sz gives the size of the value to read. A nonzero sv is passed on to
						// RotateImage as degrees.
						err = cdAPI.CDGetImageItemProperty(hIterItem, cdType.cdIMG_PROP_ROTATION_ANGLE, ref sz, ref sv);

						if(sv != 0 && chkRotate.Checked)
						{
							// The rotated copy gets an _R suffix: IMG_0001.JPG becomes
							// IMG_0001_R.JPG in the same folder.
							bool bRotated = RotateImage(Path.Combine(sPathDate, pInfo.Name), Path.Combine(sPathDate, Path.GetFileNameWithoutExtension(pInfo.Name) + "_R" + Path.GetExtension(pInfo.Name)), Convert.ToInt16(sv));
							if(bRotated && chkDeleteOriginalAfterRotate.Checked)
							{
								// The original is removed only when the rotation tool reported
								// success.
								File.Delete(Path.Combine(sPathDate, pInfo.Name));
							}
						}

						lstDebug.Items.Add(sv.ToString());

						err = cdAPI.CDEnumImageItemPropertyRelease(hEnumP);
					}
					else
					{
						nIgnored++;
					}

					err = cdAPI.CDCloseImage(hIterItem);
					if (err != cdError.cdOK)
					{
						this.HandleError("CDCloseImage", err);
						return -6;
					}
				}
				
				// Cancel is checked only between items, so the current file always finishes first
				// and is counted.
				nTransfered++;
				if(bCancel == true)
				{
					break;
				}
				//Move to the next image (if any)
			}

			// Shows the final count on the bar, since the loop sets the value before each item.
			pbTransfer.Value = nTransfered-1;
			pbTransferImage.Value = 0;

			//Release iter
			err = cdAPI.CDEnumImageItemRelease(hEnum);
			if (err != cdError.cdOK)
			{
				this.HandleError("CDEnumImageItemRelease", err);
				return -7;
			}

			// Subtracting 1 undoes the start value of nTransfered, and nIgnored removes items
			// skipped by history.
			return (nTransfered - 1 - nIgnored);
		}

		/// <summary>
		/// Searches the volume's items for one named exactly "DCIM" and returns its handle in
		/// hRetItem. Errors are returned as the SDK error code.
		/// </summary>
		private uint FindDCIMFolder(uint hVolume, ref uint hRetItem)
		{
			uint err = 0;
			uint hEnum = 0;
			uint hItem = 0;

			cdType.cdItemInfo info = new cdType.cdItemInfo();

			hRetItem = 0;
			err = cdAPI.CDEnumItemReset(hVolume, 1u, ref hEnum);
			if (err != cdError.cdOK)
			{
				this.HandleError("CDEnumItemReset", err);
				return err;
			}

			while (cdAPI.CDEnumItemNext(hEnum, ref hItem) == cdError.cdOK)
			{
				err = cdAPI.CDGetItemInfo(hItem, ref info);
				if (err != cdError.cdOK)
				{
					this.HandleError("CDGetItemInfo", err);
					return err;
				}
				if (info.Name == "DCIM")
				{
					hRetItem = hItem;
					break;
				}
			}

			//Release iter
			err = cdAPI.CDEnumItemRelease(hEnum);
			if (err != cdError.cdOK)
			{
				this.HandleError("CDEnumItemRelease", err);
				return err;
			}

			// Returns cdOK even when no DCIM folder is found. hRetItem then stays 0, which
			// Prepare checks.
			return cdError.cdOK;
		}
		
		/// <summary>
		/// Called by the SDK during CDGetImageData with a percentage. Status codes 1 to 3 get a
		/// label; any other status shows only the number.
		/// </summary>
		private void ProgressCallbackFunction(uint Progress , ushort cdProgressStatus, uint Context)
		{
			string scdPStatus = "";
			switch(cdProgressStatus)
			{
				case 1:
					scdPStatus = "Transfering: ";
					break;
				case 2:
					scdPStatus = "Converting: ";
					break;
				case 3:
					scdPStatus = "Developing: ";
					break;
				default:
					break;
			}

			pbTransferImage.Value = Convert.ToInt16(Progress);
			scdPStatus += Progress.ToString() + "%";
			lblTransferImageStatus.Text = scdPStatus;

			// Messages are pumped only on every third percent, so redrawing and the Cancel click
			// are handled without doing it on each call.
			if(Progress % 3 == 0)
			{
				Application.DoEvents();
				// TimeSpan(20) is 20 ticks, that is 2 microseconds.
				System.Threading.Thread.Sleep(new TimeSpan(20));
			}
		}
		
		private void btnDeleteAll_Click(object sender, System.EventArgs e)
		{
			Delete();
		}

		/// <summary>
		/// Deletes every image item in the DCIM folder after a confirmation. Returns true when the
		/// user declines or the loop completes, and false on a failed step.
		/// </summary>
		private bool Delete()
		{
			uint err;
			uint hEnum = 0;
			uint ImageNum = 0;
			uint hItem = 0;
			cdType.cdItemInfo info = new cdType.cdItemInfo();
			uint hIterItem = 0;
			int nDeleted = 1;
			
			bCancel = false;
			// Button2 makes No the default, so pressing Enter does not delete.
			DialogResult result = MessageBox.Show("Do you really want to delete all images?", Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
			if(result == DialogResult.No)
			{
				return true;
			}
			// Prepare runs before the buttons are locked, so a failed search leaves the form
			// unchanged.
			if (!this.Prepare(ref hEnum, ref ImageNum, ref hItem))
				return false;

			bDoingSomething = true;
			btnConnect.Enabled = false;
			btnTransfer.Enabled = false;
			btnDeleteAll.Enabled = false;
			btnCancel.Enabled = true;
			
			while (cdAPI.CDEnumImageItemNext(hEnum, ref hIterItem) == cdError.cdOK)
			{

				err = cdAPI.CDGetItemInfo(hIterItem, ref info);
				if (err != cdError.cdOK)
				{
					this.HandleError("CDEnumItemReset", err);
					return false;
				}
				
				pbDelete.Value = nDeleted-1;
				lblDeleteStatus.Text = "Deleting image " + (nDeleted).ToString() + " of " + ImageNum.ToString() + "."; 
				lstDebug.Items.Add(info.Name + " " + hIterItem);

				// Only image items are deleted, the same type Transfer copies.
				if(info.Type == cdType.cdITEM_TYPE_IMAGE_ITEM)
				{
					// The delete takes the DCIM folder handle from Prepare together with the item.
					err = cdAPI.CDDeleteImage(hItem, hIterItem);
					Application.DoEvents();
					System.Threading.Thread.Sleep(new TimeSpan(0, 0, 0, 0, 1));
					if (err != cdError.cdOK)
					{
						this.HandleError("CDDeleteImage", err);
						// A protected image shows a warning and the loop moves on. Only
						// cdINVALID_PARAMETER stops the deletion.
						if(err == cdError.cdPROTECTION_VIOLATION)
						{
							MessageBox.Show("Picture is protected!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
						if(err == cdError.cdINVALID_PARAMETER)
						{
							return false;
						}
					}
				}

				// Cancel is checked before nDeleted grows, so after a cancel the bar shows only
				// the items before the current one.
				if(bCancel == true)
				{
					break;
				}
				//Move to the next image (if any)
				nDeleted++;
			}

			pbDelete.Value = nDeleted-1;

			//Release iter
			err = cdAPI.CDEnumImageItemRelease(hEnum);
			if (err != cdError.cdOK)
			{
				this.HandleError("CDEnumImageItemRelease", err);
				return false;
			}

			btnConnect.Enabled = true;
			btnTransfer.Enabled = true;
			btnDeleteAll.Enabled = true;
			btnCancel.Enabled = false;
			if(bCancel == false)
			{
				lblDeleteStatus.Text = "Done!";
			}
			else
			{
				lblDeleteStatus.Text = "Canceled.";
			}
			bCancel = false;
			
			bDoingSomething = false;

			// With close-after on, this also fires when Delete is started from the button, not
			// only after a transfer.
			if(chkCloseAfter.Checked)
			{
				this.Close();
			}
			return true;
		}

		/// <summary>
		/// Returns true when jpegtran made the rotated copy, so the caller may delete the original.
		/// </summary>
		private bool RotateImage(string _sFileNameIn, string _sFileNameOut, int _iDegrees)
		{
			bool bRotated = false;
			lblTransferImageStatus.Text = "Rotating image.";
			try
			{
				Process p1 = new Process();
				p1.StartInfo.FileName = "jpegtran.exe";
				p1.StartInfo.Arguments = "-copy all -rotate " + _iDegrees.ToString() + " \"" + _sFileNameIn + "\" \"" + _sFileNameOut + "\"";
				p1.StartInfo.CreateNoWindow = true;
				p1.StartInfo.UseShellExecute = false;
				p1.Start();
				p1.WaitForExit();
				// An exit code of 0 counts as success; a tool that cannot start lands in the catch
				// with bRotated still false.
				bRotated = (p1.ExitCode == 0);
			}
			catch
			{
				MessageBox.Show("Error rotating image!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// The second tool runs on the output file even when the first failed, and its result
			// does not change the return value.
			try
			{
				Process p2 = new Process();
				p2.StartInfo.FileName = "jpegexiforient.exe";
				p2.StartInfo.Arguments = "-1 \"" + _sFileNameOut + "\"";
				p2.StartInfo.CreateNoWindow = true;
				p2.StartInfo.UseShellExecute = false;
				p2.Start();
				p2.WaitForExit();
			}
			catch
			{
				MessageBox.Show("Error rotating image!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return bRotated;
		}

		/// <summary>
		/// Opens the destination through the shell, which shows a folder path in a file window. An
		/// empty path does nothing.
		/// </summary>
		private void ShowDestinationFolder()
		{
			if(txtDestination.Text != "")
			{
				try
				{
					Process p = new Process();
					p.StartInfo.FileName = txtDestination.Text;
					p.StartInfo.Arguments = "";
					p.StartInfo.CreateNoWindow = false;
					p.StartInfo.UseShellExecute = true;
					p.Start();
				}
				catch
				{
					MessageBox.Show("Error opening destionation folder!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// Formats the code as eight hex digits, so error 1 shows as "(error 0x00000001)", and
		/// copies the status text into the debug list.
		/// </summary>
		private void HandleError(string _s, uint _err)
		{
			ShowMessage(_s + " (error 0x" + _err.ToString("X8") + ")");
			lstDebug.Items.Add(statusBar.Panels[0].Text);
		}

		private void ShowMessage(string _sMessage)
		{
			statusBar.Panels[0].Text = _sMessage;
		}

		/// <summary>
		/// Toggles the window width between showing and hiding the settings group. With the
		/// designer positions, the wide layout is 260 + 240 + 8 = 508 pixels and the narrow one is
		/// 8 + 240 + 8 = 256.
		/// </summary>
		private void btnSettings_Click(object sender, System.EventArgs e)
		{
			if(btnSettings.Text == ">>")
			{
				this.ClientSize = new Size(gbxSettings.Left + gbxSettings.Width + gbxConnect.Left, this.ClientSize.Height);
				btnSettings.Text = "<<";
			}
			else
			{
				this.ClientSize = new Size(gbxConnect.Left + gbxConnect.Width + gbxConnect.Left, this.ClientSize.Height);
				btnSettings.Text = ">>";
			}
		}

		private void btnSettingsSave_Click(object sender, System.EventArgs e)
		{
			SettingsGet().SaveToFile();
		}

		private void chkRotate_CheckedChanged(object sender, System.EventArgs e)
		{
			// Deleting originals only applies when rotation is on, so that box follows the rotate
			// box.
			chkDeleteOriginalAfterRotate.Enabled = chkRotate.Checked;
		}

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			folderBrowserDialog.SelectedPath = txtDestination.Text;
			if(folderBrowserDialog.ShowDialog() == DialogResult.OK)
			{
				txtDestination.Text = folderBrowserDialog.SelectedPath;
			}
		}

		/// <summary>
		/// Creates the folder when focus leaves the box. On failure, e.Cancel keeps focus in the
		/// box until the path is changed.
		/// </summary>
		private void txtDestination_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			string _sPath = txtDestination.Text;
			try
			{
				if(!Directory.Exists(_sPath))
				{
					Directory.CreateDirectory(_sPath);
				}
			}
			catch
			{
				MessageBox.Show("Error creating folder!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				e.Cancel = true;
			}
		}

		private void llDestination_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				Process p = new Process();
				p.StartInfo.FileName = txtDestination.Text;
				p.Start();
			}
			catch
			{
				MessageBox.Show("Error opening folder!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Copies each checkbox and the path into a new Settings. SettingsSet is the reverse
		/// mapping, so a new setting needs a line in both.
		/// </summary>
		private Settings SettingsGet()
		{
			Settings _sett = new Settings();
			_sett.AutoConnect = chkConnectAuto.Checked;
			_sett.AutoTransfer = chkTransferAuto.Checked;
			_sett.Destination = txtDestination.Text;
			_sett.CreateImagesDateSubfolders = chkCreateImageSubfolders.Checked;
			_sett.TransferOnlyNew = chkTransferOnlyNew.Checked;
			_sett.AutoRotate = chkRotate.Checked;
			_sett.DeleteAfterRotate = chkDeleteOriginalAfterRotate.Checked;
			_sett.AutoClose = chkCloseAfter.Checked;
			_sett.DeleteImages = chkDeleteAfter.Checked;
			_sett.ShowFolder = chkShowFolderAfter.Checked;
			_sett.ShowSettingsOnStart = chkSettings.Checked;
			return _sett;
		}

		private void SettingsSet(Settings _sett)
		{
			chkConnectAuto.Checked = _sett.AutoConnect;
			chkTransferAuto.Checked = _sett.AutoTransfer;
			txtDestination.Text = _sett.Destination;
			chkCreateImageSubfolders.Checked = _sett.CreateImagesDateSubfolders;
			chkTransferOnlyNew.Checked = _sett.TransferOnlyNew;
			chkRotate.Checked = _sett.AutoRotate;
			chkDeleteOriginalAfterRotate.Checked = _sett.DeleteAfterRotate;
			chkCloseAfter.Checked = _sett.AutoClose;
			chkDeleteAfter.Checked = _sett.DeleteImages;
			chkSettings.Checked = _sett.ShowSettingsOnStart;
			chkShowFolderAfter.Checked = _sett.ShowFolder;
		}

		private void statusBar_Click(object sender, System.EventArgs e)
		{
			new AboutForm().ShowDialog();
		}

		/// <summary>
		/// Adds the timestamp in seconds to a fixed base date; ConvertToDateTime(0) returns the
		/// base itself.
		/// </summary>
		private DateTime ConvertToDateTime(uint _uTimeStamp)
		{
			DateTime dateInit = new DateTime(1970,1,1,1,0,3,0);
			return dateInit.AddSeconds(_uTimeStamp);
		}
	}
}
