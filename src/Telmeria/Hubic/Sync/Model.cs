/*
 * Holds the application's single shared state: the logged-in client, account options, folder list,
 * quota, synchronization driver, and the events the interface listens to. Login builds a client,
 * saves the identifiers, makes sure a folder named default exists, and loads quota, greeting and
 * publications. It then raises the InitializationDone and Login events and starts synchronizing,
 * unless a new login still awaits FinishNewLogin or the default folder has no local path.
 * Disconnect undoes this by stopping the driver and clearing the client, saved identifiers and
 * folder list. IsLogged only tests whether a client is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Telmeria.Hubic.Sync.AI;
using Telmeria.WS;

namespace Telmeria.Hubic.Sync
{
    public class Model
    {
        private const string Version = "1.0";

        public static Model Instance { get; } = new Model();

        public event EventHandler<WarnEventArgs> WarnEvent;
        public event EventHandler<ConflictEventArgs> ConflictEvent;
        public event EventHandler<SynchronizationStatusEventArgs> SynchronizationStatusEvent;
        public event EventHandler<InitializationDoneEventArgs> InitializationDoneEvent;
        public event EventHandler<GreetingEventArgs> GreetingEvent;
        public event EventHandler<QuotaEventArgs> QuotaEvent;
        public event EventHandler<LoginEventArgs> LoginEvent;

        public StateManager StateManager { get; } = new StateManager();
        public RootPathController PathController { get; } = new RootPathController();
        public AccountHandler AccountHandler { get; } = new AccountHandler();
        public Account CurrentAccount { get; } = new Account();
        public Option Option { get; } = Option.Load();
        public Publication Publication { get; private set; }
        public ApiProxy ApiProxy { get; private set; }
        public HubicClient Client { get; private set; }
        public QuotaEventArgs CurrentQuota { get; private set; }
        public bool NewLogin { get; set; }

        public bool IsLogged
        {
            get { return Client != null; }
        }

        public IEnumerable<RegionInfo> AvailableCountries
        {
            // Builds one RegionInfo per specific culture and keeps the first of each display name,
            // since several cultures share a region; e.g. en-GB and cy-GB both give the United
            // Kingdom.
            get
            {
                return CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                    .Select(c => new RegionInfo(c.Name))
                    .GroupBy(r => r.DisplayName)
                    .Select(g => g.First())
                    .ToList();
            }
        }

        public string DefaultSynchronizationFolder
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("HOME"), "CloudStore"); }
        }

        public string WebAppUrl
        {
            get { return GlobalOptions.Instance.ServerUrl.TrimEnd('/') + "/app"; }
        }

        public string UpgradeUrl
        {
            get { return GlobalOptions.Instance.ServerUrl.TrimEnd('/') + "/upgrade"; }
        }

        public void RaiseWarn(WarnEventArgs e)
        {
            WarnEvent?.Invoke(this, e);
        }

        public void RaiseConflict(ConflictEventArgs e)
        {
            ConflictEvent?.Invoke(this, e);
        }

        public void RaiseSynchronizationStatus(SynchronizationStatusEventArgs e)
        {
            SynchronizationStatusEvent?.Invoke(this, e);
        }

        public void RefreshQuota()
        {
            Quota quota = Client.GetQuota();
            // Stored before the event, so handlers and later readers of CurrentQuota see the same
            // value.
            CurrentQuota = new QuotaEventArgs(quota.Unlimited ? QuotaEventArgs.AccountType.Unlimited : QuotaEventArgs.AccountType.Limited, quota.Used, quota.Total);
            QuotaEvent?.Invoke(this, CurrentQuota);
        }

        public bool Login(Identifiers identifiers)
        {
            // Set first, so listeners see a connection in progress while the server calls below
            // run.
            StateManager.CurrentState = StateManager.State.ConnectionInProgress;
            HubicClient client = new HubicClient(GlobalOptions.Instance.ServerUrl);
            try
            {
                client.Login(identifiers.Login, identifiers.Password);
                // Set before the calls below, because RefreshQuota and Publication.Load both go
                // through Model.Instance.Client.
                Client = client;
                Option.IsConnected = true;
                Option.Identifiers = identifiers;
                Option.Save();
                // The default folder must exist, because the start check below looks it up by
                // name, and that lookup throws when the folder is missing.
                PathController.EnsureDir("default");
                RefreshQuota();
                Greeting greeting = client.GetGreeting(Version);
                if (greeting != null)
                {
                    GreetingEvent?.Invoke(this, new GreetingEventArgs(greeting.Message, greeting.Link, greeting.Critical));
                }
                Publication = new Publication();
                Publication.Load();
                ApiProxy = new ApiProxy();
            }
            catch (WebServiceException e) when (e.Status == WebserviceStatus.BadIdentifiers)
            {
                LoginEvent?.Invoke(this, new LoginEventArgs(LoginEventArgs.eLoginState.Failed, e.Message));
                StateManager.CurrentState = StateManager.State.NotConnected;
                return false;
            }
            catch (Exception)
            {
                Client = null;
                StateManager.CurrentState = StateManager.State.NotConnected;
                throw;
            }
            // Reached only when every step above succeeded.
            InitializationDoneEvent?.Invoke(this, new InitializationDoneEventArgs());
            StateManager.CurrentState = StateManager.State.Idle;
            LoginEvent?.Invoke(this, new LoginEventArgs(LoginEventArgs.eLoginState.Success, null));
            // A new login leaves the driver stopped until FinishNewLogin; an empty local path for
            // the default folder keeps it stopped too.
            if (!NewLogin && PathController.GetSynchronizedDirByName("default").LocalPath.Length > 0)
            {
                ApiProxy.Start();
            }
            return true;
        }

        public void FinishNewLogin()
        {
            // Needs a prior successful Login, which creates ApiProxy.
            NewLogin = false;
            ApiProxy.Start();
        }

        public void Stop()
        {
            // Stops synchronizing but stays logged in; Disconnect also drops the client.
            ApiProxy?.Stop();
        }

        public void Disconnect()
        {
            ApiProxy?.Stop();
            ApiProxy = null;
            Client = null;
            Option.IsConnected = false;
            Option.Identifiers = null;
            Option.Save();
            // Empties the folder list and its file, so the next Login recreates only the default
            // folder.
            PathController.Forget();
            CurrentQuota = null;
            StateManager.CurrentState = StateManager.State.NotConnected;
            // Clearing the pause means the next login doesn't start paused.
            StateManager.IsPaused = false;
        }
    }
}
