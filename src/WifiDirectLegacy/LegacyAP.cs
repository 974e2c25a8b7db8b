/*
 * Runs a Wi-Fi Direct legacy soft access point as a console process. Main builds the object and
 * tries to advertise; if that fails it schedules one delayed retry, then blocks on an event until
 * ISoftAP.Stop sets it. The SSID and passphrase are read from the Windows PasswordVault under the
 * resource "Soft AP", and SetCreds replaces them and restarts advertising. The discovery server
 * starts once the publisher reports Started, or again whenever SetIp supplies an address. Dispose
 * runs either after Main's wait ends or from the console close handler.
 */
using System;
using System.Threading;
using PairToolLib;
using Windows.Devices.WiFiDirect;
using Windows.Security.Credentials;
using Windows.Foundation;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Networking.NetworkOperators;
using Microsoft.Win32;
using Kvaser.Kvrlib;

namespace WifiDirectLegacy
{
    class LegacyAP: IDisposable, ISoftAP
    {
        private const string DELAYED_INIT_MS_NAME = "DelayedInitMs";
        /// <summary>
        /// Default of 20 seconds, used when the registry value is missing or unreadable.
        /// </summary>
        private const int DELAYED_INIT_MS = 20000;


        private WiFiDirectAdvertisementPublisher publisher;
        private string ssid;
        /// <summary>
        /// Main waits on this event and ISoftAP.Stop sets it, which lets Main dispose and exit.
        /// </summary>
        private AutoResetEvent TerminateNow;
        private WiFiPipeServer pipeServer;
        private DiscoveryServer discoveryServer;

        // Returns true if advertisement is OK
        private bool Advertise()
        {
            bool ret = false;

            // A new publisher is created on each call, so Restart replaces the previous instance,
            // and the status handler is attached to each new one.
            publisher = new WiFiDirectAdvertisementPublisher();
            publisher.StatusChanged += OnStatusChanged;
            publisher.Advertisement.ListenStateDiscoverability = WiFiDirectAdvertisementListenStateDiscoverability.Normal;
            // Legacy mode lets ordinary Wi-Fi clients join with the SSID and passphrase, and the
            // autonomous group owner setting lets the device form the group by itself.
            publisher.Advertisement.LegacySettings.IsEnabled = true;
            publisher.Advertisement.IsAutonomousGroupOwnerEnabled = true;

            // Get credentials and build ssid and pw
            var creds = RetrieveCreds();
            // With no stored credential the method returns false and the publisher is never
            // started, but the field is still set, so later status checks can read it.
            if (creds != null)
            {
                // Credentials returned by FindAllByResource do not carry the password until
                // RetrievePassword is called.
                creds.RetrievePassword();
                ssid = creds.UserName;
                publisher.Advertisement.LegacySettings.Ssid = creds.UserName;
                publisher.Advertisement.LegacySettings.Passphrase.Password = creds.Password;

                // Advertise
                publisher.Start();
                // Status is checked right after Start, so discovery only begins when the publisher
                // already reports Started.
                if (publisher.Status == WiFiDirectAdvertisementPublisherStatus.Started)
                {
                    discoveryServer.Start();
                    ret = true;
                }

            }
            return ret;

        }



        // Stop advertisement
        private void Stop()
        {
            if (publisher.Status == WiFiDirectAdvertisementPublisherStatus.Started)
            {
                publisher.Stop();
            }
        }

        // Log status
        private void OnStatusChanged(WiFiDirectAdvertisementPublisher sender, WiFiDirectAdvertisementPublisherStatusChangedEventArgs statusEventArgs)
        {
            switch (publisher.Status)
            {
                case WiFiDirectAdvertisementPublisherStatus.Started:
                    Logger.WriteLine(Logger.LogLevel.INFO, "Running with SSID: {0:S}", ssid);
                    break;


                case WiFiDirectAdvertisementPublisherStatus.Aborted:
                    Logger.WriteLine(Logger.LogLevel.ERROR, publisher.Status.ToString());
                    break;
                default:
                    Logger.WriteLine(Logger.LogLevel.INFO, publisher.Status.ToString());
                    break;
            }
        }

        // Restart advertisement
        private void Restart()
        {
            Stop();
            // Stop and the new Advertise are separated by a fixed two-second sleep on the calling
            // thread.
            Thread.Sleep(2000);
            Advertise();
        }

