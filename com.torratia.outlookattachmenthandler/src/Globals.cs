/*
 * Gives static, app-wide access to the add-in object, its ribbons and its form regions. The add-in
 * instance is assigned once and then read by the rest of the code. The ribbon and form-region
 * collections are created on first read and cached in static fields. Form regions are fetched from
 * the add-in, so the add-in must be assigned before FormRegions is first read; the per-window
 * indexers also call back into it.
 */
namespace com.torratia.outlookattachmenthandler
{
    using Microsoft.Office.Interop.Outlook;
    using Microsoft.Office.Tools;
    using Microsoft.Office.Tools.Outlook;
    using Microsoft.Office.Tools.Ribbon;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Diagnostics;

    [DebuggerNonUserCode, GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
    internal sealed class Globals
    {
        private static ThisAddIn _ThisAddIn;
        private static ThisRibbonCollection _ThisRibbonCollection;
        private static ThisFormRegionCollection _ThisFormRegionCollection;

        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn
        {
            get
            {
                return _ThisAddIn;
            }
            set
            {
                // Write-once: the first assignment sticks, and any later assignment, even of the
                // same instance, throws NotSupportedException.
                if (_ThisAddIn == null)
                {
                    _ThisAddIn = value;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
        }

        internal static ThisRibbonCollection Ribbons
        {
            get
            {
                // Created on first read and reused, so every later read returns the same
                // collection.
                if (_ThisRibbonCollection == null)
                {
                    _ThisRibbonCollection = new ThisRibbonCollection();
                }
                return _ThisRibbonCollection;
            }
        }

        internal static ThisFormRegionCollection FormRegions
        {
            get
            {
                if (_ThisFormRegionCollection == null)
                {
                    // Calls through ThisAddIn, so it must already be set; the list is captured
                    // once here and not rebuilt on later reads.
                    _ThisFormRegionCollection = new ThisFormRegionCollection(ThisAddIn.GetFormRegions());
                }
                return _ThisFormRegionCollection;
            }
        }
    }

    [DebuggerNonUserCode, GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
    internal sealed class ThisRibbonCollection : RibbonReadOnlyCollection
    {
        internal ThisRibbonCollection this[Inspector inspector]
        {
            get
            {
                // Narrows to the ribbons for one inspector window, using the base collection's
                // context lookup.
                return base.GetRibbonContextCollection<ThisRibbonCollection>(inspector);
            }
        }

        public ThisRibbonCollection()
        {
        }
    }

    [DebuggerNonUserCode]
    internal sealed class ThisFormRegionCollection : FormRegionReadOnlyCollection
    {
        public ThisFormRegionCollection(IList<IFormRegion> list) : base(list)
        {
        }

        internal WindowFormRegionCollection this[Explorer explorer]
        {
            get
            {
                // Looks up per-window regions through the add-in rather than this collection's own
                // list, so it also needs ThisAddIn assigned.
                return Globals.ThisAddIn.GetFormRegions<WindowFormRegionCollection>(explorer);
            }
        }

        internal WindowFormRegionCollection this[Inspector inspector]
        {
            get
            {
                return Globals.ThisAddIn.GetFormRegions<WindowFormRegionCollection>(inspector);
            }
        }
    }
}
