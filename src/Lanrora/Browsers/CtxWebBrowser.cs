/*
 * Declares an abstract browser contract with no state or logic of its own: callers load pages, run
 * scripts and attach handlers through it, and a concrete subclass supplies every behavior. Its
 * signatures use both CefSharp and SHDocVw types, so each subclass must reference both libraries.
 */
using System;
using System.Windows;
using System.Windows.Navigation;

namespace Lanrora.Browsers
{
    public abstract class CtxWebBrowser
    {
        public abstract void LoadURL(string url);
        public abstract UIElement GetUIElement { get; }
        public abstract void Focus();
        public abstract object BindJavaScript { get; set; }
        public abstract Visibility _Visibility { get; set; }
        public abstract string Address { get; set; }
        public abstract double Width();
        public abstract double Height();
        public abstract void Refresh();
        public abstract IENativeMethods.ICustomDoc Document { get; }
        /// <summary>
        /// These take a handler as an argument instead of exposing C# events, so this type offers
        /// callers no way to detach a handler.
        /// </summary>
        public abstract void Navigated(System.Windows.Navigation.NavigatedEventHandler eventHandler);
        public abstract void TitleChanged(System.EventHandler<DependencyPropertyChangedEventArgs> eventHandler);
        public abstract void InvokeScript(string name, object[] args);
        public abstract void LoadedEvent(RoutedEventHandler eventHandler);
        public abstract void DownloadHandlerEvent(CefSharp.IDownloadHandler obj);
        public abstract SHDocVw.WebBrowser GetActiveXHandle();
        public abstract void CloseBrowser();
    }

}
