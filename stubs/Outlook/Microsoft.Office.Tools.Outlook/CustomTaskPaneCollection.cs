// Stands in for the VSTO runtime's Microsoft.Office.Tools.CustomTaskPaneCollection and the factory that
// creates it (Microsoft.Office.Tools.Outlook.Factory). The add-in creates no task pane; the collection
// only follows the host item's initialization and disposal.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Tools
{
    public sealed class CustomTaskPaneCollection : IDisposable
    {
        private readonly object _owner;
        private readonly string _primaryCookie;
        private readonly string _identifier;
        private readonly List<object> _panes = new List<object>();
        private bool _initializing;
        private bool _disposed;

        internal CustomTaskPaneCollection(string primaryCookie, string identifier, object owner)
        {
            _primaryCookie = primaryCookie;
            _identifier = identifier;
            _owner = owner;
        }

        public void BeginInit()
        {
            _initializing = true;
        }

        public void EndInit()
        {
            _initializing = false;
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _panes.Clear();
                _disposed = true;
            }
        }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public class Factory
    {
        /// <summary>
        /// This stub ignores serviceProvider and hostItemProvider and only stores the cookie,
        /// identifier and container, unlike the VSTO runtime's factory, which uses the providers to
        /// reach its host.
        /// </summary>
        public Microsoft.Office.Tools.CustomTaskPaneCollection CreateCustomTaskPaneCollection(object serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent)
        {
            return new Microsoft.Office.Tools.CustomTaskPaneCollection(primaryCookie, identifier, containerComponent);
        }
    }
}
