/*
 * Contract for a stored catalog of installed core libraries: Load and Save move it to and from
 * storage, Add records one item, and Items exposes the list.
 */
using System.Collections.Generic;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    /// <summary>
    /// This class is designed to allow an interaction and performing of core functions
    /// on a catalog of core libarys to ensure that they are really applied to a client machine.
    /// </summary>
    public interface ICoreLibraryRepository
    {
        void Load();
        void Save();
        void Add(CoreLibarayItem item);
        List<CoreLibarayItem> Items { get; }
    }
}
