/*
 * The sample bundle's seed. A real seed fills database tables; this one records its run in
 * SampleSeed.log in the settings folder's Database folder.
 */
using System;
using System.IO;
using PriraVik.Client.Infrastructure;
using PriraVik.Client.Infrastructure.DataProviders;

namespace SampleSeed
{
    public class SampleSeed : ISeedDatabase
    {
        public string SeedName { get { return "Sample Seed"; } }

        public DateTime SeedCreateDate { get { return new DateTime(2026, 12, 1); } }

        public string TableName { get { return "SampleTable"; } }

        public string ID { get { return "sample-seed"; } }

        public string DescriptiveText { get { return "Records each run in SampleSeed.log."; } }

        public void Seed(string seedID)
        {
            File.AppendAllText(Paths.DatabasePath + "SampleSeed.log", DateTime.Now.ToString("s") + " seeded " + ID + Environment.NewLine);
        }
    }
}
