// Stand-in for the VSTO runtime's Microsoft.Office.Tools.Outlook assembly (part of a host that
// can't be had here). OutlookAddIn plays the runtime's part between Outlook and an add-in: the
// host starts the add-in with its Application (InternalInitialize), and when it opens an item's
// window it asks the add-in's form-region factories which regions to show (OpenFormRegions).
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using OL = Microsoft.Office.Interop.Outlook;

namespace Microsoft.Office.Tools.Outlook
{
    public class OutlookAddIn : IEntryPoint, Microsoft.VisualStudio.Tools.Office.IOfficeEntryPoint
    {
        private OL.Application _application;
        private readonly List<IFormRegion> _formRegions = new List<IFormRegion>();
        private readonly Dictionary<object, List<IFormRegion>> _windowRegions = new Dictionary<object, List<IFormRegion>>();

        protected OutlookAddIn(string primaryCookie, string identifier)
        {
            FormRegionFactories = new List<IFormRegionFactory>();
        }

        /// <summary>The factories the add-in registers at startup.</summary>
        protected IList<IFormRegionFactory> FormRegionFactories { get; private set; }

        /// <summary>Starts the add-in in the given Outlook, in the runtime's order.</summary>
        public void InternalInitialize(OL.Application application)
        {
            _application = application;
            Initialize();
            InitializeDataBindings();
            FinishInitialization();
        }

        /// <summary>Stops the add-in: closes its regions.</summary>
        public void InternalShutdown()
        {
            foreach (object window in new List<object>(_windowRegions.Keys))
                CloseFormRegions(window);
        }

        protected virtual void Initialize() { }
        protected virtual void FinishInitialization() { }
        protected virtual void InitializeDataBindings() { }
        protected void BeginInitialization() { }
        protected void EndInitialization() { }

        /// <summary>An Outlook add-in caches no document data.</summary>
        protected ICachedDataHost DataHost { get { return null; } }

        protected T GetHostItem<T>(Type type, string cookie)
        {
            return (T)(object)_application;
        }

        protected void OnStartup() { }

        /// <summary>Every open region of the add-in (a live list).</summary>
        public IList<IFormRegion> GetFormRegions()
        {
            return _formRegions;
        }

        public T GetFormRegions<T>(OL.Explorer explorer) where T : FormRegionReadOnlyCollection, new()
        {
            return RegionsOf<T>(explorer);
        }

        public T GetFormRegions<T>(OL.Inspector inspector) where T : FormRegionReadOnlyCollection, new()
        {
            return RegionsOf<T>(inspector);
        }

        private T RegionsOf<T>(object window) where T : FormRegionReadOnlyCollection, new()
        {
            T regions = new T();
            List<IFormRegion> list;
            if (window != null && _windowRegions.TryGetValue(window, out list))
                regions.Items = list;
            return regions;
        }

        /// <summary>
        /// What Outlook does when it opens an item's window: each registered factory whose manifest
        /// allows the mode and that says it is displayed for the item makes its region, which is
        /// then shown. Returns the regions made, for the host to place in the window.
        /// </summary>
        public IList<IFormRegion> OpenFormRegions(object window, object item, OL.OlFormRegionMode mode)
        {
            List<IFormRegion> opened = new List<IFormRegion>();
            foreach (IFormRegionFactory factory in FormRegionFactories)
            {
                FormRegionManifest manifest = factory.Manifest;
                bool compose = mode == OL.OlFormRegionMode.olFormRegionCompose;
                if ((compose && !manifest.ShowInspectorCompose) || (!compose && !manifest.ShowInspectorRead))
                    continue;
                if (!factory.IsDisplayedForItem(item, mode, default(OL.OlFormRegionSize)))
                    continue;
                IFormRegion region = factory.CreateFormRegion(new OL.FormRegion());
                opened.Add(region);
            }
            List<IFormRegion> list;
            if (!_windowRegions.TryGetValue(window, out list))
                _windowRegions[window] = list = new List<IFormRegion>();
            foreach (IFormRegion region in opened)
            {
                list.Add(region);
                _formRegions.Add(region);
                FormRegionControl control = region as FormRegionControl;
                if (control != null)
                    control.RaiseShowing();
            }
            return opened;
        }

        /// <summary>What Outlook does when an item's window closes: its regions are closed.</summary>
        public void CloseFormRegions(object window)
        {
            List<IFormRegion> list;
            if (!_windowRegions.TryGetValue(window, out list))
                return;
            _windowRegions.Remove(window);
            foreach (IFormRegion region in list)
            {
                _formRegions.Remove(region);
                FormRegionControl control = region as FormRegionControl;
                if (control != null)
                    control.RaiseClosed();
            }
        }
    }
}
