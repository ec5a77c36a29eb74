/*
 * Declares the contracts the browser layer is built on. IGalretiaWebBrowser is the single surface
 * callers use for a webview, covering navigation, sizing, script calls and cookies.
 * ICallsToJavascript is a narrower path that only calls page script. HostUIFlags is a bit set of
 * host UI options. Navigation and load handlers are attached through methods such as Navigated and
 * LoadedEvent, while loading state, title and OIDC completion are raised as events.
 */
using System;
using System.Windows;
using Lanrora.Browsers.CustomEventHandler;
using SHDocVw;
using Dazzle.BaseClassLibrary.Net;
using System.Collections.Generic;
using System.Windows.Navigation;
using System.Windows.Interop;
using Dazzle.Logger;
using System.Windows.Threading;

namespace Lanrora.Browsers
{
	/// <summary>
	/// Unified interface for Webview control.
	/// </summary>
	public interface IGalretiaWebBrowser
	{
		void SetAADOAuthHandler(EventHandler handler);
		EventHandler GetAADOAuthHandler();
		void LoadURL(string url);
		UIElement GetUIElement { get; }
		void Focus();
		void UpdateWindowPos();
		IntPtr SspHandle { set; get; }
		string ConfigUrl { set; get; }
		object GetJavaScriptObjectRepository();
		/// <summary>
		/// bindingparam defaults to the script-side name "external" and needsAsyncBinding to false,
		/// so a caller that passes only the object gets those values.
		/// </summary>
		void SetJavaScriptObjectRepository(Object jsObjRepo, string bindingparam = "external", bool needsAsyncBinding = false);
		Visibility _Visibility { set; get; }
		string Address { set; get; }
		double Width();
		bool RecordNavigationUrls { set; get; }
		double Height();
		void Refresh();
		IENativeMethods.ICustomDoc Document { get; }
		/// <summary>
		/// Attaches the given handler to the underlying control's navigation notification; the
		/// interface has no matching method to remove it.
		/// </summary>
		void Navigated(System.Windows.Navigation.NavigatedEventHandler eventHandler);
		void TitleChanged(EventHandler<DependencyPropertyChangedEventArgs> eventHandler);
		event EventHandler<GalretiaLoadingStateChangedEventArgs> LoadingStateChanged;

		/// <summary>
		/// Synchronous and asynchronous ways to call a named page script function, with the
		/// arguments passed through as params.
		/// </summary>
		void InvokeScript(string name, params object[] args);
		void InvokeScriptAsync(string name, params object[] args);
		void LoadedEvent(RoutedEventHandler eventHandler);
		/// <summary>
		/// Returns the SHDocVw COM browser object behind the control, for callers that need its
		/// native members.
		/// </summary>
		WebBrowser GetActiveXHandle();
		event EventHandler<OidcAuthCompletedEventArgs> OnOIDCAuthCompleteEvent;
		void CloseBrowser();
		event EventHandler<GalretiaDocumentTitleChangedEventArgs> OnTitleChangedEvent;

		void GoBack();
		void GoForward();
		void DeleteCookies();
		void DeleteCookiesWithName(string name, string url);
		List<Cookie> GetCookies(string uri);
		void SetCookies(List<Cookie> cookies);
		bool IsCurrentUriAboutBlankOrNull();
	}


	/// <summary>
	/// Callback shape for a finished ICA file download: the file string comes first, then the url
	/// it came from.
	/// </summary>
	public delegate void IcaFileDownloadCallback(string icaFile, string url);

	/// <summary>
	/// Invokes JS from WPF to WebViewUI(HTML).
	/// </summary>
	public interface ICallsToJavascript
	{
		/// <summary>
		/// Lower-camel-case twins of IGalretiaWebBrowser's script calls, so a type can expose only
		/// the outbound script path.
		/// </summary>
		void invokeScript(string name, params object[] args);
		void invokeScriptAsync(string name, params object[] args);
	}

	/// <summary>
	/// HostUIFlags specific to Custom WebBrowser
	/// </summary>
	[FlagsAttribute]
	public enum HostUIFlags
	{
		/// <summary>
		/// Each member is a distinct single bit, so values combine with bitwise OR and are tested
		/// with a mask; for example, DIALOG | NO3DBORDER gives 0x5.
		/// </summary>
		DIALOG                           = 0x00000001,
		DISABLE_HELP_MENU                = 0x00000002,
		NO3DBORDER                       = 0x00000004,
		SCROLL_NO                        = 0x00000008,
		DISABLE_SCRIPT_INACTIVE          = 0x00000010,
		OPENNEWWIN                       = 0x00000020,
		DISABLE_OFFSCREEN                = 0x00000040,
		FLAT_SCROLLBAR                   = 0x00000080,
		DIV_BLOCKDEFAULT                 = 0x00000100,
		ACTIVATE_CLIENTHIT_ONLY          = 0x00000200,
		OVERRIDEBEHAVIORFACTORY          = 0x00000400,
		CODEPAGELINKEDFONTS              = 0x00000800,
		URL_ENCODING_DISABLE_UTF8        = 0x00001000,
		URL_ENCODING_ENABLE_UTF8         = 0x00002000,
		ENABLE_FORMS_AUTOCOMPLETE        = 0x00004000,
		ENABLE_INPLACE_NAVIGATION        = 0x00010000,
		IME_ENABLE_RECONVERSION          = 0x00020000,
		THEME                            = 0x00040000,
		NOTHEME                          = 0x00080000,
		NOPICS                           = 0x00100000,
		NO3DOUTERBORDER                  = 0x00200000,
		DISABLE_EDIT_NS_FIXUP            = 0x00400000,
		LOCAL_MACHINE_ACCESS_CHECK       = 0x00800000,
		DISABLE_UNTRUSTEDPROTOCOL        = 0x01000000,
		HOST_NAVIGATES                   = 0x02000000,
		ENABLE_REDIRECT_NOTIFICATION     = 0x04000000,
		USE_WINDOWLESS_SELECTCONTROL     = 0x08000000,
		USE_WINDOWED_SELECTCONTROL       = 0x10000000,
		ENABLE_ACTIVEX_INACTIVATE_MODE   = 0x20000000,
		DPI_AWARE                        = 0x40000000
	}
}
