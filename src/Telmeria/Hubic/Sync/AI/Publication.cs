/*
 * Keeps a map from relative path to public link, filled from the server by Load, and changes it
 * through Publish and Unpublish. Each of these calls the client only when the map says the call is
 * needed, then raises PublicationEvent with what happened. Writes never change the current
 * dictionary: they build a new one under the lock and swap it in, while GetUrl reads whichever
 * dictionary is current without locking. Call turns client failures into event kinds.
 */
using System;
using System.Collections.Generic;
using Telmeria.WS;

namespace Telmeria.Hubic.Sync.AI
{
    /// <summary>
    /// The account's published files (relative path -> link), published and unpublished through the server.
    /// </summary>
    public class Publication
    {
        public enum PublicationEventKind { PublicationDone, UnpublicationDone, AlreadyPublished, NotPublished, AccountNotActivated, PublicationFailed }

        public class PublicationEventArgs : EventArgs
        {
            public SyncItem Target { get; }
            public PublicationEventKind Kind { get; }

            public PublicationEventArgs(SyncItem target, PublicationEventKind kind)
            {
                Target = target;
                Kind = kind;
            }
        }

        /// <summary>
        /// Replaced whole, never changed in place; Load swaps in the client's dictionary.
        /// </summary>
        private Dictionary<string, string> urls = new Dictionary<string, string>();

        public event EventHandler<PublicationEventArgs> PublicationEvent;

        public void Load()
        {
            urls = Model.Instance.Client.ListPublications();
        }

        public bool IsPublished(string relativePath)
        {
            return GetUrl(relativePath) != null;
        }

        public string GetUrl(string relativePath)
        {
            string url;
            urls.TryGetValue(relativePath, out url);
            return url;
        }

        public void Publish(SyncItem item)
        {
            PublicationEventKind kind = PublicationEventKind.AlreadyPublished;
            if (!IsPublished(item.RelativePath))
            {
                // Only a path missing from the map goes to the server; otherwise the event reports
                // AlreadyPublished without any call.
                kind = Call(() =>
                {
                    string url = Model.Instance.Client.Publish(item.RelativePath);
                    lock (this)
                    {
                        urls = new Dictionary<string, string>(urls) { [item.RelativePath] = url };
                    }
                }, PublicationEventKind.PublicationDone);
            }
            PublicationEvent?.Invoke(this, new PublicationEventArgs(item, kind));
        }

        public void Unpublish(SyncItem item)
        {
            PublicationEventKind kind = PublicationEventKind.NotPublished;
            if (IsPublished(item.RelativePath))
            {
                kind = Call(() => Model.Instance.Client.Unpublish(item.RelativePath), PublicationEventKind.UnpublicationDone);
                // The entry is dropped after a successful unpublish and also when the server
                // answered NotPublished, AlreadyPublished or AccountNotActivated; only
                // PublicationFailed keeps it.
                if (kind != PublicationEventKind.PublicationFailed)
                {
                    lock (this)
                    {
                        Dictionary<string, string> left = new Dictionary<string, string>(urls);
                        left.Remove(item.RelativePath);
                        urls = left;
                    }
                }
            }
            PublicationEvent?.Invoke(this, new PublicationEventArgs(item, kind));
        }

        private static PublicationEventKind Call(Action call, PublicationEventKind done)
        {
            try
            {
                call();
                return done;
            }
            catch (WebServiceException e) when (e.Status == WebserviceStatus.AlreadyPublished || e.Status == WebserviceStatus.NotPublished || e.Status == WebserviceStatus.AccountNotActivated)
            {
                // The caught statuses share their names with members of PublicationEventKind, so
                // parsing the name gives the kind; e.g. status NotPublished becomes
                // PublicationEventKind.NotPublished.
                return (PublicationEventKind)Enum.Parse(typeof(PublicationEventKind), e.Status.ToString());
            }
            catch (Exception)
            {
                // Any other exception from the action is reported as PublicationFailed and is not
                // rethrown.
                return PublicationEventKind.PublicationFailed;
            }
        }
    }
}
