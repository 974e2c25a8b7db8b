// Stand-in for Windows.Devices.WiFiDirect: no radio, only the publisher's status
using Windows.Foundation;
using Windows.Security.Credentials;

namespace Windows.Devices.WiFiDirect;

public enum WiFiDirectAdvertisementPublisherStatus { Created, Started, Stopped, Aborted }

public enum WiFiDirectAdvertisementListenStateDiscoverability { Normal }

public class WiFiDirectAdvertisementPublisherStatusChangedEventArgs
{
}

public class WiFiDirectLegacySettings
{
    public bool IsEnabled;
    public string Ssid;
    public PasswordCredential Passphrase = new PasswordCredential();
}

public class WiFiDirectAdvertisement
{
    public WiFiDirectAdvertisementListenStateDiscoverability ListenStateDiscoverability;
    public WiFiDirectLegacySettings LegacySettings = new WiFiDirectLegacySettings();
    public bool IsAutonomousGroupOwnerEnabled;
}

public class WiFiDirectAdvertisementPublisher
{
    public WiFiDirectAdvertisement Advertisement = new WiFiDirectAdvertisement();
    public WiFiDirectAdvertisementPublisherStatus Status;
    public event TypedEventHandler<WiFiDirectAdvertisementPublisher, WiFiDirectAdvertisementPublisherStatusChangedEventArgs> StatusChanged;

    // Aborted, as by WPA2, for no SSID or a passphrase not of 8 to 63 characters
    public void Start()
    {
        int length = (Advertisement.LegacySettings.Passphrase.Password ?? "").Length;
        bool valid = Advertisement.LegacySettings.Ssid?.Length > 0 && length >= 8 && length <= 63;
        Status = valid ? WiFiDirectAdvertisementPublisherStatus.Started : WiFiDirectAdvertisementPublisherStatus.Aborted;
        // This stub raises StatusChanged before Start returns and with null args, where Windows
        // raises it later with args that carry Status and Error.
        StatusChanged?.Invoke(this, null);
    }

    public void Stop()
    {
        Status = WiFiDirectAdvertisementPublisherStatus.Stopped;
        StatusChanged?.Invoke(this, null);
    }
}
