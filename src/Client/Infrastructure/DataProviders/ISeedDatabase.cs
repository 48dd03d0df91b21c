/*
 * Contract for a database seed class. It reports its name, creation date, target table, unique ID
 * and descriptive text, and carries out its work through a single Seed call. Seed receives the ID
 * already defined for the instance and must itself decide whether anything needs doing, so a
 * caller can invoke it without checking first.
 */
using System;

namespace PriraVik.Client.Infrastructure.DataProviders
{
    /// <summary>
    /// Seed is the only operation; every other member is a read-only property, so an implementation
    /// exposes fixed metadata.
    /// </summary>
    public interface ISeedDatabase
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
        /// <param name="seedID">The `SeedID` that has already been defined for this instance.</param>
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
