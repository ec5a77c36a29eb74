/*
 * Adapts the WPF WebBrowser control to IGalretiaWebBrowser. Each instance owns one control,
 * created in the constructor, and members such as Focus, Refresh and the size getters forward to
 * it. Navigation goes through LoadURL, which skips empty urls and logs bad ones instead of
 * throwing; CloseBrowser reuses it to load the blank page. Script access uses the control's
 * ObjectForScripting, and the native COM object is reached by reflection.
 */
using System;
using Dazzle;
using Lanrora.Browsers.CustomEventHandler;
using Dazzle.Logger;
using System.Windows;
using SHDocVw;
using Dazzle.BaseClassLibrary.Net;
using System.Collections.Generic;
using System.Windows.Navigation;

namespace Lanrora.Browsers
{
	public class IEBrowser : IGalretiaWebBrowser
	{
		private System.Windows.Controls.WebBrowser browser;
		/// <summary>
		/// Holds a single AAD OAuth handler for callers through the get/set pair;
		/// SetAADOAuthHandler replaces the handler rather than adding to it.
		/// </summary>
		private event EventHandler aadOauthCodeEventHandler;
		public IEBrowser()
		{
			browser = new System.Windows.Controls.WebBrowser();
			RecordNavigationUrls = false;

		}

		public UIElement GetUIElement
		{
			get { return browser; }
		}

		public bool RecordNavigationUrls { set; get;}

		public EventHandler GetAADOAuthHandler()
		{
			return this.aadOauthCodeEventHandler;
		}

		public void SetAADOAuthHandler(EventHandler handler)
		{
			this.aadOauthCodeEventHandler = handler;
		}

		public void LoadURL(string url)
		{
			try
			{
				// Null or empty urls are ignored. A string that is not an absolute URI makes new
				// Uri throw, and the catch below logs it, so callers never see the exception.
				if (!string.IsNullOrEmpty(url))
				{
					Tracer.Browsers.Trace("IE: Loading the URL: {0}", url);
					browser.Navigate(new Uri(url));
				}
			}
			catch (Exception e)
			{
				Tracer.Browsers.Error("Exception occur inside LoadURL " + e.ToString());
			}
		}

		public void Focus()
		{
			browser.Focus();
		}

		public void UpdateWindowPos()
		{
			browser.UpdateWindowPos();
		}

		public Visibility _Visibility
		{
			get { return browser.Visibility; }
			set { browser.Visibility = value; }
		}

		public string Address
		{
			get { return ( browser.Source == null ) ? null : browser.Source.ToString(); }
			// The setter needs an absolute URI string, because null or a relative value throws
			// from the Uri constructor, unlike LoadURL.
			set { browser.Source = new Uri( value );}
		}

		public IENativeMethods.ICustomDoc Document
		{
			// Uses a direct cast, so it throws InvalidCastException if the loaded document does
			// not implement ICustomDoc; with no document loaded it returns null.
			get { return (IENativeMethods.ICustomDoc)browser.Document; }
		}

		public IntPtr SspHandle { get; set; }
		public string ConfigUrl { get; set; }

		public double Width()
		{
			return browser.ActualWidth;
		}

		public double Height()
		{
			return browser.ActualHeight;
		}

		public void Refresh()
		{
			browser.Refresh();
		}

		public void Navigated(NavigatedEventHandler navigatedEventHandler)
		{
			browser.Navigated += navigatedEventHandler;
		}

		public void InvokeScript(string name, params object[] args)
		{
			browser.InvokeScript(name, args);
		}

        public event EventHandler<GalretiaLoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<OidcAuthCompletedEventArgs> OnOIDCAuthCompleteEvent;

        public void LoadedEvent(RoutedEventHandler eventHandler)
		{
			browser.Loaded  += eventHandler;
		}

		public event EventHandler<GalretiaDocumentTitleChangedEventArgs> OnTitleChangedEvent;

		public void TitleChanged(EventHandler<DependencyPropertyChangedEventArgs> eventHandler)
		{
		}

		public SHDocVw.WebBrowser GetActiveXHandle()
		{
			// ActiveXInstance is a non-public instance property, so it is read by reflection; the
			// as cast yields null if the value is not an SHDocVw.WebBrowser.
			return browser.GetType().InvokeMember("ActiveXInstance", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty, null, browser, new object [0]) as SHDocVw.WebBrowser;
		}

		public object GetJavaScriptObjectRepository()
		{
			return browser.ObjectForScripting;
		}

		public void SetJavaScriptObjectRepository(object jsObjRepo, string bindingparam = "external", bool needsAsyncBinding = false)
		{
			// A null argument leaves the current scripting object in place instead of clearing it.
			if(jsObjRepo != null)
			{
				this.browser.ObjectForScripting = jsObjRepo;
			}
		}

		public void InvokeScriptAsync(string name, params object[] args)
		{

		}

		public void CloseBrowser()
		{
			this.LoadURL(Config.AboutBlankURI);
		}

		public void GoBack()
		{
			// CanGoBack guards the call, so with no history entry this does nothing.
			if (this.browser.CanGoBack)
				this.browser.GoBack();
		}

		public void GoForward()
		{
			if (this.browser.CanGoForward)
				this.browser.GoForward();
		}

		public void DeleteCookies()
		{
			
		}

		public List<Cookie> GetCookies(string uri)
		{
			return null;
		}

		public void SetCookies(List<Cookie> cookies)
		{
			
		}

		public bool IsCurrentUriAboutBlankOrNull()
		{
			return false;
		}

		public void DeleteCookiesWithName(string name, string url)
		{
		}
    }
}