        public LegacyAP()
        {
            this.TerminateNow = new AutoResetEvent(false);
            Logger.Init();
            this.pipeServer = new WiFiPipeServer(this);
            this.discoveryServer = new DiscoveryServer();
            // Registers the handler so that closing the console window disposes the AP.
            ConsoleCtrlHandler.SetConsoleCtrlHandler(this.ConsoleEventHandler, true);

            
        }


        public void Dispose()
        {
            Stop();
            pipeServer.Close();
            discoveryServer.Stop();
        }

        bool ConsoleEventHandler(ConsoleCtrlHandler.CtrlType sig)
        {

            // Only the close event is handled here, and returning false passes every other signal
            // on to the next handler.
            if (sig == ConsoleCtrlHandler.CtrlType.CTRL_CLOSE_EVENT)
            {
                Dispose();
                return true;
            }
            else
                return false;
        }



        // Store credentials
        void StoreCreds(string ssid, string pass)
        {
            var vault = new PasswordVault();

            // Try to clean up
            try
            {
                // FindAllByResource throws when no credential exists, so the empty catch covers
                // the first run.
                var creds = vault.FindAllByResource("Soft AP");
                foreach (var cred in creds)
                {
                    vault.Remove(cred);
                }
            }
            catch { }

            // Store
            vault.Add(new PasswordCredential("Soft AP", ssid, pass));


        }

        // Retrieve credentials
        PasswordCredential RetrieveCreds()
        {
            var vault = new PasswordVault();
            PasswordCredential ret = null;
            try
            {
                var passwordCredentialList = vault.FindAllByResource("Soft AP");
                if (passwordCredentialList.Count > 0)
                {
                    // Only the first credential is used, and StoreCreds removes older ones so that
                    // normally only one exists.
                    ret = passwordCredentialList[0];
                    
                }
            }
            catch { }

            return ret;

        }




        // Get delayed init ms, handle exceptions
        private int GetDelayedInitMs()
        {
            int ret;
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Kvaser AB\canlib32\Remote\SoftAP\");
                // If the key is absent, key is null and the exception falls through to the
                // default, so a missing key gives 20000 ms.
                ret = (int)key.GetValue(DELAYED_INIT_MS_NAME, DELAYED_INIT_MS);
            }
            catch
            {
                ret = DELAYED_INIT_MS;
            }
            return ret;
        }


        // Delayed init, called in Main and tries to advertise
        // after defined delay (DELAYED_INIT_MS)
        public async void DelayedInit()
        {
            Logger.WriteLine(Logger.LogLevel.INFO, "Trying delayed Init");
            await Task.Delay(GetDelayedInitMs());
            // The retry is skipped if advertising has started meanwhile, for example through
            // SetCreds.
            if (publisher.Status != WiFiDirectAdvertisementPublisherStatus.Started)
            {
                Advertise();
            }
        }


        static int Main(string[] args)
        {
            LegacyAP ap = new LegacyAP();
            if (!ap.Advertise())
            {
                // Something failed, try again after delay
                ap.DelayedInit();
            }

            // Sit and wait
            ap.TerminateNow.WaitOne();

            // Terminate
            ap.Dispose();
            return 0;
        }

        public string SetCreds(string ssid, string pass)
        {
            string ret = String.Empty;
            this.ssid = ssid;
            StoreCreds(ssid, pass);
            Restart();
            if (publisher.Status != WiFiDirectAdvertisementPublisherStatus.Started)
            {
                ret = "Publisher status: " + publisher.Status;
            }
            else
            {
                ret = ServiceCtrl.ServiceCheck();
            }

            return ret;
        }


        void ISoftAP.Stop()
        {
            this.TerminateNow.Set();
    
        }

        public void SetIp(Kvrlib.Address devIp)
        {
            devIp.address[3] = 0xff;
            this.discoveryServer.setIp(devIp);
            discoveryServer.Start();
        }



        /// <summary>
        /// Reports the SSID only while the publisher is in the Started state.
        /// </summary>
        public string GetStatus()
        {
            if (publisher.Status == WiFiDirectAdvertisementPublisherStatus.Started)
            {
                return ssid;
            }
            else
            {
                return "Not available";
            }
        }

     

    }
}
