/*
 * Removes seed records by numeric id or by seed name, and reports whether a given seed ID exists.
 */
namespace PriraVik.Client.Infrastructure.DataProviders
{
    public interface IDatabaseUpdateSeedProvider
    {
        // Delete by the id.
        void Delete(int id);
        // Delete by the seed name.
        void Delete(string SeedName);
        // Existence by the given seed.
        bool SeedExists(string seedID);
    }
}
