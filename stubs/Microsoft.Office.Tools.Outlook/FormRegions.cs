// Stand-in for the VSTO runtime's Microsoft.Office.Tools.Outlook assembly (part of a host that
// can't be had here): the form-region types the Outlook add-in (011) builds its regions on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using OL = Microsoft.Office.Interop.Outlook;

namespace Microsoft.Office.Tools.Outlook
{
    public interface IFormRegion
    {
    }

    public interface IFormRegionFactory
    {
        FormRegionManifest Manifest { get; }
        IFormRegion CreateFormRegion(OL.FormRegion formRegion);
        byte[] GetFormRegionStorage(object outlookItem, OL.OlFormRegionMode formRegionMode, OL.OlFormRegionSize formRegionSize);
        bool IsDisplayedForItem(object outlookItem, OL.OlFormRegionMode formRegionMode, OL.OlFormRegionSize formRegionSize);
        string Kind { get; }
    }

    public enum FormRegionType
    {
        Adjoining,
        Separate,
        Replacement,
        ReplaceAll
    }

    /// <summary>How and where a region is shown.</summary>
    public class FormRegionManifest
    {
        public FormRegionManifest()
        {
            ShowInspectorCompose = true;
            ShowInspectorRead = true;
            ShowReadingPane = true;
        }

        public string Contact { get; set; }
        public string Description { get; set; }
        public string FormRegionName { get; set; }
        public string Title { get; set; }
        public FormRegionType FormRegionType { get; set; }
        public bool ShowInspectorCompose { get; set; }
        public bool ShowInspectorRead { get; set; }
        public bool ShowReadingPane { get; set; }
    }

    public class FormRegionInitializingEventArgs : CancelEventArgs
    {
        public FormRegionInitializingEventArgs(object outlookItem, OL.OlFormRegionMode formRegionMode, OL.OlFormRegionSize formRegionSize, bool cancel)
            : base(cancel)
        {
            OutlookItem = outlookItem;
            FormRegionMode = formRegionMode;
            FormRegionSize = formRegionSize;
        }

        public object OutlookItem { get; private set; }
        public OL.OlFormRegionMode FormRegionMode { get; private set; }
        public OL.OlFormRegionSize FormRegionSize { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FormRegionNameAttribute : Attribute
    {
        public FormRegionNameAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class FormRegionMessageClassAttribute : Attribute
    {
        public FormRegionMessageClassAttribute(string messageClass) { MessageClass = messageClass; }
        public string MessageClass { get; private set; }
    }

    /// <summary>A form region's Windows Forms surface.</summary>
    public class FormRegionControl : UserControl, IFormRegion
    {
        public FormRegionControl(OL.FormRegion formRegion)
        {
            OutlookFormRegion = formRegion;
        }

        public IFormRegionFactory Factory { get; set; }
        public OL.FormRegion OutlookFormRegion { get; private set; }

        public event EventHandler FormRegionShowing;
        public event EventHandler FormRegionClosed;

        /// <summary>
        /// Showing and Closed fire only through these two methods here; in VSTO the runtime raises
        /// them as Outlook shows and closes the region.
        /// </summary>
        internal void RaiseShowing()
        {
            if (FormRegionShowing != null)
                FormRegionShowing(this, EventArgs.Empty);
        }

        internal void RaiseClosed()
        {
            if (FormRegionClosed != null)
                FormRegionClosed(this, EventArgs.Empty);
        }
    }

    /// <summary>A read-only list of form regions.</summary>
    public class FormRegionReadOnlyCollection : IEnumerable<IFormRegion>
    {
        public FormRegionReadOnlyCollection()
        {
            Items = new List<IFormRegion>();
        }

        public FormRegionReadOnlyCollection(IList<IFormRegion> list)
        {
            Items = list;
        }

        protected internal IList<IFormRegion> Items { get; internal set; }

        public IEnumerator<IFormRegion> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
