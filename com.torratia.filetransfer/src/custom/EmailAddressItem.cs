/*
 * One row of an email-address list, made of a Select button, a Remove button and a text box, that
 * works through a host object cast to SecurityProperties. Clicking Select or entering the text box
 * highlights the row and hands it to the host's SelectEmailAddress. Each row listens to the host's
 * EmailAddressSelected event and drops its highlight when the event carries another row's ID.
 * Leaving the text box saves the text through the host under this row's ID, and a row taken off
 * its parent stops listening.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using com.torratia.filetransfer.custom.windows;

namespace com.torratia.filetransfer.custom
{
	public partial class EmailAddressItem : UserControl
	{
		int _emailAddressID = -1;
		SecurityProperties _security;
		bool _selected = false;
    public EmailAddressItem(object host, int emailAddressID)
		{ 
			InitializeComponent();
			_emailAddressID = emailAddressID;
			// The host must be a SecurityProperties, or this cast throws InvalidCastException
			// before the event is hooked.
			_security = (SecurityProperties)host;
			_security.EmailAddressSelected += new EmailAddressSelectedEvent(_security_EmailAddressSelected);
    }

    /// <summary>
    /// A row taken off its panel stops listening to the host, which would otherwise keep it
    /// alive and go on calling it.
    /// </summary>
    protected override void OnParentChanged(EventArgs e)
    {
      base.OnParentChanged(e);
      if (Parent == null)
      {
        // A freshly built delegate still unsubscribes, because delegates compare equal by target
        // and method.
        _security.EmailAddressSelected -= new EmailAddressSelectedEvent(_security_EmailAddressSelected);
      }
    }

    void _security_EmailAddressSelected(object sender, int emailAddressID)
    {
      // With rows 3, 5 and 7 and an event carrying 7, rows 3 and 5 return to the plain colour and
      // row 7 is left as it is.
      if (emailAddressID != _emailAddressID)
      {
        SelectItem(false);
      }
    }
    
    private void cmdRemove_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to remove this Email Address?", "Remove Email Address", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				_security.DelEmailAddress(this);
			}
		} 
    
    private void cmdSelect_Click(object sender, EventArgs e)
		{
			SelectItem(true);
		}

    private void txtEmailAddress_Enter(object sender, EventArgs e)
    {
      SelectItem(true);
    }

    private void txtEmailAddress_Leave(object sender, EventArgs e)
		{
			EmailAddress = txtEmailAddress.Text;
			// Nothing compares old and new text, so every focus loss saves, even when the text is
			// unchanged.
			_security.SaveCurrentEmailAddress(EmailAddressID, EmailAddress);
		}

    public bool Selected
    {
      get { return _selected; }
      set { _selected = value; }
    }

		public void SetError(string message)
		{
			ErrorProvider.SetError(txtEmailAddress, message);
		}

		public void SelectItem(bool select)
		{
			Selected = select;
			if (select)	
      {
				_security.SelectEmailAddress(this);
        this.BackColor = SystemColors.Highlight;
			}
      else
			{
				this.BackColor = SystemColors.Control;
			}
		}
			
		public int EmailAddressID
		{
			get
			{
				return _emailAddressID;
			}
			set
			{
				_emailAddressID = value;
			}
		}

		public string EmailAddress
		{
			get
			{
        // The text box is the only store, so the assignment in the Leave handler writes the same
        // text back to it.
        return txtEmailAddress.Text;
			}
			set
			{
        txtEmailAddress.Text = value;
			}
		}
  }
}
