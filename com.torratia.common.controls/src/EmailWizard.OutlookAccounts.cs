/*
 * Fills the account combo box from a background worker, using reflection over outlookAssembly.
 * Each type that derives directly from EmailExtensionBase is created, and its parameterless
 * GetProfileAccountNames is invoked to produce the worker's result. When the worker completes, the
 * list fills the combo box and the stored email address is preselected. A cancelled run shows an
 * error in the label instead. Choosing an item writes its value back to
 * EmailSettings.EmailAddress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using com.torratia.emaillistener;
using com.torratia.logginghandler;

namespace com.torratia.common.controls
{
  public partial class EmailWizard : Form
  {
    /// <summary>
    /// Runs on the BackgroundWorker thread, so label text goes through SetLabelControl, and the
    /// button through Invoke, to reach the UI thread.
    /// </summary>
    private void RetrieveAccounts_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        this.Invoke(new MethodInvoker(delegate { cmdOutlookTestSettings.Enabled = false; }));
        SetLabelControl(lblOutlookTestResult, "Retrieving Accounts...");
        Type[] types = outlookAssembly.GetTypes();

        // BaseType equality matches only direct subclasses. If several types match, e.Result keeps
        // the last one's value.
        foreach (var type in types)
          if (type.BaseType == typeof (EmailExtensionBase))
          {
            // The empty Type array selects the parameterless overload.
            var method = type.GetMethod("GetProfileAccountNames", new Type[] { });
            var extensionObject = Activator.CreateInstance(type);
            e.Result = method.Invoke(extensionObject, null);
            if (e.Result == null)
            {
              // A null list counts as failure: setting Cancel sends the completed handler to its
              // error branch.
              e.Cancel = true;
              SetLabelControl(lblOutlookTestResult, "");
            }
          }
      }
      catch (Exception error)
      {
        Logger.Write(error.Message, Categories.EMAIL_DEBUG, 0, 0, TraceEventType.Error);
        e.Cancel = true;
      }
    }

    private void RetrieveAccounts_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      SetLabelControl(lblOutlookTestResult, "");
      if (!e.Cancelled)
      {
        // The cast assumes the invoked method returned a List<string>.
        var accounts = (List<string>) e.Result;
        foreach (var account in accounts)
        {
          cboOutlookAccounts.Items.Add(new ComboBoxItem(account, account));
        }

        ControlHelper.SelectComboBoxItem(cboOutlookAccounts, this.EmailSettings.EmailAddress);
        // This handler runs on the UI thread, so controls are set directly without Invoke.
        cmdOutlookTestSettings.Enabled = true;
      }
      else
      {
        SetLabelControl(lblOutlookTestResult, "Problem retrieving accounts");
      }
    }

    private void cboOutlookAccounts_SelectedIndexChanged(object sender, EventArgs e)
    {
      // SelectedIndex is -1 when nothing is selected, so there is no item to read.
      if (cboOutlookAccounts.SelectedIndex > -1)
      {
        var selectedItem = (ComboBoxItem) cboOutlookAccounts.Items[cboOutlookAccounts.SelectedIndex];
        EmailSettings.EmailAddress = selectedItem.ItemValue.ToString();
      }
    }

    private void SetLabelControl(Label control, string value)
    {
      if (control.InvokeRequired)
      {
        // Invoke re-enters this method on the UI thread, where InvokeRequired is false, so the
        // else branch sets the text.
        SetLabelControlCallback d = new SetLabelControlCallback(SetLabelControl);
        this.Invoke(d, new object[] { control, value });
      }
      else
      {
        control.Text = value;
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
