/*
 * Event-argument classes that each carry one payload: a new document title, a loading flag, or an
 * OIDC completion url with a cancel flag. All properties stay settable, so handlers can change
 * them after construction.
 */
using System;

namespace Lanrora.Browsers.CustomEventHandler
{
    public class GalretiaDocumentTitleChangedEventArgs : EventArgs
    {
        public string NewValue { get; set; }

        public GalretiaDocumentTitleChangedEventArgs(string newValue)
        {
            this.NewValue = newValue;
        }
    }

    public class GalretiaLoadingStateChangedEventArgs : EventArgs
    {
        public bool IsLoading { get; set; }
        public GalretiaLoadingStateChangedEventArgs(bool isLoading)
        {
            this.IsLoading = isLoading;
        }
    }
   
    public class OidcAuthCompletedEventArgs : EventArgs
    {
        public string Url { get; set; }
        public bool IsLoginCancelled { get; set; }
        /// <summary>
        /// loginCancel is stored as IsLoginCancelled, and url is kept exactly as passed, including
        /// null.
        /// </summary>
        public OidcAuthCompletedEventArgs(string url, bool loginCancel)
        {
            this.Url = url;
            this.IsLoginCancelled = loginCancel;
        }
    }

    
}
