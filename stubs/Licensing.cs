// Stand-in for NI's Shell platform: the licensing provider that the startup info hands to the host; it grants no licence.
namespace NationalInstruments.Licensing
{
    public interface ILicensingProvider
    {
    }

    public sealed class PermissiveLicensingProvider : ILicensingProvider
    {
    }
}
