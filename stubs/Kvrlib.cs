// Stand-in for Kvaser's kvrlib: the device's IPv4 address
namespace Kvaser.Kvrlib;

public class Kvrlib
{
    public class Address
    {
        public byte[] address;
    }
}
