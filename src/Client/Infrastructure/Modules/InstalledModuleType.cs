/*
 * Four installed-module categories, valued implicitly from Published as 0 to None as 3.
 */
namespace PriraVik.Client.Infrastructure.Modules
{
    public enum InstalledModuleType
    {
        Published,
        Development,
        Integration,
        None
    }
}
