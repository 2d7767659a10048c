/*
 * Holds one directory row: a select button, a path box, a browse button, a default checkbox and a
 * remove button. The host passed in is cast to SecurityProperties, and every user action is
 * reported back to it: selecting, saving the path with its default flag, marking it as the
 * default, and deleting the row. The row also listens to two host events. When those events fire,
 * rows whose ID differs uncheck their default box or drop their highlight. It stops listening once
 * it is detached from its parent.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using com.torratia.filetransfer.custom.windows;

using com.torratia.logginghandler;

namespace com.torratia.filetransfer.custom
{
	/// <summary>
	/// Description of DirectoryItem.
	/// </summary>
	public partial class DirectoryItem : UserControl
	{
		/// <summary>
		/// Stays -1 if the constructor fails before the real ID is assigned.
		/// </summary>
		int _directoryID = -1;
		SecurityProperties _security;
		/// <summary>
		/// The handlers are kept in fields so that the same delegate instances can be removed in
		/// OnParentChanged; an anonymous delegate cannot be unsubscribed any other way.
		/// </summary>
		DirectorySetToHomeEvent _directorySetToHome;
		DirectorySelectedEvent _directorySelected;
		
		/// <summary>
		/// Only stores the flag; highlighting is done by SelectItem.
		/// </summary>
		bool _selected;
		
		#region Accessors
		
		public bool Selected {
			get {
				return _selected;
			}
			set {
				_selected = value;
			}
		}
		
		public bool IsHome {
			get {
				return cbIsHome.Checked;
			}
			set {
				cbIsHome.Checked = value;
			}
		}
		
		public void SetError(string message)
		{
			errGeneral.SetError(txtDirectory, message);
		}
		
		public void SelectItem(bool select)
		{
			try {
				this.Selected = select;
				if (select)
				{
					// If _security is null because the cast failed, this throws and is logged,
					// leaving Selected true but the colours unchanged.
					_security.SelectDirectory(this);
					this.BackColor = SystemColors.Highlight;
					
					// White text keeps the checkbox label readable on the highlight background.
					cbIsHome.ForeColor = Color.White;
				}
				else {
					this.BackColor = SystemColors.Control;
					
					cbIsHome.ForeColor = Color.Black;
				}
			} catch (Exception xc) {
				Logger.Write(xc.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, TraceEventType.Error);
			}
		}	
		
		public int DirectoryID {
			get {
				return _directoryID;
			}
			set {
				_directoryID = value;
			}
		}
		
		public string DirectoryPath {
			get {
				try {
					return txtDirectory.Text;
				} catch (Exception xc) {
					Logger.Write(xc.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, TraceEventType.Error);
					// Callers get an empty path rather than an exception.
					return "";
				}
			}
			set {
				try {
					txtDirectory.Text = value;
				} catch (Exception xc) {
					Logger.Write(xc.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, TraceEventType.Error);
				}
			}
		}
		
		#endregion Accessors
		
		#region Constructor/Destructor
		
		public DirectoryItem(object host, int directoryID)
		{
			_directoryID = -1;
			
			try {
				//The InitializeComponent() call is required for Windows Forms designer support.
				InitializeComponent();
				
				_directoryID = directoryID;
				
				// Throws InvalidCastException if host is not a SecurityProperties; the catch logs
				// it and leaves _security null.
				_security = (SecurityProperties)host;
				
				_security.DirectorySetToHome += _directorySetToHome = delegate (object sender, int homeDirectoryID) 
				{ 
					if (homeDirectoryID != _directoryID)
					{
						// Only the row whose ID matches the event stays checked; every other row
						// clears its box.
						cbIsHome.Checked = false;
					}
					else {
						cbIsHome.Checked = true;
					}
				};
				
				_security.DirectorySelected += _directorySelected = delegate (object sender, int selectedDirectoryID) 
				{ 
					// Other rows deselect themselves, and the matching row is left as it is.
					if (selectedDirectoryID != _directoryID)
					{
						this.SelectItem(false);
					}
				};
				
			} catch (Exception xc) {
				Logger.Write(xc.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, TraceEventType.Error);
			}
		}
		
		/// <summary>
		/// A row taken off its panel stops listening to the host, which would otherwise keep it
		/// alive and go on calling it.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			// Parent becomes null when the row is taken off its panel.
			if (Parent == null && _security != null)
			{
				_security.DirectorySetToHome -= _directorySetToHome;
				_security.DirectorySelected -= _directorySelected;
			}
		}
		
		#endregion Constructor/Destructor
		
		#region Events/Handlers
		
		void CmdBrowseClick(object sender, EventArgs e)
		{
			try {
				
				SelectItem(true);
			
				using FolderBrowserDialog folder = new FolderBrowserDialog();
				
				folder.ShowNewFolderButton = true;
				folder.Description = "Select Directory";
				folder.RootFolder = Environment.SpecialFolder.MyComputer;
				
				// Opens the dialog at the current path.
				folder.SelectedPath = DirectoryPath;
				
				if (folder.ShowDialog(this) == DialogResult.OK)
				{
				 	txtDirectory.Text = folder.SelectedPath;
					DirectoryPath = txtDirectory.Text;
					_security.SaveCurrentDirectory(DirectoryID, DirectoryPath, cbIsHome.Checked);
				 }
					
			} catch (Exception xc) {
				Logger.Write(xc.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, TraceEventType.Error);
			}
		}

		void CbIsHomeCheckedChanged(object sender, EventArgs e)
		{ 
			try {
				
				// Unchecking does nothing here; only checking the box makes this row the default,
				// and the host event then unchecks the other rows.
				if (cbIsHome.Checked)
				{
					_security.SetDirectoryToHome(_directoryID);
					SelectItem(true);
				}
				
			} catch (Exception xc) {
				Logger.Write(xc.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, TraceEventType.Error);
			}
		}
		
		void CmdRemoveClick(object sender, EventArgs e)
		{ 
			try {
				// The row is deleted only after a Yes answer.
				if (MessageBox.Show("Are you sure you want to remove this Directory?", "Remove Directory", MessageBoxButtons.YesNo) == 
				    DialogResult.Yes)
				{
					_security.DelDirectory(this);
				}
				
			} catch (Exception xc) {
				Logger.Write(xc.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, TraceEventType.Error);
			}
		}
		
		void CmdSelectClick(object sender, EventArgs e)
		{ 
			SelectItem(true);
		}
		
		void TxtDirectoryEnter(object sender, EventArgs e)
		{ 
			SelectItem(true);
			// Clears any earlier error as soon as the user starts editing.
			errGeneral.SetError(txtDirectory, "");
		}
		
		void TxtDirectoryLeave(object sender, EventArgs e)
		{ 
			try {
				DirectoryPath = txtDirectory.Text;
				// Saves on every leave, even when the text is unchanged.
				_security.SaveCurrentDirectory(DirectoryID, DirectoryPath, cbIsHome.Checked);
			} catch (Exception xc) {
				Logger.Write(xc.ToString(), Categories.EXCEPTION_CATEGORY, 0, 0, TraceEventType.Error);
			}
		}
		
		#endregion Events/Handlers
		
		#region Cleanup
		
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#endregion Cleanup
	}
}
