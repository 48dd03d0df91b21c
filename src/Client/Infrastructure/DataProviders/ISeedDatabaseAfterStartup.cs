/*
 * A seed contract with the same members as ISeedDatabase: a name, a creation date, a table, an ID,
 * descriptive text and one Seed call that decides for itself whether to act. It does not inherit
 * ISeedDatabase, so a class implementing one is not treated as the other. Code can tell the two
 * kinds apart by which interface a type implements.
 */
using System;

namespace PriraVik.Client.Infrastructure.DataProviders
{
    /// <summary>
    /// Every member except Seed is a read-only property.
    /// </summary>
    public interface ISeedDatabaseAfterStartup
    {
        /// <summary>
        /// The name of the seed as given in the instance.
        /// </summary>
        string SeedName { get; }

        /// <summary>
        /// Gets a date for when the Seed was created includes date and time.
        /// </summary>
        DateTime SeedCreateDate { get; }

        /// <summary>
        /// Gets the short name of the table the database seed actually performs work with.
        /// Useful for database administrators and for helping out the poor soul stuck with 
        /// the job of having to support this thing when the solution is deployed : ).
        /// </summary>
        string TableName { get; }

        /// <summary>
        /// This routine is responsible for seeding the data associated with the running program.
        /// The routine is also responsible for determining what and if it should perform actions
        /// at all.  This is the one and only method called to perform this operation.
        /// </summary>
        void Seed(string seedID);

        /// <summary>
        /// The Unique Seed ID used to identify a unique instance of this Seed program.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Gets descriptive Text about the purpose and intended function of this class.
        /// </summary>
        string DescriptiveText { get; }
    }
}
