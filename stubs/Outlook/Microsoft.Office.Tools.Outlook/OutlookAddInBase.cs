// Stands in for the VSTO runtime's Outlook add-in base class (Microsoft.Office.Tools.Outlook.OutlookAddInBase,
// Microsoft.Office.Tools.ICachedDataProvider) as the VSTO loader drives it inside Outlook. The host calls
// the add-in through IEntryPoint in the loader's order: Initialize(host) -> InitializeDataBindings() ->
// FinishInitialization() (raises Startup) ... OnShutdown() (raises Shutdown).
using System;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.Office.Tools
{
    /// <summary>Data cache of a host item; an Outlook add-in has none, so DataHost stays null.</summary>
    public interface ICachedDataProvider
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public class OutlookAddInBase : IEntryPoint, IDisposable
    {
        private IServiceProvider _hostContext;

        public OutlookAddInBase()
        {
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public ICachedDataProvider DataHost
        {
            get { return null; }
        }

        /// <summary>Asks the host for one of its objects (for an Outlook add-in: the Application).</summary>
        protected T GetHostItem<T>(Type primaryType, string primaryCookie)
        {
            if (_hostContext == null)
            {
                throw new InvalidOperationException("The add-in has not been initialized by its host.");
            }
            object item = _hostContext.GetService(primaryType);
            if (item == null)
            {
                throw new InvalidOperationException("The host serves no " + primaryCookie + ".");
            }
            return (T)item;
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void InitializeDataBindings()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup()
        {
            if (Startup != null)
            {
                Startup(this, EventArgs.Empty);
            }
        }

        protected virtual void OnShutdown()
        {
            if (Shutdown != null)
            {
                Shutdown(this, EventArgs.Empty);
            }
        }

        protected void BeginInit()
        {
        }

        protected void EndInit()
        {
        }

        public void Dispose()
        {
        }

        void IEntryPoint.Initialize(IServiceProvider hostContext)
        {
            _hostContext = hostContext;
            Initialize();
        }

        void IEntryPoint.InitializeDataBindings()
        {
            InitializeDataBindings();
        }

        void IEntryPoint.FinishInitialization()
        {
            FinishInitialization();
        }

        void IEntryPoint.OnShutdown()
        {
            OnShutdown();
        }
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>How the VSTO loader calls a loaded add-in.</summary>
    public interface IEntryPoint
    {
        void Initialize(IServiceProvider hostContext);
        void InitializeDataBindings();
        void FinishInitialization();
        void OnShutdown();
    }

    /// <summary>Marks the class the VSTO loader creates first.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class StartupObjectAttribute : Attribute
    {
        private readonly int _index;

        public StartupObjectAttribute(int index)
        {
            _index = index;
        }

        public int Index
        {
            get { return _index; }
        }
    }
}
